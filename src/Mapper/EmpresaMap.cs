/*
 * Maps Empresa to the Empresa table, marking which columns must be filled and capping the length
 * of the contact fields. Both collections are keyed by EmpresaId and marked inverse, so the child
 * rows write that column themselves.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;
using System.Linq;

namespace BRAVITRA.Mapper
{
    public class EmpresaMap : ClassMap<Empresa>
    {
        public EmpresaMap()
        {
            Table("Empresa");

            // Identity means the database assigns the key on insert, so NHibernate must run the
            // insert as soon as the entity is saved in order to learn its Id.
            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Nome).Not.Nullable();

            Map(x => x.Ativo).Not.Nullable();

            Map(x => x.Observacoes).Nullable();

            Map(x => x.CNPJ).Nullable().Length(20); // CNPJ ou CNPJ formatado
            Map(x => x.Telefone).Nullable().Length(20);
            Map(x => x.Email).Nullable().Length(100);
            Map(x => x.DataCadastro).Not.Nullable();
            Map(x => x.DataAtualizacao).Nullable();

            // Relacionamento com Pessoas (1:N)
            HasMany(x => x.Pessoas)
                .KeyColumn("EmpresaId")
                .Inverse()
                .Cascade.All(); // <-- Inclui pessoas automaticamente ao fazer X.Pessoas.Add(...)

            // Like Pessoas, the visitor rows set EmpresaId themselves, and saving or deleting a
            // company cascades to them.
            HasMany(x => x.Visitantes)
                .KeyColumn("EmpresaId")
                .Inverse()
                .Cascade.All();
        }
    }
}
