/*
 * Maps the stored license record to the Licenca table. The key, expiry date, client and active
 * flag are required, and the machine and last-online-check values may be empty.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities.Licenca;
using System;

namespace BRAVITRA.Mapper
{
    public class LicencaMap : ClassMap<LicencaSistema>
    {
        public LicencaMap()
        {
            Table("Licenca");

            Id(x => x.Id).GeneratedBy.Identity();

            // Unique() adds a uniqueness constraint when NHibernate generates the schema, so two
            // records with the same key are rejected.
            Map(x => x.Chave).Not.Nullable().Unique();
            Map(x => x.DataValidade).Not.Nullable();

            Map(x => x.ClienteId).Not.Nullable();

            Map(x => x.IdMaquina).Nullable();
            Map(x => x.UltimaValidacaoOnline).Nullable();
            Map(x => x.Ativa).Not.Nullable();
        }
    }
}
