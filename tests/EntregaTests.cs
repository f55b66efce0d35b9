/*
 * Tests for EntregaService, which stores deliveries addressed to a resident. The constructor
 * clears the database and saves two residents in different blocks and numbers. Each test then
 * saves deliveries for them through Nova and reads them back in a new session. One test follows a
 * single delivery from creation through lookup by code, pickup edit and removal. The other two
 * exercise the two ObterEntregas overloads: the screen search, which takes a pickup flag, a limit
 * and a month flag, and the report, which takes a status word, a responsible name, block and
 * number.
 */
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Entrega;
using BRAVITRA.Services.Cadastro.Pessoa;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class EntregaTests
    {
        /// <summary>
        /// Saved by the constructor for every test. Deliveries reference these same instances,
        /// which carry the ids assigned by Salvar.
        /// </summary>
        private readonly Pessoa _ana;
        private readonly Pessoa _bruno;

        public EntregaTests()
        {
            Banco.Limpar();
            _ana = new Pessoa { Nome = "Ana Lima", CPF = "131.000.000-01", Bloco = "A", Numero = "11", Ativo = true, DataCadastro = DateTime.Now };
            _bruno = new Pessoa { Nome = "Bruno Melo", CPF = "141.000.000-01", Bloco = "B", Numero = "22", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).Salvar(_ana);
                new PessoaService(session).Salvar(_bruno);
            }
        }

        /// <summary>
        /// Only code, resident, date, pickup flag and responsible name vary between deliveries. The
        /// default recebido of false means the delivery is still waiting.
        /// </summary>
        private static Entrega Nova(string codigo, Pessoa pessoa, DateTime data, bool recebido = false, string responsavel = "JOAO") => new Entrega
        {
            Codigo = codigo, Pessoa = pessoa, Empresa = "Correios", Descricao = "Caixa", Responsavel = responsavel,
            MoradorRecebeu = recebido, DataCadastro = data
        };

        [Fact]
        public void EntregaCriadaAchadaPeloCodigoRetiradaEExcluida()
        {
            var entrega = Nova("123456", _ana, DateTime.Now);
            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                // CriarEntrega refuses a code that ObterPorCodigoEntrega finds.
                Assert.Null(service.ObterPorCodigoEntrega("123456"));
                service.Salvar(entrega);
            }

            Entrega achada;
            using (var session = Config.OpenSession())
            {
                // Fetched in its own session and used after that session closes, so achada is
                // detached when it is edited and passed to Editar below.
                achada = new EntregaService(session).ObterPorCodigoEntrega("123456");
            }
            // The resident is e-mailed after the session has closed.
            Assert.Equal("Ana Lima", achada.Pessoa.Nome);

            // CriarEntrega's edit when the resident picks it up.
            achada.ConfirmadoPor = "MARIA";
            achada.MoradorRecebeu = true;
            achada.DataEntrega = DateTime.Now;
            achada.DataAtualizacao = DateTime.Now;
            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                service.Editar(achada, achada.Id);
                // Clear empties the session cache, so GetById reads back the row Editar wrote
                // instead of returning the edited object itself.
                session.Clear();
                var retirada = service.GetById(achada.Id);
                Assert.True(retirada.MoradorRecebeu);
                Assert.Equal("MARIA", retirada.ConfirmadoPor);

                service.Remover(achada.Id);
                // After Remover the code lookup returns null again, the state the test began in.
                Assert.Null(service.ObterPorCodigoEntrega("123456"));
            }
        }

        [Fact]
        public void BuscaDaTelaPorCodigoMoradorDatasRetiradaMesELimite()
        {
            var hoje = DateTime.Now;
            // Three days before the first of this month always falls in the previous month. For
            // example, from any day in March it is 26 February, or 27 February in a leap year.
            var mesPassado = new DateTime(hoje.Year, hoje.Month, 1).AddDays(-3);
            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                service.Salvar(Nova("A1", _ana, hoje));
                service.Salvar(Nova("B1", _bruno, hoje, recebido: true));
                service.Salvar(Nova("A0", _ana, mesPassado));
            }

            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                // With the last argument true, A0 is left out, so that flag limits the search to
                // the current month. The codes are sorted because result order is not asserted.
                Assert.Equal(new[] { "A1", "B1" }, service.ObterEntregas(null, null, null, null, null, 1000, true).Select(x => x.Codigo).OrderBy(x => x));
                Assert.Equal("B1", service.ObterEntregas("B1", null, null, null, null, 1000, false).Single().Codigo);
                // Entregas upper-cases the typed name.
                Assert.Equal(2, service.ObterEntregas(null, "ANA LIMA", null, null, null, 1000, false).Count);
                // Using the same day as both date bounds returns the delivery dated that day.
                Assert.Equal("A0", service.ObterEntregas(null, null, mesPassado.Date, mesPassado.Date, null, 1000, false).Single().Codigo);
                // The fifth argument filters on the pickup flag: true finds only the delivery
                // picked up, false the two still waiting.
                Assert.Equal("B1", service.ObterEntregas(null, null, null, null, true, 1000, false).Single().Codigo);
                Assert.Equal(2, service.ObterEntregas(null, null, null, null, false, 1000, false).Count);
                // The sixth argument caps the number of rows returned.
                Assert.Single(service.ObterEntregas(null, null, null, null, null, 1, false));
            }
        }

        [Fact]
        public void RelatorioPorStatusResponsavelBlocoENumero()
        {
            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                service.Salvar(Nova("C1", _ana, DateTime.Now, responsavel: "JOAO"));
                service.Salvar(Nova("C2", _bruno, DateTime.Now, recebido: true, responsavel: "PEDRO"));
            }

            using (var session = Config.OpenSession())
            {
                var service = new EntregaService(session);
                Assert.Equal("C2", service.ObterEntregas(null, null, null, null, "Recebido", null, null, null, 1000).Single().Codigo);
                Assert.Equal("C1", service.ObterEntregas(null, null, null, null, "Não Recebido", null, null, null, 1000).Single().Codigo);
                // Empty strings for name, block and number act as no filter, just like null.
                Assert.Equal(2, service.ObterEntregas(null, "", null, null, "Todos", null, "", "", 1000).Count);
                // The responsible-name argument keeps only the delivery registered under that
                // name.
                Assert.Equal("C1", service.ObterEntregas(null, null, null, null, "Todos", "JOAO", null, null, 1000).Single().Codigo);
                Assert.Equal("C2", service.ObterEntregas(null, "BRUNO", null, null, null, null, "B", "22", 1000).Single().Codigo);
                // Block A with the other resident's number matches nobody, so block and number
                // must belong to the same resident.
                Assert.Empty(service.ObterEntregas(null, null, null, null, null, null, "A", "22", 1000));
            }
        }
    }
}
