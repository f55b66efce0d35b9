/*
 * Pairs an Equipamento with an optional number string, which may be null.
 */
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Entities.DTO
{
    public class EquipamentoCartaoAggregateDTO
    {
        public Equipamento Equipamento { get; set; }
        public string? Numero { get; set; }
    }
}
