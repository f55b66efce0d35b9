/*
 * Looks up Operador records through the NHibernate session inherited from GestaoService. Lookups
 * are by CPF with an optional password check, by CPF alone, or by exact name.
 */
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Interfaces.Administracao;
using NHibernate;
using System.Linq;

namespace BRAVITRA.Services.Administracao
{
    public class OperadorService : GestaoService<Operador>, IOperador
    {
        public OperadorService(ISession session) : base(session)
        {
        }
        public Operador ObterOperador(string cpf, string senha = null)
        {
           // Only active operators match here, and FirstOrDefault returns null when none does. If
           // several active rows share a CPF, whichever the query yields first is used.
           var obj =_session.Query<Operador>().Where(x => x.CPF == cpf && x.Ativo).FirstOrDefault();

           // A password given must match the stored hash; without one the caller checks it.
           if (obj != null && !string.IsNullOrEmpty(senha) && !PasswordHelper.VerifyPasswordHash(senha, obj.Senha, obj.Salt))
           {
               return null;
           }
           return obj;
        }
        public Operador ObterPorCpf(string cpf)
        {
            // Unlike ObterOperador, inactive operators are returned too and no password is ever
            // checked.
            var obj = _session.Query<Operador>().Where(x => x.CPF == cpf).FirstOrDefault();
            return obj;
        }

        public Operador ObterPorNome(string nome)
        {
            // Exact equality on Nome; null when no row matches.
            var obj = _session.Query<Operador>().Where(x => x.Nome == nome).FirstOrDefault();

            return obj;
        }
    }
}
