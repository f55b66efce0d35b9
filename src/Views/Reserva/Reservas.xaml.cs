/*
 * Manages reservations in a window. On opening, it runs the service that checks and updates
 * reservation statuses, then fills the area filter with the descriptions of the Reservas enum. The
 * grid shows either every reservation or a subset filtered in memory, ordered by date. It reloads
 * after deletions and whenever a CriarReserva window raises OnReservaSalvo. Each action opens its
 * own NHibernate session through Config.OpenSession and a new ReservaService, and loading runs
 * between ChangeIsEnabled(true) and ChangeIsEnabled(false).
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Enums;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Reserva;
using NHibernate;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Reserva
{
    /// <summary>
    /// Interaction logic for Reservas.xaml
    /// </summary>
    public partial class Reservas : MetroWindow
    {
        private ObservableCollection<Entities.Reserva> reservas;

        public Reservas()
        {
            InitializeComponent();
            // Statuses are updated before anything is listed, so the first listing already
            // reflects them; a failure here is reported but the window still opens.
            ValidarReservasAtivas();
            PreencherComboArea();
        }

        /// <summary>
        /// Verifica e atualiza o status das reservas na base de dados.
        /// </summary>
        private void ValidarReservasAtivas()
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    var reservaService = new ReservaService(session);
                    reservaService.VerificarEAtualizarReservas();
                }
            }
            catch (Exception ex)
            {
                // Caso ocorram exceções não tratadas, captura e exibe essas exceções.
                System.Windows.MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}",
                                 "Erro",
                                 System.Windows.MessageBoxButton.OK,
                                 System.Windows.MessageBoxImage.Hand);
            }
        }

        private void PreencherComboArea()
        {
            // The combo holds description strings, not enum values, so the area filter later
            // compares text.
            cbArea.ItemsSource = Enum.GetValues(typeof(Enums.Reservas))
                                     .Cast<Enum>()
                                     .Select(value => GetEnumDescription(value))
                                     .ToList();
        }

        /// <summary>
        /// Retorna a descrição de um valor de enumeração.
        /// </summary>
        /// <param name="value">Valor da enumeração.</param>
        /// <returns>Descrição da enumeração.</returns>
        private string GetEnumDescription(Enum value)
        {
            // Each enum value is a public static field of its type, so reflection finds the field
            // by the value's name to read its attributes; with no Description attribute the plain
            // name is returned.
            var field = value.GetType().GetField(value.ToString());
            var attribute = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attribute.Length > 0 ? attribute[0].Description : value.ToString();
        }

        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // Keeps a single CriarReserva window: an open one is restored if minimized and brought
            // to the front instead of opening another.
            var existingWindow = Application.Current.Windows.OfType<CriarReserva>().FirstOrDefault();

            if (existingWindow != null)
            {
                // Se a janela já existir, traz ela para a frente
                if (existingWindow.WindowState == WindowState.Minimized)
                {
                    existingWindow.WindowState = WindowState.Normal;
                }
                existingWindow.Activate(); // Traz a janela para frente
            }
            else
            {
                // Se não existir, cria uma nova janela
                var criarReserva = new CriarReserva(null);
                criarReserva.OnReservaSalvo += RefreshDataGrid;
                // Non-modal, so this window stays usable and the refresh arrives through the event
                // instead of after a dialog returns.
                criarReserva.Show(); // Usando Show() em vez de ShowDialog()
            }
        }

        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            ListarReservas();
        }

        /// <summary>
        /// Lista todas as reservas do sistema.
        /// </summary>
        /// <returns>True se sucesso, false caso contrário.</returns>
        private bool ListarReservas()
        {
            try
            {
                // Habilitar elementos necessários
                this.ChangeIsEnabled(true);

                // Abrir sessão com o NHibernate
                using (var session = Config.OpenSession())
                {
                    var reservaService = new ReservaService(session);

                    // Loads every reservation and sorts by DataReserva in memory once the service
                    // returns them.
                    var reservas = reservaService.ObterReservas()
                                                          .OrderBy(x => x.DataReserva)
                                                          .ToList();

                    if (reservas == null || reservas.Count == 0)
                    {
                        // Cleared so rows from an earlier listing don't stay visible when the
                        // database has none.
                        DataGridReservas.ItemsSource = null;
                        MessageBox.Show("Não existem reservas cadastradas na base de dados.",
                                        "Não Encontrado",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                        return false;
                    }

                    DataGridReservas.ItemsSource = reservas;
                }
            }
            catch (Exception ex)
            {
                // Tratamento de exceções gerais.
                System.Windows.MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}",
                                               "Erro",
                                               System.Windows.MessageBoxButton.OK,
                                               System.Windows.MessageBoxImage.Hand);
            }
            finally
            {
                // Desabilitar elementos após o processo
                this.ChangeIsEnabled(false);
            }

            return true;
        }

        /// <summary>
        /// Evento disparado quando o botão "Deletar" é clicado.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    // The sender is the row's own button, so its DataContext is that row's
                    // reservation, not the grid's selected item.
                    var item = ((FrameworkElement)sender).DataContext as Entities.Reserva;
                    if (item != null)
                    {
                        // Nothing is loaded or removed unless the user answers Yes.
                        if (ValidarRemoverReserva(item) == MessageBoxResult.Yes)
                        {
                            var reservaService = new ReservaService(session);
                            if (item != null)
                            {
                                // Loaded again by Id in this session so removal acts on the stored
                                // record; if it no longer exists, the message below is shown and
                                // the method returns without reloading.
                                var reserva = reservaService.GetById(item.Id);
                                if (reserva != null)
                                {
                                    reservaService.Remover(reserva.Id);
                                    MessageBox.Show("Reserva deletada da base de dados.",
                                                    "Atenção",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    MessageBox.Show("Reserva não encontrada na base de dados",
                                                    "Erro",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Hand);
                                    return;
                                }
                            }
                            // Reloads the grid through the list button's handler after a confirmed
                            // deletion.
                            btnListar_Click(sender, e);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione uma reserva para remoção.",
                                        "Seleção Necessária",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                }
                // Runs after the session is disposed, whatever the user answered.
                ListarReservas();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}",
                                               "Erro",
                                               System.Windows.MessageBoxButton.OK,
                                               System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Valida e solicita confirmação para remover uma reserva.
        /// </summary>
        /// <param name="item">Instância da reserva</param>
        /// <returns>Resposta do usuário à confirmação.</returns>
        private MessageBoxResult ValidarRemoverReserva(Entities.Reserva item)
        {
            // The dialog offers only Yes and No, and the caller cancels on any result other than
            // Yes.
            MessageBoxResult result = MessageBox.Show(
                "Atenção: Essa ação irá deletar a Reserva da base de dados. Deseja continuar?",
                "Confirmação",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            return result;
        }

        /// <summary>
        /// Subscribed to OnReservaSalvo on each CriarReserva window this window opens.
        /// </summary>
        private void RefreshDataGrid()
        {
            // Atualiza a DataGrid após o salvamento
            ListarReservas();
        }

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridReservas.SelectedItem is Entities.Reserva selectedItem)
            {
                // Compared with today at midnight, so a reservation dated today can still be
                // changed at any time of day, while one from yesterday cannot.
                if (selectedItem.DataReserva < DateTime.Today)
                {
                    MessageBox.Show("Não é possível alterar uma reserva cuja data já passou.",
                                    "Atenção",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    return;
                }

                // Each edit opens a new window, unlike btnCriar_Click, which reuses an open one.
                CriarReserva criarReserva = new CriarReserva(selectedItem);
                criarReserva.OnReservaSalvo += RefreshDataGrid;
                criarReserva.Show();
            }
            else
            {
                MessageBox.Show("Por favor, Selecione uma reserva para alteração.",
                                "Seleção Necessária",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
            }
        }

        private void btnListarReserva_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Obtém os valores dos filtros
                string area = cbArea.SelectedItem != null && cbArea.SelectedItem.ToString() != "SELECIONE"
                              ? cbArea.SelectedItem.ToString() : string.Empty;

                // Upper-cased so the name match below ignores case; for example, "ana" becomes
                // "ANA" and matches "MARIANA".
                string pessoaVisitante = txtPessoaVisitante.Text.Trim().ToUpper();
                string dataTexto = txtData.Text?.Trim() ?? string.Empty;

                DateTime? dataReserva = null;

                // Only an exact dd/MM/yyyy date filters by day; empty or differently formatted
                // text leaves the date filter off, with no warning.
                if (DateTime.TryParseExact(dataTexto, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime data))
                {
                    dataReserva = data;
                }

                // Habilitar elementos necessários
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    var reservaService = new ReservaService(session);
                    // All reservations are loaded and the filters are applied in memory, each one
                    // narrowing the previous result.
                    var reservas = reservaService.ObterReservas().OrderBy(x => x.DataReserva).ToList();

                    // Aplica os filtros se houver valores informados
                    if (!string.IsNullOrEmpty(area))
                    {
                        // Keeps reservations whose upper-cased Area contains the selected
                        // description.
                        reservas = reservas.Where(r => r.Area.ToUpper().Contains(area)).ToList();
                    }
                    if (!string.IsNullOrEmpty(pessoaVisitante))
                    {
                        // A reservation matches if either its person's name or its visitor's name
                        // contains the text; a null Pessoa or Visitante is skipped in the test.
                        reservas = reservas.Where(r => (r.Pessoa != null && r.Pessoa.Nome.ToUpper().Contains(pessoaVisitante)) ||
                                                       (r.Visitante != null && r.Visitante.Nome.ToUpper().Contains(pessoaVisitante))).ToList();
                    }
                    if (dataReserva.HasValue)
                    {
                        // Compares calendar days only, so a reservation at any time on the chosen
                        // date matches.
                        reservas = reservas.Where(r => r.DataReserva.Date == dataReserva.Value.Date).ToList();
                    }

                    // Assigned before the empty check, so a search with no matches also empties
                    // the grid.
                    DataGridReservas.ItemsSource = reservas;

                    if (reservas.Count == 0)
                    {
                        MessageBox.Show("Nenhuma reserva encontrada com os critérios fornecidos.",
                                        "Não Encontrado",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
                    }
                }
                // The finally block still runs after this return.
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}",
                                "Erro",
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            }
            finally
            {
                // Desabilitar elementos após o processo
                this.ChangeIsEnabled(false);
            }
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            cbArea.SelectedIndex = 0; // Reseta o ComboBox para o primeiro item
            txtPessoaVisitante.Clear();
            txtData.Text = null; // DatePicker usa null para resetar
            DataGridReservas.ItemsSource = null; // Limpa a grid
        }

        private void CbArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void reenviar_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataGridReservas.SelectedItem is Entities.Reserva))
            {
                MessageBox.Show("Por favor, Selecione uma reserva para reenvio de e-mail.",
                                    "Seleção Necessária",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                return;
            }
        }
    }
}
