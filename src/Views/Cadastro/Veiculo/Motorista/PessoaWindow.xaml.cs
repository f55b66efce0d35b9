/*
 * Modal dialog that searches people by document, by name, or both, and returns the chosen person
 * to its opener. Both text fields go to ObterPessoas together, so the grid can list several
 * matches. Selecting a row sets pessoaSelecionada and closes the dialog with a true result.
 */
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Pessoa;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BRAVITRA.Views.Cadastro.Veiculo.Motorista
{
    using Pessoa = BRAVITRA.Entities.Pessoa;

    public partial class PessoaWindow : Window
    {
        /// <summary>
        /// This is null until a row is chosen, so read it only after ShowDialog returns true.
        /// </summary>
        public Pessoa pessoaSelecionada { get; private set; }

        public PessoaWindow()
        {
            InitializeComponent();
        }

        private void btnPesquisarPessoa_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var pessoas = new List<Pessoa>();

                using (var session = Config.OpenSession())
                {
                    var pessoaService = new PessoaService(session);

                    // Either field alone is enough, and the search is refused only when both are
                    // empty. The blank field is still passed to the service as it stands.
                    if (string.IsNullOrEmpty(txtPesquisaPessoa.Text) && string.IsNullOrEmpty(txtNome.Text))
                    {
                        MessageBox.Show("Documento ou nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var pessoaServiceResult = pessoaService.ObterPessoas(txtPesquisaPessoa.Text, txtNome.Text);

                    // A null result and an empty list get the same message. In that case the grid
                    // keeps its previous rows.
                    if (pessoaServiceResult == null || pessoaServiceResult.Count == 0)
                    {
                        MessageBox.Show("Pessoa não encontrada na base de dados ou não está ativa.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    pessoas = pessoaServiceResult;
                    dgPessoas.ItemsSource = pessoas;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (dgPessoas.SelectedItem != null)
            {
                pessoaSelecionada = dgPessoas.SelectedItem as Pessoa;

                // The window must have been opened with ShowDialog, because WPF throws when
                // DialogResult is set otherwise.
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Por favor, selecione uma pessoa.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
