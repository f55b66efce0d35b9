/*
 * Shows the people, visitors and card equipment linked to one vehicle in a window with three
 * grids. The person and visitor grids are filled straight from the vehicle object the caller
 * passes in. The equipment grid comes from a fresh copy of that vehicle, loaded by Id in its own
 * database session. Each distinct equipment linked to the vehicle's card is paired with the card
 * number to make one row.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Veiculo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BRAVITRA.Views.Cadastro.Veiculo
{
    using Pessoa = BRAVITRA.Entities.Pessoa;

    public partial class Detalhes : MetroWindow
    {
        /// <summary>
        /// Each list holds at most one entry, taken from the vehicle's single Pessoa or Visitante
        /// link.
        /// </summary>
        private List<Pessoa> _pessoas = new List<Pessoa>();
        private List<Entities.Visitante> _visitantes = new List<Entities.Visitante>();
        private List<EquipamentoCartaoAggregateDTO> aggregate = new List<EquipamentoCartaoAggregateDTO>();

        public Detalhes(Entities.Veiculo veiculo)
        {
            InitializeComponent();
            PreencherDetalhe(veiculo);
        }

        private void PreencherDetalhe(Entities.Veiculo veiculo)
        {
            if (veiculo.Pessoa != null)
            {
                _pessoas.Add(veiculo.Pessoa);
            }

            if (veiculo.Visitante != null)
            {
                _visitantes.Add(veiculo.Visitante);
            }

            dgVisitantes.ItemsSource = _visitantes;
            dgVPessoas.ItemsSource = _pessoas;

            PreencherGridTag(veiculo);
        }

        private void PreencherGridTag(Entities.Veiculo veiculo)
        {
            using (var session = Config.OpenSession())
            {
                try
                {
                    var service = new VeiculoService(session);
                    // This lambda queries equipment for the reloaded vehicle's card. If there is
                    // no card or no linked equipment, it leaves DataGridTag's ItemsSource
                    // untouched.
                    Action<Entities.Veiculo> equipamentosIds = v =>
                    {
                        if (v?.Cartao != null)
                        {
                            // Distinct leaves one row per equipment, so three links to two devices
                            // give two rows.
                            var equipamentos = session.Query<CartaoPessoaVisitanteEquipamento>()
                               .Where(x => x.Cartao == v.Cartao)
                               .Select(x => x.Equipamento)
                               .Distinct()
                               .ToList();

                            if (equipamentos.Any())
                            {
                                var aggregate = equipamentos.Select(equipamento => new EquipamentoCartaoAggregateDTO
                                {
                                    Numero = v.Cartao.NumeroCartao,
                                    Equipamento = equipamento
                                }).ToList();

                                DataGridTag.ItemsSource = aggregate;
                            }
                        }

                    };

                    var veiculoBanco = service.GetById(veiculo.Id);

                    equipamentosIds(veiculoBanco);
                }
                catch (Exception ex)
                {
                    // Any failure in the reload or the query ends here with a message. The person
                    // and visitor grids were already filled by then.
                    MessageBox.Show("Ocorreu um erro inesperado: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
