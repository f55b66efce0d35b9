/*
 * Holds the logged-in operator, the client, the face session id, SMTP settings and feature toggles
 * in static properties for the whole process. Values change only through the Set methods. Each
 * method overwrites its own group, so they can be called in any order, and nothing here resets
 * them.
 */
namespace BRAVITRA.Extensions
{
    using BRAVITRA.Entities.Configuracoes;

    /// <summary>
    /// Static state, so every caller in the process sees the same session.
    /// </summary>
    public static class SessionContext
    {
        public static long OperadorId { get; private set; }
        public static long ClienteId { get; private set; }
        public static bool OperadorAdm { get; private set; }
        public static bool OperadorAdmEspecial { get; private set; }
        public static string OperadorNome { get; private set; }
        public static string Cpf { get; private set; }
        public static string IdFaceSession { get; private set; }

        public static string NomeCliente { get; private set; }
        public static string TelefoneCliente { get; private set; }
        public static string EmailCliente { get; private set; }

        public static string Host { get; private set; }
        public static string UserName { get; private set; }
        public static string Password { get; private set; }
        public static long Port { get; private set; }
        public static SMTP Smtp { get; private set; }

        public static Toogle Toogle { get; private set; }

        /// <summary>
        /// Sets operator identity and admin flags only. ClienteId stays as it was until
        /// SetLoggedInCliente is called.
        /// </summary>
        public static void SetLoggedInOperator(long idOperador, string cpf, bool opAdm, bool opAdmEspecial, string operadorNome)
        {
            OperadorId = idOperador;
            Cpf = cpf;
            OperadorAdm = opAdm;
            OperadorAdmEspecial = opAdmEspecial;
            OperadorNome = operadorNome;
        }

        public static void SetIdFaceSession(string idFaceSession)
        {
            IdFaceSession = idFaceSession;
        }

        public static void SetLoggedInCliente(long clienteId, string nomeCliente, string telefoneCliente, string emailCliente)
        {
            ClienteId = clienteId;
            NomeCliente = nomeCliente;
            TelefoneCliente = telefoneCliente;
            EmailCliente = emailCliente;
        }

        /// <summary>
        /// Smtp is replaced with a new SMTP object on each call.
        /// </summary>
        public static void SetSmtp(string host, int port, string userName, string password)
        {
            Smtp = new SMTP
            {
                Host = host,
                Port = port,
                UserName = userName,
                Password = password
            };
        }

        /// <summary>
        /// Stores a new Toogle copied from the five listed fields, not the passed instance; a null
        /// argument clears it.
        /// </summary>
        public static void SetToogle(Toogle toogle)
        {
            if(toogle != null)
            {
                Toogle = new Toogle
                {
                    ClienteId = toogle.ClienteId,
                    Reservas = toogle.Reservas,
                    Veiculos = toogle.Veiculos,
                    Entregas = toogle.Entregas,
                    Empresas = toogle.Empresas,
                };
            }
            else
            {
                Toogle = null;
            }
        }
    }

}
