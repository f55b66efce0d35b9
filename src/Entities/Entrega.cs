/*
 * A delivery record with code, description, carrier and confirmation data. Empresa here is a plain
 * string, not the Empresa entity.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Entrega
    {
        public virtual long Id { get; set; }
        public virtual string Codigo { get; set; }
        public virtual string Descricao { get; set; }
        public virtual string Empresa { get; set; }
        public virtual string Responsavel { get; set; }
        public virtual string ConfirmadoPor { get; set; }
        /// <summary>
        /// MoradorRecebeu and the nullable DataEntrega are separate members, and nothing here keeps
        /// them consistent.
        /// </summary>
        public virtual bool MoradorRecebeu { get; set; }
        public virtual DateTime? DataEntrega { get; set; }
        public virtual DateTime DataCadastro { get; set; }
        public virtual DateTime DataAtualizacao { get; set; }
        public virtual Pessoa Pessoa { get; set; }
    }
}
