/*
 * Maps visitor records to the Visitante table with identity-generated keys and optional links to a
 * company and a responsible person. Vehicles cascade with the visitor, and equipment is reached
 * both directly through the PessoaEquipamento join table and as join-row entities.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;

namespace BRAVITRA.Mapper
{
    public class VisitanteMap : ClassMap<Visitante>
    {
        public VisitanteMap()
        {
            Table("Visitante");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Nome).Not.Nullable();
            Map(x => x.RG).Nullable();
            Map(x => x.CPF).Nullable();
            Map(x => x.Telefone).Nullable();

            Map(x => x.Email).Nullable();
            Map(x => x.Observacoes).Nullable();
            Map(x => x.Ativo).Not.Nullable();
            Map(x => x.DataCadastro).Not.Nullable();
            Map(x => x.DataAtualizacao).Nullable();
            Map(x => x.InicioLiberacao).Nullable();
            Map(x => x.FimLiberacao).Nullable();

            // The maximum length lifts NHibernate's default column length for binary data.
            Map(x => x.Foto)
                .CustomSqlType("VARBINARY(MAX)")
                .Length(int.MaxValue);

            Map(x => x.NumeroTag).Nullable();

            References(x => x.Empresa).Column("EmpresaId").Nullable();
            References(x => x.Responsavel).Column("ResponsavelId").Nullable();

            // Vehicles own the foreign key because the collection is Inverse, and every save or
            // delete of a visitor cascades to them.
            HasMany(x => x.Veiculos).Inverse().Cascade.All().KeyColumn("VisitanteId");

            HasManyToMany(x => x.Equipamentos)
                .Table("PessoaEquipamento")
                .ParentKeyColumn("VisitanteId")
                .ChildKeyColumn("EquipamentoId")
                .Cascade.None();

            // Neither equipment collection cascades, so those rows must be saved separately, and
            // being Inverse this one never writes VisitanteId itself.
            HasMany(x => x.PessoaEquipamentos)
                .KeyColumn("VisitanteId")
                .Cascade.None()
                .Inverse();
        }
    }
}
