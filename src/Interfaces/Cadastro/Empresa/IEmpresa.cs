/*
 * Declares the contract for company records, including Pessoa and Visitante records reached
 * through a company id; implementing classes supply all of the behavior.
 */
using System.Collections.Generic;
using BRAVITRA.Entities;

namespace BRAVITRA.Interfaces.Cadastro.Empresa
{
    public interface IEmpresa
    {
        List<Entities.Empresa> ObterEmpresas();
        void SalvarEmpresa(Entities.Empresa empresa);
        void EditarEmpresa(Entities.Empresa empresa, long empresaId);
        Entities.Empresa ObterPorNome(string nome);
        List<Entities.Pessoa> ObterPessoasPorEmpresa(long empresaId);
        List<Entities.Visitante> ObterVisitantesPorEmpresa(long empresaId);
        /// <summary>
        /// Argument order differs between edits: EditarEmpresa takes the entity and then the id,
        /// while EditarPessoa and EditarVisitante take the id first.
        /// </summary>
        void EditarPessoa(long empresaId, Entities.Pessoa pessoa);
        void SalvarPessoa(Entities.Pessoa pessoa);
        void EditarVisitante(long empresaId, Entities.Visitante visitante);
        void SalvarVisitante(Entities.Visitante visitante);
        Entities.Empresa ListarEmpresasPorNome(string nomeEmpresa);
        void RemoverEmpresa(long empresaId);
        /// <summary>
        /// A call with no arguments binds to the parameterless ObterEmpresas, because C# prefers
        /// the overload that omits no optional parameters; passing any filter selects this one.
        /// </summary>
        List<Entities.Empresa> ObterEmpresas(string nome = null, string cnpj = null, string telefone = null, string email = null, string status = null, int? qtdRegistros = null);
    }
}
