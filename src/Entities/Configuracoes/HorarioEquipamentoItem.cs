/*
 * Flat, non-virtual row that pairs a schedule and a device by id and by name, along with two long
 * values named AcessRules and TimeZones.
 */
namespace BRAVITRA.Entities.Configuracoes
{
    public class HorarioEquipamentoItem
    {
        public long HorarioId { get; set; }
        public long EquipamentoId { get; set; }
        public long AcessRules { get; set; }
        public long TimeZones { get; set; }
        public string HorarioNome { get; set; }
        public string EquipamentoNome { get; set; }
    }
}
