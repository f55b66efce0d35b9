/*
 * A link row that ties a Pessoa, an Equipamento and a Cartao together, by id and by reference. The
 * Visitante is held only as a reference and has no id property.
 */
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Entities
{
    public class CartaoPessoaVisitanteEquipamento 
    {
        public virtual long Id { get; set; }
        public virtual long PessoaId { get; set; }
        public virtual long EquipamentoId { get; set; }        
        public virtual long CartaoId { get; set; }        
        public virtual Pessoa Pessoa { get; set; }
        public virtual Equipamento Equipamento { get; set; }
        public virtual Visitante Visitante { get; set; }
        public virtual Cartao Cartao { get; set; }
    }
}
