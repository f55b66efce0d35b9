/*
 * Drives the operator log-in window. The CPF box accepts only digits and shows them as
 * 000.000.000-00 as they are typed. The log-in button checks both fields, creates two built-in
 * operators when they are absent, looks up the typed CPF and verifies the password against the
 * stored hash and salt. On success it fills SessionContext in a fixed order (operator, client,
 * license status, SMTP settings, screen toggles), then opens MainWindow and closes itself. Each
 * loading step opens its own NHibernate session and reports its own errors by message box, so a
 * failed step does not stop the log-in.
 */
using BRAVITRA.Views.Configuracao.Login;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using BRAVITRA.Services.Cadastro.Cliente;
using BRAVITRA.Services.Configuracao;
using BRAVITRA.Services.Licenca;
using BRAVITRA.Views.Licenca;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRAVITRA
{
    public partial class Login : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Paste does not pass through PreviewTextInput, so the DataObject pasting handler is
        /// needed as well to keep non-digits out of the CPF box.
        /// </summary>
        public Login()
        {
            this.InitializeComponent();
            this.txtOperador.Focus();
            this.txtOperador.PreviewTextInput += new TextCompositionEventHandler(this.txtOperador_PreviewTextInput);
            this.txtOperador.TextChanged += new TextChangedEventHandler(this.txtOperador_TextChanged);
            DataObject.AddPastingHandler(this.txtOperador, new DataObjectPastingEventHandler(this.txtOperador_Pasting));

            // Shows the executing assembly version as formatted by Version.ToString.
            string version = ObterVersao();
            txtVersao.Text = "Versão: " + version;
        }

        private string ObterVersao()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Marks the event handled when the typed text has any non-digit, which drops that
        /// keystroke, so separators only ever come from FormatCpf.
        /// </summary>
        private void txtOperador_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !this.IsValidInput(e.Text);
        }

        /// <summary>
        /// Splitting on every non-digit and joining the pieces keeps only digits, e.g. "123.45"
        /// splits into "123" and "45" and joins to "12345".
        /// </summary>
        private string RemoveNonNumeric(string text)
        {
            return string.Join("", Regex.Split(text, @"\D"));
        }

        /// <summary>
        /// Assigning Text raises TextChanged again, but because separators are stripped before
        /// formatting, the second pass yields the same string. The caret is moved to the end
        /// because replacing Text would otherwise reset it.
        /// </summary>
        private void txtOperador_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            string digitos = this.RemoveNonNumeric(textBox.Text);
            textBox.Text = this.FormatCpf(digitos);
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// An empty string passes, since no character fails the check.
        /// </summary>
        private bool IsValidInput(string input)
        {
            foreach (char c in input)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Cuts to 11 digits and inserts separators from right to left, so earlier positions stay
        /// valid, e.g. "12345678901" becomes "123456789-01", then "123456.789-01", then
        /// "123.456.789-01". Short input only gets the separators it reaches: "12345" becomes
        /// "123.45".
        /// </summary>
        private string FormatCpf(string text)
        {
            if (text.Length > 11)
            {
                text = text.Substring(0, 11);
            }
            if (text.Length > 9)
            {
                text = text.Insert(9, "-");
            }
            if (text.Length > 6)
            {
                text = text.Insert(6, ".");
            }
            if (text.Length > 3)
            {
                text = text.Insert(3, ".");
            }
            return text;
        }

        /// <summary>
        /// A paste is cancelled when the clipboard has no text or the text has any non-digit, so
        /// pasting an already formatted "123.456.789-01" is refused.
        /// </summary>
        private void txtOperador_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string data = (string)e.DataObject.GetData(typeof(string));
                if (!this.IsValidInput(data))
                {
                    e.CancelCommand();
                    return;
                }
            }
            else
            {
                e.CancelCommand();
                return;
            }
        }

        /// <summary>
        /// The CPF lookup uses the box text as FormatCpf left it, which is the dotted and dashed
        /// form the built-in operators are stored with.
        /// </summary>
        private void Logar_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.txtOperador.Text))
            {
                MessageBox.Show("CPF deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            if (string.IsNullOrEmpty(this.txtSenha.Password))
            {
                MessageBox.Show("Senha deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            try
            {
                using (NHibernate.ISession session = Config.OpenSession())
                {
                    OperadorService operadorService = new OperadorService(session);

                    // Verifica se o operador administrador existe na base
                    var operadorAdministrador = operadorService.ObterOperador("999.999.999-99");
                    // Both built-in operators are looked up before the typed CPF, so every log-in
                    // attempt first recreates any of them that is missing.
                    var operadorNormal = operadorService.ObterOperador("888.888.888-88");

                    if (operadorAdministrador == null)
                    {
                        // The password is stored only as the hash and salt returned by
                        // PasswordHelper, and ConfirmaSenha gets the same hash.
                        var (passwordHash, salt) = PasswordHelper.CreatePasswordHash("<ADMIN_DEFAULT_PASSWORD>");

                        BRAVITRA.Entities.Operador operadorAdministrador2 = new BRAVITRA.Entities.Operador
                        {
                            Administrador = true,
                            AdministradorEspecial = true,
                            Ativo = true,
                            CPF = "999.999.999-99",
                            DataCadastro = DateTime.Now,
                            Nome = "ADMINISTRADOR",
                            Senha = passwordHash,
                            ConfirmaSenha = passwordHash,
                            Salt = salt,
                            Endereco = "Fornecedor Exemplo"
                        };

                        operadorService.Salvar(operadorAdministrador2);
                    }

                    if (operadorNormal == null)
                    {
                        var (passwordHash, salt) = PasswordHelper.CreatePasswordHash("<OPERATOR_DEFAULT_PASSWORD>");

                        // Unlike the first built-in operator, this one is an administrator without
                        // AdministradorEspecial.
                        BRAVITRA.Entities.Operador operador2 = new BRAVITRA.Entities.Operador
                        {
                            Administrador = true,
                            AdministradorEspecial = false,
                            Ativo = true,
                            CPF = "888.888.888-88",
                            DataCadastro = DateTime.Now,
                            Nome = "OPERADOR",
                            Senha = passwordHash,
                            ConfirmaSenha = passwordHash,
                            Salt = salt,
                            Endereco = "Fornecedor Exemplo"
                        };

                        operadorService.Salvar(operador2);
                    }

                    // The built-in operators are only created above; every log-in checks the typed CPF and password.
                    BRAVITRA.Entities.Operador operador = operadorService.ObterOperador(this.txtOperador.Text);

                    // A null result ends the attempt with a message, and the window stays open for
                    // another try.
                    if (operador == null)
                    {
                        MessageBox.Show("Operador não encontrado na base de dados, ou não está ativo.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    if (ValidarSenha(operador, this.txtSenha.Password))
                    {
                        // MainWindow is reached only when the password check passes, because the
                        // failure branch returns.
                        Logar(operador);
                    }
                    else
                    {
                        MessageBox.Show("Senha incorreta.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    // Logar has already returned here, but the license check it started may still
                    // be waiting for its result when MainWindow opens.
                    MainWindow mainWindow = new MainWindow();
                    mainWindow.Show();
                    base.Close();

                }
            }

            catch (Config.InfraestruturaException)
            {
                // Config's infrastructure exception is reported as a server connection failure.
                // Any other exception shows its own message, and the window stays open.
                MessageBox.Show("Não foi possível conectar ao sistema. Verifique o servidor.", "Erro de Conexão", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Verification is left to PasswordHelper, using the stored hash and salt of the operator
        /// that was found.
        /// </summary>
        private static bool ValidarSenha(BRAVITRA.Entities.Operador operador, string senha)
        {
            return PasswordHelper.VerifyPasswordHash(senha, operador.Senha, operador.Salt);
        }

        /// <summary>
        /// The order matters. LogarCliente sets SessionContext.ClienteId, which both the license
        /// check and the toggle load read afterwards.
        /// </summary>
        private void Logar(BRAVITRA.Entities.Operador operador)
        {
            SessionContext.SetLoggedInOperator(operador.Id, operador.CPF, operador.Administrador, operador.AdministradorEspecial, operador.Nome);
            this.LogarCliente();
            this.ValidarLicenca();
            this.LogarSMTP();
            this.LogarToogles();
        }

        /// <summary>
        /// Loads the screen toggle settings of the logged-in client into SessionContext. A missing
        /// client or missing settings only shows a warning, and SessionContext keeps no toggle for
        /// this log-in.
        /// </summary>
        private void LogarToogles()
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    // ClienteId is 0 when LogarCliente found no client or when that step failed
                    // before setting one.
                    if (SessionContext.ClienteId == 0)
                    {
                        MessageBox.Show($"Não existe configuração de telas para o cliente. Configure."
                                , "Atenção"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Exclamation
                            );
                        return;
                    }

                    var toogleService = new ToogleService(session);
                    var toogle = toogleService.ObterTooglePorCliente(SessionContext.ClienteId);

                    if (toogle == null)
                    {
                        MessageBox.Show($"Não existe configuração de telas para o cliente. Configure"
                                , "Atenção"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Exclamation
                            );
                        return;
                    }

                    SessionContext.SetToogle(toogle);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    // Closing in finally covers both early returns and exceptions, and the using
                    // block then disposes the session.
                    session.Close();
                }
            }
        }

        /// <summary>
        /// Being async void, this runs until its first await and then hands control back to Logar.
        /// The status is handled later on the UI thread, and its exceptions are caught here rather
        /// than reaching the caller.
        /// </summary>
        private async void ValidarLicenca()
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    var licencaService = new LicencaService(session);
                    string idMaquina = MachineIdProvider.ObterIdMaquina();
                    // The check receives the client id together with the hashed machine id from
                    // MachineIdProvider, and it returns a status plus the number of months overdue
                    // used in the messages.
                    var (status, mesesAtraso) = await licencaService.VerificarStatusLicencaHibrido(SessionContext.ClienteId, idMaquina);

                    // Statuses other than Bloqueada and Aviso let the program go on without any
                    // message.
                    switch (status)
                    {
                        case StatusLicenca.Bloqueada:
                            MessageBox.Show($"Sistema bloqueado! Licença vencida há {mesesAtraso} meses.\nEntre em contato com o suporte."
                                , "Licença Bloqueada"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Hand
                            );
                            // A blocked license ends the whole application, even if MainWindow has
                            // already opened.
                            Application.Current.Shutdown();
                            break;

                        case StatusLicenca.Aviso:
                            MessageBox.Show($"Atenção: Licença com {mesesAtraso} mês(es) de atraso.\nRegularize para evitar bloqueio."
                                , "Aviso de Licença"
                                , MessageBoxButton.OK
                                , MessageBoxImage.Exclamation
                            );
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao validar licença: {ex.Message}"
                        , "Erro"
                        , MessageBoxButton.OK
                        , MessageBoxImage.Hand
                    );
                // Any failure of the license check also shuts the application down.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Only the first SMTP record is used. With none, a warning is shown and the SMTP values in
        /// SessionContext are not set.
        /// </summary>
        private void LogarSMTP()
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    var smtpService = new SmtpService(session);
                    var smtps = smtpService.ObterTodos();

                    if (smtps == null || smtps.Count == 0)
                    {
                        MessageBox.Show($"Atenção SMTP não configurado, configure."
                            , $"Não Encontrado"
                            , MessageBoxButton.OK
                            , MessageBoxImage.Hand
                        );  
                    }
                    else
                    {
                        var smtp = smtps.FirstOrDefault();
                        SessionContext.SetSmtp(smtp.Host, smtp.Port, smtp.UserName, smtp.Password);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    session.Close();
                }
            }
        }

        /// <summary>
        /// Takes the first client returned by ClienteService as the logged-in client; with none, it
        /// stores id 0 and empty strings.
        /// </summary>
        private void LogarCliente()
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    var cliente = new ClienteService(session);
                    var clienteDto = cliente.ObterTodos().FirstOrDefault();

                    if (clienteDto == null)
                    {
                        SessionContext.SetLoggedInCliente(0, "", "", "");
                        return;
                    }

                    SessionContext.SetLoggedInCliente(clienteDto.Id, clienteDto.Nome, clienteDto.Telefone, clienteDto.Email);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    session.Close();
                }
            }
        }

        #region trata eventos clique botoes

        /// <summary>
        /// The buttons open their windows with Show rather than ShowDialog, so the log-in window
        /// stays usable while they are open.
        /// </summary>
        private void ValidaLicenca_Click(object sender, RoutedEventArgs e)
        {
            ValidaLicenca validaLicenca = new ValidaLicenca();
            validaLicenca.Show();
        }

        private void Configuracao_Click(object sender, RoutedEventArgs e)
        {
            LoginConfig loginConfig = new LoginConfig();
            loginConfig.Show();
        }

        private void Ativacao_Click(object sender, RoutedEventArgs e)
        {
            Ativacao ativacao = new Ativacao ();
            ativacao.Show();
        }

        #endregion
    }
}
