/*
 * Declares a single lookup of the Toogle settings for a client id.
 */
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Interfaces.Configuracao
{
    public interface IToogle
    {
        Toogle ObterTooglePorCliente(long clienteId);
    }
}
