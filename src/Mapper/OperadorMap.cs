/*
 * Maps operators to the Operador table, naming every column explicitly. It requires identity,
 * contact, address, the password fields and the administrator flag, and leaves the rest optional.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;

namespace BRAVITRA.Mapper
{
    public class OperadorMap : ClassMap<Operador>
    {
        public OperadorMap()
        {
            Table("Operador");

            // Unlike the other maps, Native lets the dialect choose the key strategy, such as
            // identity or a sequence, so the Id may be assigned differently on another database.
            Id(x => x.Id).GeneratedBy.Native();

            Map(x => x.Nome).Not.Nullable().Column("Nome");
            Map(x => x.Ativo).Not.Nullable().Column("Ativo");
            Map(x => x.Telefone).Nullable().Column("Telefone");
            Map(x => x.Email).Nullable().Column("Email");
            Map(x => x.CPF).Not.Nullable().Column("CPF");
            Map(x => x.DataAtualizacao).Nullable().Column("DataAtualizacao");
            Map(x => x.DataCadastro).Not.Nullable().Column("DataCadastro");
            Map(x => x.Endereco).Not.Nullable().Column("Endereco");
            Map(x => x.Administrador).Not.Nullable().Column("Administrador");
            Map(x => x.AdministradorEspecial).Nullable().Column("AdministradorEspecial");
            Map(x => x.Senha).Not.Nullable().Column("Senha");
            // ConfirmaSenha is also persisted and required, so an operator cannot be saved while
            // it is null.
            Map(x => x.ConfirmaSenha).Not.Nullable().Column("ConfirmaSenha");
            // No nullability or column name is given for Salt, so it uses the property name and
            // NHibernate's default nullability.
            Map(x => x.Salt);
            Map(x => x.DataNascimento).Nullable().Column("DataNascimento");
            Map(x => x.Cidade).Nullable().Column("Cidade");
            Map(x => x.Bairro).Nullable().Column("Bairro");
            Map(x => x.Estado).Nullable().Column("Estado");
            Map(x => x.Cep).Nullable().Column("Cep");

        }
    }
}
