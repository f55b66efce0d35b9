using FluentNHibernate.Mapping;
using BRAVITRA.Entities;

namespace BRAVITRA.Mapper
{
    /// <summary>
    /// Mapping for the Cartao table. IdPessoa and IdVisitante repeat the references' key columns,
    /// so only the references are mapped.
    /// </summary>
    public class CartaoMap : ClassMap<Cartao>
    {
        public CartaoMap()
        {
            Table("Cartao");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Codigo).Nullable();
            Map(x => x.NumeroCartao).Nullable();

            References(x => x.Pessoa)
                .Column("PessoaId")
                .Nullable().Cascade.None();

            References(x => x.Visitante)
                .Column("VisitanteId")
                .Nullable().Cascade.None();
        }
    }
}
