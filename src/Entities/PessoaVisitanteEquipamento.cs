/*
 * A link row that ties a Pessoa to an Equipamento by id and by reference. The Visitante is held
 * only as a reference.
 */
using BRAVITRA.Entities.Configuracoes;
namespace BRAVITRA.Entities
{
    public class PessoaVisitanteEquipamento
    {
        public virtual long Id { get; set; }
        public virtual long PessoaId { get; set; }
        public virtual long EquipamentoId { get; set; }
        public virtual Pessoa Pessoa { get; set; }
        public virtual Equipamento Equipamento { get; set; }
        public virtual Visitante Visitante { get; set; }
    }

}
