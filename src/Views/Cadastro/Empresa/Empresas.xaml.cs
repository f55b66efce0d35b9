/*
 * Lists companies in a grid and lets the user search by name, view details, create, edit and
 * delete. Each database action opens its own session and EmpresaService. The create and edit
 * windows get RefreshDataGrid attached to OnEmpresaSalva, so a successful save reloads the full
 * list ordered by name, and a delete reloads it too. Details and edit act on the grid's selected
 * row, while delete acts on the row whose button was clicked.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Empresa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Empresa
{
    /// <summary>
    /// Interaction logic for Empresas.xaml
    /// </summary>
    public partial class Empresas : MetroWindow
    {
        public Empresas()
        {
            InitializeComponent();
        }
        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // Only one CriarEmpresa is opened from this button: an existing one, including one
            // opened for editing, is restored if minimized and brought forward instead of opening
            // another.
            var estaAberta = Application.Current.Windows
                .OfType<CriarEmpresa>()
                .FirstOrDefault();

            if (estaAberta != null)
            {
                if (estaAberta.WindowState == WindowState.Minimized)
                {
                    estaAberta.WindowState = WindowState.Normal;
                }
                estaAberta.Activate();
            }
            else
            {
                // The handler is attached before Show, so a save from the new window reloads this
                // grid.
                var janelaVisitantes = new CriarEmpresa();
                janelaVisitantes.OnEmpresaSalva += RefreshDataGrid;
                janelaVisitantes.Show();
            }
        }

        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            ListarEmpresas();
        }


        /// <summary>
        /// Returns false only for an empty result; an exception still returns true, and every
        /// caller ignores the value.
        /// </summary>
        private bool ListarEmpresas()
        {
            try
            {
                // Paired with the call in finally, which runs on every exit, including early
                // returns and exceptions.
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    var empresaService = new EmpresaService(session);
                    // Ordered by Nome before binding.
                    var empresas = empresaService.ObterEmpresas().OrderBy(x => x.Nome).ToList();
                    // An empty result clears the grid and shows an error.
                    if (empresas == null || empresas.Count == 0)
                    {
                        DataGridEmpresas.ItemsSource = null;
                        MessageBox.Show("Não existem empresas cadastradas na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    DataGridEmpresas.ItemsSource = empresas;
                    DataGridEmpresas.Items.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Concat("Ocorreu um erro inesperado: ", ex.Message), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
            return true;
        }

        private void btnListarEmpresa_Click(object sender, RoutedEventArgs e)
        {
            ListarEmpresa();
        }

        private bool ListarEmpresa()
        {
            try
            {
                this.ChangeIsEnabled(true);

                using (var session = Config.OpenSession())
                {
                    var empresaService = new EmpresaService(session);

                    // The empty-name check returns from inside the try, so finally still runs.
                    if (string.IsNullOrEmpty(txtOp.Text))
                    {
                        MessageBox.Show("Nome deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }

                    // One company is looked up by name; a miss clears the grid instead of keeping
                    // the previous results.
                    var empresaUnica = empresaService.ObterPorNome(txtOp.Text);

                    if (empresaUnica == null)
                    {
                        DataGridEmpresas.ItemsSource = null;
                        MessageBox.Show("Empresa não encontrada na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // Wrapped in a one-item list because the grid binds to a collection.
                        var empresa = new List<BRAVITRA.Entities.Empresa>
                        {
                            empresaUnica
                        };

                        DataGridEmpresas.ItemsSource = empresa;
                        DataGridEmpresas.Items.Refresh();

                        // With the one-item list this selects that company, so Alterar and info
                        // can act on it without another click.
                        if (DataGridEmpresas.Items.Count > 0)
                        {
                            DataGridEmpresas.SelectedItem = DataGridEmpresas.Items[0];
                            DataGridEmpresas.ScrollIntoView(DataGridEmpresas.SelectedItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Concat("Ocorreu um erro inesperado: ", ex.Message), "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.ChangeIsEnabled(false);
            }
            return true;
        }

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the grid and the search text; nothing in the database changes.
            DataGridEmpresas.ItemsSource = null;
            txtOp.Text = string.Empty;
            DataGridEmpresas.Items.Refresh();
        }

        private void info_Click(object sender, RoutedEventArgs e)
        {
            // Uses the grid selection, unlike delete_Click, and passes the entity as loaded for
            // the grid with no new database read.
            var selectedItem = DataGridEmpresas.SelectedItem as BRAVITRA.Entities.Empresa;
            if (selectedItem != null)
            {

                var detalheJanela = new Detalhes(selectedItem);
                detalheJanela.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma empresa para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// The Deletar button in each row acts on its own row's company.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var session = Config.OpenSession())
                {
                    var item = ((FrameworkElement)sender).DataContext as BRAVITRA.Entities.Empresa;
                    if (item != null)
                    {
                        // Nothing is read or removed unless the user answers Yes.
                        if (ValidarRemocao(item) == MessageBoxResult.Yes)
                        {
                            var empresaService = new EmpresaService(session);
                            if (item != null)
                            {
                                // Re-read by Id, so a company already gone from the database gets
                                // an error and skips the reload.
                                var empresa = empresaService.GetById(item.Id);
                                if (empresa != null)
                                {
                                    empresaService.RemoverEmpresa(empresa.Id);
                                    MessageBox.Show("Empresa: " + item.Nome + " deletada da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    MessageBox.Show("Empresa não encontrada na base de dados", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            // Reloads the full list, replacing any name search result; if no
                            // companies remain, ListarEmpresas clears the grid and shows its
                            // not-found message.
                            ListarEmpresas();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione uma Empresa para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here show only the exception message, without the title and icon the
                // other handlers use.
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Public, yet used here only by delete_Click; the text names the company so the user
        /// confirms the right one.
        /// </summary>
        public MessageBoxResult ValidarRemocao(BRAVITRA.Entities.Empresa item)
        {
            return MessageBox.Show("Atenção: Essa ação irá deletar " + item.Nome + " da base de dados, " +
                "TODOS os visitantes associados a ela serão desativados e todos os carros associados a visitantes serão deletados da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            var selectedItem = DataGridEmpresas.SelectedItem as BRAVITRA.Entities.Empresa;
            if (selectedItem != null)
            {
                // Each click opens a new edit window with no single-instance check; that window
                // reloads the company by Id itself.
                var editarEmpresa = new CriarEmpresa(selectedItem);
                editarEmpresa.OnEmpresaSalva += RefreshDataGrid;
                editarEmpresa.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma empresa para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Always the full list, so a grid filtered to one name is replaced after a save.
        /// </summary>
        private void RefreshDataGrid()
        {
            ListarEmpresas();
        }
    }
}
