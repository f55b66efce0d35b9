/*
 * Declares a reservation existence check, a parameterless check-and-update step and a filtered
 * listing.
 */
using System;
using System.Collections.Generic;
using BRAVITRA.Entities;

namespace BRAVITRA.Interfaces.Reserva
{
    public interface IReserva
    {
        bool VerificarReservaExistente(string area, string observacao, DateTime dataReserva);
        void VerificarEAtualizarReservas();
        /// <summary>
        /// Every filter is optional, so ObterReservas() is a valid call that passes only nulls.
        /// </summary>
        List<Entities.Reserva> ObterReservas(string area = null, string responsavel = null, DateTime? dataInicio = null, DateTime? dataFim = null, string status = null, string pago = null, int? qtdRegistros = null);
    }
}
