/*
 * Maps vehicles to the Veiculo table. Each vehicle may reference a person, a visitor and a card,
 * and all three are optional.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;

namespace BRAVITRA.Mapper
{
    public class VeiculoMap : ClassMap<Veiculo>
    {
        public VeiculoMap()
        {
            Table("Veiculo");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Marca);
            Map(x => x.Modelo);
            Map(x => x.Cor);
            Map(x => x.Placa);
            Map(x => x.DataCadastro);
            Map(x => x.DataAtualizacao);

            // PessoaId is the key that the inverse, cascading Veiculos collection on Pessoa reads.
            References(x => x.Pessoa)
                .Column("PessoaId")
                .Nullable();

            References(x => x.Visitante)
                .Column("VisitanteId")
                .Nullable();

            // No cascade applies here, so the card must already be saved before the vehicle points
            // to it.
            References(x => x.Cartao)
               .Column("CartaoId")
               .Nullable().Cascade.None();
        }
    }
}
