/*
 * Manages LicencaSistema records: it validates and renews keys, regenerates a client's key, and
 * derives a status from how many whole months the validity date has passed.
 * VerificarStatusLicencaHibrido runs the local check first, then reads the API address from the
 * embedded licenca.json resource. It asks LicencaServiceOnline to validate the stored key, copies
 * the answer onto the local record and recomputes the status from it. Any failure on that online
 * path falls back to the local result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRAVITRA.Entities.Licenca;
using BRAVITRA.Enums;
using BRAVITRA.Interfaces.Licenca;
using static BRAVITRA.Services.Cadastro.Cliente.ClienteService;
using NHibernate;
using System.Data.Common;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;

namespace BRAVITRA.Services.Licenca
{
    public class LicencaService : GestaoService<LicencaSistema>, ILicenca
    {
        public LicencaService(ISession session)
            : base(session)
        {
        }

        /// <summary>
        /// Returns true only for an existing key whose validity has not yet passed. Each success
        /// pushes DataValidade to one month from now, so a key checked at least monthly keeps
        /// renewing, while an already expired key stays expired.
        /// </summary>
        public bool ValidarLicenca(string chave)
        {
            try
            {
                var licenca = _session.Query<LicencaSistema>()
                    .FirstOrDefault(l => l.Chave == chave);

                if (licenca == null)
                    return false;

                if (licenca.DataValidade >= DateTime.UtcNow)
                {
                    licenca.DataValidade = DateTime.UtcNow.AddMonths(1);
                    using (var transaction = _session.BeginTransaction())
                    {
                        _session.Update(licenca);
                        transaction.Commit();
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Query or commit failures surface wrapped, with the original kept as the inner
                // exception.
                throw new Exception("Erro ao validar licença", ex);
            }
        }


        public (StatusLicenca Status, int mesesAtraso) VerificarStatusLicenca(long clienteId, string idMaquina)
        {
            // Filtra pela clienteId E idMaquina corretos
            var licenca = _session.Query<LicencaSistema>()
                                 .Where(l => l.ClienteId == clienteId && l.IdMaquina == idMaquina)
                                 .OrderByDescending(l => l.DataValidade)
                                 .FirstOrDefault();

            // 999 marks the case of no license at all; VerificarStatusLicencaHibrido tests for it
            // to skip the online call.
            if (licenca == null)
                return (StatusLicenca.Bloqueada, 999);

            DateTime hoje = DateTime.UtcNow;
            DateTime dataValidade = licenca.DataValidade;

            if (dataValidade >= hoje)
                return (StatusLicenca.Ativa, 0);

            // Counts whole months past validity. For validity on the 20th and today on the 10th
            // three months later, this gives 3, then 2 after the day adjustment below, so the
            // status is Aviso.
            int diferencaMeses = ((hoje.Year - dataValidade.Year) * 12) + hoje.Month - dataValidade.Month;

            if (hoje.Day < dataValidade.Day)
                diferencaMeses--;

            // Three or more months late blocks and one or two warns; less than one whole month
            // late still counts as Ativa with zero delay.
            if (diferencaMeses >= 3)
                return (StatusLicenca.Bloqueada, diferencaMeses);
            else if (diferencaMeses >= 1)
                return (StatusLicenca.Aviso, diferencaMeses);
            
                return (StatusLicenca.Ativa, 0);
        }


        public List<LicencaSistema> ObterChavePorCliente(long clienteId)
        {
            // All of the client's keys across every machine, expired ones included.
            return _session.Query<LicencaSistema>()
                .Where(x => x.ClienteId == clienteId)
                .ToList();

        }

        public LicencaSistema ObterPorChave(string chave)
        {
            var licenca = _session.Query<LicencaSistema>()
                .FirstOrDefault(l => l.Chave == chave);


            return licenca;
        }

        public void AtualizarChaveLicenca(int clienteId)
        {

            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    // Takes one license of the client without regard to machine. An expired one is
                    // left unchanged, yet the commit still runs.
                    var licenca = _session.Query<LicencaSistema>()
                        .FirstOrDefault(l => l.ClienteId == clienteId);

                    if (licenca == null)
                        throw new Exception("Licença não encontrada para o cliente.");

                    if (licenca.DataValidade >= DateTime.UtcNow)
                    {

                        // The new key replaces the old one, so later ValidarLicenca or
                        // ObterPorChave calls with the old key find nothing.
                        licenca.Chave = LicencaGenerator.GerarChaveLicenca(clienteId);
                        licenca.DataValidade = DateTime.UtcNow.AddMonths(1);

                        _session.Update(licenca);
                    }
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back only while the transaction is still active; the error is then
                    // rethrown with the inner message added to its text.
                    if (transaction.IsActive)
                        transaction.Rollback();

                    throw new Exception("Erro ao atualizar a chave de licença: " + ex.Message, ex);
                }
            }
        }


        public LicencaSistema ObterLicenca(long clienteId, string idMaquina)
        {
            // Returns an unordered first match, unlike VerificarStatusLicenca, which picks the
            // latest DataValidade for the same client and machine.
            return _session.Query<LicencaSistema>()
                          .FirstOrDefault(x => x.ClienteId == clienteId && x.IdMaquina == idMaquina);
        }
        public async Task<(StatusLicenca Status, int MesesAtraso)> VerificarStatusLicencaHibrido(long clienteId, string idMaquina)
        {
            var (statusOffline, mesesAtraso) = VerificarStatusLicenca(clienteId, idMaquina);

            // Without any local license the method ends here and the API is never contacted.
            if (statusOffline == StatusLicenca.Bloqueada && mesesAtraso == 999)
                return (statusOffline, mesesAtraso);

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                // The resource name must match the embedded file exactly. A missing resource or a
                // missing ApiUrl key throws, which lands in the catch and yields the offline
                // result.
                var resourceStream = assembly.GetManifestResourceStream("BRAVITRA.licenca.json");
                if (resourceStream == null)
                    throw new Exception("Arquivo licenca.json não encontrado como recurso.");

                string json;
                using (var reader = new StreamReader(resourceStream))
                {
                    json = reader.ReadToEnd();
                }

                var config = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                string apiUrl = config["ApiUrl"];

                var licencaLocal = ObterLicenca(clienteId, idMaquina);
                if (licencaLocal == null)
                    return (StatusLicenca.Bloqueada, 999);

                string chave = licencaLocal.Chave;

                var serviceOnline = new LicencaServiceOnline();
                // A null reply skips the update and the offline status is returned.
                var respostaOnline = await serviceOnline.ValidarAsync(apiUrl, clienteId, idMaquina, chave);

                // Se mudou a data de validade na API, sobrescreve localmente
                if (respostaOnline != null)
                {
                   // The API's values win whenever they differ from the stored ones.
                   if (respostaOnline.ValidoAte != licencaLocal.DataValidade || respostaOnline.Ativa != licencaLocal.Ativa)
                    {
                        licencaLocal.DataValidade = respostaOnline.ValidoAte;
                        licencaLocal.Ativa = respostaOnline.Ativa;
                    
                    }
                    licencaLocal.UltimaValidacaoOnline = DateTime.Now;
                    _session.Update(licencaLocal);
                    // Flush pushes the update to the database at once, as no transaction wraps
                    // this method.
                    _session.Flush();

                    DateTime hoje = DateTime.UtcNow;
                    DateTime dataValidade = respostaOnline.ValidoAte;

                    // Uses the same month rule as VerificarStatusLicenca, but on the API's
                    // ValidoAte. Here there is no separate future-date check: a future date gives
                    // a zero or negative count and hence Ativa.
                    int diferencaMeses = ((hoje.Year - dataValidade.Year) * 12) + hoje.Month - dataValidade.Month;
                    if (hoje.Day < dataValidade.Day)
                        diferencaMeses--;

                    if (diferencaMeses >= 3)
                        return (StatusLicenca.Bloqueada, diferencaMeses);
                    else if (diferencaMeses >= 1)
                        return (StatusLicenca.Aviso, diferencaMeses);
                    else
                        return (StatusLicenca.Ativa, 0);
                }
            }
            catch
            {
                // Falha silenciosa
            }

            // Reached when the online reply is null or when any step of the online path threw.
            return (statusOffline, mesesAtraso);
        }


    }
}
