/*
 * Read-only details window for one visitor: the constructor copies the visitor's release period,
 * company, responsible person, notes, vehicles and equipment into the controls once, and nothing
 * here writes back to the visitor.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using BRAVITRA.Entities;

namespace BRAVITRA.Views.Cadastro.Visitante
{
    using Veiculo = BRAVITRA.Entities.Veiculo;

    /// <summary>
    /// Interaction logic for Detalhes.xaml
    /// </summary>
    public partial class Detalhes : MetroWindow
    {
        /// <summary>
        /// Holds the list taken from visitante.Veiculos that the vehicle grid is bound to; it stays
        /// empty until PreencherDetalhePessoa replaces it.
        /// </summary>
        private List<Veiculo> _veiculos = new List<Veiculo>();
        public Detalhes(Entities.Visitante visitante)
        {
            InitializeComponent();
            PreencherDetalhePessoa(visitante);
        }
        private void PreencherDetalhePessoa(Entities.Visitante visitante)
        {
            dpInicioLiberacao.SelectedDate = visitante.InicioLiberacao;
            dpFimLiberacao.SelectedDate = visitante.FimLiberacao;
            // The null-conditional access leaves the box empty when no company or responsible
            // person is linked.
            txtEmpresa.Text = visitante.Empresa?.Nome;
            txtPessoa.Text = visitante.Responsavel?.Nome;
            txtObs.Text = visitante.Observacoes;
            _veiculos = visitante.Veiculos.ToList();
            dgVeiculos.ItemsSource = _veiculos;
            dgVeiculos.Items.Refresh();
            DataGridEquipamentos.ItemsSource = visitante.Equipamentos.ToList();
        }
    }
}
