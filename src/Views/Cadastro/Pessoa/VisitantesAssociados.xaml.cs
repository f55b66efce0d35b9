/*
 * Shows a list of visitors in a grid, labelled with the name of the first visitor's Responsavel.
 * With a null or empty list, the window opens with both the name and the grid left unset.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Views.Cadastro.Pessoa
{
    using Visitante = BRAVITRA.Entities.Visitante;

    /// <summary>
    /// Interaction logic for VisitantesAssociados.xaml
    /// </summary>
    public partial class VisitantesAssociados : MetroWindow
    {
        public VisitantesAssociados(List<Visitante> visitantes = null)
        {
            InitializeComponent();

            if (visitantes != null && visitantes.Count > 0)
            {
                ListarVisitantesAssociadosPesssoa(visitantes);
            }
        }

        private void ListarVisitantesAssociadosPesssoa(List<Visitante> visitantes)
        {
            // This method is reached only from the constructor after the Count > 0 check, so First
            // never sees an empty list.
            txtNome.Text = visitantes.Select(x => x.Responsavel.Nome).First();
            DataGridVisitantes.ItemsSource = visitantes;
            DataGridVisitantes.Items.Refresh();
        }
    }
}
