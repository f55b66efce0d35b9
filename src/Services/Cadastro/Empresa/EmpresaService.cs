/*
 * Queries and edits companies (Empresa) and the persons and visitors linked to them, all over one
 * NHibernate session that the caller supplies. Every lookup of companies passes its result through
 * CarregarVinculos, so each company comes back with its Pessoas and Visitantes collections already
 * loaded. Each write runs in its own transaction, through EmTransacao or the same pattern written
 * inline, so each one commits by itself. RemoverEmpresa first calls DesativarVisitantes, which
 * commits once per visitor, and only then deletes the company in a separate transaction. A failure
 * during the delete therefore does not undo the visitors already deactivated.
 */
using BRAVITRA.Interfaces.Cadastro.Empresa;
using BRAVITRA.Services.Cadastro.Visitante;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRAVITRA.Services.Cadastro.Empresa
{
    using Pessoa = BRAVITRA.Entities.Pessoa;
    using Visitante = BRAVITRA.Entities.Visitante;

    public class EmpresaService : GestaoService<Entities.Empresa>, IEmpresa
    {
        /// <summary>
        /// Every method here works on the session passed in, used as _session. None of them opens
        /// or closes it, so the caller owns its lifetime.
        /// </summary>
        public EmpresaService(ISession session) : base(session)
        {
        }

        /// <summary>
        /// Persons and visitors are loaded with each company, because the windows read them after
        /// the session has closed.
        /// </summary>
        public List<Entities.Empresa> ObterEmpresas()
        {
            return CarregarVinculos(_session.Query<Entities.Empresa>().ToList());
        }

        /// <summary>
        /// Each argument that is not blank adds one filter, and all of the filters must hold.
        /// </summary>
        public List<Entities.Empresa> ObterEmpresas(string nome = null, string cnpj = null, string telefone = null, string email = null, string status = null, int? qtdRegistros = null)
        {
            var query = _session.Query<Entities.Empresa>();

            if (!string.IsNullOrWhiteSpace(nome))
            {
                // The name is split on spaces, and every piece must occur somewhere in Nome, in
                // any order. So "CENTRO PADARIA" finds "PADARIA DO CENTRO LTDA".
                foreach (var parteNome in nome.Split(' '))
                {
                    query = query.Where(x => x.Nome.Contains(parteNome));
                }
            }

            // CNPJ, telephone and e-mail must match exactly, including any formatting.
            if (!string.IsNullOrWhiteSpace(cnpj))
            {
                query = query.Where(x => x.CNPJ == cnpj);
            }

            if (!string.IsNullOrWhiteSpace(telefone))
            {
                query = query.Where(x => x.Telefone == telefone);
            }

            if (!string.IsNullOrWhiteSpace(email))
            {
                query = query.Where(x => x.Email == email);
            }

            if (!string.IsNullOrWhiteSpace(status) && status != "Todos")
            {
                bool ativo = status == "Ativo";
                query = query.Where(x => x.Ativo == ativo);
            }

            // Sorting happens before the cap, so a cap of 50 keeps the first 50 companies in name
            // order.
            query = query.OrderBy(x => x.Nome);

            // A cap of zero, a negative cap or no cap returns every match.
            if (qtdRegistros.HasValue && qtdRegistros.Value > 0)
            {
                query = query.Take(qtdRegistros.Value);
            }

            return CarregarVinculos(query.ToList());
        }

        public Entities.Empresa ObterPorNome(string nome)
        {
            // Exact name match. The result is null when no company has that name.
            var empresa = _session.Query<Entities.Empresa>().FirstOrDefault(x => x.Nome == nome);
            // The company is wrapped in a one-element list only so that CarregarVinculos can be
            // reused, and Single unwraps it again.
            return empresa == null ? null : CarregarVinculos(new List<Entities.Empresa> { empresa }).Single();
        }

        public Entities.Empresa ListarEmpresasPorNome(string nomeEmpresa)
        {
            // Returns one company, not a list: the first row whose Nome contains nomeEmpresa, or
            // null if there is none.
            var empresa = _session.Query<Entities.Empresa>().FirstOrDefault(x => x.Nome.Contains(nomeEmpresa));
            return empresa == null ? null : CarregarVinculos(new List<Entities.Empresa> { empresa }).Single();
        }

        public void SalvarEmpresa(Entities.Empresa empresa)
        {
            Salvar(empresa);
        }

        /// <summary>
        /// Only the company's own fields are copied onto the stored row; its persons and visitors
        /// are linked and unlinked through EditarPessoa and EditarVisitante.
        /// </summary>
        public void EditarEmpresa(Entities.Empresa empresa, long empresaId)
        {
            // Follows the same commit-or-rollback pattern as EmTransacao, written inline here.
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    // A missing company throws inside the try block, so the transaction is rolled
                    // back before the exception leaves the method.
                    var existente = _session.Get<Entities.Empresa>(empresaId) ?? throw new Exception("Cadastro não encontrado");
                    // There is no Save or Update call here. Because existente belongs to the
                    // session, NHibernate writes the changed fields when the transaction commits.
                    // DataAtualizacao is copied from the argument, so the caller must set it.
                    existente.Nome = empresa.Nome;
                    existente.CNPJ = empresa.CNPJ;
                    existente.Email = empresa.Email;
                    existente.Telefone = empresa.Telefone;
                    existente.Observacoes = empresa.Observacoes;
                    existente.Ativo = empresa.Ativo;
                    existente.DataAtualizacao = empresa.DataAtualizacao;
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public List<Pessoa> ObterPessoasPorEmpresa(long empresaId)
        {
            // Persons with no company never match this query.
            return _session.Query<Pessoa>().Where(x => x.Empresa.Id == empresaId).ToList();
        }

        public List<Visitante> ObterVisitantesPorEmpresa(long empresaId)
        {
            return _session.Query<Visitante>().Where(x => x.Empresa.Id == empresaId).ToList();
        }

        /// <summary>
        /// Links the person to the company, or unlinks it when its Empresa is null.
        /// </summary>
        public void EditarPessoa(long empresaId, Pessoa pessoa)
        {
            EmTransacao(() =>
            {
                // A person id with no row throws, and the transaction is rolled back.
                var existente = _session.Get<Pessoa>(pessoa.Id) ?? throw new Exception("Pessoa não encontrada.");
                // Only whether pessoa.Empresa is null is read. Any non-null value links the person
                // to empresaId, whatever company it names. If empresaId has no row, Get returns
                // null and the person ends up unlinked.
                existente.Empresa = pessoa.Empresa == null ? null : _session.Get<Entities.Empresa>(empresaId);
            });
        }

        /// <summary>
        /// Links the visitor to the company, or unlinks it when its Empresa is null.
        /// </summary>
        public void EditarVisitante(long empresaId, Visitante visitante)
        {
            EmTransacao(() =>
            {
                var existente = _session.Get<Visitante>(visitante.Id) ?? throw new Exception("Visitante não encontrado.");
                // Follows the same rule as EditarPessoa: only whether visitante.Empresa is null
                // matters, and the link always goes to empresaId.
                existente.Empresa = visitante.Empresa == null ? null : _session.Get<Entities.Empresa>(empresaId);
            });
        }

        public void SalvarPessoa(Pessoa pessoa)
        {
            // SaveOrUpdate inserts the person if its Id marks it as new, and updates the stored
            // row otherwise.
            EmTransacao(() => _session.SaveOrUpdate(pessoa));
        }

        public void SalvarVisitante(Visitante visitante)
        {
            EmTransacao(() => _session.SaveOrUpdate(visitante));
        }

        /// <summary>
        /// As the company's confirmations say: its visitors are deactivated as VisitanteService
        /// deactivates one (taken off its terminals), and their vehicles are deleted as an inactive
        /// visitor's are, with their tags.
        /// </summary>
        public void DesativarVisitantes(long empresaId)
        {
            // A second service working on this same session, created anew for each call.
            var visitanteService = new VisitanteService(_session);
            foreach (var visitante in ObterVisitantesPorEmpresa(empresaId))
            {
                // Only active visitors are deactivated, but the vehicles of every visitor are
                // passed on, whether the visitor is active or not.
                if (visitante.Ativo)
                {
                    // ToList gives DesativarVisitante a separate list of the visitor's equipment,
                    // not the mapped collection itself.
                    visitanteService.DesativarVisitante(visitante.Id, visitante.Equipamentos.ToList());
                    // Ativo is set on the loaded visitor, so the commit writes the change. Each
                    // visitor gets its own transaction, so a failure stops the loop with the
                    // earlier visitors already committed.
                    EmTransacao(() => visitante.Ativo = false);
                }
                // The loop runs over a copy of Veiculos, so the live collection is not being
                // enumerated while EditarVeiculo runs for each vehicle.
                foreach (var veiculo in visitante.Veiculos.ToList())
                {
                    visitanteService.EditarVeiculo(visitante.Id, veiculo);
                }
            }
        }

        /// <summary>
        /// Deletes the company as its confirmation says: its persons are unlinked, its visitors are
        /// deactivated with their vehicles deleted (DesativarVisitantes), and unlinked.
        /// </summary>
        public void RemoverEmpresa(long empresaId)
        {
            // Runs before, and outside, the delete transaction. Its commits stay even if the
            // company then cannot be found or deleted.
            DesativarVisitantes(empresaId);
            EmTransacao(() =>
            {
                var empresa = _session.Get<Entities.Empresa>(empresaId) ?? throw new Exception("Cadastro não encontrado.");

                // Before the Delete call, each linked person and visitor has its Empresa cleared,
                // and the company's collections are emptied. This way no loaded person or visitor
                // still references the deleted company.
                foreach (var pessoa in empresa.Pessoas)
                {
                    pessoa.Empresa = null;
                }

                foreach (var visitante in empresa.Visitantes)
                {
                    visitante.Empresa = null;
                }

                empresa.Pessoas.Clear();
                empresa.Visitantes.Clear();
                _session.Delete(empresa);
            });
        }

        /// <summary>
        /// Runs acao in a new transaction. If acao returns, the transaction commits; if it throws,
        /// the transaction rolls back and the same exception is rethrown. Any changes acao makes to
        /// entities of this session are written at commit.
        /// </summary>
        private void EmTransacao(Action acao)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    acao();
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads each company's Pessoas and Visitantes while the session is still open, so they can
        /// be read after it closes. Returns the same list it was given, and an empty list simply
        /// passes through.
        /// </summary>
        private static List<Entities.Empresa> CarregarVinculos(List<Entities.Empresa> empresas)
        {
            foreach (var empresa in empresas)
            {
                NHibernateUtil.Initialize(empresa.Pessoas);
                NHibernateUtil.Initialize(empresa.Visitantes);
            }
            return empresas;
        }
    }
}
