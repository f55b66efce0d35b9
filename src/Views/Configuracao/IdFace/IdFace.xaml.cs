/*
 * A window for testing a networked device by posting JSON over HTTP or HTTPS through
 * IdFaceProvider and appending each response, or each caught exception message, to the txtOut log.
 * The connect handler builds the base URL and logs in, storing a session string. Most device
 * actions first pass ValidarConexao, which checks for that session, then call an endpoint under
 * the base URL with it. The actions read system information, reboot, set the clock, read, create,
 * modify or delete one user by ID, and list users, cards or access logs, either raw or summarised.
 * Because urlDevice and session are only set by connecting, that step has to come first.
 */
using BRAVITRA.Entities.DTO;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.Provider;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;

namespace BRAVITRA.Views.Configuracao.IdFace
{
    /// <summary>
    /// Interaction logic for IdFace.xaml
    /// </summary>
    public partial class IdFace : MetroWindow
    {
        private string urlDevice;
        /// <summary>
        /// Token taken from the login response and passed with every later request; it stays null
        /// until a login response contains "session". A failed reconnect leaves the earlier value
        /// in place even though urlDevice already holds the new address.
        /// </summary>
        private string session;

        /// <summary>
        /// One provider, built from SessionContext.IdFaceSession, is shared by all handlers.
        /// </summary>
        private readonly IdFaceProvider _faceProvider = null;

        public IdFace()
        {
            InitializeComponent();

            this._faceProvider = new IdFaceProvider(SessionContext.IdFaceSession);
        }

        private void btnConectar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The trimmed host is written back so the text box matches the URL that is built.
                txtIP.Text = txtIP.Text.Trim();
                if (chkSSL.IsChecked == true)
                {
                    urlDevice = "https://" + txtIP.Text;
                    if (long.Parse(nmPort.Text) != 443)
                        urlDevice += ":" + long.Parse(nmPort.Text);
                }
                else
                {
                    urlDevice = "http://" + txtIP.Text;
                    if (long.Parse(nmPort.Text) != 80)
                        urlDevice += ":" + long.Parse(nmPort.Text);
                }
                urlDevice += "/";
                // Assigning rather than appending starts a fresh log on each connect.
                txtOut.Text = "Device: " + urlDevice;
                // The anonymous object serialises to {"login":...,"password":...} with both values
                // JSON-escaped.
                string response = _faceProvider.Send($"{urlDevice}login", JsonConvert.SerializeObject(new { login = txtUser.Text, password = txtPassword.Password }));
                AddLog(response);
                if (response.Contains("session"))
                {
                    // Splitting on double quotes takes the fourth piece as the token. For
                    // {"session":"xyz"} the pieces are {, session, :, xyz, }, so index 3 is xyz.
                    // This depends on session being the first key; a shorter response throws
                    // IndexOutOfRangeException, which is logged.
                    session = response.Split('"')[3];
                    AddLog("OK!");
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        /// <summary>
        /// Each entry goes on a new line, so txtOut accumulates a running log until btnlimpar_Click
        /// clears it.
        /// </summary>
        private void AddLog(string response)
        {
            txtOut.Text += "\r\n" + response;
        }

        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidarConexao())
                {
                    return;
                }

                string response = _faceProvider.Send($"{urlDevice}system_information", null, this.session);
                AddLog(response);
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnReiniciar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidarConexao())
                {
                    return;
                }

                // The reboot request is sent only when the user answers Yes.
                if (ValidarResete() == MessageBoxResult.Yes)
                {
                    string response = _faceProvider.Send($"{urlDevice}reboot", null, this.session);
                    AddLog(response);
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        public MessageBoxResult ValidarResete()
        {
            return MessageBox.Show("Atenção: Essa ação irá Reiniciar o IdFace. Deseja continuar?",
                                  "Confirmação",
                                  MessageBoxButton.YesNo,
                                  MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// The check is purely local: a non-empty session passes even if the device has since
        /// dropped it, in which case the device's own reply is logged.
        /// </summary>
        private bool ValidarConexao()
        {
            if (string.IsNullOrEmpty(session))
            {
                MessageBox.Show("Primeiro conecte-se.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        private void btnAjustarDataHora(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidarConexao())
                {
                    return;
                }

                DateTime outData;
                // The pattern expects the exact layout btnAgora_Click writes, including the spaces
                // around the colon between date and time. Parsing with the invariant culture keeps
                // the result independent of the machine's regional settings.
                if (DateTime.TryParseExact(maskedTextBox.Text, "dd/MM/yyyy : HH:mm:ss", CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out outData))
                {
                    // The device receives each component as a separate integer field rather than
                    // as a formatted timestamp.
                    string request = JsonConvert.SerializeObject(new
                    {
                        day = outData.Day,
                        month = outData.Month,
                        year = outData.Year,
                        hour = outData.Hour,
                        minute = outData.Minute,
                        second = outData.Second
                    });
                    AddLog(_faceProvider.Send($"{urlDevice}set_system_time", request, this.session));
                }
                else
                {
                    AddLog("Formato de data/hora inválido.");
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnAgora_Click(object sender, RoutedEventArgs e)
        {
            // Fills the box in the same layout that btnAjustarDataHora parses, so the current time
            // can be sent unedited.
            maskedTextBox.Text = DateTime.Now.ToString("dd/MM/yyyy : HH:mm:ss");
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Only shows the "connect first" warning when there is no session; nothing is sent to
            // the device.
            ValidarConexao();
        }

        private void btnler_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // Parsing to long means only a number reaches the JSON below; non-numeric text
                // throws FormatException, which is logged.
                long userID = long.Parse(txtUserID.Text);
                // The doubled braces are literal braces in the interpolated string; ID 7 gives
                // {"object":"users","where":{"users":{"id":[7]}}}.
                string request = $"{{\"object\":\"users\",\"where\":{{\"users\":{{\"id\":[{userID}]}}}}}}";
                ResultList resultado = _faceProvider.Send<ResultList>($"{urlDevice}load_objects", request, this.session);

                // Exactly one match fills the name and registration boxes; zero matches, or any
                // other count, is reported as not found and leaves the boxes unchanged.
                if (resultado.users.Length == 1)
                {
                    txtUserName.Text = resultado.users[0].name;
                    txtUserRegistration.Text = resultado.users[0].registration;
                    AddLog($"Pessoa lida com sucesso.");
                }
                else
                {
                    AddLog($"Pessoa não existe.");
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        public MessageBoxResult ValidarExclusao()
        {
            return MessageBox.Show("Atenção essa ação é somente para fins de testes, " +
                                                    "cuidado ao remover o registro, em caso de remoção incorreta, favor verificar a base de dados. " +
                                                    "Não inserir dados no banco enquanto estiver testando. Deseja continuar?",
                                                    "Atenção",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Exclamation);
        }
        private void btnExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                if (ValidarExclusao() == MessageBoxResult.Yes)
                {
                    // Uses the same ID filter as the read, so the delete targets the user that
                    // btnler_Click would load.
                    long userID = long.Parse(txtUserID.Text);
                    string request = $"{{\"object\":\"users\",\"where\":{{\"users\":{{\"id\":[{userID}]}}}}}}";
                    AddLog(_faceProvider.Send($"{urlDevice}destroy_objects", request, this.session));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        public MessageBoxResult ValidarInsercao()
        {
            return MessageBox.Show("Atenção essa ação é somente para fins de testes, " +
                                                    "não esqueça de excluir o registro do Id Face após os testes, pois poderá resultar em conflito com a base de dados. " +
                                                    "Não inserir dados no banco enquanto estiver testando. Deseja Continuar?",
                                                    "Atenção",
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Exclamation);
        }
        private void btnIncluir_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                if (ValidarInsercao() == MessageBoxResult.Yes)
                {
                    // An empty ID omits the "id" field entirely, leaving the device to choose one.
                    // The name and registration are sent as JSON strings, with quotes and
                    // backslashes escaped.
                    string request = "{\"object\" : \"users\"," +
                    "\"values\" : [{" +
                        (txtUserID.Text == "" ? "" : "\"id\" :" + txtUserID.Text + ",") +
                        "\"name\" :" + JsonConvert.ToString(txtUserName.Text) + "," +
                        "\"registration\" : " + JsonConvert.ToString(txtUserRegistration.Text) +
                    "}]}";
                    // The device's reply is logged unparsed, so any ID it assigns appears only in
                    // the log text.
                    AddLog(_faceProvider.Send($"{urlDevice}create_objects", request, this.session));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // Modification shares the insertion warning prompt and proceeds only on Yes.
                if (ValidarInsercao() == MessageBoxResult.Yes)
                {
                    long userID = long.Parse(txtUserID.Text);

                    // Unlike creation, values is a single object rather than an array, and the
                    // where clause picks the user; ID 7 gives "where":{"users":{"id":[7]}}. The
                    // name and registration are JSON-escaped.
                    string request = "{\"object\" : \"users\"," +
                                      "\"where\":{\"users\":{\"id\":[" + userID + "]}}," +
                                        "\"values\" : {" +
                                            "\"name\" :" + JsonConvert.ToString(txtUserName.Text) + "," +
                                            "\"registration\" : " + JsonConvert.ToString(txtUserRegistration.Text) +
                                        "}}";
                    AddLog(_faceProvider.Send($"{urlDevice}modify_objects", request, this.session));
                }
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnListarTodos_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // The full unfiltered user list is logged as the raw JSON response.
                AddLog(_faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"users\"}", this.session));
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnBiometria_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnCartoes_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // Same as the user listing, but for cards.
                AddLog(_faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"cards\"}", this.session));
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnListarProcessados_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // The raw response is deserialised here with DataContractJsonSerializer, whereas
                // other handlers use the provider's generic Send overload.
                string response = _faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"users\"}", this.session);
                var serializer = new DataContractJsonSerializer(typeof(ResultList));
                MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(response));
                ResultList resultado = serializer.ReadObject(ms) as ResultList;

                StringBuilder builder = new StringBuilder();
                // One line per user, e.g. "7: name - registration". An empty array logs an empty
                // string; a null array throws NullReferenceException, which is logged.
                for (int i = 0; i < resultado.users.Length; i++)
                {
                    builder.AppendFormat("{0}: {1} - {2}\r\n", resultado.users[i].id, resultado.users[i].name, resultado.users[i].registration);
                }
                AddLog(builder.ToString());
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnLogsAcesso_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // Raw dump of every stored access log.
                AddLog(_faceProvider.Send($"{urlDevice}load_objects", "{\"object\":\"access_logs\"}", this.session));
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnLogsAcessoProcessado_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarConexao())
            {
                return;
            }
            try
            {
                // Each entry is summarised as "id: User user_id - EventType", one per line.
                ResultList resultado = _faceProvider.Send<ResultList>($"{urlDevice}load_objects", "{\"object\":\"access_logs\"}", this.session);

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < resultado.access_logs.Length; i++)
                {
                    builder.AppendFormat("{0}: User {1} - {2}\r\n", resultado.access_logs[i].id, resultado.access_logs[i].user_id, resultado.access_logs[i].EventType);
                }
                AddLog(builder.ToString());
            }
            catch (Exception ex)
            {
                AddLog(ex.Message);
            }
        }

        private void btnlimpar_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the log text; the session and base URL are kept, so device actions still
            // work without reconnecting.
            txtOut.Text = string.Empty;
        }
    }
}
