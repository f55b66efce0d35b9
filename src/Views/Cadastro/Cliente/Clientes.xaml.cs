/*
 * Lists clients from the database in a grid and opens the form window that creates or edits one.
 * Listing opens a short-lived NHibernate session, loads every client through ClienteService and
 * binds the result to DataGridClientes. Editing hands the grid's selected entity to CriarCliente,
 * while creating brings forward any CriarCliente window that is already open.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Cliente;
using NHibernate;
using System;
using System.Linq;
using System.Windows;

namespace BRAVITRA.Views.Cadastro.Cliente
{
    /// <summary>
    /// Interaction logic for Clientes.xaml
    /// </summary>
    public partial class Clientes : MetroWindow
    {
        public Clientes()
        {
            InitializeComponent();
        }

        private void btnCriar_Click(object sender, RoutedEventArgs e)
        {
            // OfType matches every open CriarCliente, including edit windows opened by
            // btnAlterar_Click, so while one of those is open this button brings it forward
            // instead of opening a blank form.
            var openWindow = Application.Current.Windows.OfType<CriarCliente>().FirstOrDefault();

            if (openWindow != null)
            {
                // A minimized window is restored before it is activated so that it becomes visible
                // again.
                if (openWindow.WindowState == WindowState.Minimized)
                {
                    openWindow.WindowState = WindowState.Normal;
                }

                openWindow.Activate();

                return;
            }

            var criarClienteWindow = new CriarCliente();
            criarClienteWindow.Show();
        }

        private void btnListar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ChangeIsEnabled is called with true before the query and with false in the
                // finally block, so the false call runs whether the load succeeds, finds nothing
                // or throws.
                this.ChangeIsEnabled(true);

                using (ISession session = Config.OpenSession())
                {
                    ClienteService service = new ClienteService(session);

                    var list = service.ObterTodos().ToList();

                    if (list is null || list.Count == 0)
                    {
                        MessageBox.Show("Não existem clientes cadastrados na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);

                        // Clearing the source keeps rows from an earlier listing from staying on
                        // screen after the empty-result message.
                        DataGridClientes.ItemsSource = null;

                        return;
                    }

                    DataGridClientes.ItemsSource = list;
                    DataGridClientes.Items.Refresh();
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

        private void btnAlterar_Click(object sender, RoutedEventArgs e)
        {
            // The as cast yields null when nothing is selected, which falls through to the
            // message; each click with a selection opens a new CriarCliente, with no check for one
            // already open.
            var cliente = DataGridClientes.SelectedItem as Entities.Cliente;

            if (cliente != null)
            {
                var editUserWindow = new CriarCliente(cliente);
                editUserWindow.Show();

                return;
            }

            MessageBox.Show("Por favor, selecione um cliente para alteração.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
