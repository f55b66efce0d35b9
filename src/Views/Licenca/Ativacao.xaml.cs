/*
 * Activates this machine's license online. The window shows the machine ID from MachineIdProvider
 * so the user can copy it for support. On activation it reads the API base URL from the embedded
 * licenca.json resource, posts the technician key, a fixed client ID and the machine ID, and
 * stores the returned key and expiry in the local database through NHibernate. The local record is
 * looked up and then saved by client ID and machine ID, in two separate sessions. The window
 * closes only after the save succeeds; a rejected request or any exception is shown in a message
 * box and leaves the window open.
 */
using BRAVITRA.Entities.Licenca;
using BRAVITRA.Infraestructure.NHibernate;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NHibernate.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Windows;

namespace BRAVITRA.Views.Licenca
{
    /// <summary>
    /// Interação lógica para Ativacao.xaml
    /// </summary>
    public partial class Ativacao : Window
    {
        public Ativacao()
        {
            this.InitializeComponent();
            // The ID is computed here only for display; the activation handler asks
            // MachineIdProvider again rather than reading this text box.
            txtMachineId.Text = MachineIdProvider.ObterIdMaquina();
        }

        private void BtnCopiarId_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtMachineId.Text);
            MessageBox.Show("ID da máquina copiado! Envie ao suporte via WhatsApp.", "Copiado", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private async void BtnAtivar_Click(object sender, RoutedEventArgs e)
        {
            // Surrounding spaces are removed before sending, and a blank key stops here, before
            // any network call.
            string chaveTecnico = txtChaveTecnico.Text.Trim();
            if (string.IsNullOrWhiteSpace(chaveTecnico))
            {
                MessageBox.Show("Informe a chave do técnico.");
                return;
            }

            string idMaquina = MachineIdProvider.ObterIdMaquina();

            // Every activation is sent and stored under client ID 1, so the local lookup below
            // always targets that client's row for this machine.
            long clienteId = 1;

            try
            {
                using (var client = new HttpClient())
                {
                    // Ler URL da API a partir do licenca.json
                    var assembly = Assembly.GetExecutingAssembly();
                    // The resource name includes the namespace; if no resource has this name the
                    // stream is null, StreamReader throws, and the catch below reports it.
                    using (Stream stream = assembly.GetManifestResourceStream("BRAVITRA.licenca.json"))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string json = reader.ReadToEnd();
                        var jsonObj = JObject.Parse(json);
                        string apiUrl = jsonObj["Api"].ToString();

                        client.BaseAddress = new Uri(apiUrl);

                        var content = new StringContent(
                            JsonConvert.SerializeObject(new
                            {
                                ChaveTecnico = chaveTecnico,
                                ClienteId = clienteId,
                                IdMaquina = idMaquina
                            }),
                            Encoding.UTF8,
                            "application/json"
                        );

                        // The leading slash makes the path resolve from the host root, so any path
                        // segment in the configured Api URL is not part of the request address.
                        var response = await client.PostAsync("/licenca/gerar-cliente", content);

                        if (!response.IsSuccessStatusCode)
                        {
                            // The server's response body is shown as the error text, and nothing
                            // is saved locally.
                            MessageBox.Show("Erro ao gerar licença: " + await response.Content.ReadAsStringAsync());
                            return;
                        }

                        var json1 = await response.Content.ReadAsStringAsync();
                        var licencaGerada = JsonConvert.DeserializeObject<LicencaClienteResponse>(json1);

                        // Salvar/atualizar licença local
                        var licencaLocal = ObterLicencaLocal(clienteId, idMaquina);
                        if (licencaLocal == null)
                            licencaLocal = new LicencaSistema { ClienteId = clienteId, IdMaquina = idMaquina };

                        licencaLocal.Chave = licencaGerada.Chave;
                        // Keeps the later of the server's expiry and the stored one, so a new
                        // activation never shortens an existing validity period.
                        licencaLocal.DataValidade = licencaGerada.ValidoAte > licencaLocal.DataValidade
                                                    ? licencaGerada.ValidoAte
                                                    : licencaLocal.DataValidade;
                        licencaLocal.Ativa = true;
                        // Records when the server last confirmed this license, in local time.
                        licencaLocal.UltimaValidacaoOnline = DateTime.Now;

                        SalvarLicencaLocal(licencaLocal);

                        MessageBox.Show($"Licença gerada com sucesso! Válida até {licencaLocal.DataValidade.ToShortDateString()}", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Reached only after the save completes; await resumes on the UI thread,
                        // so showing the dialog and closing the window here run on that thread.
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao conectar com a API: " + ex.Message);
            }
        }

        // ----------------------------
        // MÉTODOS AUXILIARES
        // ----------------------------
        private LicencaSistema ObterLicencaLocal(long clienteId, string idMaquina)
        {
            // The entity is returned after this session is disposed, so it is detached when
            // SalvarLicencaLocal later saves it in a new session.
            using (var session = Config.OpenSession())
                return session.Query<LicencaSistema>()
                              .FirstOrDefault(x => x.ClienteId == clienteId && x.IdMaquina == idMaquina);
        }

        private void SalvarLicencaLocal(LicencaSistema licenca)
        {
            using (var session = Config.OpenSession())
            using (var tx = session.BeginTransaction())
            {
                // SaveOrUpdate inserts the record created in BtnAtivar_Click or updates one loaded
                // earlier, depending on whether it already has an identifier; nothing is written
                // until Commit.
                session.SaveOrUpdate(licenca);
                tx.Commit();
            }
        }
    }
}
