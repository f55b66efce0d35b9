/*
 * Modal picker that searches visitors by document or name and hands the chosen row back to the
 * caller. A search fills the grid from VisitanteService; choosing a row stores it in
 * visitanteSelecionado and closes the dialog with a true result, which callers check before
 * reading the property.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BRAVITRA.Views.Cadastro.Veiculo.Motorista
{
    using Visitante = BRAVITRA.Entities.Visitante;

    public partial class VisitanteWindow : Window
    {
        /// <summary>
        /// Set only when a row is chosen; it stays null if the dialog is cancelled or closed
        /// otherwise.
        /// </summary>
        public Visitante visitanteSelecionado { get; private set; }

        public VisitanteWindow()
        {
            InitializeComponent();
        }

        private void btnPesquisarVisitante_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var visitantes = new List<Visitante>();

                using (var session = Config.OpenSession())
                {
                    var service = new VisitanteService(session);

                    // Either field alone is enough; with both empty it returns before any query,
                    // though the session is already open.
                    if (string.IsNullOrEmpty(txtPesquisa.Text) && string.IsNullOrEmpty(txtNome.Text))
                    {
                        MessageBox.Show("Documento, ou nome deve ser preenchido.", "Campo obrigatório", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var visitante = service.ObterVisitantes(txtPesquisa.Text, txtNome.Text);

                    // A null or empty result keeps the grid showing the previous search.
                    if (visitante == null || visitante.Count == 0)
                    {
                        MessageBox.Show("Visitante não encontrado na base de dados.", "Não Encontrado", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    visitantes = visitante;

                    dgVisitantes.ItemsSource = visitantes;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnSelecionar_Click(object sender, RoutedEventArgs e)
        {
            if (dgVisitantes.SelectedItem != null)
            {
                visitanteSelecionado = dgVisitantes.SelectedItem as Visitante;
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // Without a selection the dialog stays open.
                MessageBox.Show("Por favor, selecione um Visitante.", "Seleção Necessária", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
