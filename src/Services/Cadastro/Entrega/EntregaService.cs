/*
 * Searches deliveries (Entrega) for the windows and for the report, over one NHibernate session.
 * Both ObterEntregas overloads start from Filtrar, which applies the filters they share: code,
 * person name and registration dates. Each overload then adds its own filters. Both end in Listar,
 * which orders newest first, applies the row cap and fetches each delivery's Pessoa in the same
 * query.
 */
using BRAVITRA.Interfaces.Cadastro.Entrega;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Services.Cadastro.Entrega
{
    /// <summary>
    /// Every query loads the delivery's person, because the windows bind, sort and e-mail by it
    /// after the session has closed.
    /// </summary>
    public class EntregaService : GestaoService<Entities.Entrega>, IEntrega
    {
        public EntregaService(ISession session) : base(session)
        {
        }

        public Entities.Entrega ObterPorCodigoEntrega(string codigoEntrega)
        {
            // Matches the code exactly, with the delivery's Pessoa joined in. The result is null
            // when no delivery has that code.
            return _session.Query<Entities.Entrega>().Fetch(x => x.Pessoa).FirstOrDefault(x => x.Codigo == codigoEntrega);
        }

        /// <summary>
        /// The windows' search: code, the resident's name, registration dates, picked up or not,
        /// a row cap, or only this month's deliveries.
        /// </summary>
        public List<Entities.Entrega> ObterEntregas(string codigoEntrega, string pessoaVisitante, DateTime? dataInicio, DateTime? dataFim, bool? recebido, int? qtdRegistros = null, bool apenasMesAtual = false)
        {
            // pessoaVisitante is matched against the name of the delivery's Pessoa, piece by
            // piece, as Filtrar does.
            var query = Filtrar(codigoEntrega, pessoaVisitante, dataInicio, dataFim);

            if (recebido.HasValue)
            {
                // A null recebido keeps both received and pending deliveries.
                query = query.Where(x => x.MoradorRecebeu == recebido.Value);
            }

            if (apenasMesAtual)
            {
                // Midnight on the first day of the current month, local time. This bound is added
                // to any dataInicio filter, so whichever lower bound is later decides.
                var inicioMes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                query = query.Where(x => x.DataCadastro >= inicioMes);
            }

            return Listar(query, qtdRegistros);
        }

        /// <summary>
        /// The report's search: status is "Recebido", "Não Recebido" or "Todos", responsavel the
        /// operator who received it, bloco and numero the resident's.
        /// </summary>
        public List<Entities.Entrega> ObterEntregas(string codigo = null, string destinatario = null, DateTime? dataInicio = null, DateTime? dataFim = null, string status = null, string responsavel = null, string bloco = null, string numero = null, int? qtdRegistros = null)
        {
            var query = Filtrar(codigo, destinatario, dataInicio, dataFim);

            if (!string.IsNullOrWhiteSpace(status) && status != "Todos")
            {
                // Any status other than "Recebido", such as "Não Recebido", keeps only the
                // deliveries not yet received.
                bool recebido = status == "Recebido";
                query = query.Where(x => x.MoradorRecebeu == recebido);
            }

            if (!string.IsNullOrWhiteSpace(responsavel))
            {
                // Exact match on the operator's name.
                query = query.Where(x => x.Responsavel == responsavel);
            }

            if (!string.IsNullOrWhiteSpace(bloco))
            {
                query = query.Where(x => x.Pessoa.Bloco == bloco);
            }

            if (!string.IsNullOrWhiteSpace(numero))
            {
                query = query.Where(x => x.Pessoa.Numero == numero);
            }

            return Listar(query, qtdRegistros);
        }

        private IQueryable<Entities.Entrega> Filtrar(string codigo, string nomePessoa, DateTime? dataInicio, DateTime? dataFim)
        {
            var query = _session.Query<Entities.Entrega>();

            if (!string.IsNullOrWhiteSpace(codigo))
            {
                query = query.Where(x => x.Codigo == codigo);
            }

            if (!string.IsNullOrWhiteSpace(nomePessoa))
            {
                // Every space-separated piece must occur in the person's name, so two words typed
                // in either order find the same name.
                foreach (var parteNome in nomePessoa.Split(' '))
                {
                    query = query.Where(x => x.Pessoa.Nome.Contains(parteNome));
                }
            }

            if (dataInicio.HasValue)
            {
                // The time of day is dropped, so the whole start day is included.
                var inicio = dataInicio.Value.Date;
                query = query.Where(x => x.DataCadastro >= inicio);
            }

            if (dataFim.HasValue)
            {
                // The whole end day is included. For an end date D at 14:30, the bound becomes D+1
                // at 00:00 and the comparison is strict, so a delivery at 23:59 on D still passes.
                var fim = dataFim.Value.Date.AddDays(1);
                query = query.Where(x => x.DataCadastro < fim);
            }

            return query;
        }

        private static List<Entities.Entrega> Listar(IQueryable<Entities.Entrega> query, int? qtdRegistros)
        {
            // Newest first. Ordering happens before the cap, so a cap of 100 keeps the 100 most
            // recent deliveries.
            query = query.OrderByDescending(x => x.DataCadastro);

            // A cap of zero, a negative cap or no cap returns every match.
            if (qtdRegistros.HasValue && qtdRegistros.Value > 0)
            {
                query = query.Take(qtdRegistros.Value);
            }

            // Fetch is applied last, after ordering and the cap, and loads each row's Pessoa in
            // the same query.
            return query.Fetch(x => x.Pessoa).ToList();
        }
    }
}
