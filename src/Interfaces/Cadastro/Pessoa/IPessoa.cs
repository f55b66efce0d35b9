/*
 * Declares the contract for person records and the vehicles, visitors and face credentials tied to
 * them; removing a person and unlinking a visitor take the equipment list, and face operations
 * take an IdFaceProvider.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.Provider;
using System.Collections.Generic;

namespace BRAVITRA.Interfaces.Cadastro.Pessoa
{
    public interface IPessoa
    {
        void EditarVeiculo(long pessoaId, Entities.Veiculo veiculo);
        void SalvarVeiculo(Entities.Veiculo veiculo);
        List<Entities.Pessoa> ObterPessoas();
        void SalvarPessoa(Entities.Pessoa pessoa);
        Entities.Pessoa ObterPorId(long id);
        void EditarPessoa(Entities.Pessoa pessoa, long id);
        void RemoverPessoa(long id, List<Equipamento> equipamentos);
        List<Entities.Visitante> ObterVisitantesComPessoaId(long pessoaId);
        void DesvinculaVisitante(Entities.Visitante visitante, List<Equipamento> equipamentos);
        PasswordResponse ObterSenhaHashESalt(string password, IdFaceProvider provider);
        Entities.Veiculo ObterVeiculoPorPlaca(string placa);
        void DeletarVeiculo(long pessoaId, Entities.Veiculo veiculo);
        Entities.Empresa ObterDocumentoEmpresa(string nome);
        /// <summary>
        /// A call with two string arguments binds to this overload rather than the all-optional
        /// one, since C# prefers the candidate that omits no optional parameters.
        /// </summary>
        List<Entities.Pessoa> ObterPessoas(string documento, string nome);
        void RemoverFaceId(long id, IdFaceProvider idfaceProvider);
        /// <summary>
        /// A call with no arguments binds to the parameterless ObterPessoas, so this overload is
        /// chosen only when at least one filter is passed.
        /// </summary>
        List<Entities.Pessoa> ObterPessoas(string nome = null, string cpf = null, string rg = null, string bloco = null, string numero = null, string status = null, int? qtdRegistros = null);
    }
}
