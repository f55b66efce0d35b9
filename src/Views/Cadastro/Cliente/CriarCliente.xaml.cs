/*
 * Form window that creates a new client or edits an existing one, chosen by whether the
 * constructor receives an entity. The constructor wires digit-only filtering on the document,
 * phone and CEP boxes before filling the fields, so loaded values pass through the filters too.
 * Saving checks required fields in a fixed order and copies the form into _cliente. Then, on a
 * fresh NHibernate session, ClienteService either edits by Id or creates the record. The client is
 * recorded in SessionContext and the window closes.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Cliente;
using NHibernate;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRAVITRA.Views.Cadastro.Cliente
{
    /// <summary>
    /// Interaction logic for CriarCliente.xaml
    /// </summary>
    public partial class CriarCliente : MetroWindow
    {
        /// <summary>
        /// Entity the form reads from and writes to. On update it is the caller's own object, so
        /// MontarEntidade's writes are visible through the caller's reference.
        /// </summary>
        private readonly Entities.Cliente _cliente;
        private readonly bool _isUpdate;

        public CriarCliente(Entities.Cliente cliente = null)
        {
            InitializeComponent();

            this.txtDocumento.PreviewTextInput += new TextCompositionEventHandler(txtDocumento_PreviewTextInput);
            this.txtDocumento.TextChanged += new TextChangedEventHandler(txtDocumento_TextChanged);
            DataObject.AddPastingHandler(this.txtDocumento, new DataObjectPastingEventHandler(this.Documento_Pasting));

            this.txtTelefone.PreviewTextInput += new TextCompositionEventHandler(txtTelefone_PreviewTextInput);
            this.txtTelefone.TextChanged += new TextChangedEventHandler(this.txtTelefone_TextChanged);
            DataObject.AddPastingHandler(this.txtTelefone, new DataObjectPastingEventHandler(this.PhoneBox_Pasting));

            this.txtCep.PreviewTextInput += new TextCompositionEventHandler(txtCep_PreviewTextInput);
            this.txtCep.TextChanged += new TextChangedEventHandler(txtCep_TextChanged);
            DataObject.AddPastingHandler(this.txtCep, new DataObjectPastingEventHandler(this.Cep_Pasting));

            // The handlers above are attached before PreencherCampos runs, so TextChanged strips
            // stored punctuation: a phone stored as "(11) 9999-0000" shows as "1199990000".
            if (cliente != null)
            {
                this._cliente = cliente;
                this._isUpdate = true;

                PreencherCampos();
            }
            else
            {
                // DataCriacao on this blank entity is set only when a save reaches the create
                // branch.
                _cliente = new Entities.Cliente();

                this._isUpdate = false;
            }
        }

        private void PreencherCampos()
        {
            txtNome.Text = _cliente.Nome;
            txtEndereco.Text = _cliente.Endereco;
            txtCidade.Text = _cliente.Cidade;
            txtEstado.Text = _cliente.Estado;
            txtBairro.Text = _cliente.Bairro;
            txtCep.Text = _cliente.Cep;
            txtDocumento.Text = _cliente.Documento;
            txtEmail.Text = _cliente.Email;
            txtTelefone.Text = _cliente.Telefone;
            isActiveCheckBox.IsChecked = _cliente.Ativo;
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in the order Nome, Endereco, Documento, E-mail, Telefone and stop at
                // the first failure. IsNullOrEmpty lets whitespace-only text through, and Cidade,
                // Estado, Bairro and Cep are never checked.
                if (string.IsNullOrEmpty(txtNome.Text))
                {
                    MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (string.IsNullOrEmpty(txtEndereco.Text))
                {
                    MessageBox.Show("Endereço deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (string.IsNullOrEmpty(txtDocumento.Text))
                {
                    MessageBox.Show("Documento deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                if (string.IsNullOrEmpty(txtEmail.Text))
                {
                    MessageBox.Show("E-mail, deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Runs only after the empty check, so IsValidEmail never receives an empty string.
                if (!IsValidEmail(txtEmail.Text))
                {
                    MessageBox.Show("E-mail inválido. Por favor, insira um e-mail válido.", "E-mail inválido", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;                    
                }

                if (string.IsNullOrEmpty(txtTelefone.Text))
                {
                    MessageBox.Show("Telefone deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // The entity is filled before the session opens, so if the service call throws,
                // _cliente still holds the form values.
                MontarEntidade();

                using (ISession session = Config.OpenSession())
                {
                    ClienteService service = new ClienteService(session);

                    if (_isUpdate)
                    {
                        // Update stamps DataAtualizacao and edits by the entity's existing Id;
                        // DataCriacao is not touched here.
                        _cliente.DataAtualizacao = DateTime.Now;

                        service.Editar(_cliente, _cliente.Id);
                        
                        MessageBox.Show("Cliente atualizado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Creation goes ahead only when ObterTodos returns null or an empty
                        // collection. Any stored client, whatever its data, makes this branch show
                        // the Duplicado message and return without saving or closing.
                        var resultado = service.ObterTodos();

                        if (resultado != null && resultado.Count > 0)
                        {
                            MessageBox.Show("Já existe um cliente cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        _cliente.DataCriacao = DateTime.Now;

                        service.SalvarClienteComChave(_cliente);

                        MessageBox.Show("Cliente salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    // Runs for both branches once the service call has returned and before the
                    // window closes, passing the saved entity's Id, Nome, Telefone and Email.
                    SessionContext.SetLoggedInCliente(_cliente.Id, _cliente.Nome, _cliente.Telefone, _cliente.Email);

                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation through saving is shown in a message box, and the
                // window stays open.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void MontarEntidade()
        {
            _cliente.Nome = txtNome.Text;
            // An indeterminate checkbox, where IsChecked is null, is stored as inactive.
            _cliente.Ativo = isActiveCheckBox.IsChecked ?? false;
            _cliente.Telefone = txtTelefone.Text;
            _cliente.Email = txtEmail.Text;
            _cliente.Documento = txtDocumento.Text;
            _cliente.Endereco = txtEndereco.Text;
            _cliente.Cidade = txtCidade.Text;
            _cliente.Estado = txtEstado.Text;
            _cliente.Bairro = txtBairro.Text;
            _cliente.Cep = txtCep.Text;
        }

        private static bool IsValidEmail(string email)
        {
            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

            return Regex.IsMatch(email, pattern);
        }

        private void Cep_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            this.GetData(e);
        }

        /// <summary>
        /// Shared paste filter for all three boxes. A paste is cancelled unless it carries string
        /// data made only of digits, so "12-34" is rejected whole rather than trimmed.
        /// </summary>
        private void GetData(DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string dataText = (string)e.DataObject.GetData(typeof(string));

                if (!this.IsValidInput(dataText))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void Documento_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            this.GetData(e);
        }

        private void txtDocumento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            this.Handle(e);
        }
     
        private void txtDocumento_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Catches text that arrives by paths other than typing or pasting, such as
            // PreencherCampos. After stripping, the caret moves to the end so that typing
            // continues after the last digit.
            var tb = sender as TextBox;

            if (tb is null)
            {
                return;
            }

            tb.Text = this.RemoveNonNumeric(tb.Text);
            tb.SelectionStart = tb.Text.Length;
        }

        private void PhoneBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            this.GetData(e);
        }

        private void txtTelefone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            this.Handle(e);
        }

        private void txtTelefone_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            if (tb is null)
            {
                return;
            }

            tb.Text = this.RemoveNonNumeric(tb.Text);
            tb.SelectionStart = tb.Text.Length;
        }
     
        private void txtCep_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            this.Handle(e);
        }

        private bool IsValidInput(string input)
        {
            // Uses char.IsDigit on each character, so an empty string counts as valid and any
            // non-digit, including a space, makes the whole input invalid.
            foreach (char c in input)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        private void Handle(TextCompositionEventArgs e)
        {
            // Marking the event handled stops the typed text from reaching the box, so a keystroke
            // such as "a" never appears.
            e.Handled = !IsValidInput(e.Text);
        }

        private void txtCep_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;

            if (tb is null)
            {
                return;
            }

            var text = this.RemoveNonNumeric(tb.Text);
            tb.Text = text;
            tb.SelectionStart = tb.Text.Length;
        }

        private string RemoveNonNumeric(string text)
        {
            // Splits on each non-digit and joins the pieces, which drops the separators:
            // "01310-100" splits into "01310" and "100", then joins as "01310100".
            var digitsOnly = string.Join("", Regex.Split(text, @"\D"));
            return digitsOnly;
        }
    }
}
