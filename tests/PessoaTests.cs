/*
 * Tests person registration on both sides: the database and the access terminal reached through
 * the Terminal helper. Terminal.Salvar yields the Equipamento a person is linked to.
 * Terminal.Logar yields a provider that reads users, photo and cards back from the terminal, keyed
 * by the person's Id. Saves, edits and removals must keep the two sides in step: a refusal by the
 * terminal undoes the database save or keeps the old card. Carregar and Editar each open their own
 * session, so every edit works on a detached person, as a window would. The last test drives the
 * provider's access-rule calls directly.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class PessoaTests
    {
        public PessoaTests() => Banco.Limpar();

        /// <summary>
        /// Uses Terminal.Foto as the photo, which the tests below show the terminal accepts. A null
        /// equipment gives an empty terminal list rather than null, and the tag is optional.
        /// </summary>
        private static Pessoa NovaPessoa(string nome, string cpf, Equipamento equipamento, string tag = null) => new Pessoa
        {
            Nome = nome, CPF = cpf, RG = null, Ativo = true, Bloco = "A", Numero = "101", Andar = "1", Foto = Terminal.Foto,
            NumeroTag = tag, DataCadastro = DateTime.Now, InicioLiberacao = DateTime.Now,
            Equipamentos = equipamento == null ? new List<Equipamento>() : new List<Equipamento> { equipamento }
        };

        /// <summary>
        /// The person as CriarPessoa edits it: loaded, changed and handed back with its terminals.
        /// </summary>
        private static Pessoa Carregar(long id)
        {
            using (var session = Config.OpenSession())
            {
                // The person is picked out of the ObterPessoas list by Id.
                var pessoa = new PessoaService(session).ObterPessoas().Single(x => x.Id == id);
                // ToList reads the terminals while the session is still open, so the returned
                // person's list can be read and replaced after the session is disposed.
                pessoa.Equipamentos = pessoa.Equipamentos.ToList();
                return pessoa;
            }
        }

        private static void Editar(Pessoa pessoa)
        {
            using (var session = Config.OpenSession())
            {
                // EditarPessoa takes the Id as a separate argument, and the person's own Id is
                // passed.
                new PessoaService(session).EditarPessoa(pessoa, pessoa.Id);
            }
        }

        [Fact]
        public void CadastroLevaUsuarioFotoECartaoAoTerminal()
        {
            var equipamento = Terminal.Salvar();
            var pessoa = NovaPessoa("Rita Campos", "300.000.000-03", equipamento, "12,345");
            using (var session = Config.OpenSession())
            {
                // SalvarPessoa writes the database row and also sends the person to the terminal.
                // The checks below read the terminal user under the person's Id.
                new PessoaService(session).SalvarPessoa(pessoa);
            }

            var provider = Terminal.Logar();
            // Single asserts that exactly one terminal user exists for that Id.
            Assert.Equal("Rita Campos", provider.ObterUsuario(pessoa.Id).users.Single().name);
            Assert.True(Terminal.TemFoto(provider, pessoa.Id));
            // The tag became exactly one card on the terminal.
            Assert.Single(provider.ObterCartao(pessoa.Id));
            Assert.Equal(equipamento.Id, Carregar(pessoa.Id).Equipamentos.Single().Id);

            using (var session = Config.OpenSession())
            {
                // RemoverFaceId clears the user, the card and the photo, as the three checks after
                // it show.
                new PessoaService(session).RemoverFaceId(pessoa.Id, provider);
            }
            Assert.Empty(provider.ObterUsuario(pessoa.Id).users);
            Assert.Empty(provider.ObterCartao(pessoa.Id));
            Assert.False(Terminal.TemFoto(provider, pessoa.Id));
        }

        [Fact]
        public void RecusaDoTerminalDesfazOCadastro()
        {
            var equipamento = Terminal.Salvar();
            // A tag that is not "facility,card" fails after the user was sent to the terminal.
            var pessoa = NovaPessoa("Sergio Lima", "400.000.000-04", equipamento, "ab,cd");
            using (var session = Config.OpenSession())
            {
                // ThrowsAny accepts any exception type, so the test does not depend on which layer
                // refused.
                Assert.ThrowsAny<Exception>(() => new PessoaService(session).SalvarPessoa(pessoa));
            }

            using (var session = Config.OpenSession())
            {
                // A new session shows that no person row survived the failed save.
                Assert.Empty(new PessoaService(session).ObterTodos());
            }
            // The terminal has no user under that Id either, so the user already sent was taken
            // back.
            Assert.Empty(Terminal.Logar().ObterUsuario(pessoa.Id).users);

            // A photo the terminal does not take stops the save before anything is sent.
            var semFoto = NovaPessoa("Tania Luz", "500.000.000-05", equipamento);
            semFoto.Foto = new byte[] { 1, 2, 3 };
            using (var session = Config.OpenSession())
            {
                Assert.ThrowsAny<Exception>(() => new PessoaService(session).SalvarPessoa(semFoto));
                // In the same session the person list is still empty.
                Assert.Empty(new PessoaService(session).ObterTodos());
            }
        }

        [Fact]
        public void EdicaoDesativaReativaEAtualizaNomeDocumentoFotoECartao()
        {
            var equipamento = Terminal.Salvar();
            var nova = NovaPessoa("Ulisses Reis", "600.000.000-06", equipamento, "6,60");
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).SalvarPessoa(nova);
            }
            var provider = Terminal.Logar();

            // CriarPessoa deactivates with no terminals: the person leaves them.
            var pessoa = Carregar(nova.Id);
            // Ativo false together with a null terminal list is how the deactivation is expressed.
            pessoa.Ativo = false;
            pessoa.Equipamentos = null;
            Editar(pessoa);
            Assert.Empty(provider.ObterUsuario(nova.Id).users);

            // Reactivated on the terminal chosen again.
            pessoa = Carregar(nova.Id);
            // After the deactivating edit, the stored terminal list reads back empty.
            Assert.Empty(pessoa.Equipamentos);
            pessoa.Ativo = true;
            pessoa.Equipamentos = new List<Equipamento> { equipamento };
            Editar(pessoa);
            Assert.Equal("Ulisses Reis", provider.ObterUsuario(nova.Id).users.Single().name);

            // Name, document, photo and a new tag number follow to the terminal.
            pessoa = Carregar(nova.Id);
            pessoa.Nome = "Ulisses Reis Neto";
            pessoa.RG = "60.000.000-6";
            // The new photo differs from the saved one by a single trailing byte, and the terminal
            // still reports a photo afterwards.
            pessoa.Foto = Terminal.Foto.Concat(new byte[] { 0 }).ToArray();
            pessoa.NumeroTag = "6,61";
            Editar(pessoa);
            var usuario = provider.ObterUsuario(nova.Id).users.Single();
            Assert.Equal("Ulisses Reis Neto", usuario.name);
            // The RG goes to the terminal user's registration field.
            Assert.Equal("60.000.000-6", usuario.registration);
            Assert.True(Terminal.TemFoto(provider, nova.Id));
            // Only the new card value remains; the card for the old tag is gone.
            Assert.Equal(new[] { CartaoConverter.ConvertToApiValue(6, 61) }, Terminal.Cartoes(provider, nova.Id));
            // The person is still linked to the same terminal after the edit.
            Assert.Equal(equipamento.Id, Carregar(nova.Id).Equipamentos.Single().Id);

            // Photo and terminals both taken off in the window: the edit still goes through.
            pessoa = Carregar(nova.Id);
            pessoa.Foto = null;
            pessoa.Equipamentos = new List<Equipamento>();
            Editar(pessoa);
            // A null photo is stored as null even though the terminal list was emptied in the same
            // edit.
            Assert.Null(Carregar(nova.Id).Foto);

            using (var session = Config.OpenSession())
            {
                // The terminal user is removed at the end so nothing of this person stays on the
                // terminal.
                new PessoaService(session).RemoverFaceId(nova.Id, provider);
            }
        }

        [Fact]
        public void TrocaDeTagRecusadaPeloTerminalMantemOCartaoAntigo()
        {
            var equipamento = Terminal.Salvar();
            var nova = NovaPessoa("Silvia Prado", "650.000.000-65", equipamento, "6,70");
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).SalvarPessoa(nova);
                // The car's card is saved on the same terminal as the person's tag.
                new VeiculoService(session).SalvarVeiculo(new Veiculo { Pessoa = nova, Placa = "TAG6A71", Modelo = "UNO" }, new Cartao { NumeroCartao = "6,71", Pessoa = nova }, equipamento);
            }

            // The car's card holds that number on the terminal, so the terminal refuses it.
            var pessoa = Carregar(nova.Id);
            pessoa.NumeroTag = "6,71";
            Assert.ThrowsAny<Exception>(() => Editar(pessoa));
            // After the refusal, the stored tag keeps its earlier value.
            Assert.Equal("6,70", Carregar(nova.Id).NumeroTag);
            var provider = Terminal.Logar();
            // The terminal still holds only the old card value.
            Assert.Equal(new[] { CartaoConverter.ConvertToApiValue(6, 70) }, Terminal.Cartoes(provider, nova.Id));

            using (var session = Config.OpenSession())
            {
                // Cleanup removes the person and passes the person's terminal.
                new PessoaService(session).RemoverPessoa(nova.Id, new List<Equipamento> { equipamento });
            }
        }

        [Fact]
        public void ExclusaoLevaVisitantesReservasEntregasVeiculosETerminal()
        {
            var equipamento = Terminal.Salvar();
            var pessoa = NovaPessoa("Vera Souza", "700.000.000-07", equipamento, "5,55");
            // The tagged car is kept in a variable so its Id can be looked up as a terminal user
            // at the end.
            var comTag = new Veiculo { Pessoa = pessoa, Placa = "TAG1A11", Modelo = "HB20" };
            using (var session = Config.OpenSession())
            {
                var service = new PessoaService(session);
                service.SalvarPessoa(pessoa);
                // An untagged car before a tagged one.
                new GestaoService<Veiculo>(session).Salvar(new Veiculo { Pessoa = pessoa, Placa = "XYZ9A87", Modelo = "GOL" });
                new VeiculoService(session).SalvarVeiculo(comTag, new Cartao { NumeroCartao = "6,66", Pessoa = pessoa }, equipamento);
                var visitante = new Visitante { Nome = "Wagner", RG = "7", Ativo = true, Responsavel = pessoa, DataCadastro = DateTime.Now };
                new VisitanteService(session).Salvar(visitante);
                // The reservation and the delivery both point at the person, so the removal must
                // also reach them.
                new GestaoService<Reserva>(session).Salvar(new Reserva { Pessoa = pessoa, Area = "Salão de Festas", DataReserva = DateTime.Today, DataCriacao = DateTime.Now, Ativo = true });
                new GestaoService<Entrega>(session).Salvar(new Entrega { Pessoa = pessoa, Codigo = "E1", Empresa = "Correios", Responsavel = "PORTEIRO", DataCadastro = DateTime.Now });
            }

            using (var session = Config.OpenSession())
            {
                var service = new PessoaService(session);
                // Visitors are found by their responsible person through both VisitanteService and
                // PessoaService.
                Assert.Equal("Wagner", new VisitanteService(session).ObterVisitantePorResponsavel(pessoa.Id).Single().Nome);
                Assert.Equal("Wagner", service.ObterVisitantesComPessoaId(pessoa.Id).Single().Nome);
                // pessoas.xaml.cs passes the person's terminals.
                service.RemoverPessoa(pessoa.Id, new List<Equipamento> { equipamento });
            }

            using (var session = Config.OpenSession())
            {
                // Every related table is empty after the removal, cards included.
                Assert.Empty(session.Query<Pessoa>().ToList());
                Assert.Empty(session.Query<Visitante>().ToList());
                Assert.Empty(session.Query<Reserva>().ToList());
                Assert.Empty(session.Query<Entrega>().ToList());
                Assert.Empty(session.Query<Veiculo>().ToList());
                Assert.Empty(session.Query<Cartao>().ToList());
            }
            var provider = Terminal.Logar();
            Assert.Empty(provider.ObterUsuario(pessoa.Id).users);
            Assert.Empty(provider.ObterCartao(pessoa.Id));
            // No terminal user remains under the tagged car's Id.
            Assert.Empty(provider.ObterUsuario(comTag.Id).users);
        }

        [Fact]
        public void BuscasPorFiltrosEDocumento()
        {
            using (var session = Config.OpenSession())
            {
                var service = new PessoaService(session);
                // With no equipment, the person is saved with an empty terminal list.
                var xavier = NovaPessoa("Xavier Alves", "800.000.000-08", null);
                service.SalvarPessoa(xavier);
                new GestaoService<Veiculo>(session).Salvar(new Veiculo { Pessoa = xavier, Placa = "ONX1A23", Modelo = "ONIX" });
                new GestaoService<Veiculo>(session).Salvar(new Veiculo { Pessoa = xavier, Placa = "HBV2B34", Modelo = "HB20" });
                var inativa = NovaPessoa("Yara Alves", "900.000.000-09", null);
                inativa.Ativo = false;
                inativa.Bloco = "B";
                inativa.RG = "90.000.000-9";
                service.SalvarPessoa(inativa);
            }

            using (var session = Config.OpenSession())
            {
                var service = new PessoaService(session);
                // The upper-case filter matches both mixed-case names. The count of two includes
                // the inactive person, so the default status does not exclude inactive rows.
                Assert.Equal(2, service.ObterPessoas(nome: "ALVES").Count);
                Assert.Equal("Xavier Alves", service.ObterPessoas(cpf: "800.000.000-08").Single().Nome);
                Assert.Equal("Yara Alves", service.ObterPessoas(rg: "90.000.000-9").Single().Nome);
                Assert.Equal("Yara Alves", service.ObterPessoas(bloco: "B").Single().Nome);
                Assert.Equal("Yara Alves", service.ObterPessoas(status: "Inativo").Single().Nome);
                // qtdRegistros caps the result at one row.
                Assert.Single(service.ObterPessoas(nome: null, qtdRegistros: 1));

                // ObterDocumento finds active persons by CPF or RG only.
                Assert.Equal("Xavier Alves", service.ObterDocumento("800.000.000-08").Nome);
                // The RG belongs to the inactive person, so no match is returned.
                Assert.Null(service.ObterDocumento("90.000.000-9"));
            }

            using (var session = Config.OpenSession())
            {
                // A person found by document carries all their cars.
                Assert.Equal(2, new PessoaService(session).ObterDocumento("800.000.000-08").Veiculos.Count);
            }
        }

        [Fact]
        public void RegraDeAcessoDaPessoaEADela()
        {
            // The provider is used directly, with person Ids that have no database rows.
            var provider = Terminal.Logar();
            provider.CriarPessoa(7201, "ZECA", "1");
            provider.CriarPessoa(7202, "ZULMIRA", "2");
            // CriarAccesRules returns the new rule's id, which CriarUserAccessRules then links to
            // the first person.
            var regra = provider.CriarAccesRules(7201);
            provider.CriarUserAccessRules(7201, regra);

            // CriarPessoa adds a schedule to the person's own rule, or makes one when there is none.
            Assert.Equal(regra, provider.ObterAccesRulesPessoa(7201).id);
            // A person with no linked rule gives null rather than an empty rule.
            Assert.Null(provider.ObterAccesRulesPessoa(7202));

            // Cleanup deletes the rule first, then both persons.
            provider.DeletarUserAccessRules(regra);
            provider.DeletarPessoa(7201);
            provider.DeletarPessoa(7202);
        }
    }
}
