/*
 * Drives the operator management window: listing, CPF lookup, creation, editing, details and
 * deletion of operators. Each database action opens a short-lived NHibernate session, asks
 * OperadorService for data and binds the result to DataGridOperadores. The CPF box takes only
 * digits, typed or pasted, and reformats itself on every change into the 000.000.000-00 mask.
 * Creating, editing and deleting require SessionContext.OperadorAdm or OperadorAdmEspecial, and a
 * save in the CriarOperador window calls back to reload the grid.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Services.Administracao;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRAVITRA.Views.Administracao
{
    public partial class Operador : MetroWindow
    {
        private Entities.Operador _operador;

        /// <summary>
        /// Hooks three handlers onto txtOp: digit filtering before text enters, masking after each
        /// change, and paste validation.
        /// </summary>
        public Operador(Entities.Operador operador)
        {
            InitializeComponent();

            _operador = operador;

            txtOp.PreviewTextInput += txtCpf_PreviewTextInput;
            txtOp.TextChanged += txtCpf_TextChanged;
            DataObject.AddPastingHandler(txtOp, CpfBox_Pasting);
        }

        public Operador()
        {
        }

        private void btnListarOperadores_Click(object sender, RoutedEventArgs e)
        {
            ListarOperadores();
        }

        /// <summary>
        /// Clears the CPF box, loads all operators sorted by name and leaves out the entries named
        /// ADMINISTRADOR and OPERADOR. Returns false only when no operator remains; when an
        /// exception is shown, it returns true.
        /// </summary>
        private bool ListarOperadores()
        {
            try
            {
                // Clearing txtOp raises TextChanged, whose handler reformats empty text to empty
                // text.
                txtOp.Text = string.Empty;
                using (var session = Infraestructure.NHibernate.Config.OpenSession())
                {
                    // Paired with ChangeIsEnabled(false) in the finally block, which runs on every
                    // exit, including the early return.
                    this.ChangeIsEnabled(true);
                    var operadorService = new OperadorService(session);
                    var operadores = operadorService.ObterTodos()
                                                    .OrderBy(x => x.Nome)
                                                    .ToList();

                    // When no entry has that name, Find yields null and List.Remove(null) just
                    // returns false, so a missing entry does no harm.
                    var adminUser = operadores.Find(user => user.Nome == "ADMINISTRADOR");
                    operadores.Remove(adminUser);

                    var opUser = operadores.Find(user => user.Nome == "OPERADOR");
                    operadores.Remove(opUser);

                    if (operadores == null || operadores.Count == 0)
                    {
                        DataGridOperadores.ItemsSource = null;
                        MessageBox.Show("Não existem operadores cadastrados na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    DataGridOperadores.ItemsSource = operadores;
                    DataGridOperadores.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
            return true;
        }

        private void btnCriarOperador_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionContext.OperadorAdm && !SessionContext.OperadorAdmEspecial)
            {
                MessageBox.Show("Operador não possui permissão.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Keeps a single creation window: an open one is restored if minimized and brought to
            // the front instead of a second being opened.
            CriarOperador telaOperador = Application.Current.Windows.OfType<CriarOperador>().FirstOrDefault();
            if (telaOperador != null)
            {
                if (telaOperador.WindowState == WindowState.Minimized)
                {
                    telaOperador.WindowState = WindowState.Normal;
                }
                telaOperador.Activate();
                return;
            }

            CriarOperador operador = new CriarOperador(null);
            // A save in the new window reloads the grid through RefreshDataGrid.
            operador.OnOperadorSalvo += RefreshDataGrid;
            operador.Show();
        }

        private void btnListarOperador_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Infraestructure.NHibernate.Config.OpenSession())
                {
                    // The session is already open before the empty-text check; that early return
                    // still passes through finally.
                    this.ChangeIsEnabled(true);

                    // Checks only for emptiness, so a partial entry such as "123.4" goes to
                    // ObterPorCpf in its masked form.
                    if (string.IsNullOrEmpty(txtOp.Text))
                    {
                        MessageBox.Show("CPF deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var operadorService = new OperadorService(session);
                    var operador = operadorService.ObterPorCpf(txtOp.Text);

                    if (operador == null)
                    {
                        MessageBox.Show("Operador não encontrado na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        DataGridOperadores.ItemsSource = null;
                    }
                    else
                    {
                        // Wraps the single match in a list so the grid can bind it, then selects
                        // that row and scrolls to it.
                        var operadores = new List<Entities.Operador> { operador };
                        DataGridOperadores.ItemsSource = operadores;
                        DataGridOperadores.Items.Refresh();

                        if (DataGridOperadores.Items.Count > 0)
                        {
                            DataGridOperadores.SelectedItem = DataGridOperadores.Items[0];
                            DataGridOperadores.ScrollIntoView(DataGridOperadores.SelectedItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        private void btnLimparOperador_Click(object sender, RoutedEventArgs e)
        {
            DataGridOperadores.ItemsSource = null;
            txtOp.Text = string.Empty;
            DataGridOperadores.Items.Refresh();
        }

        /// <summary>
        /// Accepts a paste only if it is text made wholly of digits; anything else, including an
        /// already masked "123.456", is cancelled.
        /// </summary>
        private void CpfBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string pastedText = (string)e.DataObject.GetData(typeof(string));
                if (!IsValidInput(pastedText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// An empty string returns true. char.IsDigit accepts any Unicode decimal digit, not only 0
        /// to 9.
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

        private void txtCpf_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text before it reaches the box.
            e.Handled = !IsValidInput(e.Text);
        }

        /// <summary>
        /// Rewrites the text as bare digits and then the mask, and moves the caret to the end.
        /// Reformatting text that is already masked gives the same string, so the TextChanged
        /// raised by this assignment changes nothing more.
        /// </summary>
        private void txtCpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            string justNumbers = RemoveNonNumeric(textBox.Text);

            textBox.Text = FormatCpf(justNumbers);
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// Caps the input at 11 digits, then inserts separators from right to left so the earlier
        /// positions stay valid: "12345678901" becomes "123456789-01", then "123456.789-01", then
        /// "123.456.789-01"; "1234" becomes "123.4".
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
        /// Splitting at each non-digit and joining the pieces keeps only the digits: "123.456-7"
        /// gives "1234567".
        /// </summary>
        private string RemoveNonNumeric(string text)
        {
            return string.Join("", Regex.Split(text, @"\D"));
        }

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionContext.OperadorAdm && !SessionContext.OperadorAdmEspecial)
            {
                MessageBox.Show("Operador não possui permissão.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Editing works on the grid's selected row. This handler does not check for an open
            // CriarOperador window, so every click opens another one.
            var operador = DataGridOperadores.SelectedItem as Entities.Operador;
            if (operador != null)
            {
                var op = new CriarOperador(operador);
                op.OnOperadorSalvo += RefreshDataGrid;
                op.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um operador para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void info_Click(object sender, RoutedEventArgs e)
        {
            // Details likewise need a selected row and have no permission check.
            var item = DataGridOperadores.SelectedItem as Entities.Operador;
            if (item != null)
            {
                var detalhes = new Detalhes(item);
                detalhes.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um operador para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Lets ListarOperadores serve as the OnOperadorSalvo callback, discarding its bool result.
        /// </summary>
        private void RefreshDataGrid() => ListarOperadores();

        private void delete_Click(object sender, RoutedEventArgs e)
        {
            if (!SessionContext.OperadorAdm && !SessionContext.OperadorAdmEspecial)
            {
                MessageBox.Show("Operador não possui permissão.", "Sem Permissão", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // This session serves only the removal; the reload afterwards opens its own.
                using (var session = Infraestructure.NHibernate.Config.OpenSession())
                {
                    // Deletes the row whose Excluir button was pressed; the confirmation shows its
                    // name.
                    if (((FrameworkElement)sender).DataContext is Entities.Operador item)
                    {
                        // Nothing is removed unless the user answers Yes.
                        if (ValidarRemocao(item) == MessageBoxResult.Yes)
                        {
                            var operadorService = new OperadorService(session);
                            // Remover deletes in its own transaction and throws if the id is gone;
                            // the catch below shows only the message text.
                            operadorService.Remover(item.Id);

                            MessageBox.Show($"Operador: {item.Nome} deletado da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                            // Reloads the full list, which also clears the CPF box.
                            btnListarOperadores_Click(sender, e);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione um Operador para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows a Yes/No warning naming the operator; delete_Click goes on only when Yes is
        /// returned.
        /// </summary>
        public MessageBoxResult ValidarRemocao(Entities.Operador item)
        {
            return MessageBox.Show("Atenção: Essa ação irá deletar " + item.Nome + " da base de dados. Deseja continuar?",
                                            "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
    }
}
