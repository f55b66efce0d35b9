/*
 * A company record with CNPJ, contact data, an Ativo flag and timestamps. DataCadastro is
 * required, while DataAtualizacao is nullable and stays null until set.
 */
using System;
using System.Collections.Generic;

namespace BRAVITRA.Entities
{
    public class Empresa 
    {
        public virtual long Id { get; set; }
        public virtual string Nome { get; set; }
        public virtual bool Ativo { get; set; }
        public virtual string Observacoes { get; set; }
        public virtual string CNPJ { get; set; }
        public virtual string Telefone { get; set; }
        public virtual string Email { get; set; }
        public virtual DateTime DataCadastro { get; set; }
        public virtual DateTime? DataAtualizacao { get; set; }
        /// <summary>
        /// Both lists start empty, so they are not null unless assigned.
        /// </summary>
        public virtual IList<Pessoa> Pessoas { get; set; } = new List<Pessoa>();
        public virtual IList<Visitante> Visitantes { get; set; } = new List<Visitante>();
    }
}
