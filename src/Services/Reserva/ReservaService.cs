/*
 * Keeps reservations current and queries them. A maintenance pass first deactivates active
 * reservations dated before today, then deletes inactive ones older than a configured number of
 * months, flushing the shared session after each step. Lookups either check for an exact duplicate
 * or return a filtered, newest-first list built in memory from all reservations with their person
 * and visitor loaded.
 */
using BRAVITRA.Entities;
using BRAVITRA.Interfaces.Reserva;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;

namespace BRAVITRA.Services.Reserva
{
    public class ReservaService : GestaoService<Entities.Reserva>, IReserva
    {
        public ReservaService(ISession session) : base(session) { }

        /// <summary>
        /// Order matters: deactivation runs first, so a reservation that turns inactive here and is
        /// already older than the limit is deleted in the same call.
        /// </summary>
        public void VerificarEAtualizarReservas()
        {
            AtualizarReservas();
            ExcluirReservasAntigas();
        }

        /// <summary>
        /// Equality is exact on all three values, so the time of day in DataReserva must match as
        /// well for a hit.
        /// </summary>
        public bool VerificarReservaExistente(string area, string observacao, DateTime dataReserva)
        {
            try
            {
                var existeReserva = _session.Query<Entities.Reserva>()
                    .Any(r => r.Area == area &&
                              r.Observacao == observacao &&
                              r.DataReserva == dataReserva);

                return existeReserva;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The month count comes from the MesesASubtrair app setting; with 6 the limit is six
        /// months before now. A missing or non-numeric setting fails TryParse, so the method throws
        /// before deleting anything.
        /// </summary>
        private void ExcluirReservasAntigas()
        {
            try
            {
                int mesesASubtrair;
                if (!int.TryParse(ConfigurationManager.AppSettings["MesesASubtrair"], out mesesASubtrair))
                {
                    throw new Exception("Valor inválido para 'MesesASubtrair' no App.config");
                }
                DateTime dataLimite = DateTime.Now.AddMonths(-mesesASubtrair);

                // Only inactive reservations before the limit whose Pago is not false are deleted;
                // unpaid ones are kept.
                var reservasParaExcluir = _session.Query<Entities.Reserva>()
                            .Where(r => !r.Ativo && r.DataReserva < dataLimite && r.Pago != false).ToList();

                foreach (var reserva in reservasParaExcluir)
                {
                    _session.Delete(reserva);
                }

                    // Flush sends the deletes to the database; this method opens no transaction of
                    // its own.
                    _session.Flush();
            }
            catch (Exception ex)
            {
                throw new Exception("Erro ao excluir reservas antigas.", ex);
            }

        }

        private void AtualizarReservas()
        {
            try
            {
                // hoje is today at midnight, so a reservation dated any time today stays active
                // and only earlier ones are switched off and stamped with the current time.
                DateTime hoje = DateTime.Today;
                var reservasParaAtualizar = _session.Query<Entities.Reserva>()
                                                    .Where(r => r.Ativo == true && r.DataReserva < hoje)
                                                    .ToList();

                foreach (Entities.Reserva reserva in reservasParaAtualizar)
                {
                    reserva.Ativo = false;
                    reserva.DataAtualizacao = DateTime.Now;
                    _session.Update(reserva);
                }
                _session.Flush();
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// All reservations are fetched with Pessoa and Visitante loaded eagerly, then each filter
        /// runs in memory and they combine with AND; a null or blank argument skips its filter.
        /// </summary>
        public List<Entities.Reserva> ObterReservas(string area = null, string responsavel = null, DateTime? dataInicio = null,
                                                    DateTime? dataFim = null, string status = null, string pago = null, int? qtdRegistros = null)
        {
            var reservas = _session.Query<Entities.Reserva>()
                                   .Fetch(x => x.Pessoa)
                                   .Fetch(x => x.Visitante)
                                   .ToList();

            if (!string.IsNullOrWhiteSpace(area))
            {
                reservas = reservas.Where(x => x.Area == area).ToList();
            }

            if (!string.IsNullOrWhiteSpace(responsavel))
            {

                // Each name word must match either the Pessoa name or the Visitante name; both sides
                // are upper-cased, so matching ignores case.
                var nomeComponentes = responsavel.Split(new[] { ' ', '\u0001' }, StringSplitOptions.RemoveEmptyEntries);

                // With "Ana Souza" a row survives only if ANA and also SOUZA each appear in its
                // Pessoa or Visitante name, checked word by word.
                foreach (var parteNome in nomeComponentes)
                {
                    reservas = reservas.Where(x =>
                        (x.Pessoa != null && x.Pessoa.Nome.ToUpper().Contains(parteNome.ToUpper())) ||
                        (x.Visitante != null && x.Visitante.Nome.ToUpper().Contains(parteNome.ToUpper()))).ToList();
                }
            }

            if (dataInicio.HasValue)
            {
                reservas = reservas.Where(x => x.DataReserva >= dataInicio.Value).ToList();
            }

            if (dataFim.HasValue)
            {
                // Makes the end date inclusive: a dataFim of midnight on the 10th becomes 23:59:59
                // on the 10th.
                var fim = dataFim.Value.AddDays(1).AddSeconds(-1);
                reservas = reservas.Where(x => x.DataReserva <= fim).ToList();
            }

            if (!string.IsNullOrWhiteSpace(status) && status != "Todos")
            {
                var ativo = status == "Ativo";
                reservas = reservas.Where(x => x.Ativo == ativo).ToList();
            }

            if (!string.IsNullOrWhiteSpace(pago) && pago != "Todos")
            {
                // Likewise, any value other than "Pago" selects reservations whose Pago equals
                // false.
                var reservaPaga = pago == "Pago";
                reservas = reservas.Where(x => x.Pago == reservaPaga).ToList();
            }

            // Sorting comes before Take, so qtdRegistros of 10 returns the ten latest matches;
            // zero or a negative count returns them all.
            reservas = reservas.OrderByDescending(x => x.DataReserva).ToList();

            if (qtdRegistros.HasValue && qtdRegistros.Value > 0)
            {
                reservas = reservas.Take(qtdRegistros.Value).ToList();
            }

            return reservas.ToList();
        }

    }
}
