using FluentNHibernate.Mapping;
using BRAVITRA.Entities;

namespace BRAVITRA.Mapper
{
    /// <summary>
    /// Links a card to a device for a person or a visitor. The long ids repeat the references' key
    /// columns, so only the references are mapped.
    /// </summary>
    public class CartaoPessoaVisitanteEquipamentoMap : ClassMap<CartaoPessoaVisitanteEquipamento>
    {
        public CartaoPessoaVisitanteEquipamentoMap()
        {
            Table("CartaoPessoaVisitanteEquipamento");

            Id(x => x.Id).GeneratedBy.Identity();

            References(x => x.Pessoa)
               .Column("PessoaId")
               .Nullable().Cascade.None();

            References(x => x.Visitante)
               .Column("VisitanteId")
               .Nullable().Cascade.None();

            References(x => x.Equipamento)
               .Column("EquipamentoId")
               .Nullable().Cascade.None();

            References(x => x.Cartao)
               .Column("CartaoId")
               .Not.Nullable().Cascade.None();
        }
    }
}
