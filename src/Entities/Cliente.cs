/*
 * A customer record with address, document, contact data and an Ativo flag. DataCriacao and
 * DataAtualizacao are non-nullable, so an unset value is DateTime.MinValue rather than null.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Cliente 
    {
        public virtual long Id { get; set; }
        public virtual string Nome { get; set; }
        public virtual string Endereco { get; set; }
        public virtual DateTime DataCriacao { get; set; }
        public virtual DateTime DataAtualizacao { get; set; }
        public virtual string Cidade { get; set; }
        public virtual string Estado { get; set; }
        public virtual string Bairro { get; set; }
        public virtual string Cep { get; set; }
        public virtual string Documento { get; set; }
        public virtual string Email { get; set; }
        public virtual string Telefone { get; set; }
        public virtual bool Ativo { get; set; }
    }
}
