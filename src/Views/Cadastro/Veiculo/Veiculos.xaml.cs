/*
 * Main vehicle window that lists vehicles, finds one by plate, and opens the create, edit and
 * detail windows, each action using its own short database session. Searching by plate shows a
 * single row and selects it, while the full listing sorts every vehicle by Marca. Create and edit
 * both open CriarVeiculo and subscribe RefreshDataGrid to its OnVeiculoSalvo event, so a save
 * reloads the grid through ListarVeiculos. Deleting asks for confirmation and removes the vehicle.
 * When the vehicle has a card, it also removes the card tags for each linked equipment, then
 * relists.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Veiculo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static BRAVITRA.Extensions.ElementExtension;

namespace BRAVITRA.Views.Cadastro.Veiculo
{
    public partial class Veiculos : MetroWindow
    {
        public Veiculos()
        {
            InitializeComponent();
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            // Clearing only resets the plate box and the grid; no data is touched.
            txtVeiculo.Text = string.Empty;

            DataGridVeiculos.ItemsSource = null;
            DataGridVeiculos.Items.Refresh();
        }

        private void btnListarVeiculo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is paired with ChangeIsEnabled(false) in the finally block, which runs even
                // on the early return for an empty plate or after an exception.
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    if (string.IsNullOrEmpty(txtVeiculo.Text))
                    {
                        MessageBox.Show("A Placa do veículo deve ser preenchida.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var service = new VeiculoService(session);
                    // The lookup yields one vehicle or null, so the grid never shows more than one
                    // row here.
                    var veiculo = service.ObterVeiculo(txtVeiculo.Text);

                    if (veiculo == null)
                    {
                        MessageBox.Show("Veículo não encontrado na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        DataGridVeiculos.ItemsSource = null;
                    }
                    else
                    {
                        var results = new List<Entities.Veiculo> { veiculo };
                        DataGridVeiculos.ItemsSource = results;
                        DataGridVeiculos.Items.Refresh();

                        // This is always true here, since the list holds exactly one vehicle.
                        // Selecting it lets info and edit act on it without a click.
                        if (DataGridVeiculos.Items.Count > 0)
                        {
                            DataGridVeiculos.SelectedItem = DataGridVeiculos.Items[0];
                            DataGridVeiculos.ScrollIntoView(DataGridVeiculos.SelectedItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            ListarVeiculos();
        }

        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // Only one CriarVeiculo window may be open at a time, whether for creating or editing.
            // An open one is restored from minimized and brought forward instead of opening
            // another, and no new handler is attached.
            var jaAbriu = Application.Current.Windows.OfType<CriarVeiculo>().FirstOrDefault();

            if (jaAbriu != null)
            {
                if (jaAbriu.WindowState == System.Windows.WindowState.Minimized)
                {
                    jaAbriu.WindowState = System.Windows.WindowState.Normal;
                }

                jaAbriu.Activate();

                return;
            }

            // Null means a new vehicle; btnAlterar passes the selected one instead.
            var criar = new CriarVeiculo(null);
            criar.OnVeiculoSalvo += RefreshDataGrid;
            criar.Show();
        }

        private void info_Click(object sender, RoutedEventArgs e)
        {
            // Detalhes receives the grid's own object, so its person and visitor grids reflect
            // what was loaded when the list was built.
            var veiculo = DataGridVeiculos.SelectedItem as Entities.Veiculo;
            if (veiculo != null)
            {
                var detalhes = new Detalhes(veiculo);
                detalhes.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um veículo para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Deletes the row's vehicle after confirmation, then relists. A No answer ends silently
        /// with no message.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    // The vehicle comes from the DataContext of the clicked element, that is, the
                    // row the button sits in, not from the grid's selection.
                    var item = ((FrameworkElement)sender).DataContext as Entities.Veiculo;
                    if (item != null)
                    {
                        if (ValidarRemocao(item) == MessageBoxResult.Yes)
                        {
                            var service = new VeiculoService(session);
                            if (item != null)
                            {
                                // The vehicle is reloaded by Id so the removal works on the
                                // database copy. If it no longer exists, the user gets a not-found
                                // error.
                                var veiculoBanco = service.ObterVeiculoPorId(item.Id);

                                if (veiculoBanco != null)
                                {
                                    if (veiculoBanco?.Cartao != null)
                                    {
                                        // The equipment list is read before Remover runs.
                                        // RemoverTag is then called once per distinct equipment
                                        // with the card Id, so a card linked to two devices leads
                                        // to two RemoverTag calls.
                                        var equipamentos = session.Query<CartaoPessoaVisitanteEquipamento>()
                                           .Where(x => x.Cartao == veiculoBanco.Cartao)
                                           .Select(x => x.Equipamento)
                                           .Distinct()
                                           .ToList();

                                        service.Remover(veiculoBanco.Id);

                                        if (equipamentos.Any())
                                        {
                                            foreach (var equipamento in equipamentos)
                                            {
                                                service.RemoverTag(veiculoBanco.Cartao.Id, veiculoBanco, equipamento);
                                            }
                                        }

                                        MessageBox.Show($"Veículo: {item.Marca} deletado da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                        // Relisting through btnListar_Click reloads every vehicle,
                                        // not just the earlier search result.
                                        btnListar_Click(sender, e);

                                        return;
                                    }

                                    // For a vehicle without a card, only the record itself is
                                    // removed.
                                    service.Remover(veiculoBanco.Id);
                                    MessageBox.Show($"Veículo: {item.Marca} deletado da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                    btnListar_Click(sender, e);

                                    return;
                                }

                                MessageBox.Show("Veículo não encontrado na base de dados", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione um veículo para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public MessageBoxResult ValidarRemocao(Entities.Veiculo item)
        {
            // Returns the user's Yes or No; delete_Click proceeds only on Yes.
            return MessageBox.Show("Atenção: Essa ação irá deletar " + item.Marca + $" com a placa: {item.Placa}" + " da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Reloads the whole grid sorted by Marca. The result is false only for an empty list. A
        /// caught exception is shown and the method still returns true, and callers here ignore the
        /// value.
        /// </summary>
        private bool ListarVeiculos()
        {
            try
            {
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    var service = new VeiculoService(session);
                    var veiculos = service.ObterVeiculos()
                                   .OrderBy(x => x.Marca)
                                   .ToList();

                    // An empty table clears the grid, so stale rows are not left behind, for
                    // example after the last vehicle is deleted.
                    if (veiculos == null || veiculos.Count == 0)
                    {
                        DataGridVeiculos.ItemsSource = null;
                        MessageBox.Show("Não existem veículos cadastradas na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    DataGridVeiculos.ItemsSource = veiculos;
                    DataGridVeiculos.Items.Refresh();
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

        /// <summary>
        /// Matches the parameterless OnVeiculoSalvo handler and reloads the full list after a save.
        /// </summary>
        private void RefreshDataGrid()
        {
            ListarVeiculos();
        }

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            var veiculo = DataGridVeiculos.SelectedItem as Entities.Veiculo;

            if (veiculo != null)
            {
                // Each click opens a new editing window for the selected vehicle, with the same
                // reload on save as creation.
                var criar = new CriarVeiculo(veiculo);
                criar.OnVeiculoSalvo += RefreshDataGrid;
                criar.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um veículo para alteração.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
