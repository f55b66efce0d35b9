/*
 * Shows a form that creates a new operator or edits an existing one, then saves it through
 * OperadorService using a session from Config.OpenSession. The constructor sets up four numeric
 * boxes (CPF, phone, CEP, birth date). Typed or pasted text must be all digits, and each
 * TextChanged strips non-digits and reapplies a mask. Passing an operator puts the window in edit
 * mode and copies its values into the controls; otherwise a new entity is filled. On save,
 * btnSalvar_Click checks fields in order and stops at the first failure, copies values onto the
 * shared _operador, inserts or updates, raises OnOperadorSalvo and closes.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BRAVITRA.Views.Administracao
{
    public partial class CriarOperador : MetroWindow
    {
        /// <summary>
        /// The entity the form reads from and writes to: either the one passed in or a new one. It
        /// is changed in place, so a caller holding the same object sees the saved values.
        /// </summary>
        private Entities.Operador _operador;
        /// <summary>
        /// True when an existing operator was passed in. It selects Editar, with a duplicate-CPF
        /// check that skips the operator's own Id, instead of Salvar with a creation date.
        /// </summary>
        private bool _isUpdate;
        /// <summary>
        /// Raised only after a successful insert or update, just before the window closes. It is
        /// not raised when validation stops the save or when an exception is caught.
        /// </summary>
        public event Action OnOperadorSalvo;
        public CriarOperador(Entities.Operador operador = null)
        {

            InitializeComponent();

            // Each numeric box gets the same three handlers: a typed-input filter, a reformatter
            // on change and a paste filter. The paste filter accepts only all-digit text, so
            // pasting an already masked value such as 123.456.789-09 is cancelled.
            txtCpf.PreviewTextInput += txtCpf_PreviewTextInput;
            txtCpf.TextChanged += txtCpf_TextChanged;
            DataObject.AddPastingHandler(txtCpf, CpfBox_Pasting);

            txtTelefone.PreviewTextInput += txtTelefone_PreviewTextInput;
            txtTelefone.TextChanged += txtTelefone_TextChanged;
            DataObject.AddPastingHandler(txtTelefone, PhoneBox_Pasting);

            txtCep.PreviewTextInput += txtCep_PreviewTextInput;
            txtCep.TextChanged += txtCep_TextChanged;
            DataObject.AddPastingHandler(txtCep, Cep_Pasting);

            txtDataNascimento.PreviewTextInput += txtDataNascimento_PreviewTextInput;
            txtDataNascimento.TextChanged += txtDataNascimento_TextChanged;
            DataObject.AddPastingHandler(txtDataNascimento, DobBox_Pasting);

            // The handlers are attached before PreencherCampos runs, so stored values pass through
            // the masks as they are assigned.
            if (operador != null)
            {
                _operador = operador;
                _isUpdate = true;

                PreencherCampos();
            }
            else
            {
                _operador = new Entities.Operador();
                _isUpdate = false;
            }

        }

        private void PreencherCampos()
        {
            _isUpdate = true;

            txtNome.Text = _operador.Nome;
            txtEndereco.Text = _operador.Endereco;
            txtCidade.Text = _operador.Cidade;
            txtEstado.Text = _operador.Estado;
            txtBairro.Text = _operador.Bairro;
            txtCep.Text = _operador.Cep;
            txtCpf.Text = _operador.CPF;
            txtEmail.Text = _operador.Email;
            txtTelefone.Text = _operador.Telefone;
            // Assigning the masked boxes fires their TextChanged handlers, so stored values are
            // reformatted. Under a day-first culture, a date whose ToString gives 15/03/1990
            // 00:00:00 keeps its first eight digits and shows 15/03/1990.
            txtDataNascimento.Text = _operador.DataNascimento.ToString();
            // The stored password value goes back into both password boxes; on save the box is
            // compared with this same value to decide whether to rehash.
            txtSenha.Password = _operador.Senha;
            txtConfirmaSenha.Password = _operador.ConfirmaSenha;
            isActiveCheckBox.IsChecked = _operador.Ativo;
            isAdminCheckBox.IsChecked = _operador.Administrador;
        }

        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in this order. The first failure shows a warning and returns,
                // leaving the window open and nothing saved.
                if (string.IsNullOrEmpty(txtNome.Text))
                {
                    System.Windows.MessageBox.Show("Nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(txtEndereco.Text))
                {
                    System.Windows.MessageBox.Show("Endereço deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(txtCpf.Text))
                {
                    System.Windows.MessageBox.Show("CPF deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // 14 characters is the complete CPF mask: 11 digits plus two dots and a dash, as
                // in 123.456.789-09.
                if (string.IsNullOrWhiteSpace(txtCpf.Text) || txtCpf.Text.Length != 14)
                {
                    System.Windows.MessageBox.Show("CPF inválido. Por favor, insira um CPF válido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (!string.IsNullOrEmpty(txtEmail.Text) && !IsValidEmail(txtEmail.Text))
                {
                    System.Windows.MessageBox.Show("E-mail inválido. Por favor, insira um e-mail válido.", "E-mail Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Phone is optional but, when present, must be exactly 15 characters, the mask of
                // 11 digits. Ten digits format to (11) 87654-321, which is 14 characters and is
                // refused here.
                if (!string.IsNullOrEmpty(txtTelefone.Text) && (string.IsNullOrWhiteSpace(txtTelefone.Text) || txtTelefone.Text.Length != 15))
                {
                    System.Windows.MessageBox.Show("Telefone inválido. Por favor, insira um telefone válido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // An optional birth date must be 10 characters, the complete DD/MM/YYYY mask built
                // from 8 digits. Whether the date exists is only found by DateTime.Parse later,
                // whose exception goes to the catch.
                if (!string.IsNullOrEmpty(txtDataNascimento.Text) && (string.IsNullOrWhiteSpace(txtDataNascimento.Text) || txtDataNascimento.Text.Length != 10))
                {
                    System.Windows.MessageBox.Show("Data de nascimento inválida. Por favor, insira uma data válida no formato DD/MM/YYYY.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(txtSenha.Password))
                {
                    System.Windows.MessageBox.Show("Senha deve ser preenchida.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // A length of 6 or less is refused, so a password needs at least 7 characters.
                if (txtSenha.Password.Length <= 6)
                {
                    System.Windows.MessageBox.Show("Senha deve conter mais que 6 caracteres.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(txtConfirmaSenha.Password))
                {
                    System.Windows.MessageBox.Show("Confirma senha deve ser preenchida.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (txtSenha.Password != txtConfirmaSenha.Password)
                {
                    System.Windows.MessageBox.Show("As senhas não coincidem. Por favor, tente novamente.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Exact, case-sensitive comparison; "administrador" passes this check.
                if (txtNome.Text == "ADMINISTRADOR" || txtNome.Text == "OPERADOR")
                {
                    System.Windows.MessageBox.Show("Esses nome não pode ser utilizado.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The hash is computed on every save, even when an edit keeps the old password.
                var (passwordHash, salt) = PasswordHelper.CreatePasswordHash(txtSenha.Password);
                _operador.Nome = txtNome.Text;
                _operador.Ativo = isActiveCheckBox.IsChecked.GetValueOrDefault();
                _operador.Telefone = txtTelefone.Text;
                _operador.Email = txtEmail.Text;
                _operador.CPF = txtCpf.Text;
                _operador.Endereco = txtEndereco.Text;
                _operador.Administrador = isAdminCheckBox.IsChecked.GetValueOrDefault();
                _operador.Cidade = txtCidade.Text;
                _operador.Estado = txtEstado.Text;
                _operador.Bairro = txtBairro.Text;
                _operador.Cep = txtCep.Text;

                // The using block disposes the session on every path, including the early returns
                // for a duplicate CPF.
                using (var session = Config.OpenSession())
                {
                    var operadorService = new OperadorService(session);

                    if (_isUpdate)
                    {
                        // A CPF that another operator already has is refused, as on insert.
                        var operadorCpf = operadorService.ObterPorCpf(txtCpf.Text);
                        if (operadorCpf != null && operadorCpf.Id != _operador.Id)
                        {
                            System.Windows.MessageBox.Show("Já existe um operador com o mesmo CPF cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        // In edit mode the box starts out holding the stored value, so an
                        // untouched box equals Senha and the stored hash and salt are kept. Any
                        // other text replaces them with the fresh hash.
                        if (txtSenha.Password != _operador.Senha)
                        {
                            _operador.Senha = passwordHash;
                            _operador.ConfirmaSenha = passwordHash;
                            _operador.Salt = salt;
                        }
                        _operador.DataAtualizacao = DateTime.Now;
                        // The birth date is copied from the box as on insert.
                        if (!string.IsNullOrEmpty(txtDataNascimento.Text))
                        {
                            _operador.DataNascimento = DateTime.Parse(txtDataNascimento.Text);
                        }
                        operadorService.Editar(_operador, _operador.Id);
                        System.Windows.MessageBox.Show("Operador atualizado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // The duplicate CPF check uses the masked text.
                        if (operadorService.ObterPorCpf(txtCpf.Text) != null)
                        {
                            System.Windows.MessageBox.Show("Já existe um operador com o mesmo CPF cadastrado na base de dados.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        if (!string.IsNullOrEmpty(txtDataNascimento.Text))
                        {
                            _operador.DataNascimento = DateTime.Parse(txtDataNascimento.Text);
                        }
                        // A new operator always gets the hash computed above, and both password
                        // fields hold that same hash.
                        _operador.Senha = passwordHash;
                        _operador.ConfirmaSenha = passwordHash;
                        _operador.Salt = salt;
                        _operador.DataCadastro = DateTime.Now;
                        operadorService.Salvar(_operador);
                        System.Windows.MessageBox.Show("Operador salvo com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // Listeners run before Close, while the window is still open.
                    OnOperadorSalvo?.Invoke();
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the session, the service calls or DateTime.Parse lands here.
                // The window stays open, so the user can correct the input and try again.
                System.Windows.MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// The four typed-input handlers all defer to Handle, so every box follows one digits-only
        /// rule.
        /// </summary>
        private void txtCep_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }

        private void txtCpf_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }

        private void txtTelefone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }
        private void txtDataNascimento_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Handle(e);
        }
        /// <summary>
        /// The four paste handlers likewise share GetData.
        /// </summary>
        private void Cep_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }

        private void CpfBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }

        private void PhoneBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }

        private void DobBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            GetData(e);
        }

        /// <summary>
        /// Setting Handled to true drops the typed text, so only digit-only input reaches the box.
        /// </summary>
        private void Handle(TextCompositionEventArgs e)
        {
            e.Handled = !IsValidInput(e.Text);
        }

        /// <summary>
        /// Splits at each non-digit and joins the pieces: "(11) 9" gives "", "11", "", "9", which
        /// join to "119".
        /// </summary>
        private string RemoveNonNumeric(string text)
        {
            return string.Join("", Regex.Split(text, @"\D"));
        }

        private bool IsValidEmail(string email)
        {
            string pattern = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
            return Regex.IsMatch(email, pattern);
        }
        /// <summary>
        /// Cancels a paste unless the data is a string made only of digits; data that is not text
        /// is always refused.
        /// </summary>
        private void GetData(DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var text = (string) e.DataObject.GetData(typeof(string));
                if (!IsValidInput(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        private void txtCep_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            // Reassigning Text raises TextChanged again. That pass finds only digits and gives
            // back the same string, so it settles. CEP gets no mask and no length limit.
            var formattedCep = RemoveNonNumeric(textBox.Text);
            textBox.Text = formattedCep;
            // Places the caret after the last character, so typing continues at the end even after
            // an edit in the middle.
            textBox.SelectionStart = textBox.Text.Length;
        }
        private void txtCpf_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            var formatedCpf = RemoveNonNumeric(textBox.Text);
            textBox.Text = FormatCpf(formatedCpf);
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// Inserts from right to left so earlier positions stay valid: 12345678909 becomes
        /// 123456789-09, then 123456.789-09, then 123.456.789-09. Digits past 11 are dropped, and
        /// partial input gets only the separators its length reaches, e.g. 1234 gives 123.4.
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
        /// Takes at most 11 digits. For example, "11987654321" becomes "(11) 98765-4321", the form
        /// the validation names.
        /// </summary>
        private string FormatPhone(string text)
        {
            if (text.Length > 11)
            {
                text = text.Substring(0, 11);
            }
            if (text.Length > 7)
            {
                text = text.Insert(7, "-");
            }
            if (text.Length > 2)
            {
                text = text.Insert(2, ") ");
            }
            if (text.Length > 0)
            {
                // The "(" is added last, so the earlier insert positions count digits only; a
                // single digit 1 gives "(1".
                text = "(" + text;
            }
            return text;
        }
        private void txtTelefone_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            var formatedPhone = RemoveNonNumeric(textBox.Text);
            textBox.Text = FormatPhone(formatedPhone);
            textBox.SelectionStart = textBox.Text.Length;
        }

        private void txtDataNascimento_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }
            var formatedDob = RemoveNonNumeric(textBox.Text);
            textBox.Text = FormatDob(formatedDob);
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// Keeps at most 8 digits and inserts from the right: 15031990 becomes 1503/1990, then
        /// 15/03/1990; 150 becomes 15/0.
        /// </summary>
        private string FormatDob(string text)
        {
            if (text.Length > 8)
            {
                text = text.Substring(0, 8);
            }
            if (text.Length > 4)
            {
                text = text.Insert(4, "/");
            }
            if (text.Length > 2)
            {
                text = text.Insert(2, "/");
            }
            return text;
        }

        /// <summary>
        /// Empty text counts as valid, so an empty composition or paste passes. Char.IsDigit
        /// accepts any Unicode decimal digit, not only 0 to 9.
        /// </summary>
        private bool IsValidInput(string input)
        {
            foreach (var ch in input)
            {
                if (!Char.IsDigit(ch))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
