/*
 * A vehicle record: make, model, colour and plate. It references an owning Pessoa, a Visitante and
 * a Cartao.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Veiculo
    {
        public virtual long Id { get; set; }
        public virtual string Marca { get; set; }
        public virtual string Modelo { get; set; }
        public virtual string Cor { get; set; }        
        public virtual string Placa { get; set; }        
        public virtual Pessoa Pessoa { get; set; }
        public virtual Visitante Visitante { get; set; }
        /// <summary>
        /// Both timestamps are non-nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public virtual DateTime DataCadastro { get; set; }
        public virtual DateTime DataAtualizacao { get; set; }
        public virtual Cartao Cartao { get; set; }
    }
}
