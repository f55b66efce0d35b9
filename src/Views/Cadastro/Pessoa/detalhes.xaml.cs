/*
 * Shows one `Pessoa` read-only: its release period, location fields, notes, and its vehicle and
 * equipment grids. Everything is filled once, from the constructor.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Views.Cadastro.Pessoa
{
    using Veiculo = BRAVITRA.Entities.Veiculo;

    /// <summary>
    /// Lógica interna para detalhes.xaml
    /// </summary>
    public partial class Detalhes : MetroWindow
    {
        private List<Veiculo> _veiculos = new List<Veiculo>();

        public Detalhes(Entities.Pessoa pessoa)
        {
            InitializeComponent();
            PreencherDetalhePessoa(pessoa);
        }

        /// <summary>
        /// Both grids get list copies of the entity's collections, so they bind to the items as
        /// they were when the window opened.
        /// </summary>
        private void PreencherDetalhePessoa(Entities.Pessoa pessoa)
        {
            // Exibir as informações da pessoa nos campos
            dpInicioLiberacao.SelectedDate = pessoa.InicioLiberacao;
            dpFimLiberacao.SelectedDate = pessoa.FimLiberacao;

            txtBloco.Text = pessoa.Bloco;
            txtAndar.Text = pessoa.Andar;
            txtNumero.Text = pessoa.Numero;
            txtObs.Text = pessoa.Observacoes;

            _veiculos = pessoa.Veiculos.ToList();
            dgVeiculos.ItemsSource = _veiculos;
            dgVeiculos.Items.Refresh();

            DataGridEquipamentos.ItemsSource = pessoa.Equipamentos.ToList();
        }
    }
}
