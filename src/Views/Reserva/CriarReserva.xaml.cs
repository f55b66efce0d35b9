/*
 * Creates or edits one reservation: area, date, quantity, notes, flags and a single holder, either
 * a registered person or a visitor, persisted through ReservaService. The constructor fills the
 * area list first. When given a reservation, it reloads that reservation by Id and copies it into
 * the controls. The save handler validates, copies the controls back into the same entity, and
 * chooses create or edit by the flag set at construction. Before persisting it may check
 * connectivity and mail the holder through the configured SMTP server, then raises OnReservaSalvo
 * and closes.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Reserva;
using BRAVITRA.Views.Cadastro.Veiculo.Motorista;
using NHibernate;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;


namespace BRAVITRA.Views.Reserva
{
    public partial class CriarReserva : MetroWindow
    {
        /// <summary>
        /// Holder currently chosen, set from the loaded reservation or a search dialog; the search
        /// guards check it together with the lists.
        /// </summary>
        private Entities.Pessoa _pessoa;
        private Visitante _visitante;
        /// <summary>
        /// Stored copy fetched during an edit save and compared against the edited values to decide
        /// whether the holder gets a change notice.
        /// </summary>
        private Entities.Reserva _reservaAnterior;
        /// <summary>
        /// Set once in the constructor, true when an existing reservation was loaded; it picks the
        /// edit path and the success wording in the save handler.
        /// </summary>
        private bool _isUpdate;
        /// <summary>
        /// Each list holds at most one element: the handlers clear before adding and the save reads
        /// only First(). An empty list means no holder of that kind, and saving requires at least
        /// one non-empty list.
        /// </summary>
        private List<Visitante> visitantes = new List<Visitante>();
        private List<Entities.Pessoa> pessoas = new List<Entities.Pessoa>();
        /// <summary>
        /// Assigned only in the constructor. Its properties are overwritten on each save attempt,
        /// so a stop after the copy step leaves edited values in memory.
        /// </summary>
        private Entities.Reserva _reserva { get; }

        /// <summary>
        /// Raised after a successful create or edit, just before the window closes.
        /// </summary>
        public event Action OnReservaSalvo;

        public CriarReserva(Entities.Reserva reserva = null)
        {
            InitializeComponent();
            // Must run before PreencherCampos, otherwise the stored area text has no list entry to
            // match.
            PreencherComboArea();

            if (reserva != null)
            {
                using (ISession session = Config.OpenSession())
                {
                    var reservaService = new ReservaService(session);
                    // Reloads by Id instead of using the passed object, so the form shows the
                    // stored state; a missing row makes the constructor throw.
                    _reserva = reservaService.GetById(reserva.Id) ?? throw new Exception("Reserva não encontrada na base de dados.");
                    _isUpdate = true;
                    // Called inside the using, so the related Pessoa and Visitante are read while
                    // the session is still open.
                    PreencherCampos();
                }
            }
            else
            {
                // DataCriacao stays unset here; only the create path of the save handler stamps
                // it.
                _reserva = new Entities.Reserva();
                _isUpdate = false;
            }
        }

        private void PreencherCampos()
        {
          
            // The selection only takes if the stored Area string equals one of the description
            // strings, since the combo holds descriptions, not enum values.
            cbArea.SelectedItem = _reserva.Area;
            txtObservacao.Text = _reserva.Observacao;
            // Written in the current culture's default format and read back by DateTime.Parse on
            // save, so both sides rely on the same culture.
            dpDataReserva.Text = _reserva.DataReserva.ToString();
            txtQuantidade.Text = _reserva.Quantidade;
            chkAtiva.IsChecked = _reserva.Ativo;
            chkPago.IsChecked = _reserva.Pago;

            

            // A saved reservation has either a person or a visitor, so normally one branch runs.
            // Each branch adds to an empty list, giving the single-element state the save handler
            // expects.
            if (_reserva.Pessoa != null)
            {
                _pessoa = _reserva.Pessoa;
                pessoas.Add(_pessoa);
                txtResponsavel.Text = _pessoa.Nome;
            }
            if (_reserva.Visitante != null)
            {
                _visitante = _reserva.Visitante;
                visitantes.Add(_visitante);
                txtVisitante.Text = _visitante.Nome;
            }
        }

        private void PreencherComboArea()
        {
            // Each enum member becomes its Description text, or its name when it has none; Area
            // later stores that string as is.
            cbArea.ItemsSource = Enum.GetValues(typeof(Enums.Reservas))
                                    .Cast<Enum>()
                                    .Select(value => GetEnumDescription(value))
                                    .ToList();
            // Preselects the first entry, so SelectedItem is not null on a new reservation.
            cbArea.SelectedIndex = 0;
        }

        /// <summary>
        /// Reports connectivity by trying to open a fixed web address; any exception, such as a DNS
        /// failure or timeout, yields false. It runs synchronously, so the window waits until the
        /// request completes or fails.
        /// </summary>
        private bool PossuiConexaoInternet()
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Nothing is read: only a successful open matters, and the stream and client
                    // are disposed at once.
                    using (client.OpenRead("http://www.google.com"))
                        return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Order: guards, then copy the controls into _reserva, then the edit or create path, each
        /// of which may mail the holder before persisting. Every early return leaves the window
        /// open with nothing saved. Exceptions, such as a date DateTime.Parse cannot read, land in
        /// the catch with the same result.
        /// </summary>
        private void btnSalvar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Paired with the call in finally, which runs on every exit, including the early
                // returns.
                this.ChangeIsEnabled(true);

                // Checked first, so even edits that would send no mail are blocked until SMTP has
                // a host.
                if (string.IsNullOrEmpty(SessionContext.Smtp?.Host))
                {
                    MessageBox.Show("Atenção SMTP não configurado, configure.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string area = cbArea.SelectedItem.ToString();
                // Compared against the description text shown in the combo, so it must match an
                // entry's Description exactly.
                if (area == "SELECIONE")
                {
                    MessageBox.Show("Área deve ser preenchida.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrEmpty(dpDataReserva.Text))
                {
                    MessageBox.Show("Data da reserva deve ser preenchida.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // Either list may carry the holder; the two search handlers keep the other one
                // empty.
                if (visitantes.Count == 0 && pessoas.Count == 0)
                {
                    MessageBox.Show("Pessoa ou visitante deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                using (ISession session = Config.OpenSession())
                {
                    var reservaService = new ReservaService(session);
                    string obs = txtObservacao.Text;
                    DateTime dataReserva = DateTime.Parse(dpDataReserva.Text);
                   
                    _reserva.Quantidade = txtQuantidade.Text;
                    _reserva.DataReserva = dataReserva;
                    _reserva.Ativo = chkAtiva.IsChecked.Value;
                    _reserva.Area = area;
                    _reserva.Observacao = obs;
                    _reserva.Pago = chkPago.IsChecked.Value;

                    // If both lists were filled, the second block wins: it stores the person and
                    // clears the visitor.
                    if (visitantes.Count > 0)
                    {
                        _reserva.Visitante = visitantes.First();
                        _reserva.Pessoa = null;
                    }
                    if (pessoas.Count > 0)
                    {
                        _reserva.Pessoa = pessoas.First();
                        _reserva.Visitante = null;
                    }
                    if (_isUpdate)
                    {
                        _reserva.DataAtualizacao = DateTime.Now;
                        // Reads the stored row again in this session to compare it against the
                        // edited values in _reserva.
                        _reservaAnterior = reservaService.GetById(_reserva.Id);

                        // Only a change to area, notes or date triggers a notice. Other edits,
                        // such as Quantidade, Ativo, Pago or a new holder, go straight to the
                        // plain Editar below. For example, changing only Pago from false to true
                        // sends no mail.
                        if (_reservaAnterior.Area != _reserva.Area ||
                            _reservaAnterior.Observacao != _reserva.Observacao ||
                            _reservaAnterior.DataReserva != _reserva.DataReserva)
                        {
                            if (PossuiConexaoInternet())
                            {
                                // While online, a holder with no e-mail stops the whole save, not
                                // just the mail; offline, the same edit is saved after the user
                                // answers Yes.
                                if (_reserva.Pessoa != null && string.IsNullOrEmpty(_reserva.Pessoa.Email))
                                {
                                    MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }
                                if (_reserva.Visitante != null && string.IsNullOrEmpty(_reserva.Visitante.Email))
                                {
                                    MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }

                                // The mail goes out before Editar. EnviarEmailAlteracao reports
                                // its own errors and returns normally, so the edit is still saved
                                // when sending fails.
                                EnviarEmailAlteracao(_reserva,
                                                    SessionContext.NomeCliente,
                                                    SessionContext.EmailCliente,
                                                    SessionContext.TelefoneCliente,
                                                    SessionContext.Smtp);

                                reservaService.Editar(_reserva, _reserva.Id);
                            }
                            else if (MessageBox.Show("Não há conexão com a internet para informar a pessoa que ela tem uma reserva alterada. Deseja continuar?",
                                                     "Sem Conexão", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                reservaService.Editar(_reserva, _reserva.Id);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            reservaService.Editar(_reserva, _reserva.Id);
                        }
                    }
                    else
                    {
                        // The duplicate check runs only on create; edits never call it.
                        if (reservaService.VerificarReservaExistente(area, obs, dataReserva))
                        {
                            MessageBox.Show("Já existe uma reserva cadastrada para esta data e área.", "Duplicado", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        // Same connectivity and address rules as the edit path, applied to a new
                        // reservation.
                        if (PossuiConexaoInternet())
                        {
                            if (_reserva.Pessoa != null && string.IsNullOrEmpty(_reserva.Pessoa.Email))
                            {
                                MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                            if (_reserva.Visitante != null && string.IsNullOrEmpty(_reserva.Visitante.Email))
                            {
                                MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                            // Stamped right before each Salvar, so DataCriacao is set only when
                            // the create path actually saves.
                            _reserva.DataCriacao = DateTime.Now;
                            EnviarEmailConfirmacao(_reserva,
                                                   SessionContext.NomeCliente,
                                                   SessionContext.EmailCliente,
                                                   SessionContext.TelefoneCliente,
                                                   SessionContext.Smtp);
                            // A failed send is reported inside EnviarEmailConfirmacao, and the
                            // reservation is still saved.
                            reservaService.Salvar(_reserva);
                        }
                        else if (MessageBox.Show("Não há conexão com a internet para informar a pessoa que ela tem uma reserva cadastrada. Deseja continuar?",
                                                 "Sem Conexão", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                        {
                            _reserva.DataCriacao = DateTime.Now;
                            reservaService.Salvar(_reserva);
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // Reached only after a save (answering No to "Sem Conexão" returns above). Uses the
                // flag from construction, so the wording matches create versus edit.
                MessageBox.Show(_isUpdate ? "Reserva atualizada com sucesso." : "Reserva salva com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);

                // Raised only on the success path, after the session has been disposed.
                OnReservaSalvo?.Invoke();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs after every return in the try, including validation stops and the user
                // declining to continue offline.
                this.ChangeIsEnabled(false);
            }
        }

        /// <summary>
        /// Refuses a person while a visitor is held. Nothing else clears the visitor, so the holder
        /// kind chosen first stays fixed for this window, while one person can still replace
        /// another.
        /// </summary>
        private void PesquisarPessoa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (visitantes.Count > 0 || _visitante != null)
                {
                    MessageBox.Show("Esta reserva já esta selecionada para um visitante.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                PessoaWindow pw = new PessoaWindow();

                // Cancelling the dialog leaves the current selection untouched.
                if (pw.ShowDialog() == true)
                {
                    txtResponsavel.Text = pw.pessoaSelecionada.Nome;
                    _pessoa = pw.pessoaSelecionada;
                    _visitante = null;
                    txtVisitante.Text = string.Empty;
                    // Clearing before adding keeps the list at one element and replaces any
                    // earlier person.
                    pessoas.Clear();
                    pessoas.Add(_pessoa);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mirror of PesquisarPessoa_Click with the roles swapped: it refuses while a person is
        /// held and replaces any earlier visitor.
        /// </summary>
        private void PesquisarVisitante_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pessoas.Count > 0 || _pessoa != null)
                {
                    MessageBox.Show("Esta reserva já esta selecionada para uma pessoa.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                VisitanteWindow vw = new VisitanteWindow();

                if (vw.ShowDialog() == true)
                {
                    txtVisitante.Text = vw.visitanteSelecionado.Nome;
                    _visitante = vw.visitanteSelecionado;
                    _pessoa = null;
                    txtResponsavel.Text = string.Empty;
                    visitantes.Clear();
                    visitantes.Add(_visitante);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CbArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = cbArea.SelectedItem;
          
        }

        /// <summary>
        /// Looks up the enum field named by value.ToString() and returns its first
        /// DescriptionAttribute text, falling back to the member name. For example, a member
        /// declared with Description("X") yields X, and one without the attribute yields its own
        /// name.
        /// </summary>
        private string GetEnumDescription(Enum value)
        {
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// Builds and sends an HTML change notice to the holder. The person's address and name take
        /// precedence over the visitor's through the ?? chains. Any failure, such as a malformed
        /// address or an SMTP error, is caught and shown, and the method returns normally.
        /// </summary>
        private void EnviarEmailAlteracao(Entities.Reserva reserva,
                                   string nomeCliente,
                                   string emailCliente,
                                   string telefoneCliente,
                                   SMTP config)
        {
            try
            {
                string smtpHost = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPass = config.Password;

                string toEmail = reserva.Pessoa?.Email ?? reserva.Visitante?.Email;
                string name = reserva.Pessoa?.Nome ?? reserva.Visitante?.Nome;

                // Returns silently when neither holder has an address; the callers already stop on
                // a missing address while online.
                if (string.IsNullOrEmpty(toEmail)) return;

                MailMessage mail = new MailMessage();
                mail.From = new MailAddress("naoresponda@portaria.example");
                mail.To.Add(toEmail);
                mail.Subject = "Reserva Alterada";
                mail.IsBodyHtml = true;
                // Interpolated verbatim string: DataReserva is formatted as dd/MM/yyyy and the
                // other values are inserted as plain text.
                mail.Body = $@"
                                <html>
                                <body>
                                    <p>Este é um email do: <strong>{nomeCliente}</strong></p>
                                    <p>Você fez uma Alteração de Reserva</strong></p>
                                    <p>A alteração da reserva é para a Área Nova: <strong>{reserva.Area}</strong></p>
                                    <p>Com a seguinte Obs: <strong>{reserva.Observacao}</strong></p>
                                    <p>Para a data: <strong>{reserva.DataReserva:dd/MM/yyyy}</strong></p>
                                    <p>Dúvidas? Favor entrar em contato:</p>
                                    <ul>
                                        <li>Email: <strong>{emailCliente}</strong></li>
                                        <li>Telefone: <strong>{telefoneCliente}</strong></li>
                                    </ul>
                                    <p>Se não foi você: <strong>{name}</strong>, favor desconsiderar este e-mail.</p>
                                    <hr />
                                    <footer>
                                        <p style='font-size:10px;color:gray;'>Atenciosamente,<br/>
                                            <strong>Exemplo Sistemas - Soluções - Automatização de Portaria</strong><br/>
                                            <strong>Site:</strong> <a href='https://www.portaria.example/'>www.portaria.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                // Each call opens its own client with the configured host, port and credentials,
                // requires SSL, and disposes the client after the single Send.
                using (SmtpClient smtp = new SmtpClient(smtpHost, smtpPort))
                {
                    smtp.Credentials = new NetworkCredential(smtpUser, smtpPass);
                    smtp.EnableSsl = true;
                    smtp.Send(mail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Same flow as EnviarEmailAlteracao, but with a confirmation subject and a body for a new
        /// reservation.
        /// </summary>
        private void EnviarEmailConfirmacao(Entities.Reserva reserva, 
                                            string nomeCliente, 
                                            string emailCliente, 
                                            string telefoneCliente, 
                                            SMTP config)
        {
            try
            {
                string smtpHost = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPass = config.Password;

                string toEmail = reserva.Pessoa?.Email ?? reserva.Visitante?.Email;
                string name = reserva.Pessoa?.Nome ?? reserva.Visitante?.Nome;

                // Same silent skip when neither holder has an address.
                if (string.IsNullOrEmpty(toEmail)) return;

                MailMessage mail = new MailMessage();
                mail.From = new MailAddress("naoresponda@portaria.example");
                mail.To.Add(toEmail);
                mail.Subject = "Reserva Confirmada";
                mail.IsBodyHtml = true;
                mail.Body = $@"
                                <html>
                                <body>
                                    <p>Este é um email do: <strong>{nomeCliente}</strong></p>
                                    <p>Você fez uma reserva da Área: <strong>{reserva.Area}</strong></p>
                                    <p>Com a seguinte Obs: <strong>{reserva.Observacao}</strong></p>
                                    <p>Para a data: <strong>{reserva.DataReserva:dd/MM/yyyy}</strong></p>
                                    <p>Dúvidas? Favor entrar em contato:</p>
                                    <ul>
                                        <li>Email: <strong>{emailCliente}</strong></li>
                                        <li>Telefone: <strong>{telefoneCliente}</strong></li>
                                    </ul>
                                    <p>Se não foi você: <strong>{name}</strong>, favor desconsiderar este e-mail.</p>
                                    <hr />
                                    <footer>
                                        <p style='font-size:10px;color:gray;'>Atenciosamente,<br/>
                                            <strong>Exemplo Sistemas - Soluções - Automatização de Portaria</strong><br/>
                                            <strong>Site:</strong> <a href='https://www.portaria.example/'>www.portaria.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                using (SmtpClient smtp = new SmtpClient(smtpHost, smtpPort))
                {
                    smtp.Credentials = new NetworkCredential(smtpUser, smtpPass);
                    smtp.EnableSsl = true;
                    smtp.Send(mail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
