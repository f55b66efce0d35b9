/*
 * Drives the terminal provider directly through schedules and departments. TimeSpan here is the
 * DTO type, aliased over System.TimeSpan. CriarTimeSpans is seen to create both a time zone named
 * after the span and a span that points to it through time_zone_id. That is why spans are found
 * from their zone and deleted by the zone's id. The department test links two users and one
 * schedule to a group, and deletes the group and users at the end.
 */
using System.Linq;
using Xunit;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Tests
{
    /// <summary>
    /// Schedules and departments live on the terminal; these follow CriarHorario, Horarios,
    /// CriarDepartamento and Departamentos through the provider.
    /// </summary>
    public class HorarioDepartamentoTests
    {
        [Fact]
        public void HorarioCriadoListadoAlteradoEExcluidoPeloIdDoTimeZone()
        {
            var provider = Terminal.Logar();
            // One time zone more than spans, so a span id is never its time zone's id.
            var semFaixa = provider.CriarTimeZone(new TimeSpan { name = "SEM FAIXA" });
            // A second zone of the same name gets its own id.
            Assert.NotEqual(semFaixa, provider.CriarTimeZone(new TimeSpan { name = "SEM FAIXA" }));
            // start and end are written as hours times 3600, giving 79200 and 84600. Only sat, sun
            // and hol2 are set; the other day flags stay 0.
            provider.CriarTimeSpans(new TimeSpan { name = "NOTURNO", start = 22 * 3600, end = 23 * 3600 + 1800, sat = 1, sun = 1, hol2 = 1 });

            // Finding a zone by the span's name shows that CriarTimeSpans also created the time
            // zone.
            var timeZone = provider.ObterTodosOsTimeZones().Single(x => x.name == "NOTURNO");
            var faixa = provider.ObterTimeSpans().Single(x => x.time_zone_id == timeZone.id);
            Assert.NotEqual(timeZone.id, faixa.id);
            Assert.Equal(22 * 3600, faixa.start);
            Assert.Equal(1, faixa.sat);
            Assert.Equal(1, faixa.hol2);
            Assert.Equal(0, faixa.mon);

            // CriarHorario's edit: the span keeps its id, the time zone is renamed.
            provider.AlterarTimeZone("NOTURNO 2", timeZone.id);
            // The edit sets the day flags afresh: mon becomes 1, and sat, set before, reads back
            // as 0.
            provider.AlterarHorario(new TimeSpan { id = faixa.id, name = "NOTURNO 2", start = 21 * 3600, end = 23 * 3600, mon = 1 });
            Assert.Equal("NOTURNO 2", provider.ObterTimeZonesPorId(timeZone.id).name);
            var alterada = provider.ObterTimeSpansPorTimeZones(timeZone);
            Assert.Equal(21 * 3600, alterada.start);
            Assert.Equal(1, alterada.mon);
            Assert.Equal(0, alterada.sat);

            // Horarios' delete, by the row's TimeZoneId.
            provider.DeletarHorarioDosUsuarios(timeZone.id);
            provider.DeletarTimeSpans(timeZone.id);
            provider.DeletarTimeZone(timeZone.id);
            Assert.Null(provider.ObterTimeZonesPorId(timeZone.id));
            Assert.DoesNotContain(provider.ObterTimeSpans(), x => x.id == faixa.id);
            // The unrelated zones survive, so deletion touched only this zone id.
            Assert.Contains(provider.ObterTodosOsTimeZones(), x => x.name == "SEM FAIXA");
        }

        [Fact]
        public void DepartamentoComUsuarioEHorarioContadoListadoDesvinculadoEExcluido()
        {
            var provider = Terminal.Logar();
            // The caller chooses the terminal user ids. These two are reused throughout the test
            // and deleted at the end.
            provider.CriarPessoa(7101, "DANIEL", "111.222.333-44");
            provider.CriarPessoa(7102, "ELISA", "222.333.444-55");
            provider.CriarTimeSpans(new TimeSpan { name = "MANHA", start = 6 * 3600, end = 12 * 3600, mon = 1 });
            var manha = provider.ObterTodosOsTimeZones().Single(x => x.name == "MANHA").id;

            // CriarDepartamento's new group: users, then an access rule with the schedules.
            var grupo = provider.CriarGroups("LIMPEZA");
            // A second group with the same name gets another id. It is deleted at once, so only
            // grupo is checked below.
            var mesmoNome = provider.CriarGroups("LIMPEZA");
            Assert.NotEqual(grupo, mesmoNome);
            provider.DeletarGroup(mesmoNome);
            provider.CadastrarNoUserGroupComUserEGroupId(grupo, 7101);
            provider.CadastrarNoUserGroupComUserEGroupId(grupo, 7102);
            // A group with no access rule yet returns null, which is the state in which a rule is
            // created.
            Assert.Null(provider.ObterAccessRulesPorGroupId(grupo));
            var regra = provider.CriarAccesRulesPorGroup(grupo);
            // The portal comes from the device whose id is InformacaoDoSistema's Value. It is
            // linked to the new rule before the rule is tied to the group and to the schedule.
            var portal = provider.ObterPortalsPorDeviceId(provider.ObterDevices(provider.InformacaoDoSistema().Value).id);
            provider.CriarPortalAccesRules(portal.id, regra);
            provider.CriarGroupAccesRules(grupo, regra);
            provider.CriarAccessRulesTimeZones(regra, manha);

            // Departamentos counts the rows of each count.
            Assert.Equal(2, provider.ContarUsuariosPorGrupo(grupo).Count);
            Assert.Single(provider.ContarTimeZonesPorGrupo(grupo));
            Assert.Equal(new long[] { 7101, 7102 }, provider.ObterUsersVinculados(grupo).Select(x => x.id).OrderBy(x => x));
            Assert.Equal("MANHA", provider.ObterTimeZonesPorGrupoVinculados(grupo).Single().name);
            // Ids passed to ObterUsersDisponivel are left out of the returned list.
            Assert.DoesNotContain(provider.ObterUsersDisponivel(new[] { 7101L, 7102L }.ToList()), x => x.id == 7101);

            // CriarDepartamento's edit: unlink a user and the schedule, rename.
            provider.DeletarUserGroup(grupo, 7102);
            // The schedule is unlinked through the group's access rule, looked up again by group
            // id, together with the zone id.
            provider.DeletarAccessRulesTimeZonesPorAcessRulesETimezone(provider.ObterAccessRulesPorGroupId(grupo).id, manha);
            provider.AlterarGrupo(grupo, "LIMPEZA NOITE");
            Assert.Equal("DANIEL", provider.ObterUsersVinculados(grupo).Single().name);
            Assert.Empty(provider.ObterTimeZonesPorGrupoVinculados(grupo));
            // The rename is checked through the full group list.
            Assert.Equal("LIMPEZA NOITE", provider.ObterGroups().groups.Single(x => x.id == grupo).name);

            provider.DeletarGroup(grupo);
            Assert.DoesNotContain(provider.ObterGroups().groups, x => x.id == grupo);
            provider.DeletarPessoa(7101);
            provider.DeletarPessoa(7102);
        }
    }
}
