/*
 * Reads each client's Toogle settings through the session held by GestaoService.
 */
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Interfaces.Configuracao;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Util;
using System.Linq;


namespace BRAVITRA.Services.Configuracao
{
    public class ToogleService : GestaoService<Toogle>, IToogle
    {
        public ToogleService(ISession session) : base(session)
        {

        }

        public Toogle ObterTooglePorCliente(long clienteId)
        {
            // Returns null when the client has no Toogle row; if several exist, whichever the
            // query yields first.
            var cliente = _session.Query<Toogle>()
                .Where(x => x.ClienteId == clienteId).FirstOrDefault(); ;

            return cliente;
        }

    }
}
