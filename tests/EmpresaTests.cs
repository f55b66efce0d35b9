/*
 * Integration tests for EmpresaService, run against a real NHibernate session and, in one test,
 * the terminal provider. Each test starts from a cleared database, saves its data in one session,
 * then opens a fresh session to read it back, so the asserts see what was stored and not the first
 * session's cache. SalvarComVinculos builds the company most tests start from: one linked person
 * and one visitor who owns a car. SalvarVisitanteComCarrosNoTerminal adds a second visitor
 * registered on the terminal, with two tagged cars. The removal and deactivation tests then check
 * both the database rows and the terminal users.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Empresa;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class EmpresaTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so Banco.Limpar runs before each one. The
        /// Single and Count asserts below rely on the tables holding only what that test saved.
        /// </summary>
        public EmpresaTests() => Banco.Limpar();

        /// <summary>
        /// Every company built here has the same phone and e-mail. Only name, CNPJ and the active
        /// flag vary, and those are what the report test filters on.
        /// </summary>
        private static Empresa NovaEmpresa(string nome, string cnpj, bool ativo = true) =>
            new Empresa { Nome = nome, CNPJ = cnpj, Ativo = ativo, Telefone = "1140004000", Email = "contato@example.com", DataCadastro = DateTime.Now };

        /// <summary>
        /// A company with a person and a visitor who owns a car, saved as CriarEmpresa saves one.
        /// </summary>
        private static long SalvarComVinculos()
        {
            using (var session = Config.OpenSession())
            {
                var empresa = NovaEmpresa("Limpa Tudo Servicos", "11.111.111/0001-11");
                // Each child points to the company here and is also added to the company's
                // collection below. The tests later read the link from both sides: lida.Pessoas
                // and ObterPessoasPorEmpresa.
                var pessoa = new Pessoa { Nome = "Joana Prado", CPF = "100.000.000-01", Ativo = true, Empresa = empresa, DataCadastro = DateTime.Now };
                var visitante = new Visitante { Nome = "Paulo Reis", RG = "20.000.000-2", Ativo = true, Empresa = empresa, DataCadastro = DateTime.Now };
                // The car is attached only through the visitor's Veiculos collection, while Salvar
                // below is handed just the company.
                visitante.Veiculos.Add(new Veiculo { Placa = "ABC1D23", Modelo = "UNO", Visitante = visitante });
                empresa.Pessoas.Add(pessoa);
                empresa.Visitantes.Add(visitante);
                new EmpresaService(session).Salvar(empresa);
                // The Id is read after Salvar, once the company has its generated key. The session
                // closes on return, so callers reload the company by this id.
                return empresa.Id;
            }
        }

        [Fact]
        public void EmpresaCriadaListadaComVinculosEDuplicadoEncontradoPeloNome()
        {
            var id = SalvarComVinculos();
            using (var session = Config.OpenSession())
            {
                // CriarEmpresa refuses a name that ObterPorNome finds.
                Assert.Equal(id, new EmpresaService(session).ObterPorNome("Limpa Tudo Servicos").Id);
            }

            // Declared outside the session so the company is used after that session is disposed.
            // The asserts need Pessoas and Visitantes already loaded by ObterEmpresas, because
            // NHibernate cannot lazy-load once the session is closed.
            Empresa lida;
            using (var session = Config.OpenSession())
            {
                // Single also checks that the fixture saved exactly one company.
                lida = new EmpresaService(session).ObterEmpresas().Single();
            }
            // Read after the session closed, as Detalhes and CriarEmpresa do.
            Assert.Equal("Joana Prado", lida.Pessoas.Single().Nome);
            Assert.Equal("Paulo Reis", lida.Visitantes.Single().Nome);
        }

        [Fact]
        public void RelatorioFiltraPorNomeCnpjStatusELimite()
        {
            using (var session = Config.OpenSession())
            {
                var service = new EmpresaService(session);
                service.Salvar(NovaEmpresa("Alfa Portaria", "22.222.222/0001-22"));
                service.Salvar(NovaEmpresa("Beta Portaria", "33.333.333/0001-33", ativo: false));
                service.Salvar(NovaEmpresa("Gama Jardins", "44.444.444/0001-44"));

                // The report upper-cases the typed name.
                Assert.Equal(new[] { "Alfa Portaria", "Beta Portaria" }, service.ObterEmpresas(nome: "PORTARIA").Select(x => x.Nome));
                // The CNPJ filter is given the full formatted value, punctuation included.
                Assert.Equal("Gama Jardins", service.ObterEmpresas(cnpj: "44.444.444/0001-44").Single().Nome);
                // Status is passed as a word: Inativo finds only the company saved with ativo
                // false, while Ativo finds the other two.
                Assert.Equal("Beta Portaria", service.ObterEmpresas(status: "Inativo").Single().Nome);
                Assert.Equal(2, service.ObterEmpresas(status: "Ativo").Count);
                Assert.Equal(3, service.ObterEmpresas(nome: null, status: "Todos").Count);
                // qtdRegistros caps the rows: with three companies saved, a limit of 1 yields one.
                Assert.Single(service.ObterEmpresas(qtdRegistros: 1));
                // ObterPorNome returns null, not an exception, for a name no company has.
                Assert.Null(service.ObterPorNome("Delta"));
            }
        }

        [Fact]
        public void EdicaoDesvinculaQuemSaiuDasListas()
        {
            var id = SalvarComVinculos();
            using (var session = Config.OpenSession())
            {
                var service = new EmpresaService(session);
                // The edit passes a new, detached Empresa carrying only id, name, active flag and
                // update date, with the id repeated as the second argument. The reload in the next
                // session confirms that the new name reached the row.
                service.EditarEmpresa(new Empresa { Id = id, Nome = "Limpa Tudo Ltda", Ativo = true, DataAtualizacao = DateTime.Now }, id);

                var pessoa = service.ObterPessoasPorEmpresa(id).Single();
                // Unlinking clears the entity's Empresa and saves it through EditarPessoa with the
                // old company id.
                pessoa.Empresa = null;
                service.EditarPessoa(id, pessoa);
                var visitante = service.ObterVisitantesPorEmpresa(id).Single();
                visitante.Empresa = null;
                service.EditarVisitante(id, visitante);
            }
            // A fresh session, so the checks read the database rather than objects the edit
            // session still holds.
            using (var session = Config.OpenSession())
            {
                var service = new EmpresaService(session);
                Assert.Equal("Limpa Tudo Ltda", service.GetById(id).Nome);
                Assert.Empty(service.ObterPessoasPorEmpresa(id));
                Assert.Empty(service.ObterVisitantesPorEmpresa(id));
                // Single still finds the unlinked person, so unlinking does not delete the row.
                Assert.Single(new PessoaService(session).ObterTodos());
            }
        }

        /// <summary>
        /// A visitor of the company on the terminal, saved as CriarVisitante saves one, with two
        /// cars whose tags are on the terminal, saved as CriarVeiculo saves them.
        /// </summary>
        private static List<Veiculo> SalvarVisitanteComCarrosNoTerminal(long empresaId)
        {
            // The equipment row is created once and shared by the visitor and both cars.
            var equipamento = Terminal.Salvar();
            Visitante visitante;
            using (var session = Config.OpenSession())
            {
                var empresa = session.Get<Empresa>(empresaId);
                visitante = new Visitante
                {
                    Nome = "Rita Lopes", RG = "30.000.000-3", Ativo = true, Empresa = empresa, Responsavel = empresa.Pessoas.Single(),
                    Foto = Terminal.Foto, DataCadastro = DateTime.Now, Equipamentos = new List<Equipamento> { equipamento }
                };
                // The visitor's own Equipamentos list is copied with ToList and passed as the
                // terminals to register on. The removal test later finds this visitor's terminal
                // user by its Id.
                new VisitanteService(session).SalvarVisitante(visitante, visitante.Equipamentos.ToList());
            }
            var veiculos = new List<Veiculo>();
            // Substring(2) drops the first two characters of each tag, so the plates become TAG98
            // and TAG99.
            foreach (var tag in new[] { "9,98", "9,99" })
            {
                var veiculo = new Veiculo { Visitante = visitante, Modelo = "GOL", Placa = "TAG" + tag.Substring(2), DataCadastro = DateTime.Now };
                // Each car gets its own session and a new Cartao holding its tag, all tied to the
                // shared equipment.
                using (var session = Config.OpenSession())
                {
                    new VeiculoService(session).SalvarVeiculo(veiculo, new Cartao { NumeroCartao = tag, Visitante = visitante }, equipamento);
                }
                // The car is collected after its session closes. The Id its save assigned is used
                // as a terminal user id in the removal test.
                veiculos.Add(veiculo);
            }
            return veiculos;
        }

        [Fact]
        public void RemoverEmpresaDesvinculaPessoasTiraVisitantesETagsDoTerminalEApagaSeusCarros()
        {
            var id = SalvarComVinculos();
            var veiculos = SalvarVisitanteComCarrosNoTerminal(id);
            var provider = Terminal.Logar();
            // Three terminal user ids in all: Prepend puts the visitor's Id first, followed by
            // each car's Id.
            var usuarios = veiculos.Select(x => x.Id).Prepend(veiculos[0].Visitante.Id).ToList();
            // Before removal, each of the three ids has exactly one user on the terminal.
            Assert.All(usuarios, x => Assert.Single(provider.ObterVisitante(x).users));

            using (var session = Config.OpenSession())
            {
                // This single call does the whole cleanup checked below: terminal users, company
                // links, visitor state, cars and cards.
                new EmpresaService(session).RemoverEmpresa(id);
            }
            // After removal, ObterUsuario returns an empty users list for all three ids.
            Assert.All(usuarios, x => Assert.Empty(provider.ObterUsuario(x).users));
            using (var session = Config.OpenSession())
            {
                Assert.Null(new EmpresaService(session).GetById(id));
                // The person loses the company but stays active. Both visitors, the fixture's and
                // the terminal one, lose it and are deactivated.
                var pessoa = new PessoaService(session).ObterTodos().Single();
                Assert.Null(pessoa.Empresa);
                Assert.True(pessoa.Ativo);
                var visitantes = new VisitanteService(session).ObterTodos();
                Assert.Equal(2, visitantes.Count);
                Assert.All(visitantes, x => Assert.Null(x.Empresa));
                Assert.All(visitantes, x => Assert.False(x.Ativo));
                // No car or card rows remain, including the untagged car saved by
                // SalvarComVinculos.
                Assert.Empty(session.Query<Veiculo>().ToList());
                Assert.Empty(session.Query<Cartao>().ToList());
            }
        }

        [Fact]
        public void EmpresaInativaDesativaSeusVisitantesEApagaSeusCarros()
        {
            var id = SalvarComVinculos();
            // CriarEmpresa after the user's Yes: the company saved inactive, then everyone unlinked,
            // the visitors deactivated first.
            using (var session = Config.OpenSession())
            {
                var service = new EmpresaService(session);
                service.EditarEmpresa(new Empresa { Id = id, Nome = "Limpa Tudo Servicos", Ativo = false, DataAtualizacao = DateTime.Now }, id);
                // DesativarVisitantes runs before the loop, while the visitors are still found by
                // company id. Once unlinked, ObterVisitantesPorEmpresa no longer returns them, as
                // the edit test shows.
                service.DesativarVisitantes(id);
                foreach (var visitante in service.ObterVisitantesPorEmpresa(id))
                {
                    visitante.Empresa = null;
                    service.EditarVisitante(id, visitante);
                }
            }
            using (var session = Config.OpenSession())
            {
                // Only the fixture's single visitor exists here. It ends unlinked and inactive,
                // and its car is gone.
                var visitante = new VisitanteService(session).ObterTodos().Single();
                Assert.Null(visitante.Empresa);
                Assert.False(visitante.Ativo);
                Assert.Empty(session.Query<Veiculo>().ToList());
            }
        }

        [Fact]
        public void SeletoresAchamPessoaEVisitantePorDocumentoOuNome()
        {
            SalvarComVinculos();
            using (var session = Config.OpenSession())
            {
                // PessoaWindow and VisitanteWindow pass the document box and the name box.
                var pessoas = new PessoaService(session);
                // The document is matched as stored, with punctuation, while the name box is
                // empty.
                Assert.Equal("Joana Prado", pessoas.ObterPessoas("100.000.000-01", "").Single().Nome);
                // A lowercase fragment of the name finds the person, so the name match ignores
                // case.
                Assert.Equal("Joana Prado", pessoas.ObterPessoas("", "joana").Single().Nome);
                // A document that matches no one returns an empty list.
                Assert.Empty(pessoas.ObterPessoas("999", ""));

                var visitantes = new VisitanteService(session);
                Assert.Equal("Paulo Reis", visitantes.ObterVisitantes("20.000.000-2", "").Single().Nome);
                // An uppercase fragment finds the visitor, just as the lowercase one found the
                // person.
                Assert.Equal("Paulo Reis", visitantes.ObterVisitantes("", "PAULO").Single().Nome);
            }
        }
    }
}
