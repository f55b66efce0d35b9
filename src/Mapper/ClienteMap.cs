/*
 * Maps the Cliente entity to the Cliente table with FluentNHibernate. Only Nome, DataCriacao and
 * Ativo are declared not nullable, and every other column may be left null.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;

namespace BRAVITRA.Mapper
{
    /// <summary>
    /// Mapping for the Cliente table, the building that runs the system.
    /// </summary>
    public class ClienteMap : ClassMap<Cliente>
    {
        public ClienteMap()
        {
            Table("Cliente");

            // With identity generation the database assigns Id when the row is inserted, so a new
            // Cliente has no Id until it has been saved.
            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Nome).Not.Nullable();
            Map(x => x.Endereco).Nullable();
            Map(x => x.DataCriacao).Not.Nullable();
            Map(x => x.DataAtualizacao).Nullable();
            Map(x => x.Cidade).Nullable();
            Map(x => x.Estado).Nullable();
            Map(x => x.Bairro).Nullable();
            Map(x => x.Cep).Nullable();
            Map(x => x.Documento).Nullable();
            Map(x => x.Email).Nullable();
            Map(x => x.Telefone).Nullable();
            Map(x => x.Ativo).Not.Nullable();
        }
    }
}
