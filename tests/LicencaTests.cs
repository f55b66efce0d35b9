/*
 * Tests LicencaService's status checks against a database cleared before each test, plus one call
 * to LicencaServiceOnline. The hybrid check is async and is waited on with .Result. It must answer
 * Bloqueada both when there is no row and when the row expired four months ago, and it must leave
 * that row's dates untouched.
 */
using BRAVITRA.Entities.Licenca;
using BRAVITRA.Enums;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Licenca;
using System;
using Xunit;

namespace BRAVITRA.Tests
{
    /// <summary>
    /// The licence check stays in force: these tests only write rows that are overdue, never one
    /// that lets the program in.
    /// </summary>
    public class LicencaTests
    {
        public LicencaTests() => Banco.Limpar();

        [Fact]
        public void SemLicencaOProgramaFicaBloqueado()
        {
            using (var session = Config.OpenSession())
            {
                // The month count reported with no row is pinned at 999.
                var (status, meses) = new LicencaService(session).VerificarStatusLicencaHibrido(1, "MAQUINA-1").Result;

                Assert.Equal(StatusLicenca.Bloqueada, status);
                Assert.Equal(999, meses);
            }
        }

        [Fact]
        public void LicencaVencidaHaTresMesesContinuaBloqueadaQuandoOServidorRecusa()
        {
            // Set four months back, which leaves a margin above the three months the check below
            // requires.
            var validade = DateTime.UtcNow.AddMonths(-4);
            using (var session = Config.OpenSession())
            {
                new LicencaService(session).Salvar(new LicencaSistema
                {
                    Chave = "CHAVE-VENCIDA", ClienteId = 1, IdMaquina = "MAQUINA-1", DataValidade = validade, Ativa = true
                });
            }

            using (var session = Config.OpenSession())
            {
                var service = new LicencaService(session);
                var (status, meses) = service.VerificarStatusLicencaHibrido(1, "MAQUINA-1").Result;

                Assert.Equal(StatusLicenca.Bloqueada, status);
                Assert.True(meses >= 3);
                // The non-hybrid check agrees with the hybrid one on the same row.
                Assert.Equal(StatusLicenca.Bloqueada, service.VerificarStatusLicenca(1, "MAQUINA-1").Status);
            }

            using (var session = Config.OpenSession())
            {
                var licenca = new LicencaService(session).ObterPorChave("CHAVE-VENCIDA");
                // UltimaValidacaoOnline stays null, so no online validation was recorded.
                // DataValidade is compared within one second rather than exactly.
                Assert.Null(licenca.UltimaValidacaoOnline);
                Assert.Equal(validade, licenca.DataValidade, TimeSpan.FromSeconds(1));
            }
        }

        [Fact]
        public void ChaveDesconhecidaNaoEEncontradaNemValidada()
        {
            using (var session = Config.OpenSession())
            {
                var service = new LicencaService(session);
                Assert.Null(service.ObterPorChave("NAO-EXISTE"));
                // An unknown key gives null from the lookup and false from validation, not an
                // exception.
                Assert.False(service.ValidarLicenca("NAO-EXISTE"));
            }
        }

        [Fact]
        public void OServidorDeLicencasNaoDaLicenca()
        {
            // The async call is blocked on with .Result. A null reply means no licence is granted.
            var resposta = new LicencaServiceOnline()
                .ValidarAsync("http://127.0.0.1:8090/licenca/validar", 1, "MAQUINA-1", "QUALQUER").Result;

            Assert.Null(resposta);
        }
    }
}
