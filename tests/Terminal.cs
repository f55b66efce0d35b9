using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Infraestructure.Provider;
using BRAVITRA.Services;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace BRAVITRA.Tests
{
    /// <summary>
    /// The terminal stand-in that tests/run.sh starts, as an Equipamento's IP would name it.
    /// </summary>
    public static class Terminal
    {
        public const string Ip = "127.0.0.1:18081";
        public const string Usuario = "admin";
        public const string Senha = "admin";

        public static IdFaceProvider Logar() => new IdFaceProvider(Ip, Usuario, Senha);

        /// <summary>
        /// The terminal's record, saved as SistemaConfig saves one.
        /// </summary>
        public static Equipamento Salvar()
        {
            using (var session = Config.OpenSession())
            {
                var equipamento = new Equipamento { Descricao = "PORTARIA", IP = Ip, Porta = "80", Usuario = Usuario, Senha = Senha, Ativo = true, Facial = "iDFace" };
                new GestaoService<Equipamento>(session).Salvar(equipamento);
                return equipamento;
            }
        }

        /// <summary>
        /// Whether the terminal holds a photo for the user (read straight from it, since the
        /// provider's ObterImagem needs WPF).
        /// </summary>
        public static bool TemFoto(IdFaceProvider provider, long userId)
        {
            using (var http = new HttpClient())
            {
                return http.GetAsync($"http://{Ip}/user_get_image.fcgi?user_id={userId}&session={Sessao(provider)}").Result.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// The card numbers the terminal holds for the user (the provider's Cards reads no value).
        /// </summary>
        public static List<ulong> Cartoes(IdFaceProvider provider, long userId)
        {
            using (var http = new HttpClient())
            {
                var corpo = new StringContent("{\"object\":\"cards\",\"where\":{\"cards\":{\"user_id\":" + userId + "}}}", Encoding.UTF8, "application/json");
                var resposta = http.PostAsync($"http://{Ip}/load_objects.fcgi?session={Sessao(provider)}", corpo).Result.Content.ReadAsStringAsync().Result;
                return JObject.Parse(resposta)["cards"].Select(x => (ulong)x["value"]).ToList();
            }
        }

        /// <summary>
        /// The token the provider logged in with, for the calls the windows make through Send.
        /// </summary>
        public static string Sessao(IdFaceProvider provider) =>
            (string)typeof(IdFaceProvider).GetField("_session", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(provider);

        /// <summary>
        /// The smallest JPEG header the terminal takes as an image.
        /// </summary>
        public static readonly byte[] Foto = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0xFF, 0xD9 };
    }
}
