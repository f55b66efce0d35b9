/*
 * Maps reservations to the Reserva table. Area, reservation and creation dates and the active and
 * paid flags are required, and the reservation may point to a person, a visitor or neither.
 */
using FluentNHibernate.Mapping;
using BRAVITRA.Entities;
using System;

namespace BRAVITRA.Mapper
{
    public class ReservaMap : ClassMap<Reserva>
    {
        public ReservaMap()
        {
            Table("Reserva");
            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Area).Not.Nullable();
            Map(x => x.Observacao).Nullable();
            Map(x => x.DataReserva).Not.Nullable();
            Map(x => x.DataCriacao).Not.Nullable();
            Map(x => x.DataAtualizacao).Nullable();
            // Quantidade may be null, so code reading it must handle a missing value.
            Map(x => x.Quantidade).Nullable();
            Map(x => x.Ativo).Not.Nullable();
            Map(x => x.Pago).Not.Nullable();

            // A person or a visitor may hold many reservations, so neither column is unique.
            References(x => x.Pessoa)
                .Column("PessoaId")
                .Nullable();

            // Neither reference is required, so the mapping does not force a reservation to have a
            // holder.
            References(x => x.Visitante)
                .Column("VisitanteId")
                .Nullable();
        }
    }
}
