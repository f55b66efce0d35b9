/*
 * Maps each PessoaEquipamento row as its own entity, linking a device to a person or a visitor.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;

namespace BRAVITRA.Mapper
{
    public class PessoaVisitanteEquipamentoMap : ClassMap<PessoaVisitanteEquipamento>
    {
        public PessoaVisitanteEquipamentoMap()
        {
            Table("PessoaEquipamento");

            Id(x => x.Id).GeneratedBy.Identity();

            // All three references are nullable with no cascade, so saving a link row never saves
            // the person, visitor or device, and each must already be persisted.
            References(x => x.Pessoa)
               .Column("PessoaId")
               .Nullable().Cascade.None();

            References(x => x.Visitante)
               .Column("VisitanteId")
               .Nullable().Cascade.None();

            References(x => x.Equipamento)
               .Column("EquipamentoId")
               .Nullable().Cascade.None();



        }
    }
}
