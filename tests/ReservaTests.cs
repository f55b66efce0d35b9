/*
 * Covers reservation save, the duplicate check, editing, the automatic closing and deletion of
 * past reservations, and the search filters. The constructor empties the database and saves one
 * person and one visitor for reservations to point at. Every read-back uses a new session, so the
 * assertions see what was committed. Some assertions read related objects after the session is
 * disposed, so they pass only if the query loaded those objects with the reservation.
 */
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Services.Reserva;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class ReservaTests
    {
        private readonly Pessoa _pessoa;
        private readonly Visitante _visitante;

        public ReservaTests()
        {
            Banco.Limpar();
            _pessoa = new Pessoa { Nome = "Carla Dias", CPF = "151.000.000-01", Email = "carla@example.com", Ativo = true, DataCadastro = DateTime.Now };
            _visitante = new Visitante { Nome = "Davi Rocha", RG = "16.1", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).Salvar(_pessoa);
                new VisitanteService(session).Salvar(_visitante);
            }
        }

        /// <summary>
        /// By default a reservation is active and paid, with the note Aniversário and Quantidade
        /// "30". Either a person or a visitor is set.
        /// </summary>
        private static Reserva Nova(string area, DateTime data, Pessoa pessoa = null, Visitante visitante = null, bool ativo = true, bool pago = true, string obs = "Aniversário") => new Reserva
        {
            Area = area, Observacao = obs, DataReserva = data, DataCriacao = DateTime.Now, Pessoa = pessoa, Visitante = visitante,
            Ativo = ativo, Pago = pago, Quantidade = "30"
        };

        [Fact]
        public void ReservaCriadaRecusadaSeRepetidaEEditada()
        {
            var data = DateTime.Today.AddDays(10);
            var reserva = Nova("Salão de Festas", data, pessoa: _pessoa);
            using (var session = Config.OpenSession())
            {
                var service = new ReservaService(session);
                // Before any save, no reservation matches.
                Assert.False(service.VerificarReservaExistente("Salão de Festas", "Aniversário", data));
                service.Salvar(reserva);
                // CriarReserva refuses the same area, note and date.
                Assert.True(service.VerificarReservaExistente("Salão de Festas", "Aniversário", data));
                // A different area or a date one day later gives false, so all three values must
                // match.
                Assert.False(service.VerificarReservaExistente("Churrasqueira", "Aniversário", data));
                // Together with the previous line, only the exact area, note and date count as a
                // duplicate.
                Assert.False(service.VerificarReservaExistente("Salão de Festas", "Aniversário", data.AddDays(1)));
            }

            // CriarReserva edits the reservation it loaded, now for the visitor.
            reserva.Pessoa = null;
            reserva.Visitante = _visitante;
            reserva.Area = "Churrasqueira";
            reserva.DataAtualizacao = DateTime.Now;
            using (var session = Config.OpenSession())
            {
                new ReservaService(session).Editar(reserva, reserva.Id);
            }

            Reserva listada;
            using (var session = Config.OpenSession())
            {
                // With no arguments, ObterReservas returns every reservation.
                listada = new ReservaService(session).ObterReservas().Single();
            }
            // Reservas binds the names after the session has closed.
            Assert.Equal("Churrasqueira", listada.Area);
            // The edit cleared the person link.
            Assert.Null(listada.Pessoa);
            // Reading Visitante.Nome outside the session passes only if the visitor was loaded
            // with the reservation.
            Assert.Equal("Davi Rocha", listada.Visitante.Nome);
        }

        [Fact]
        public void ReservasPassadasSaoEncerradasEAsAntigasPagasApagadas()
        {
            // MesesASubtrair is 3 in the tests' App.config.
            using (var session = Config.OpenSession())
            {
                var service = new ReservaService(session);
                // With three months configured: the future reservation stays active, and
                // yesterday's becomes inactive with DataAtualizacao set. The paid one four months
                // old is deleted. The unpaid one four months old and the closed one two months old
                // both stay.
                service.Salvar(Nova("Futura", DateTime.Today.AddDays(5), _pessoa));
                service.Salvar(Nova("Ontem", DateTime.Today.AddDays(-1), _pessoa));
                service.Salvar(Nova("Antiga Paga", DateTime.Today.AddMonths(-4), _pessoa, ativo: false));
                service.Salvar(Nova("Antiga Nao Paga", DateTime.Today.AddMonths(-4), _pessoa, ativo: false, pago: false));
                service.Salvar(Nova("Recente Encerrada", DateTime.Today.AddMonths(-2), _pessoa, ativo: false));
            }

            using (var session = Config.OpenSession())
            {
                // Reservas runs this when it opens.
                new ReservaService(session).VerificarEAtualizarReservas();
            }

            using (var session = Config.OpenSession())
            {
                var reservas = new ReservaService(session).ObterReservas().ToDictionary(x => x.Area);
                // Antiga Paga is the only name missing, so only the old paid reservation was
                // deleted.
                Assert.Equal(new[] { "Antiga Nao Paga", "Futura", "Ontem", "Recente Encerrada" }, reservas.Keys.OrderBy(x => x));
                Assert.True(reservas["Futura"].Ativo);
                Assert.False(reservas["Ontem"].Ativo);
                // Closing yesterday's reservation also stamped DataAtualizacao.
                Assert.NotNull(reservas["Ontem"].DataAtualizacao);
            }
        }

        [Fact]
        public void FiltrosDaBusca()
        {
            using (var session = Config.OpenSession())
            {
                var service = new ReservaService(session);
                service.Salvar(Nova("Salão de Festas", DateTime.Today.AddDays(1), _pessoa));
                service.Salvar(Nova("Churrasqueira", DateTime.Today.AddDays(20), visitante: _visitante, pago: false));
                service.Salvar(Nova("Quadra", DateTime.Today.AddDays(40), _pessoa, ativo: false));
            }

            using (var session = Config.OpenSession())
            {
                var service = new ReservaService(session);
                // The area filter leaves only the visitor's reservation.
                Assert.Equal("Churrasqueira", service.ObterReservas(area: "Churrasqueira").Single().Area);
                // A partial name matches both of the person's reservations, the inactive one
                // included.
                Assert.Equal(2, service.ObterReservas(responsavel: "Carla").Count);
                // The visitor's full name finds the reservation that belongs to the visitor.
                Assert.Equal("Churrasqueira", service.ObterReservas(responsavel: "Davi Rocha").Single().Area);
                // Only the reservation one day ahead falls in the range from today to tomorrow.
                Assert.Equal("Salão de Festas", service.ObterReservas(dataInicio: DateTime.Today, dataFim: DateTime.Today.AddDays(1)).Single().Area);
                // Only the reservation saved with ativo false is inactive.
                Assert.Equal("Quadra", service.ObterReservas(status: "Inativo").Single().Area);
                Assert.Equal("Churrasqueira", service.ObterReservas(pago: "Não Pago").Single().Area);
                // Two of the three reservations are paid.
                Assert.Equal(2, service.ObterReservas(pago: "Pago").Count);
                // Newest date first, then the row cap.
                Assert.Equal("Quadra", service.ObterReservas(qtdRegistros: 1).Single().Area);
            }
        }
    }
}
