using System.Collections.Generic;
using System.Threading.Tasks;
using BRAVITRA.Entities.Licenca;
using BRAVITRA.Enums;

namespace BRAVITRA.Interfaces.Licenca
{
    public interface ILicenca
    {
        /// <summary>
        /// Valida uma licença de cliente.
        /// </summary>
        /// <param name="chave">Chave da licença</param>
        bool ValidarLicenca(string chave);

        /// <summary>
        /// Verifica o status da licença
        /// </summary>
        /// <param name="clienteId">Id do cliente.</param>
        (StatusLicenca Status, int mesesAtraso) VerificarStatusLicenca(long clienteId, string idMaquina);
        /// <summary>
        /// A client can hold more than one licence key, so a list is returned.
        /// </summary>
        List<LicencaSistema> ObterChavePorCliente(long clienteId);
        LicencaSistema ObterPorChave(string chave);

        /// <summary>
        /// Verifica o status da licença em cenário híbrido (online/offline).
        /// </summary>
        /// <param name="clienteId">Id do cliente.</param>
        /// <param name="idMaquina">ID único da máquina.</param>
        /// <returns>Tupla com status da licença e meses de atraso.</returns>
        Task<(StatusLicenca Status, int MesesAtraso)> VerificarStatusLicencaHibrido(
            long clienteId,
            string idMaquina);
    }
}
