/*
 * Sends a license key with client and machine ids as a JSON POST to the given URL, then reads back
 * whether it is active and until when. Every failure comes back as null, whether a non-success
 * status, a network error or unreadable JSON. LicencaService treats that null as no online answer.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace BRAVITRA.Services.Licenca
{
    public class LicencaServiceOnline
    {
        private readonly HttpClient _http;

        public LicencaServiceOnline()
        {
            _http = new HttpClient();
        }

        public async Task<LicencaResponse> ValidarAsync(string apiUrl, long clienteId, string idMaquina, string chave)
        {
            try
            {
                var requestObj = new LicencaRequest { ClienteId = clienteId, IdMaquina = idMaquina, Chave = chave };
                var json = JsonConvert.SerializeObject(requestObj);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                var response = await _http.PostAsync(apiUrl, content);
                // Non-success statuses are not parsed at all, and the caller simply gets null.
                if (!response.IsSuccessStatusCode)
                    return null;

                var responseBody = await response.Content.ReadAsStringAsync();
                // Properties map by Newtonsoft's default name matching. Absent fields keep their
                // defaults, so a missing ValidoAte becomes DateTime.MinValue and a missing Ativa
                // becomes false.
                return JsonConvert.DeserializeObject<LicencaResponse>(responseBody);
            }
            catch
            {
                return null;
            }


        }

        public class LicencaRequest
        {
            public long ClienteId { get; set; }
            public string IdMaquina { get; set; }
            public string Chave { get; set; }
        }

        public class LicencaResponse
        {
            public bool Ativa { get; set; }
            public DateTime ValidoAte { get; set; }
        }
    }
}
