/*
 * A licence record: key, expiry date, owning ClienteId, machine id, Ativa flag and a nullable time
 * of the last online validation.
 */
using System;

namespace BRAVITRA.Entities.Licenca
{
    public class LicencaSistema
    {
        public virtual long Id { get; set; }
        public virtual string Chave { get; set; }
        public virtual DateTime DataValidade { get; set; }
        public virtual long ClienteId { get; set; }
        public virtual string IdMaquina { get; set; }
        public virtual DateTime? UltimaValidacaoOnline { get; set; }
        public virtual bool Ativa { get; set; }
    }

}
