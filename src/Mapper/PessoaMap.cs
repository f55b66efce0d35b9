/*
 * Maps people to the Pessoa table with an optional Empresa, owned vehicles and device access.
 * Pessoa is the side that writes PessoaEquipamento rows, because the matching collection on
 * Equipamento is inverse.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;
using System.Linq;

namespace BRAVITRA.Mapper
{
    public class PessoaMap : ClassMap<Pessoa>
    {
        public PessoaMap()
        {
            Table("Pessoa");

            Id(x => x.Id).GeneratedBy.Identity();

            // None of the scalar columns state nullability, so each follows NHibernate's default
            // for its property type.
            Map(x => x.Nome);
            Map(x => x.RG);
            Map(x => x.CPF);
            Map(x => x.Email);
            Map(x => x.Telefone);
            Map(x => x.Observacoes);
            Map(x => x.Ativo);
            Map(x => x.Bloco);
            Map(x => x.Numero);
            Map(x => x.Andar);
            Map(x => x.InicioLiberacao);
            Map(x => x.FimLiberacao);
            Map(x => x.DataCadastro);
            Map(x => x.DataAtualizacao);
            // VARBINARY(MAX) is SQL Server syntax. Length Int32.MaxValue keeps NHibernate from
            // treating the photo as a short binary field.
            Map(x => x.Foto)
                .CustomSqlType("VARBINARY(MAX)")
                .Length(Int32.MaxValue)
                .Nullable(); // Adiciona suporte a imagens
            Map(x => x.NumeroTag).Nullable();

            References(x => x.Empresa)
                .Column("EmpresaId")
                .Nullable();

            // The vehicles write PessoaId themselves, and saving or deleting the person cascades
            // to them.
            HasMany(x => x.Veiculos)
             .Inverse()
             .Cascade.All()
             .KeyColumn("PessoaId");

            // This side is not inverse, so adding or removing a device here inserts or deletes
            // PessoaEquipamento rows. Cascade.None means the device itself must already be saved.
            HasManyToMany(x => x.Equipamentos)
                .Table("PessoaEquipamento")
                .ParentKeyColumn("PessoaId")
                .ChildKeyColumn("EquipamentoId")
                .Cascade.None();

            // Without Inverse, NHibernate also updates PessoaId on the link rows when this
            // collection changes.
            HasMany(x => x.PessoaEquipamentos)
                .KeyColumn("PessoaId")
                .Cascade.None();

        }
    }
}
