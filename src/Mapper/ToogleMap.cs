/*
 * Maps per-client, per-operator feature switches to the Toogle table, one column for each module.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Entities.Licenca;

namespace BRAVITRA.Mapper
{
    public class ToogleMap : ClassMap<Toogle>
    {
        public ToogleMap()
        {
            Table("Toogle");
            Id(x => x.Id).GeneratedBy.Identity();
            // OperadorId and ClienteId are plain values, not references, so no related entity is
            // loaded or checked.
            Map(x => x.OperadorId);
            Map(x => x.ClienteId);
            Map(x => x.DataCriacao);
            Map(x => x.DataAtualizacao);
            Map(x => x.Reservas);
            Map(x => x.Veiculos);
            Map(x => x.Entregas);
            Map(x => x.Empresas);
        }
    }
}
