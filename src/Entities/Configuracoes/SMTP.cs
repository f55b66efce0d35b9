/*
 * Mail server settings of host, port, user name and password, where Port is an int that stays 0
 * until set.
 */
namespace BRAVITRA.Entities.Configuracoes
{
    public class SMTP
    {
        public virtual long Id { get; set; }
        public virtual string Host { get; set; }
        public virtual int Port { get; set; }
        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
    }
}
