/*
 * Gives ISmtp consumers access to SMTP settings and relies entirely on the GestaoService base for
 * its operations.
 */
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Interfaces.Configuracao;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Util;
namespace BRAVITRA.Services.Configuracao
{
    public class SmtpService : GestaoService<SMTP>, ISmtp
    {
        public SmtpService(ISession session) : base(session)
        {

        }

    }
}
