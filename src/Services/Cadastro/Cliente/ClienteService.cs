using BRAVITRA.Interfaces.Cadastro.Cliente;
using NHibernate;
using System;
using System.Linq;

namespace BRAVITRA.Services.Cadastro.Cliente
{
    public class ClienteService : GestaoService<Entities.Cliente>, ICliente
    {
        public ClienteService(ISession session) : base(session)
        {
        }

        public Entities.Cliente ObterPorDocumento(string documento)
        {
            return _session.Query<Entities.Cliente>()
                .FirstOrDefault(x => x.Documento == documento);
        }

        /// <summary>
        /// Saves the client; its licence key comes from the licence server, never from here.
        /// </summary>
        public void SalvarClienteComChave(Entities.Cliente cliente)
        {
            Salvar(cliente);
        }

        public static class LicencaGenerator
        {
            /// <summary>
            /// Licence keys are issued only by the licence server.
            /// </summary>
            public static string GerarChaveLicenca(long clienteId)
            {
                throw new InvalidOperationException("A chave de licença é emitida somente pelo servidor de licenças.");
            }
        }
    }
}
