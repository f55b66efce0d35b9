/*
 * Maps deliveries to the Entrega table. Every row must reference a Pessoa through PessoaId, while
 * Empresa is stored as an ordinary column rather than as a reference.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;

namespace BRAVITRA.Mapper
{
    public class EntregaMap : ClassMap<Entrega>
    {
        public EntregaMap()
        {
            Table("Entrega");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Codigo).Not.Nullable();
            // With no nullability given, the Descricao column follows NHibernate's default for the
            // property type.
            Map(x => x.Descricao);
            Map(x => x.Empresa).Not.Nullable();
            Map(x => x.Responsavel).Not.Nullable();
            Map(x => x.ConfirmadoPor).Nullable();
            Map(x => x.MoradorRecebeu).Nullable();
            Map(x => x.DataEntrega).Nullable();

            Map(x => x.DataAtualizacao).Nullable();
            Map(x => x.DataCadastro).Not.Nullable();

            // Not.Nullable means a delivery cannot be saved until its Pessoa is set.
            References(x => x.Pessoa)
                .Column("PessoaId")
                .Not.Nullable();
        }
    }
}
