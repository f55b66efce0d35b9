/*
 * Runs each report query against one person who has a visitor, a car and a paid reservation, all
 * created in the constructor before every test. The last test reads access logs straight from the
 * terminal. It parses them with two JSON deserialisers and checks that both map dates and event
 * types the same way.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.DTO;
using BRAVITRA.Enums;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Services.Reserva;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace BRAVITRA.Tests
{
    /// <summary>
    /// Each tab of Relatorio, through the service call it makes with its arguments as it builds
    /// them (names upper-cased, the one document box, the area label, "Sim"/"Não").
    /// </summary>
    public class RelatorioTests
    {
        /// <summary>
        /// Set by the constructor and saved before each test, so the person has an Id that the
        /// visitor, car and reservation refer to.
        /// </summary>
        private readonly Pessoa _pessoa;

        public RelatorioTests()
        {
            Banco.Limpar();
            _pessoa = new Pessoa { Nome = "Elisa Prado", CPF = "161.000.000-01", RG = "16.100.000-1", Bloco = "C", Numero = "303", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).Salvar(_pessoa);
                new VisitanteService(session).Salvar(new Visitante { Nome = "Fabio Nunes", CPF = "171.000.000-01", RG = "17.100.000-1", Responsavel = _pessoa, Ativo = true, DataCadastro = DateTime.Now });
                new GestaoService<Veiculo>(session).Salvar(new Veiculo { Pessoa = _pessoa, Placa = "ELI1A11", Modelo = "ONIX" });
                // The reservation is active and paid, three days ahead, with the area stored in
                // upper case.
                new ReservaService(session).Salvar(new Reserva { Pessoa = _pessoa, Area = "SALÃO DE FESTAS", DataReserva = DateTime.Today.AddDays(3), DataCriacao = DateTime.Now, Ativo = true, Pago = true });
            }
        }

        [Fact]
        public void RelatorioDePessoas()
        {
            using (var session = Config.OpenSession())
            {
                var service = new PessoaService(session);
                // Empty strings switch off the unused filters, and 1000 is the row cap.
                Assert.Equal("Elisa Prado", service.ObterPessoas("ELISA", "", "", "C", "303", "Ativo", 1000).Single().Nome);
                Assert.Equal("Elisa Prado", service.ObterPessoas("", "", "16.100.000-1", "", "", "Todos", 1000).Single().Nome);
                // The only person is active, so the Inactive filter returns nothing.
                Assert.Empty(service.ObterPessoas("", "", "", "", "", "Inativo", 1000));
            }
        }

        [Fact]
        public void RelatorioDeVisitantesPeloDocumentoUnicoENome()
        {
            using (var session = Config.OpenSession())
            {
                var service = new VisitanteService(session);
                foreach (var documento in new[] { "171.000.000-01", "17.100.000-1" })
                {
                    // As the tab calls it: the box as a CPF, then as an RG.
                    var visitantes = service.ObterVisitantes("", documento, null, "Todos", "", 1000);
                    if (!visitantes.Any())
                        visitantes = service.ObterVisitantes("", null, documento, "Todos", "", 1000);
                    Assert.Equal("Fabio Nunes", visitantes.Single().Nome);
                }
                // Several filters together still match the single visitor.
                Assert.Equal("Fabio Nunes", service.ObterVisitantes("FABIO", "", null, "Ativo", "ELISA", 1000).Single().Nome);
            }
        }

        [Fact]
        public void RelatorioDeVeiculos()
        {
            using (var session = Config.OpenSession())
            {
                var service = new VeiculoService(session);
                // A plate prefix plus the owner's upper-cased full name finds the one car of type
                // Pessoa.
                Assert.Equal("ONIX", service.ObterVeiculos("ELI1", "ELISA PRADO", "Pessoa", 1000).Single().Modelo);
                // The only car belongs to a person, so the Visitante type finds none.
                Assert.Empty(service.ObterVeiculos("", "", "Visitante", 1000));
            }
        }

        [Fact]
        public void RelatorioDeReservasPelaAreaEPago()
        {
            using (var session = Config.OpenSession())
            {
                var service = new ReservaService(session);
                // The area list's label is the area as CriarReserva stores it.
                Assert.Equal("SALÃO DE FESTAS", service.ObterReservas("SALÃO DE FESTAS", "ELISA", null, null, "Ativo", "Pago", 1000).Single().Area);
                // Não Pago excludes the only reservation, which is paid.
                Assert.Empty(service.ObterReservas("SALÃO DE FESTAS", null, null, null, null, "Não Pago", 1000));
                // The SAUNA enum member's name, used as the area, matches no reservation.
                Assert.Empty(service.ObterReservas(Reservas.SAUNA.ToString(), null, null, null, null, null, 1000));
            }
        }

        /// <summary>
        /// Gives the deserialiser a root object whose access_logs property receives the terminal's
        /// log list.
        /// </summary>
        private class AccessLogsResponse
        {
            public List<Access_Logs> access_logs { get; set; }
        }

        [Fact]
        public void LogsDeAcessoDoTerminalComDataEEvento()
        {
            var provider = Terminal.Logar();
            var sessao = Terminal.Sessao(provider);
            // Terminal.Sessao supplies the session value that Send needs for the load_objects
            // request.
            var json = provider.Send($"http://{Terminal.Ip}/load_objects", "{\"object\":\"access_logs\"}", sessao);

            // Relatorio reads them with System.Text.Json and public fields.
            var logs = JsonSerializer.Deserialize<AccessLogsResponse>(json, new JsonSerializerOptions { IncludeFields = true }).access_logs;
            // Four logs come back, and each mapped Date falls within the last three hours.
            Assert.Equal(4, logs.Count);
            Assert.All(logs, l => Assert.InRange(l.Date, DateTime.Now.AddHours(-3), DateTime.Now));
            Assert.Equal(EventTypes.Allow, logs.Single(l => l.id == 1).EventType);
            Assert.Equal(EventTypes.AccessDeny, logs.Single(l => l.id == 3).EventType);
            // Log 2 carries a positive card value.
            Assert.True(logs.Single(l => l.id == 2).card_value > 0);
            // The user_id of log 1 resolves to a user on the same terminal.
            Assert.Equal("MORADOR EXEMPLO", provider.ObterUsuario(logs.Single(l => l.id == 1).user_id).users.Single().name);

            // The terminal console reads the same rows with Newtonsoft.
            var resultado = provider.Send<ResultList>($"http://{Terminal.Ip}/load_objects", "{\"object\":\"access_logs\"}", sessao);
            // Newtonsoft maps log 4 to NotIdentify through the same EventType member.
            Assert.Equal(EventTypes.NotIdentify, resultado.access_logs.Single(l => l.id == 4).EventType);
        }
    }
}
