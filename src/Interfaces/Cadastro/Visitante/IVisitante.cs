/*
 * Declares the contract for visitor records and their vehicles, face credentials, and related
 * Pessoa and Empresa lookups; saving, editing and removing a visitor each take the equipment list,
 * and face operations take an IdFaceProvider.
 */
using System.Collections.Generic;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Infraestructure.Provider;

namespace BRAVITRA.Interfaces.Cadastro.Visitante
{
    public interface IVisitante
    {
        Entities.Visitante ObterDocumento(string documento);
        void SalvarVisitante(Entities.Visitante visitante, List<Equipamento> equipamentos);
        Entities.Pessoa ObterDocumentoPessoa(string documento);
        Entities.Empresa ObterDocumentoEmpresa(string nome);
        void EditarVeiculo(long visitanteId, Entities.Veiculo veiculoAtualizado);
        void SalvarVeiculo(Entities.Veiculo veiculo);
        /// <summary>
        /// The arguments here are ordered entity, id, equipment list, unlike EditarVeiculo, which
        /// takes the id first.
        /// </summary>
        void EditarVisitante(Entities.Visitante visitante, long id, List<Equipamento> equipamentos);
        List<Entities.Visitante> ObterVisitantes();
        void RemoverVisitante(long id, List<Equipamento> equipamentos);
        Entities.Veiculo ObterVeiculoPorPlaca(string placa);
        PasswordResponse ObterSenhaHashESalt(string password, IdFaceProvider idfaceProvider);
        /// <summary>
        /// Both strings are required, so this overload never competes with the parameterless
        /// ObterVisitantes.
        /// </summary>
        List<Entities.Visitante> ObterVisitantes(string documento, string nome);
        void RemoverFaceId(long id, IdFaceProvider idfaceProvider);
        List<Entities.Visitante> ObterVisitantePorResponsavel(long id);
        Entities.Visitante ObterVisitantePorId(long id);
    }
}
