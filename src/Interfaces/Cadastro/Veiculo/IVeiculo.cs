/*
 * Declares vehicle lookups, existence checks by person or by visitor, saving with an optional card
 * and equipment, and tag removal.
 */
using System.Collections.Generic;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Interfaces.Cadastro.Veiculo
{
    public interface IVeiculo
    {
        Entities.Veiculo ValidarVeiculoExistentePessoa(string placaVeiculo, long pessoaId);
        Entities.Veiculo ValidarVeiculoExistenteVisitante(string placaVeiculo, long visitanteId);
        List<Entities.Veiculo> ObterVeiculos();
        Entities.Veiculo ObterVeiculo(string placa);
        bool ObterVeiculoVisitante(long visitanteId);
        /// <summary>
        /// cartao, equipamento and isUpdate are optional, so SalvarVeiculo(veiculo) on its own is a
        /// valid call that passes null, null and false.
        /// </summary>
        void SalvarVeiculo(Entities.Veiculo veiculo, Cartao cartao = null, Equipamento equipamento = null, bool isUpdate = false);
        void RemoverTag(long cartaoId, Entities.Veiculo veiculo, Equipamento equipamento);
        Entities.Veiculo ObterVeiculoPorId(long id);
        void Editar(Entities.Veiculo entidade, long id);
        /// <summary>
        /// A call with no arguments binds to the parameterless ObterVeiculos, not to this overload.
        /// </summary>
        List<Entities.Veiculo> ObterVeiculos(string placa = null, string proprietario = null, string tipo = null, int? qtdRegistros = null);
    }
}
