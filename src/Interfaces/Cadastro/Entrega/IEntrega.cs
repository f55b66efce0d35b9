/*
 * Declares delivery lookups: one by delivery code and two overloads that return filtered lists.
 */
using System;
using System.Collections.Generic;

namespace BRAVITRA.Interfaces.Cadastro.Entrega
{
    public interface IEntrega
    {
        Entities.Entrega ObterPorCodigoEntrega(string codigoEntrega);
        List<BRAVITRA.Entities.Entrega> ObterEntregas(string codigoEntrega, string pessoaVisitante, DateTime? dataInicio, DateTime? dataFim, bool? recebido, int? qtdRegistros = null, bool apenasMesAtual = false);
        /// <summary>
        /// A call with no arguments resolves to this overload, since the other overload's first
        /// five parameters are required.
        /// </summary>
        List<BRAVITRA.Entities.Entrega> ObterEntregas(string codigo = null, string destinatario = null, DateTime? dataInicio = null, DateTime? dataFim = null, string status = null, string responsavel = null, string bloco = null, string numero = null, int? qtdRegistros = null);
    }
}
