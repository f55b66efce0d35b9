/*
 * Provides the login window that guards the settings screen. The operator field accepts only
 * digits and reformats itself as a CPF while the user types. Logging in looks up the operator by
 * that text and verifies the password against the stored hash and salt. It then applies the same
 * permission rule as the settings menu. On success it records the operator in SessionContext,
 * opens Configuracoes and closes itself.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using NHibernate;
using System.Text.RegularExpressions;

namespace BRAVITRA.Views.Configuracao.Login
{
    public partial class LoginConfig : Window
    {
        public LoginConfig()
        {
            InitializeComponent();
            // Three handlers cooperate on the field: typed non-digits are discarded, every text
            // change is reformatted, and pastes containing any non-digit are refused.
            txtOperador.PreviewTextInput += txtOperador_PreviewTextInput;
            txtOperador.TextChanged += txtOperador_TextChanged;

            DataObject.AddPastingHandler(txtOperador, txtOperador_Pasting);
        }
        #region "events" 
        private void Logar_Click(object sender, RoutedEventArgs e)
        {
            using (var session = Config.OpenSession())
            {
                try
                {

                    var opService = new OperadorService(session);
                    // The lookup uses the text exactly as displayed, including the dots and dash
                    // that FormatCpf added.
                    Operador operador = opService.ObterOperador(txtOperador.Text, "");
                    if (PasswordHelper.VerifyPasswordHash(txtSenha.Password, operador.Senha, operador.Salt))

                    {
                        // This mirrors the check in Configuracoes' menu handler: a special admin,
                        // an admin, or the exact names "ADMINISTRADOR" or "OPERADOR" may proceed.
                        if (!operador.AdministradorEspecial && 
                            operador.Nome != "ADMINISTRADOR" &&
                            operador.Administrador == false &&
                            operador.Nome != "OPERADOR")
                        {
                            MessageBox.Show($"Operador não possui permissão para acessar esta tela.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // This must run before Configuracoes is shown, because that window's menu
                        // reads these SessionContext values on every click.
                        SessionContext.SetLoggedInOperator(operador.Id, operador.CPF, operador.Administrador, operador.AdministradorEspecial, operador.Nome);
                        var configuracoes = new Configuracoes();
                        configuracoes.Show();

                        // The login window closes only after the settings window has been shown.
                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show($"Senha incorreta.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception raised while looking up or verifying the operator ends up
                    // here. The login window stays open so the user can retry.
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Regex.Split breaks the text at every non-digit, and Join glues the pieces back together.
        /// For example, "123.456-7" splits into ["123","456","7"] and becomes "1234567".
        /// </summary>
        private string RemoveNonNumeric(string text)
        {
            return string.Join("", Regex.Split(text, @"\D"));
        }
        private void txtOperador_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so only digit keystrokes reach the
            // box.
            e.Handled = !IsValidInput(e.Text);
        }

        /// <summary>
        /// Returns false as soon as any character is not a digit. An empty string returns true.
        /// </summary>
        private bool IsValidInput(string input)
        {
            foreach (char c in input)
            {
                if (!char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Assigning Text below raises this event again. That re-entry is harmless, because
        /// reformatting the digits of already formatted text gives back the same string.
        /// </summary>
        private void txtOperador_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
                return;

            var inputNumbers = RemoveNonNumeric(textBox.Text);
            textBox.Text = FormatCpf(inputNumbers);
            // This puts the caret after the last character so typing continues at the end. An edit
            // made in the middle also leaves the caret at the end.
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// Text is cut to 11 digits, and the separators are inserted from right to left so the
        /// earlier positions stay valid. For example, "12345678901" becomes "123456789-01", then
        /// "123456.789-01", then "123.456.789-01".
        /// </summary>
        private string FormatCpf(string text)
        {
            if (text.Length > 11)
                text = text.Substring(0, 11);
            if (text.Length > 9)
                text = text.Insert(9, "-");
            if (text.Length > 6)
                text = text.Insert(6, ".");
            if (text.Length > 3)
                text = text.Insert(3, ".");

            return text;
        }

        /// <summary>
        /// Non-string data is always refused. A string is refused whole if it has any non-digit, so
        /// pasting "123.456.789-01" is rejected.
        /// </summary>
        private void txtOperador_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidInput(pastedText))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }
        #endregion
    }
}
