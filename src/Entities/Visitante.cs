/*
 * A visitor record with documents, contact data, tag, photo and a nullable access window. It
 * belongs to an Empresa and has a Responsavel, which is a Pessoa reference. It also holds the same
 * vehicle and equipment collections as Pessoa.
 */
using System;
using System.Collections.Generic;
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Entities
{
    public class Visitante 
    {
        public virtual long Id { get; set; }
        public virtual string Nome { get; set; }
        public virtual string RG { get; set; }
        public virtual string CPF { get; set; }
        public virtual string Telefone { get; set; }
        public virtual string Email { get; set; }
        public virtual string Observacoes { get; set; }
        public virtual string NumeroTag { get; set; }
        public virtual bool Ativo { get; set; }        
        /// <summary>
        /// The photo is raw bytes and may be null.
        /// </summary>
        public virtual byte[] Foto { get; set; }     
        public virtual DateTime DataCadastro { get; set; }        
        public virtual DateTime DataAtualizacao { get; set; }        
        /// <summary>
        /// A null bound leaves that side of the access window open.
        /// </summary>
        public virtual DateTime? InicioLiberacao { get; set; }        
        public virtual DateTime? FimLiberacao { get; set; }        
        public virtual Empresa Empresa { get; set; }        
        /// <summary>
        /// The responsible party is a full Pessoa entity, not an id.
        /// </summary>
        public virtual Pessoa Responsavel { get; set; }

        /// <summary>
        /// The lists start empty, so they are non-null unless reassigned.
        /// </summary>
        public virtual IList<Veiculo> Veiculos { get; set; } = new List<Veiculo>();
        public virtual IList<Equipamento> Equipamentos { get; set; } = new List<Equipamento>();
        public virtual IList<PessoaVisitanteEquipamento> PessoaEquipamentos { get; set; } = new List<PessoaVisitanteEquipamento>();
    }
}
