/*
 * Shows a company's observations, people and visitors read-only, taken from the entity passed in,
 * with no database access.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Views.Cadastro.Empresa
{
    using Visitante = BRAVITRA.Entities.Visitante;
    using Pessoa = BRAVITRA.Entities.Pessoa;

    /// <summary>
    /// Interaction logic for Detalhes.xaml
    /// </summary>
    public partial class Detalhes : MetroWindow
    {
        private List<Pessoa> _pessoas = new List<Pessoa>();
        private List<Visitante> _visitantes = new List<Visitante>();

        public Detalhes(BRAVITRA.Entities.Empresa empresa)
        {
            InitializeComponent();

            PreencherDetalheEmpresa(empresa);
        }

        private void PreencherDetalheEmpresa(BRAVITRA.Entities.Empresa empresa)
        {
            txtObs.Text = empresa.Observacoes;
            // Both collections must be non-null, since ToList throws on null; the grids get
            // copies, not the entity's collections.
            _pessoas = empresa.Pessoas.ToList();
            _visitantes = empresa.Visitantes.ToList();
            dgVisitantes.ItemsSource = _visitantes;
            dgVPessoas.ItemsSource = _pessoas;
        }
    }
}
