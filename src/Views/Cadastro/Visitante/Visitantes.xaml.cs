/*
 * Manages visitors from one window. It lists all visitors sorted by name or looks one up by
 * document, and from the grid's selection or a row it opens the create/edit, details and facial
 * windows or deletes a visitor. Each database action opens its own NHibernate session through
 * Config.OpenSession and disposes it when the handler ends, so the entities bound to the grid come
 * from sessions already closed. Create and edit windows report a save through OnVisitanteSalva,
 * which is wired to RefreshDataGrid so the grid reloads the full list.
 */
using NHibernate;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using BRAVITRA.Extensions;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Views.Cadastro.Pessoa;
using System.Data;

namespace BRAVITRA.Views.Cadastro.Visitante
{
    public partial class Visitantes : MetroWindow
    {
        public Visitantes()
        {
            InitializeComponent();
        }
        private void btnCriarVisitante_Click(object sender, RoutedEventArgs e)
        {
            // Only one create window is kept: if one is already open, even minimized, it is
            // restored and brought to the front, and its existing OnVisitanteSalva subscription
            // stays in place.
            var existingWindow = Application.Current.Windows.OfType<CriarVisitante>().FirstOrDefault();
            if (existingWindow != null)
            {
                if (existingWindow.WindowState == WindowState.Minimized)
                {
                    existingWindow.WindowState = WindowState.Normal;
                }
                existingWindow.Activate();
            }
            else
            {
                // Passes null where btnAlterar_Click passes the selected visitor; subscribing
                // before Show makes a save reload the grid.
                CriarVisitante tela = new CriarVisitante(null);
                tela.OnVisitanteSalva += RefreshDataGrid;
                tela.Show();
            }
        }

        private void btnListarVisitantes_Click(object sender, RoutedEventArgs e)
                    => ListarVisitantes();

        /// <summary>
        /// Loads every visitor, sorts by Nome and binds the result. Returns false only when the
        /// list is empty; an exception is shown in a message box and still ends in true, and the
        /// callers shown ignore the result.
        /// </summary>
        private bool ListarVisitantes()
        {
            try
            {
                this.ChangeIsEnabled(true);

                using (ISession session = Config.OpenSession())
                {
                    VisitanteService service = new VisitanteService(session);

                    List<Entities.Visitante> consultarVisitante = service.ObterVisitantes().OrderBy(x => x.Nome).ToList();
                    if (consultarVisitante == null || consultarVisitante.Count == 0)
                    {
                        // An empty result still replaces the grid source, so rows from an earlier
                        // search are cleared before the message appears.
                        DataGridVisitantes.ItemsSource = consultarVisitante;
                        DataGridVisitantes.Items.Refresh();
                        MessageBox.Show("Não existem visitantes cadastradas na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    DataGridVisitantes.ItemsSource = consultarVisitante;
                    DataGridVisitantes.Items.Refresh();
                }                
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on every path, including errors, so the state set by ChangeIsEnabled(true)
                // at the start is reset.
                this.ChangeIsEnabled(false);
            }
            return true;            
        }
        
        /// <summary>
        /// Looks up one visitor by the document typed in txtVisitante and shows only that visitor,
        /// selected and scrolled into view.
        /// </summary>
        private void btnListarVisitante_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ChangeIsEnabled(true);

                using (ISession session = Config.OpenSession())
                {
                    if (string.IsNullOrEmpty(txtVisitante.Text))
                    {
                        MessageBox.Show("Documento deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // Returning inside the using and try blocks still disposes the session and
                        // runs the finally block.
                        return;
                    }
                    VisitanteService service = new VisitanteService(session);

                    Entities.Visitante consultarVisitante = service.ObterDocumento(txtVisitante.Text);

                    if (consultarVisitante == null)
                    {
                        MessageBox.Show("Visitante não encontrado na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        DataGridVisitantes.ItemsSource = null;
                    }
                    else
                    {
                        // ItemsSource needs a collection, so the single match is wrapped in a
                        // one-element list; Items.Count is then 1 and the selection below runs.
                        var usuarios = new List<Entities.Visitante> { consultarVisitante };
                        DataGridVisitantes.ItemsSource = usuarios;
                        DataGridVisitantes.Items.Refresh();
                        // Selecione o primeiro item, se houver
                        if (DataGridVisitantes.Items.Count > 0)
                        {
                            DataGridVisitantes.SelectedItem = DataGridVisitantes.Items[0];
                            DataGridVisitantes.ScrollIntoView(DataGridVisitantes.SelectedItem);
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

        private void btnLimpar_Click(object sender, RoutedEventArgs e)
        {
            txtVisitante.Text = string.Empty;
            DataGridVisitantes.ItemsSource = null;
            DataGridVisitantes.Items.Refresh();
        }

        private void info_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridVisitantes.SelectedItem is Entities.Visitante item)
            {
                Detalhes pessoaDetalhe = new Detalhes(visitante: item);
                pessoaDetalhe.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um visitante para visualização.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Deletes the visitor of the row whose button was clicked. The visitor comes from the
        /// sender's DataContext, not from the grid selection, so a row can be deleted without
        /// selecting it first.
        /// </summary>
        private void delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (ISession session = Config.OpenSession())
                {                    
                    if (((FrameworkElement)sender).DataContext is Entities.Visitante item)
                    {
                        if (ValidarRemoverVisitante(item: item) == MessageBoxResult.Yes)
                        {
                            VisitanteService repository = new VisitanteService(session);
                            if (item != null)
                            {
                                // The visitor is read again by Id in this open session because the
                                // grid item was loaded by a session already disposed. Its
                                // Equipamentos list is then passed to RemoverVisitante together
                                // with the Id. If the row is no longer found, the error below is
                                // shown and the grid is not reloaded.
                                Entities.Visitante visitante = repository.ObterVisitantePorId(id: item.Id);
                                if (visitante != null)
                                {
                                    repository.RemoverVisitante(id: visitante.Id, 
                                        equipamentos: visitante.Equipamentos.ToList());
                                    MessageBox.Show($"Visitante: {item.Nome} deletada da base de dados.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    MessageBox.Show("Visitante não encontrado na base de dados", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                            }
                            // Reloads the full list through the list button's handler, which opens
                            // a second session while the one above is still open.
                            btnListarVisitantes_Click(sender, e);
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, selecione um visitante para remoção.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the bare exception message is shown here, without the title used by the
                // other handlers.
                MessageBox.Show($"{ex.Message}");
            }
        }

        private MessageBoxResult ValidarRemoverVisitante(Entities.Visitante item)
        {
            // Returns the button the user chose; delete_Click continues only on Yes.
            return MessageBox.Show($"Atenção: Essa ação irá deletar {item.Nome} da base de dados. Deseja continuar?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Unlike btnCriarVisitante_Click, this does not check for an open window, so each click
        /// opens another edit window for the selected visitor.
        /// </summary>
        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridVisitantes.SelectedItem is Entities.Visitante item)
            {
                CriarVisitante tela = new CriarVisitante(item);
                tela.OnVisitanteSalva += RefreshDataGrid;
                tela.Show();
            }
            else
            {
                MessageBox.Show("Por favor, selecione um visitante para alteração.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Handler for OnVisitanteSalva; it discards the result of ListarVisitantes, so an empty
        /// list only produces that method's message.
        /// </summary>
        private void RefreshDataGrid()
        {
            ListarVisitantes();
        }

        private void btnVisualizarFacial_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridVisitantes.SelectedItem is Entities.Visitante item)
            {
                // Equipamentos.Count is either zero or more, so the two halves together reduce to
                // Foto != null.
                if ((item.Foto != null && item.Equipamentos.Count > 0) || (item.Foto != null && item.Equipamentos.Count == 0))
                {
                    // A visitor with a photo but no Responsavel is refused.
                    if(item.Responsavel != null)
                    {
                        VisualizarFacial visualizarFacial = new VisualizarFacial(pessoa: null, visitante: item, telaPessoa: false);
                        visualizarFacial.Show();
                    }
                    else
                    {
                        MessageBox.Show("Somente visitantes com responsável associado pode visualizar faciais.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show("O visitante não possuí foto para visualização.", "Atenção", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // With no visitor selected, the facial window still opens, with both pessoa and
                // visitante passed as null.
                VisualizarFacial visualizarFacial = new VisualizarFacial(pessoa: null, visitante: null, telaPessoa: false);
                visualizarFacial.Show();
            }
            
        }
    }
}
