/*
 * Modal dialog that looks up a company by name and hands the chosen one back to its opener. A
 * search shows at most one row, the single company that ObterPorNome returns. Picking a row and
 * pressing select stores it in empresaSelecionada and closes the dialog with a true result.
 */
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Empresa;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BRAVITRA.Views.Cadastro.Veiculo.Motorista
{
    using Empresa = BRAVITRA.Entities.Empresa;

    /// <summary>
    /// Interaction logic for EmpresaWindow.xaml
    /// </summary>
    public partial class EmpresaWindow : Window
    {
        /// <summary>
        /// This stays null until a row is selected, so the opener should read it only when
        /// ShowDialog returned true.
        /// </summary>
        public Empresa empresaSelecionada { get; private set; }

        public EmpresaWindow()
        {
            InitializeComponent();
        }

        private void btnPesquisarEmpresa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var empresas = new List<Empresa>();

                using (var session = Config.OpenSession())
                {
                    var empresaService = new EmpresaService(session);

                    // An empty name stops the search before any query runs. The session opened
                    // above is still disposed by the using block.
                    if (string.IsNullOrEmpty(txtPesquisaEmpresa.Text))
                    {
                        MessageBox.Show("Nome deve ser preenchido.", "Campo Obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var empresa = empresaService.ObterPorNome(txtPesquisaEmpresa.Text);

                    if (empresa == null)
                    {
                        MessageBox.Show("Empresa não encontrada na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    empresas.Add(empresa);
                    // Each search replaces the grid source with a new one-item list, so earlier
                    // results are discarded.
                    dgEmpresas.ItemsSource = empresas;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (dgEmpresas.SelectedItem != null)
            {
                empresaSelecionada = dgEmpresas.SelectedItem as Empresa;

                // Setting DialogResult only works when the window was opened with ShowDialog.
                // Otherwise WPF throws InvalidOperationException.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma empresa.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
