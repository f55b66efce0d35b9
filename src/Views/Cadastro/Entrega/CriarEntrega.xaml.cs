/*
 * Window for registering a new delivery or editing an existing one; in edit mode it reloads the
 * stored record by Id and fills the form from it. The constructor fills the company and operator
 * combos before any field is set, because filling the form looks up operators by index in that
 * list. On save, the form is validated and copied into the entity, and the flow depends on whether
 * the delivery is new and whether the resident has received it. When a connection is found, an
 * HTML email may go to the linked person through the session's SMTP settings before the record is
 * saved or edited. A successful save raises OnEntregaSalvo and closes the window.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using BRAVITRA.Services.Cadastro.Entrega;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Views.Cadastro.Veiculo.Motorista;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Entrega
{
    using Pessoa = BRAVITRA.Entities.Pessoa;

    public partial class CriarEntrega : Window
    {
        /// <summary>
        /// Raised only after a delivery was saved or edited and the success message was dismissed,
        /// just before the window closes; early returns and caught errors never raise it.
        /// </summary>
        public event Action OnEntregaSalvo;
        /// <summary>
        /// Person linked to the delivery, taken from the loaded entity in edit mode or from the
        /// PessoaWindow dialog; save refuses to run while it is null.
        /// </summary>
        private Pessoa _pessoa;
        /// <summary>
        /// Entity the form writes into: the copy reloaded from the database in edit mode, otherwise
        /// a fresh instance.
        /// </summary>
        private Entities.Entrega _entrega;
        /// <summary>
        /// Sorted operator list shared as ItemsSource by both operator combos, so an index found in
        /// it selects the same entry in either combo.
        /// </summary>
        public List<Operador> Operadores { get; set; }

        /// <summary>
        /// True when the window was opened with an existing delivery; it selects Editar over Salvar
        /// and skips the duplicate-code check.
        /// </summary>
        private bool _isUpdate;

        /// <summary>
        /// Passing null opens a blank form; otherwise only the Id of the given delivery is used,
        /// the stored record is read again, and a missing record throws out of the constructor.
        /// </summary>
        public CriarEntrega(Entities.Entrega entrega = null)
        {
            InitializeComponent();
            PreencherComboEmpresa();
            // Must run before PreencherCampos, which reads Operadores to choose combo indexes.
            CarregarOperadores();

            if (entrega != null)
            {
                using (var session = Config.OpenSession())
                {
                    var service = new EntregaService(session);

                    var entregaExistente = service.GetById(entrega.Id);

                    _entrega = entregaExistente ?? throw new Exception("Entrega não encontrada na base de dados.");

                    _isUpdate = true;
                    // The stored code is kept; generating a code is only offered for new
                    // deliveries.
                    btnGerarCodigo.IsEnabled = false;
                    // Runs while the session is still open, so data the loaded entity reads on
                    // access, such as its Pessoa, is fetched before the session is disposed.
                    PreencherCampos();
                }
            }
            else
            {
                _entrega = new Entities.Entrega();
                _isUpdate = false;
            }
        }

        private void PreencherCampos()
        {
            txtCodigo.Text = _entrega.Codigo;

            if (_entrega.Pessoa != null)
            {
                _pessoa = _entrega.Pessoa;
                txtResponsavel.Text = _pessoa.Nome;
            }

            // Empresa is stored as the display text shown in the combo, so selection works by
            // string equality with the entries built in PreencherComboEmpresa.
            cmEmpresa.SelectedItem = _entrega.Empresa;

            txtDescricao.Text = _entrega.Descricao;

            // Preencher o responsável (Operador)
            int index = Operadores.FindIndex(o => o.Nome == _entrega.Responsavel);
            // Matching is by name and takes the first operator with that name; a name not in the
            // list, including ADMINISTRADOR and OPERADOR, which are filtered out, leaves the combo
            // unselected.
            if (index != -1)
            {
                cbResponsavel.SelectedIndex = index;
            }

            // Preencher o "Confirmado por" (se existir)
            if (!string.IsNullOrEmpty(_entrega.ConfirmadoPor))
            {
                int confirmadoIndex = Operadores.FindIndex(o => o.Nome == _entrega.ConfirmadoPor);
                if (confirmadoIndex != -1)
                {
                    cbConfirmadoPor.SelectedIndex = confirmadoIndex;
                }
            }

            // Runs after the combos are set, so the stored flag overrides the tick that
            // cbConfirmadoPor_SelectionChanged makes when a confirmer is selected above.
            chkSimNao.IsChecked = _entrega.MoradorRecebeu;
        }

        /// <summary>
        /// Reads all operators in one session, sorts them by name, and drops the first entry named
        /// exactly ADMINISTRADOR and the first named OPERADOR; when a name is absent, Find yields
        /// nothing and Remove leaves the list unchanged. Errors are shown and leave Operadores
        /// unset.
        /// </summary>
        private void CarregarOperadores()
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    var service = new OperadorService(session);

                    var operadores = service.ObterTodos().OrderBy(x => x.Nome).ToList();

                    var adm = operadores.Find(user => user.Nome == "ADMINISTRADOR");
                    operadores.Remove(adm);

                    var oper = operadores.Find(user => user.Nome == "OPERADOR");
                    operadores.Remove(oper);

                    Operadores = operadores;

                    // The same list instance backs both combos.
                    cbResponsavel.ItemsSource = Operadores;
                    cbConfirmadoPor.ItemsSource = Operadores;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The generated code is checked against stored deliveries only when a new delivery is
        /// saved.
        /// </summary>
        private void btnGerarCodigo_Click(object sender, RoutedEventArgs e)
        {
            txtCodigo.Text = GenerateUniqueRandomNumber(6);
        }

        /// <summary>
        /// Builds a string of length distinct digits by drawing from 0 to 9 without replacement;
        /// for 6 it might draw 3 from the ten digits, then 7 from the remaining nine, and so on,
        /// giving for example "371045". A leading zero can occur, a length above 10 throws because
        /// there are only ten digits, and 0 or a negative length returns an empty string.
        /// </summary>
        private string GenerateUniqueRandomNumber(int length)
        {
            if (length > 10)
            {
                throw new ArgumentException("Length must be less than or equal to 10 for unique digits.");
            }

            Random random = new Random();
            List<int> digits = Enumerable.Range(0, 10).ToList();
            List<int> selectedDigits = new List<int>();

            while (selectedDigits.Count < length)
            {
                // Index into the remaining digits; removing the drawn digit below keeps every
                // digit in the result distinct.
                int index = random.Next(digits.Count);
                selectedDigits.Add(digits[index]);
                digits.RemoveAt(index);
            }

            return string.Join("", selectedDigits);
        }

        /// <summary>
        /// Validates the form, copies it into _entrega, and derives the received flag and date,
        /// then takes one of three flows: edit, new and already received, or new and awaiting
        /// pickup. In each flow the email is attempted before the database write, and when no
        /// connection is found the user decides whether to save without notifying.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder item is swapped for an empty string, which the combo may turn into no
            // selection; the validation below rejects each form.
            if (cmEmpresa.SelectedItem?.ToString() == "SELECIONE")
            {
                cmEmpresa.SelectedItem = "";
            }

            try
            {
                // Paired with ChangeIsEnabled(false) in finally, which runs on every exit,
                // including the validation returns.
                this.ChangeIsEnabled();

                // Checked before the form fields, so without an SMTP host nothing can be saved,
                // even when no email would be sent.
                if (string.IsNullOrEmpty(SessionContext.Smtp?.Host))
                {
                    MessageBox.Show("Atenção SMTP não configurado, configure.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (string.IsNullOrEmpty(txtCodigo.Text))
                {
                    MessageBox.Show("Código do produto deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (_pessoa == null)
                {
                    MessageBox.Show("Pessoa deve ser preenchida.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(cmEmpresa.SelectedItem?.ToString()) || cmEmpresa.SelectedItem.ToString() == "SELECIONE")
                {
                    MessageBox.Show("Empresa deve ser preenchida.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (cbResponsavel.SelectedItem == null)
                {
                    MessageBox.Show("Responsável pelo recebimento ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Fields are copied before the duplicate check and the connection prompt, so a
                // rejected save leaves these values on the in-memory entity; the next click copies
                // them again.
                _entrega.Codigo = txtCodigo.Text;
                _entrega.Descricao = txtDescricao.Text;
                _entrega.Empresa = cmEmpresa.SelectedItem.ToString();
                _entrega.MoradorRecebeu = chkSimNao.IsChecked.GetValueOrDefault();
                _entrega.Pessoa = _pessoa;

                if (cbResponsavel.SelectedItem is Operador responsavel)
                {
                    _entrega.Responsavel = responsavel.Nome;
                }

                // Choosing a confirmer forces MoradorRecebeu to true whatever the checkbox says;
                // with no confirmer selected, ConfirmadoPor keeps its earlier value.
                if (cbConfirmadoPor.SelectedItem != null)
                {
                    if (cbConfirmadoPor.SelectedItem is Operador confirmadoPor)
                    {
                        _entrega.ConfirmadoPor = confirmadoPor.Nome;
                        _entrega.MoradorRecebeu = true;
                    }
                }

                // DataEntrega is stamped the first time the delivery is collected and kept on
                // later saves; unchecking clears it.
                if (_entrega.MoradorRecebeu)
                {
                    // Set before the email is built, because the receipt message prints this date.
                    _entrega.DataEntrega = _entrega.DataEntrega ?? DateTime.Now;
                }
                else
                {
                    _entrega.DataEntrega = null;
                }

                using (var session = Config.OpenSession())
                {
                    var service = new EntregaService(session);
                    // Looked up in both modes, but only consulted when a new delivery is saved.
                    var entregaComCodigo = service.ObterPorCodigoEntrega(txtCodigo.Text);

                    if (_isUpdate)
                    {
                        _entrega.DataAtualizacao = DateTime.Now;

                        if (_entrega.MoradorRecebeu)
                        {
                            // The receipt email goes out on every edit save while MoradorRecebeu
                            // is true, not only when it first becomes true; a failed send is
                            // reported inside EnviarEmailRecebimento and the edit still runs.
                            if (PossuiConexaoInternet())
                            {
                                EnviarEmailRecebimento(_entrega, SessionContext.NomeCliente, SessionContext.EmailCliente, SessionContext.TelefoneCliente, SessionContext.Smtp);
                                service.Editar(_entrega, _entrega.Id);
                            }
                            else
                            {
                                // Answering No saves nothing and leaves the window open.
                                var result = MessageBox.Show("Não há conexão com a internet para informar a pessoa que ela tem entrega recebida. Deseja continuar?", "Sem Conexão", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (result == MessageBoxResult.Yes)
                                {
                                    service.Editar(_entrega, _entrega.Id);
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            service.Editar(_entrega, _entrega.Id);
                        }
                    }
                    else
                    {
                        // Returns before DataCadastro is stamped, so a rejected code leaves the
                        // creation date unset.
                        if (entregaComCodigo != null)
                        {
                            MessageBox.Show("Código de entrega já existe na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // Stamped before EnviarEmailCriacao, whose message prints this date.
                        _entrega.DataCadastro = DateTime.Now;

                        if (_entrega.MoradorRecebeu)
                        {
                            if (PossuiConexaoInternet())
                            {
                                EnviarEmailRecebimento(_entrega, SessionContext.NomeCliente, SessionContext.EmailCliente, SessionContext.TelefoneCliente, SessionContext.Smtp);
                                service.Salvar(_entrega);
                            }
                            else
                            {
                                var result = MessageBox.Show("Não há conexão com a internet para informar a pessoa que ela tem entrega recebida. Deseja continuar?", "Sem Conexão", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (result == MessageBoxResult.Yes)
                                {
                                    service.Salvar(_entrega);
                                }
                                else
                                {
                                    return;
                                }
                            }

                        }
                        else
                        {
                            // A new delivery not yet collected: the person is told that it awaits
                            // pickup.
                            if (PossuiConexaoInternet())
                            {
                                EnviarEmailCriacao(_entrega, SessionContext.NomeCliente, SessionContext.EmailCliente, SessionContext.TelefoneCliente, SessionContext.Smtp);
                                service.Salvar(_entrega);
                            }
                            else
                            {
                                var result = MessageBox.Show("Não há conexão com a internet para informar a pessoa que ela tem entrega para retirar. Deseja continuar?", "Sem Conexão", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                                if (result == MessageBoxResult.Yes)
                                {
                                    service.Salvar(_entrega);
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                    }

                    MessageBox.Show(_isUpdate ? "Entrega atualizada com sucesso." : "Entrega salva com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                    // Raised before Close; every path that returned early above skips it.
                    OnEntregaSalvo?.Invoke();

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup, save or edit end up here and leave the window open for
                // another attempt.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        /// <summary>
        /// Opens the person picker modally and takes its choice only when it returns true; the name
        /// is shown in txtResponsavel, and the entity is kept in _pessoa for save.
        /// </summary>
        private void btnListarPessoa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var pessoaWindow = new PessoaWindow();

                if (pessoaWindow.ShowDialog() == true)
                {
                    txtResponsavel.Text = pessoaWindow.pessoaSelecionada.Nome;
                    _pessoa = pessoaWindow.pessoaSelecionada;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fills the company combo with the display text of each EntregaEmpresas member, in the
        /// order Enum.GetValues returns them, and selects the first entry. Save treats the text
        /// SELECIONE as no choice and stores the chosen text, not the enum value.
        /// </summary>
        private void PreencherComboEmpresa()
        {
            cmEmpresa.ItemsSource = Enum.GetValues(typeof(EntregaEmpresas))
                                         .Cast<Enum>()
                                         .Select(value => GetEnumDescription(value))
                                         .ToList();
            cmEmpresa.SelectedIndex = 0;
        }

        /// <summary>
        /// Reads the enum member's field through reflection and returns the text of its first
        /// DescriptionAttribute; a member without one returns its name, so a member Foo with no
        /// attribute yields "Foo".
        /// </summary>
        private string GetEnumDescription(Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());

            var attributes = field.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Treats the network as available when a read stream to a fixed URL opens; any exception
        /// yields false. The request runs on the calling thread, so the window waits for it.
        /// </summary>
        private bool PossuiConexaoInternet()
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead("http://www.google.com"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds and sends the receipt notice to the linked person's email; with no email on file
        /// it returns quietly. Send errors are shown in a message box rather than thrown, so the
        /// caller's save still runs. Host, port and credentials come from config, and the
        /// connection always uses SSL.
        /// </summary>
        private void EnviarEmailRecebimento(Entities.Entrega entrega, string nomeCliente, string emailCliente, string telefoneCliente, SMTP config)
        {
            try
            {
                string smtpHost = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPassword = config.Password;

                string destinatario = entrega.Pessoa?.Email;
                string nomePessoa = entrega.Pessoa?.Nome;

                if (string.IsNullOrEmpty(destinatario))
                {
                    return;
                }

                var mail = new MailMessage();
                mail.From = new MailAddress("naoresponda@empresa-exemplo.example");
                mail.To.Add(destinatario);
                mail.Subject = "Entrega concluída!";
                mail.IsBodyHtml = true;
                // A null DataEntrega or ConfirmadoPor renders as empty text in the message.
                mail.Body = $@"
                                <html>
                                <body>
                                    <p>Este é um email do: <strong>{nomeCliente}</strong></p>
                                    <p>Uma entrega em seu nome: <strong>{nomePessoa}</strong> foi concluída com sucesso</p>                                   
                                    <p>Com o seguinte código: <strong>{entrega.Codigo}</strong></p>
                                    <p>Na data: <strong>{entrega.DataEntrega:dd/MM/yyyy}</strong></p>
                                    <p>Confirmado por: <strong>{entrega.ConfirmadoPor}</strong></p>
                                    <p>Dúvidas? Favor entrar em contato:</p>
                                    <ul>
                                        <li>Email: <strong>{emailCliente}</strong></li>
                                        <li>Telefone: <strong>{telefoneCliente}</strong></li>
                                    </ul>
                                    <p>Se não foi você: <strong>{nomePessoa}</strong>, favor desconsiderar este e-mail.</p>
                                    <hr />
                                    <footer>
                                        <p style='font-size:10px;color:gray;'>Atenciosamente,<br/>
                                            <strong>Empresa Exemplo - Automatização de Portaria</strong><br/>
                                            <strong>Site:</strong> <a href='https://empresa-exemplo.example/'>www.empresa-exemplo.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                using (var smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                    smtpClient.EnableSsl = true;
                    smtpClient.Send(mail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as EnviarEmailRecebimento with the pickup wording; the date shown is
        /// DataCadastro, which the new-delivery path stamps before calling this.
        /// </summary>
        private void EnviarEmailCriacao(Entities.Entrega entrega, string nomeCliente, string emailCliente, string telefoneCliente, SMTP config)
        {
            try
            {
                string smtpHost = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPassword = config.Password;

                string destinatario = entrega.Pessoa?.Email;
                string nomePessoa = entrega.Pessoa?.Nome;

                if (string.IsNullOrEmpty(destinatario))
                {
                    return;
                }

                var mail = new MailMessage();
                mail.From = new MailAddress("naoresponda@empresa-exemplo.example");
                mail.To.Add(destinatario);
                mail.Subject = "Chegou uma entrega para você!";
                mail.IsBodyHtml = true;
                mail.Body = $@"
                                <html>
                                <body>
                                    <p>Este é um email do: <strong>{nomeCliente}</strong></p>
                                    <p>Uma entrega aguarda a sua retirada: <strong>{nomePessoa}</strong></p>
                                    <p>Com o seguinte código: <strong>{entrega.Codigo}</strong></p>
                                    <p>Na data: <strong>{entrega.DataCadastro:dd/MM/yyyy}</strong></p>
                                    <p>Dúvidas? Favor entrar em contato:</p>
                                    <ul>
                                        <li>Email: <strong>{emailCliente}</strong></li>
                                        <li>Telefone: <strong>{telefoneCliente}</strong></li>
                                    </ul>
                                    <p>Se não foi você: <strong>{nomePessoa}</strong>, favor desconsiderar este e-mail.</p>
                                    <hr />
                                    <footer>
                                        <p style='font-size:10px;color:gray;'>Atenciosamente,<br/>
                                            <strong>Empresa Exemplo - Automatização de Portaria</strong><br/>
                                            <strong>Site:</strong> <a href='https://empresa-exemplo.example/'>www.empresa-exemplo.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                using (var smtpClient = new SmtpClient(smtpHost, smtpPort))
                {
                    smtpClient.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                    smtpClient.EnableSsl = true;
                    smtpClient.Send(mail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Selecting a confirmer ticks the received box; clearing the selection leaves the box as
        /// it is.
        /// </summary>
        private void cbConfirmadoPor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbConfirmadoPor.SelectedItem != null)
            {
                chkSimNao.IsChecked = true;
            }
        }
    }


}
