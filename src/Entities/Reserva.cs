/*
 * A booking of an Area, made by a Pessoa and/or a Visitante for DataReserva, with Ativo and Pago
 * flags.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Reserva 
    {
        public virtual long Id { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Visitante Visitante { get; set; }
        public virtual string Area { get; set; }
        public virtual string Observacao { get; set; }
        public virtual DateTime DataReserva { get; set; }
        public virtual DateTime DataCriacao { get; set; }
        public virtual DateTime? DataAtualizacao { get; set; }
        /// <summary>
        /// Quantidade is stored as a string, not a number.
        /// </summary>
        public virtual string Quantidade { get; set; }
        public virtual bool Ativo { get; set; }
        public virtual bool Pago { get; set; }
    }
}
