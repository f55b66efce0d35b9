/*
 * Main person-registry window. It lists every person sorted by name or finds one by document
 * number, and from the grid row opens the detail, create/edit, associated-visitor and face-view
 * windows. Deletion first asks for confirmation and then goes through `PessoaService`. Each
 * database action opens its own NHibernate session and disposes of it when done. The create and
 * edit windows raise `OnPessoaSalva`, which relists the grid.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Pessoa;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using Config = BRAVITRA.Infraestructure.NHibernate.Config;

namespace BRAVITRA.Views.Cadastro.Pessoa
{
    using Pessoa = BRAVITRA.Entities.Pessoa;

    /// <summary>
    /// Interação lógica para pessoas.xam
    /// </summary>
    public partial class Pessoas : MetroWindow
    {
        public Pessoas()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Delegates to `ListarPessoas` and ignores its result.
        /// </summary>
        private void btnListarPessoas_Click(object sender, RoutedEventArgs e)
        {
            ListarPessoas();
        }

        /// <summary>
        /// Returns false only when no person exists. It returns true on success, and also after an
        /// exception, because the catch falls through to the final return.
        /// </summary>
        private bool ListarPessoas()
        {
            try
            {
                // Called with true before the work and with false in the finally block, so the
                // false call runs on every exit, including the early return.
                this.ChangeIsEnabled(true);
        
                using (ISession session = Config.OpenSession())
                {
                    var pessoaService = new PessoaService(session);
                    var pessoas = pessoaService.ObterPessoas().OrderBy(x => x.Nome).ToList();
                    // An empty result clears the grid rather than leaving the previous rows in
                    // view.
                    if (pessoas == null || pessoas.Count == 0)
                    {
                        DataGridPessoas.ItemsSource = null;
                        MessageBox.Show("Não existem pessoas cadastradas na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }

                    DataGridPessoas.ItemsSource = pessoas;
                    DataGridPessoas.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }

            return true;
        }

        /// <summary>
        /// Looks up one person by the document typed in `txtPessoa` and shows that person as the
        /// only row, already selected. The early returns happen inside the try, so the finally
        /// block still calls `ChangeIsEnabled(false)`.
        /// </summary>
        private void btnListarPessoa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ChangeIsEnabled(true);

                using (ISession session = Config.OpenSession())
                {
                    if (string.IsNullOrEmpty(txtPessoa.Text))
                    {
                        MessageBox.Show("Documento deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    var pessoaService = new PessoaService(session);
                    var pessoa = pessoaService.ObterDocumento(txtPessoa.Text);

                    if (pessoa == null)
                    {
                        MessageBox.Show("Pessoa não encontrada na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                        DataGridPessoas.ItemsSource = null;
                        return;
                    }

                    List<Entities.Pessoa> pessoas = new List<Entities.Pessoa> { pessoa };
                    DataGridPessoas.ItemsSource = pessoas;
                    DataGridPessoas.Items.Refresh();

                    // After the one-item list is bound, `Count` is 1, so this selects and scrolls
                    // to the person just found.
                    if (DataGridPessoas.Items.Count > 0)
                    {
                        DataGridPessoas.SelectedItem = DataGridPessoas.Items[0];
                        DataGridPessoas.ScrollIntoView(DataGridPessoas.SelectedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
        }

        /// <summary>
        /// Clears the document box and empties the grid without touching the database.
        /// </summary>
        private void btnLimparPessoa_Click(object sender, RoutedEventArgs e)
        {
            txtPessoa.Text = string.Empty;
            DataGridPessoas.ItemsSource = null;
            DataGridPessoas.Items.Refresh();
        }

        /// <summary>
        /// Keeps at most one `CriarPessoa` window open. An existing one is restored if minimized
        /// and brought to the front. The check matches any `CriarPessoa`, so an open edit window
        /// also blocks opening a new one.
        /// </summary>
        private void btnCriarPessoa_Click(object sender, RoutedEventArgs e)
        {
            var openedWindow = Application.Current.Windows.OfType<CriarPessoa>().FirstOrDefault();

            if (openedWindow != null)
            {
                if (openedWindow.WindowState == WindowState.Minimized)
                {
                    openedWindow.WindowState = WindowState.Normal;
                }
                openedWindow.Activate();
            }
            else
            {
                var verPessoaView = new CriarPessoa(null);
                // Subscribed before `Show`, so a save in the new window always relists this grid.
                verPessoaView.OnPessoaSalva += RefreshDataGrid;
                verPessoaView.Show();
            }
        }

        /// <summary>
        /// Opens a non-modal detail window for the grid's selected entity.
        /// </summary>
        private void info_Click(object sender, RoutedEventArgs e)
        {
            var selectedPessoa = DataGridPessoas.SelectedItem as Pessoa;
            if (selectedPessoa != null)
            {
                Detalhes detalhePessoaView = new Detalhes(selectedPessoa);
                detalhePessoaView.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma pessoa para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Asks a Yes/No question that names the person and warns about the effect on associated
        /// visitors and their cars. The caller goes ahead only on Yes.
        /// </summary>
        public MessageBoxResult ValidarRemovaoPessoa(Pessoa item)
        {
            return MessageBox.Show($"Atenção: Essa ação irá deletar {item.Nome} da base de dados. TODOS os visitantes associados a ela serão desativados e todos os carros associados a visitantes serão deletados da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// The person comes from the clicked element's `DataContext`, that is, the row that owns
        /// the button, not from the grid selection. It is read again by `Id` in this session before
        /// `RemoverPessoa` receives the id and the row's equipment list.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (ISession session = Config.OpenSession())
                {
                    var selectedPessoa = ((FrameworkElement)sender).DataContext as Pessoa;

                    if (selectedPessoa != null)
                    {
                        if (ValidarRemovaoPessoa(selectedPessoa) == MessageBoxResult.Yes)
                        {
                            PessoaService pessoaService = new PessoaService(session);
                            if (selectedPessoa != null)
                            {
                                var pessoa = pessoaService.ObterPorId(selectedPessoa.Id);

                                if (pessoa != null)
                                {
                                    pessoaService.RemoverPessoa(pessoa.Id, selectedPessoa.Equipamentos.ToList());

                                    MessageBox.Show("Pessoa: " + selectedPessoa.Nome + " deletada da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    // Returns without relisting, so the stale row stays visible.
                                    MessageBox.Show("Pessoa não encontrada na base de dados", "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                                    return;
                                }
                            }
                        }
                        // Runs after both Yes and No, so the grid is reloaded even when the
                        // deletion was declined.
                        btnListarPessoas_Click(sender, e);
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione uma pessoa para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }    
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

        }

        /// <summary>
        /// Opens a new edit window each time, with no single-instance check, and relists when that
        /// window reports a save.
        /// </summary>
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            var selectedPessoa = DataGridPessoas.SelectedItem as Pessoa;
            if (selectedPessoa != null)
            {
                var criarPessoa = new CriarPessoa(selectedPessoa);
                criarPessoa.OnPessoaSalva += RefreshDataGrid;
                criarPessoa.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma pessoa para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Parameterless handler for `OnPessoaSalva`, shared by the create and edit windows.
        /// </summary>
        private void RefreshDataGrid()
        {
            ListarPessoas();
        }

        /// <summary>
        /// Loads the visitors whose responsible person is the selected person's `Id`. If there are
        /// none it shows a message; otherwise it opens a window holding that list.
        /// </summary>
        private void visitantes_Click(object sender, RoutedEventArgs e)
        {
            var selectedPessoa = DataGridPessoas.SelectedItem as Pessoa;
            if (selectedPessoa != null)
            {
                using (ISession session = Config.OpenSession())
                {
                    try
                    {                       
                        var visitanteService = new BRAVITRA.Services.Cadastro.Visitante.VisitanteService(session);
                        var visitantes = visitanteService.ObterVisitantePorResponsavel(selectedPessoa.Id);
                        if(!visitantes.Any())
                        {
                            MessageBox.Show("Não existem visitantes associados para a pessoa selecionada.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                        VisitantesAssociados visitantesAssociados = new VisitantesAssociados(visitantes);
                        visitantesAssociados.Show();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma pessoa para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Both halves of the test require `Foto`, and the two count checks cover every count, so
        /// in effect it passes whenever a photo is present. With no selection it still opens the
        /// viewer, passing null for the person.
        /// </summary>
        private void btnVisualizarFacial_Click(object sender, RoutedEventArgs e)
        {
            var selectedPessoa = DataGridPessoas.SelectedItem as Pessoa;
            if (selectedPessoa != null)
            {
                if((selectedPessoa.Foto != null && selectedPessoa.Equipamentos.Count > 0) || (selectedPessoa.Foto != null && selectedPessoa.Equipamentos.Count == 0))
                {
                    VisualizarFacial visualizarFacial = new VisualizarFacial(selectedPessoa, null, true);
                    visualizarFacial.Show();
                }
                else
                {
                    MessageBox.Show("A pessoa não possuí foto para visualização.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                VisualizarFacial visualizarFacial = new VisualizarFacial(null, null, true);
                visualizarFacial.Show();
            }
        }
    }
}
