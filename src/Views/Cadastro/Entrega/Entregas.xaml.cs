/*
 * Code-behind for a WPF window that lists deliveries, filters them, opens windows to create, edit
 * or view one, deletes one or many, and e-mails the person a delivery belongs to. Each database
 * action opens its own NHibernate session through Config.OpenSession, builds an EntregaService on
 * it and disposes the session when the handler ends, so no session outlives a click. Results are
 * sorted newest first, bound to DataGridEntregas, and counted in txtTotalRegistros. Row colours
 * follow MoradorRecebeu and the selection state. A list of checked ids, kept in step with the row
 * and header checkboxes, drives the bulk delete.
 */
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Entrega;
using BRAVITRA.Views.Cadastro.Entrega;

namespace BRAVITRA.Views.Cadastro.Entrega
{
    public partial class Entregas
    {
        public Entregas()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads the grid with the default listing rather than the filter fields; delete_Click
        /// also calls this handler directly to refresh after a removal.
        /// </summary>
        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            ListarEntregas();
        }

        /// <summary>
        /// Loads up to the requested number of deliveries and passes null for every other filter,
        /// so the text, person, date and status fields on the form have no effect here; only
        /// txtQtdRegistros is read. The list is sorted by DataCadastro descending, then by person
        /// name ascending. It returns false only when nothing came back, true on success and also
        /// after the error message in the catch, and every caller in this class discards the value.
        /// </summary>
        private bool ListarEntregas()
        {
            try
            {
                // ChangeIsEnabled is called with true before the work and with false in the
                // finally block, so the second call runs on every exit, including the early return
                // for an empty list and the catch path.
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    var entregaService = new EntregaService(session);

                    // Value is nullable here, and GetValueOrDefault(1000) turns an empty field
                    // into a limit of 1000.
                    int quantidadeRegistro = (int)txtQtdRegistros.Value.GetValueOrDefault(1000);

                    var entregas = entregaService.ObterEntregas(null, null, null, null, null, quantidadeRegistro, true).OrderByDescending(x => x.DataCadastro).ThenBy(x => x.Pessoa.Nome).ToList();

                    // An empty result clears the grid's source so no rows from an earlier listing
                    // stay visible, and the total is reset to zero before the message.
                    if (entregas == null || entregas.Count == 0)
                    {
                        this.DataGridEntregas.ItemsSource = null;
                        this.txtTotalRegistros.Text = "Total: 0 registros";
                        MessageBox.Show("Não existem entregas cadastradas na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    this.DataGridEntregas.ItemsSource = entregas;
                    this.txtTotalRegistros.Text = $"Total: {entregas.Count} registro(s)";
                }
                return true;

            }
            catch (Exception ex)
            {
                // Any failure from opening the session, the query or the sort is shown with its
                // message, and the grid keeps whatever it displayed before.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        /// <summary>
        /// Filtered search: reads the delivery text, person name, date range, received status and
        /// row limit, validates the limit and the period, then queries and binds the sorted result.
        /// Every early return leaves the grid as it was.
        /// </summary>
        private void btnListarEntrega_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    // This call sits inside the using and the try, so the finally's
                    // ChangeIsEnabled(false) also runs when the user cancels a large request or
                    // the period check fails.
                    this.ChangeIsEnabled(true);

                    EntregaService entregaService = new EntregaService(session);
                    // The name is trimmed and upper-cased before it reaches the service, so " abc
                    // " is sent as "ABC"; the delivery text below is passed as typed.
                    string pessoaNome = txtPessoaVisitante.Text.Trim().ToUpper();

                    int quantidadeRegistro = (int)txtQtdRegistros.Value.GetValueOrDefault(1000);

                    // Only limits strictly above 1000 ask for confirmation; 1000 itself, the
                    // default, runs without a prompt. Answering No returns before any query is
                    // made.
                    if (quantidadeRegistro > 1000)
                    {
                        var resultado = MessageBox.Show(
                            $"Você solicitou {quantidadeRegistro} registros. " +
                            "Isso pode demorar um pouco.\n\nDeseja continuar?",
                            "Atenção",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning);

                        if (resultado == MessageBoxResult.No)
                            return;
                    }

                    // The selected ComboBoxItem's text decides the status filter: "RECEBIDO" gives
                    // true, "NÃO RECEBIDO" gives false, and any other content, or no ComboBoxItem
                    // selected, leaves it null. The comparison is exact, so the item contents must
                    // match these strings character for character.
                    bool? recebido = null;
                    string escolhaRecebido = (cbRecebido.SelectedItem as ComboBoxItem)?.Content?.ToString();

                    if (escolhaRecebido == "RECEBIDO")
                        recebido = true;
                    else if (escolhaRecebido == "NÃO RECEBIDO")
                        recebido = false;

                    DateTime? dataInicio = txtDataInicio.SelectedDate;
                    DateTime? dataFim = txtDataFim.SelectedDate;

                    // The period is checked only when both dates are set; with one date or none
                    // the query runs without this limit. A span of exactly 90 days passes and 91
                    // days is rejected, while an end date before the start gives a negative span
                    // and also passes.
                    if (dataInicio.HasValue && dataFim.HasValue)
                    {
                        if ((dataFim - dataInicio).Value.TotalDays > 90)
                        {
                            MessageBox.Show("O período máximo permitido é de 3 meses.", "Período inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                    }


                    // Same ordering as ListarEntregas: newest DataCadastro first, ties broken by
                    // the person's name.
                    var listEntregas = entregaService.ObterEntregas(txtEntrega.Text, pessoaNome, dataInicio, dataFim, recebido, quantidadeRegistro, false).OrderByDescending(x => x.DataCadastro).ThenBy(x => x.Pessoa.Nome).ToList();
                    if (listEntregas != null && listEntregas.Any())
                    {
                        // Forçar a limpeza antes de atribuir novo conteúdo
                        this.DataGridEntregas.ItemsSource = null;
                        this.DataGridEntregas.ItemsSource = listEntregas;
                        this.txtTotalRegistros.Text = $"Total: {listEntregas.Count} registro(s)";
                    }
                    else
                    {
                        this.DataGridEntregas.ItemsSource = null;
                        this.txtTotalRegistros.Text = "Total: 0 registros";
                        MessageBox.Show("Nenhuma entrega encontrada na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the session, the query or the binding end up here; the finally block
                // still runs after this return.
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        /// <summary>
        /// Only one CriarEntrega window is open through this button at a time: an open one found
        /// among the application's windows is restored if minimised and brought to the front
        /// instead of a new one being created. The search matches any CriarEntrega, so one opened
        /// for editing by btnAlterar_Click is activated too.
        /// </summary>
        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            var existente = Application.Current.Windows.OfType<CriarEntrega>().FirstOrDefault();

            if (existente != null)
            {
                if (existente.WindowState == WindowState.Minimized)
                    existente.WindowState = WindowState.Normal;

                existente.Activate();
                return;
            }

            // Unlike btnAlterar_Click, no delivery is passed here. Subscribing to OnEntregaSalvo
            // makes the grid reload through RefreshDataGrid whenever the window raises that event.
            var criar = new CriarEntrega(null);
            criar.OnEntregaSalvo += RefreshDataGrid;
            criar.Show();
        }

        /// <summary>
        /// Resets every filter control to its default and then calls ListarEntregas, which reads
        /// only the row limit just set back to 1000. _selectedIds is left as it was.
        /// </summary>
        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            txtEntrega.Clear();
            txtPessoaVisitante.Clear();
            txtDataInicio.SelectedDate = null;
            txtDataFim.SelectedDate = null;
            cbRecebido.SelectedIndex = 0;
            txtQtdRegistros.Value = 1000;
            txtTotalRegistros.Text = string.Empty;
            ListarEntregas();
        }

        /// <summary>
        /// A new Detalhes window is created on each click, with no search for one already open.
        /// </summary>
        private void info_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridEntregas.SelectedItem is Entities.Entrega selectedEntrega)
            {
                var detalhesWindow = new Detalhes(selectedEntrega);
                detalhesWindow.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma entrega para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The delete button sits inside a row, so the delivery comes from the sender's DataContext
        /// rather than from the grid's selection. After confirmation the record is fetched again by
        /// Id in a fresh session, so a delivery already removed elsewhere gives the not-found
        /// message instead of a Remover call.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    if (((FrameworkElement)sender).DataContext is Entities.Entrega selectedEntrega)
                    {
                        if (ValidarRemoverEntrega(selectedEntrega) == MessageBoxResult.Yes)
                        {
                            EntregaService entregaService = new EntregaService(session);

                            if (selectedEntrega != null)
                            {
                                var entrega = entregaService.GetById(selectedEntrega.Id);

                                if (entrega != null)
                                {
                                    entregaService.Remover(entrega.Id);
                                    MessageBox.Show("Entrega: " + selectedEntrega.Codigo + " deletada da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    MessageBox.Show("Entrega não encontrada na base de dados", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                                    // This return leaves before the reload below, so the grid
                                    // keeps the row until the next listing.
                                    return;
                                }
                            }
                            btnListar_Click(sender, e);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione uma entrega para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                // Runs on every path that leaves the using block normally: after a removal
                // (following the reload through btnListar_Click), after the user declines, and
                // when the sender carries no delivery.
                ListarEntregas();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows a Yes/No prompt naming the delivery code; Yes is passed through and any other
        /// result is returned as No.
        /// </summary>
        private MessageBoxResult ValidarRemoverEntrega(Entities.Entrega item)
        {
            var confirmacao = MessageBox.Show("Atenção: Essa ação irá deletar a entrega com o código: " + item.Codigo + " da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (confirmacao == MessageBoxResult.Yes)
            {
                return MessageBoxResult.Yes;
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Same pattern as ValidarRemoverEntrega, with a fixed text asked before an e-mail is sent.
        /// </summary>
        private MessageBoxResult ValidarEnviarEmail()
        {
            var confirmacao = MessageBox.Show("Atenção: Enviar e-mail para a pessoa selecionada. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (confirmacao == MessageBoxResult.Yes)
            {
                return MessageBoxResult.Yes;
            }
            return MessageBoxResult.No;
        }

        /// <summary>
        /// Opens CriarEntrega with the selected delivery and wires the same save callback as
        /// btnCriar_Click. It does not look for an open CriarEntrega first, so several can be open
        /// at once.
        /// </summary>
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridEntregas.SelectedItem is Entities.Entrega selectedEntrega)
            {
                var editar = new CriarEntrega(selectedEntrega);
                editar.OnEntregaSalvo += RefreshDataGrid;

                editar.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma entrega para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Handler for OnEntregaSalvo from both uses of CriarEntrega; it reloads the default
        /// listing, so the filters of an earlier filtered search are not reapplied.
        /// </summary>
        private void RefreshDataGrid()
        {
            // Recarrega a DataGrid
            ListarEntregas();
        }

        /// <summary>
        /// Ids of deliveries ticked through the row checkboxes or the header checkbox. Both click
        /// handlers check Contains before Add, so an id appears at most once, and only the bulk
        /// delete clears the list; reloading the grid leaves it untouched.
        /// </summary>
        private List<long> _selectedIds = new List<long>();

        // No evento LoadingRow do DataGrid:
        private void DataGridEntregas_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // LoadingRow fires whenever a row container is prepared for an item, including when
            // virtualization reuses a container for another delivery, so the colour has to be set
            // here for each row rather than once.
            AplicarCorNaLinha(e.Row);
        }

        private void DataGridEntregas_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Quando itens são removidos da seleção
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    // ContainerFromItem returns null for items whose row has not been generated,
                    // such as rows scrolled out of view under virtualization; those are skipped
                    // and get their colour when LoadingRow fires for them.
                    var row = DataGridEntregas.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (row != null)
                    {
                        AplicarCorNaLinha(row);
                    }
                }
            }

            // Quando itens são adicionados à seleção
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Only the first added item is looked up and recoloured.
                var row = DataGridEntregas.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]) as DataGridRow;
                if (row != null)
                {
                    AplicarCorNaLinha(row);
                }
            }
        }

        /// <summary>
        /// Picks both brushes from MoradorRecebeu and IsSelected and overwrites them on every call,
        /// so a reused row keeps no colour from its previous item. Not received: PaleVioletRed
        /// background in both states, with white text when selected and black otherwise. Received:
        /// RGB 80,196,242 with white text when selected, white with black text otherwise. Rows
        /// whose item is not an Entrega are left unchanged.
        /// </summary>
        private void AplicarCorNaLinha(DataGridRow row)
        {
            var entrega = row.Item as Entities.Entrega;
            if (entrega == null) return;

            if (row.IsSelected)
            {
                if (!entrega.MoradorRecebeu)
                {
                    row.Background = new SolidColorBrush(Colors.PaleVioletRed);
                    row.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    row.Background = new SolidColorBrush(Color.FromRgb(80, 196, 242));
                    row.Foreground = new SolidColorBrush(Colors.White);
                }
            }
            else
            {
                if (!entrega.MoradorRecebeu)
                {
                    row.Background = new SolidColorBrush(Colors.PaleVioletRed);
                    row.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    row.Background = new SolidColorBrush(Colors.White);
                    row.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
        }

        /// <summary>
        /// Checks run in order: an SMTP host must be configured, a row selected, the network
        /// reachable and the user must confirm. MoradorRecebeu then picks the message: received
        /// deliveries get the completion e-mail, others the awaiting-pickup one. Success is shown
        /// only on a true result, because the send methods show their own warnings and errors.
        /// </summary>
        private void enviarEmail_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional also covers a null Smtp object, so the send methods below
            // receive a config that is not null.
            if (string.IsNullOrEmpty(SessionContext.Smtp?.Host))
            {
                MessageBox.Show("Atenção SMTP não configurado, configure.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (DataGridEntregas.SelectedItem is Entities.Entrega selectedEntrega)
            {
                // Verifica se há conexão com a internet
                if (PossuiConexaoInternet())
                {
                    if (ValidarEnviarEmail() == MessageBoxResult.Yes)
                    {
                        if (selectedEntrega.MoradorRecebeu)
                        {
                            if (EnviarEmailRecebimento(selectedEntrega, SessionContext.NomeCliente, SessionContext.EmailCliente, SessionContext.TelefoneCliente, SessionContext.Smtp))
                                MessageBox.Show("E-mail de entrega recebida enviado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            if (EnviarEmailCriacao(selectedEntrega, SessionContext.NomeCliente, SessionContext.EmailCliente, SessionContext.TelefoneCliente, SessionContext.Smtp))
                                MessageBox.Show("E-mail de entrega a receber enviado com sucesso.", "Sucesso", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Não há conexão com a internet para enviar o e-mail.", "Sem Conexão", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecione um pessoa para enviar e-mail.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Tries to open a read stream on a fixed public web address; any exception, whether from
        /// name resolution, a timeout or an error response, becomes false. The call is synchronous,
        /// so the window waits until it returns.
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
        /// Sends the completion message for a received delivery, filling the HTML body with the
        /// client name, e-mail and phone passed by the caller and with the delivery's code,
        /// DataEntrega formatted dd/MM/yyyy, and ConfirmadoPor. It returns true only after Send
        /// completes without an exception.
        /// </summary>
        private bool EnviarEmailRecebimento(Entities.Entrega entrega, string nomeCliente, string emailCliente, string telefoneCliente, SMTP config)
        {
            try
            {
                string smtpServer = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPassword = config.Password;

                // A delivery with no Pessoa gives null for both values, which the check below
                // treats like a missing address.
                string destinatario = entrega.Pessoa?.Email;
                string nomePessoa = entrega.Pessoa?.Nome;

                // When the person has no e-mail address, nothing is sent and the method says so.
                if (string.IsNullOrEmpty(destinatario))
                {
                    MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // MailAddress and To.Add throw FormatException for a malformed address; that lands
                // in the catch below and is shown as a send error.
                var mensagem = new MailMessage();
                mensagem.From = new MailAddress("naoresponda@empresa-exemplo.example");
                mensagem.To.Add(destinatario);
                mensagem.Subject = "Entrega concluída!";
                mensagem.IsBodyHtml = true;
                mensagem.Body = $@"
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
                                            <strong>Site:</strong> <a href='https://www.empresa-exemplo.example/'>www.empresa-exemplo.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                // Uses the stored host, port, user name and password with SSL always on; the using
                // disposes the client whether Send returns or throws.
                using (var smtp = new SmtpClient(smtpServer, smtpPort))
                {
                    smtp.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                    smtp.EnableSsl = true;
                    smtp.Send(mensagem);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Send errors are shown here, and the caller is told nothing was sent.
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Same flow and error handling as EnviarEmailRecebimento, for a delivery still awaiting
        /// pickup: a different subject and body, DataCadastro as the date, and no ConfirmadoPor
        /// line.
        /// </summary>
        private bool EnviarEmailCriacao(Entities.Entrega entrega, string nomeCliente, string emailCliente, string telefoneCliente, SMTP config)
        {
            try
            {
                string smtpServer = config.Host;
                int smtpPort = config.Port;
                string smtpUser = config.UserName;
                string smtpPassword = config.Password;

                string destinatario = entrega.Pessoa?.Email;
                string nomePessoa = entrega.Pessoa?.Nome;

                // Same no-address rule as in EnviarEmailRecebimento, including a delivery with no
                // Pessoa.
                if (string.IsNullOrEmpty(destinatario))
                {
                    MessageBox.Show("Não há um e-mail do responsável válido para envio.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                var mensagem = new MailMessage();
                mensagem.From = new MailAddress("naoresponda@empresa-exemplo.example");
                mensagem.To.Add(destinatario);
                mensagem.Subject = "Chegou uma entrega para você!";
                mensagem.IsBodyHtml = true;
                mensagem.Body = $@"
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
                                            <strong>Site:</strong> <a href='https://www.empresa-exemplo.example/'>www.empresa-exemplo.example</a><br/>
                                            <strong>Telefone:</strong> (00) 00000-0000
                                        </p>
                                    </footer>
                                </body>
                                </html>";

                using (var smtp = new SmtpClient(smtpServer, smtpPort))
                {
                    smtp.Credentials = new NetworkCredential(smtpUser, smtpPassword);
                    smtp.EnableSsl = true;
                    smtp.Send(mensagem);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao enviar e-mail: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Applies the header checkbox state to the row checkboxes named chkSelect and mirrors it
        /// in _selectedIds. Only rows whose containers exist are reached, since ContainerFromIndex
        /// returns null for rows that have not been generated; under virtualization, ticking the
        /// header therefore affects only the realised rows.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // GetValueOrDefault treats a null, indeterminate state as false, so in that state the
            // rows are unticked.
            bool isChecked = checkbox.IsChecked.GetValueOrDefault();

            // Atualiza todos os itens visíveis não filtrados
            for (int i = 0; i < DataGridEntregas.Items.Count; i++)
            {
                var row = DataGridEntregas.ItemContainerGenerator.ContainerFromIndex(i) as DataGridRow;
                if (row != null)
                {
                    // Finds the checkbox by name inside the row's visual tree; a row without an
                    // element named chkSelect is skipped.
                    var cb = this.FindVisualChild<CheckBox>(row, "chkSelect");
                    if (cb != null)
                    {
                        cb.IsChecked = isChecked;

                        // Atualiza a lista de IDs selecionados
                        if (row.Item is Entities.Entrega cliente)
                        {
                            // Ticking adds the id only if it is missing; unticking removes it only
                            // if present.
                            if (isChecked && !_selectedIds.Contains(cliente.Id))
                                _selectedIds.Add(cliente.Id);
                            else if (!isChecked && _selectedIds.Contains(cliente.Id))
                                _selectedIds.Remove(cliente.Id);
                        }
                    }
                }
            }
        }

        // Evento Click de cada CheckBox individual
        private void chkSelect_Click(object sender, RoutedEventArgs e)
        {
            // Keeps _selectedIds in step with a single row's checkbox, taking the delivery from
            // the checkbox's DataContext, then recomputes the header state.
            var checkbox = sender as CheckBox;
            var cliente = checkbox.DataContext as Entities.Entrega;

            if (cliente != null)
            {
                if (checkbox.IsChecked == true)
                {
                    if (!_selectedIds.Contains(cliente.Id))
                        _selectedIds.Add(cliente.Id);
                }
                else
                {
                    // List.Remove returns false without error when the id is absent, so no
                    // Contains check is needed here.
                    _selectedIds.Remove(cliente.Id);
                }

                // Atualiza o "selecionar todos" quando um item individual é alterado
                UpdateSelectAllCheckBox();
            }
        }

        /// <summary>
        /// Finds the header checkbox by name in the grid's visual tree and sets it from counts: no
        /// ids gives unchecked, as many ids as grid items gives checked, anything else gives
        /// indeterminate. With 10 rows, 0 ids gives false, 10 gives true and 3 gives null.
        /// </summary>
        private void UpdateSelectAllCheckBox()
        {
            var headerCheckBox = FindVisualChild<CheckBox>(DataGridEntregas, "chkSelectAll");
            if (headerCheckBox != null)
            {
                if (_selectedIds.Count == 0)
                {
                    headerCheckBox.IsChecked = false;
                }
                else if (_selectedIds.Count == DataGridEntregas.Items.Count)
                {
                    headerCheckBox.IsChecked = true;
                }
                else
                {
                    headerCheckBox.IsChecked = null; // Estado indeterminado
                }
            }
        }

        /// <summary>
        /// Deletes every id in _selectedIds inside one session with one Remover call per id,
        /// counting successes and failures instead of stopping at the first error. Five ids with
        /// one failing end in "4 entrega(s) deletada(s); 1 não puderam ser deletadas."
        /// ChangeIsEnabled and the wait cursor are set before the work and undone in finally on
        /// every path.
        /// </summary>
        private async void btnExcluirSelecionados_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedIds.Count == 0)
            {
                MessageBox.Show("Nenhum item selecionado para exclusão.", "Atenção",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var confirmacao = MessageBox.Show($"Deseja realmente excluir {_selectedIds.Count} entrega(s)?\n\nEsta ação não pode ser desfeita.",
                "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (confirmacao == MessageBoxResult.Yes)
            {
                try
                {
                    this.ChangeIsEnabled(true);

                    // Mostra indicador de carregamento
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Abre uma nova sessão para esta operação
                    using (var session = Config.OpenSession())
                    {
                        var entregaService = new EntregaService(session);
                        int successCount = 0;
                        int errorCount = 0;

                        // Processa a exclusão em massa
                        foreach (var id in _selectedIds.ToList())
                        {
                            try
                            {
                                // An exception from one removal is counted and the loop moves to
                                // the next id; the exception itself is never shown.
                                entregaService.Remover(id);
                                successCount++;
                            }
                            catch (Exception)
                            {
                                errorCount++;
                            }
                        }

                        // Limpa a lista de IDs selecionados
                        _selectedIds.Clear();

                        // The list is reloaded only after every id has been tried, so the grid
                        // reflects what remains in the database. Failed removals are counted and
                        // reported.
                        await this.Dispatcher.InvokeAsync(new Func<bool>(() => ListarEntregas()));

                        // errorCount alone decides whether the partial-failure warning or the
                        // plain success message is shown.
                        if (errorCount > 0)
                            MessageBox.Show($"{successCount} entrega(s) deletada(s); {errorCount} não puderam ser deletadas.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                        else
                            MessageBox.Show("Entregas deletadas da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Reached by failures outside the per-id loop, such as opening the session or
                    // reloading the list.
                    MessageBox.Show("Erro durante exclusão em massa: " + ex.Message, "Erro",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    this.ChangeIsEnabled(false);
                    Mouse.OverrideCursor = null;
                }
            }
        }

        // Método auxiliar para encontrar elementos filhos visuais
        private T FindVisualChild<T>(DependencyObject parent, string childName)
            where T : FrameworkElement
        {
            // Depth-first search below parent: each child is tested for type T and the given Name
            // before its own children are searched, and the first match is returned. Null means no
            // match anywhere under parent, which is also the result when the visual tree has not
            // been built yet.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T && ((T)child).Name == childName)
                    return (T)child;

                var childOfChild = FindVisualChild<T>(child, childName);
                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }
    }
}
