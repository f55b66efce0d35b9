/*
 * Declares the operations a provider offers to keep people, visitors, groups, cards, photos and
 * schedules in step, through create, alter, delete and obtain methods for users, access rules,
 * portals, time zones and time spans. Creators such as CriarAccesRules, CriarTimeZone and
 * CriarGroups return a long, and the linking methods take ids of those kinds (accessRulesId,
 * timeZoneId, groupId) as parameters, so an id has to exist before a link can name it. Images come
 * back either as a WPF BitmapImage or as raw bytes.
 */
using BRAVITRA.Entities.DTO;
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Infraestructure.Provider
{
    public interface IIdFaceProvider
    {
        /// <summary>
        /// user_type_id is nullable, while CriarPessoa takes no type at all.
        /// </summary>
        void CriarVisitante(long userId, string userName, string userRegistration, Nullable<int> user_type_id);
        long CriarUserAccessRules(long pessoaId, long accessRulesId);
        long CriarAccesRules(long pessoaId);
        long CriarPortalAccesRules(long portalId, long accessRulesId);
        long CadastrarNoUserGroupComUserEGroupId(long groupId, long userId);
        void CriarTimeSpans(TimeSpan horario);
        long CriarTimeZone(TimeSpan horario);
        long CriarAccessRulesTimeZones(long accessRuleId, long timeZoneId);
        /// <summary>
        /// Returns a bool, unlike the other creators here, which return an id or nothing.
        /// </summary>
        bool CriarImagemUsuario(long userId, long timestamp, int match, byte[] imageBytes);
        void CriarPessoa(long userId, string userName, string userRegistration);
        long CriarGroups(string name);
        /// <summary>
        /// The card value is a ulong, so it cannot be negative and reaches up to 2^64 − 1.
        /// </summary>
        void CriarCartao(long userId, ulong value);
        void AlterarPessoa(string newName, long id, string cpf);
        void AlterarHorario(TimeSpan horario);
        void AlterarGrupo(long idGrupo, string  Nome);
        void AlterarTimeZone(string name, long id);
        void DeletarFotoPessoa(long pessoaId);
        void DeletarUserAccessRules(long accessRulesId);
        void DeletarPortalAccesRules(long accessRulesId);
        void DeletarAccessRulesTimeZonesPorAcessRulesETimezone(long accessRuleId, long timeZoneId);
        void DeletarPessoa(long pessoaId);
        void DeletarFotoVisitante(long visitanteId);
        /// <summary>
        /// Takes a person id as well as the rule and zone ids, while
        /// DeletarAccessRulesTimeZonesPorAcessRulesETimezone takes only the pair.
        /// </summary>
        void DeletarAccessRuleTimeZonePorId(long accessRuleId, long timeZoneId, long pessoaId);
        void DeletarVisitante(long visitanteId);
        void DeletarCartaoPorPessoaId(long id);
        void DeletarGroup(long groupId);
        void DeletarTimeSpansPorHorarioId(long horarioId);
        void DeletarHorarioDosUsuarios(long timeZoneId);
        void DeletarAccessRulesTimeZones(long accessRuleId);
        void DeletarTimeSpans(long timeZoneId);
        void DeletarPins(long pessoaId);
        void DeletarTimeZone(long timeZoneId);        
        void DeletarUserGroup(long groupId, long userId);
        void DeletarCustomEPins(long pessoaId);
        void DeletarCartao(long id);
        void EnviarImagem(byte[] imagemBytes);        
        void CadastrarNoUserGroup(long userId);
        string ObterUsuarios();
        byte[] ObterFotoPelaFacial();
        BitmapImage ObterImagem(long userId);
        ResultList ObterUsuario(long usuarioId);
        ResultList ObterGroups();
        ResultList ObterVisitante(long visitanteId);
        Devices ObterDevices(long deviceId);
        TimesZones ObterTimeZonesPorNome(string nome);
        TimesZones ObterTimeZonesPorId(long id);
        TimesZones ObterTimeZonesPorPessoa(long pessoaId);
        List<Cards> ObterCartao(long pessoaId);
        UserAccessRules ObterUserAccessRulesPorId(long id);
        AccessRules ObterAccessRulesPorGroupId(long groupId);
        AccessRules ObterAccesRulesPessoa(long pessoaId);
        AccessRules ObterAccessRulesPorId(long access_rules_id);        
        Portals ObterPortalsPorDeviceId(long deviceId);
        List<CountResult> ContarUsuariosPorGrupo(long groupId);
        List<CountResult> ContarTimeZonesPorGrupo(long groupId);
        List<TimesZones> ObterTimeZonesPorGrupoVinculados(long groupId);
        List<TimesZones> ObterTimeZonesDisponiveisPorTimeZone(List<long> timeZoneIds);
        List<User> ObterUsers();
        List<User> ObterUsersVinculados(long groupId);
        /// <summary>
        /// Takes a list of ids rather than a single one, as ObterTimeZonesDisponiveisPorTimeZone
        /// also does.
        /// </summary>
        List<User> ObterUsersDisponivel(List<long> usuarioId);
        PasswordResponse ObterSenhaHashESalt(string password);
        TimeSpan ObterTimeSpansPorTimeZones(TimesZones timeZones);
        TimeSpan[] ObterTimeSpans();
        TimesZones[] ObterTodosOsTimeZones();
        List<TimesZones> ObterTimeZone();
        List<AcessRulesTimeZones> ObterAccessRulesTimeZones(long access_rules_id);
    }
}
