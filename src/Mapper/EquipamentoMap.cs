/*
 * Maps devices to the Equipamento table and exposes the PessoaEquipamento link table in two ways:
 * as many-to-many sets of people and visitors, and as a collection of link entities. All
 * link-table views are inverse with no cascade, so saving a device never writes link rows; only
 * the card links cascade.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using System;
using System.Linq;

namespace BRAVITRA.Mapper
{
    public class EquipamentoMap : ClassMap<Equipamento>
    {
        public EquipamentoMap()
        {
            Table("Equipamento");
            Id(x => x.Id).Column("Id").GeneratedBy.Identity();

            Map(x => x.Descricao).Column("Descricao").Not.Nullable();
            Map(x => x.Facial).Column("Facial");
            Map(x => x.IP).Column("IP").Not.Nullable();
            Map(x => x.Porta).Column("Porta").Not.Nullable();
            Map(x => x.Usuario).Column("Usuario").Not.Nullable();
            Map(x => x.Senha).Column("Senha").Not.Nullable();
            Map(x => x.Ativo).Column("Ativo").Not.Nullable();

            HasManyToMany(x => x.Pessoas)
                .Table("PessoaEquipamento")
                .ParentKeyColumn("EquipamentoId")
                .ChildKeyColumn("PessoaId")
                .Cascade.None()
                .Inverse();

            // Uses the same join table as Pessoas but reads VisitanteId, so a single link row can
            // tie this device to a person, a visitor or both.
            HasManyToMany(x => x.Visitantes)
              .Table("PessoaEquipamento")
              .ParentKeyColumn("EquipamentoId")
              .ChildKeyColumn("VisitanteId")
              .Cascade.None()
              .Inverse();


            // Sees the same PessoaEquipamento rows as link entities. Because the mapping is
            // inverse, the link rows are written through their own mapping.
            HasMany(x => x.PessoaEquipamentos)
                .KeyColumn("EquipamentoId")
                .Inverse().Cascade.None();

            // This is the one collection here that cascades, so saving or deleting a device also
            // saves or deletes its card links.
            HasMany(x => x.CartaoEquipamento)
                .KeyColumn("EquipamentoId")
                .Inverse().Cascade.All();
        }
    }
}
