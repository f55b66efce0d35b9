/*
 * xUnit tests that run the configuration services (client, SMTP, toggles, equipment) against a
 * real database through Config.OpenSession. They also cover loading persons and visitors onto a
 * face terminal. The constructor calls Banco.Limpar, and since xUnit builds a new instance for
 * each test, every test starts from a cleared database. Writes and checks happen in separate
 * sessions, so each assertion reads what was committed rather than objects cached by the session
 * that saved them.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Cliente;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Visitante;
using BRAVITRA.Services.Configuracao;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class ConfiguracaoTests
    {
        public ConfiguracaoTests() => Banco.Limpar();

        [Fact]
        public void ClienteCriadoListadoEEditado()
        {
            // The client is created without an Id. The later Editar call relies on
            // SalvarClienteComChave having assigned cliente.Id to this same object.
            var cliente = new Cliente { Nome = "CONDOMINIO LUA", Telefone = "1130001000", Ativo = true, DataCriacao = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                var service = new ClienteService(session);
                // The database is empty here only because the constructor cleared it.
                Assert.Empty(service.ObterTodos());
                service.SalvarClienteComChave(cliente);
                // CriarCliente refuses a second client once ObterTodos finds one.
                Assert.Single(service.ObterTodos());
            }

            // CriarCliente edits the client it loaded, with its own Id.
            cliente.Nome = "CONDOMINIO LUA NOVA";
            cliente.DataAtualizacao = DateTime.Now;
            // In this new session cliente is detached, so Editar receives a detached object
            // together with its Id.
            using (var session = Config.OpenSession())
            {
                new ClienteService(session).Editar(cliente, cliente.Id);
            }
            // A third session reads the committed row rather than any object cached by the session
            // that edited it.
            using (var session = Config.OpenSession())
            {
                Assert.Equal("CONDOMINIO LUA NOVA", new ClienteService(session).ObterTodos().Single().Nome);
            }
        }

        [Fact]
        public void SmtpCriadoEEditadoMantendoOId()
        {
            long id;
            using (var session = Config.OpenSession())
            {
                var service = new SmtpService(session);
                // The stored password "x" is what the final check expects to survive the edit.
                service.Salvar(new SMTP { Host = "smtp.local", Port = 25, UserName = "portaria", Password = "x" });
                id = service.ObterTodos().Single().Id;
            }

            // ConfiguracoesBD builds a new SMTP from the form and gives it the stored row's Id.
            using (var session = Config.OpenSession())
            {
                var service = new SmtpService(session);
                var existente = service.GetById(id);
                // The form's object is new, and its password is copied from the stored row, so the
                // edit keeps the password.
                var email = new SMTP { Host = "127.0.0.1", Port = 2525, UserName = "portaria2", Password = existente.Password };
                email.Id = existente.Id;
                service.Editar(email, existente.Id);
            }

            using (var session = Config.OpenSession())
            {
                var smtp = new SmtpService(session).ObterTodos().Single();
                // An unchanged Id, together with ObterTodos returning a single row, shows that
                // Editar updated the row instead of inserting a second one.
                Assert.Equal(id, smtp.Id);
                Assert.Equal("127.0.0.1", smtp.Host);
                Assert.Equal(2525, smtp.Port);
                Assert.Equal("x", smtp.Password);
            }
        }

        [Fact]
        public void DuasGravacoesDasTelasDeixamUmaLinhaLidaNoLogin()
        {
            // ConfiguracoesBD keeps the toggle it saved, so its second Concluir edits that row.
            var salvo = new Toogle { ClienteId = 7, OperadorId = 1, Entregas = true, Reservas = false, Veiculos = true, DataCriacao = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                var service = new ToogleService(session);
                // Salvar assigns salvo.Id, which the edit in the next session reuses.
                service.Salvar(salvo);
                Assert.True(service.ObterTooglePorCliente(7).Entregas);
                // A client with no toggle row gives null.
                Assert.Null(service.ObterTooglePorCliente(8));
            }

            using (var session = Config.OpenSession())
            {
                // A new object carrying the stored Id and DataCriacao, as the screen builds it.
                // Only Entregas and Reservas change.
                var toogle = new Toogle { ClienteId = 7, OperadorId = 1, Entregas = false, Reservas = true, Veiculos = true, Id = salvo.Id, DataCriacao = salvo.DataCriacao, DataAtualizacao = DateTime.Now };
                new ToogleService(session).Editar(toogle, salvo.Id);
            }

            using (var session = Config.OpenSession())
            {
                // A single row shows that the second save edited the first row rather than adding
                // another.
                Assert.Single(session.Query<Toogle>().ToList());
                // Login reads the client's toggles as LogarToogles does.
                var toogle = new ToogleService(session).ObterTooglePorCliente(7);
                Assert.Equal(salvo.Id, toogle.Id);
                Assert.False(toogle.Entregas);
                Assert.True(toogle.Reservas);
            }
        }

        [Fact]
        public void EquipamentoIncluidoAlteradoEExcluido()
        {
            using (var session = Config.OpenSession())
            {
                // GestaoService is used directly, with no equipment-specific service.
                var service = new GestaoService<Equipamento>(session);
                service.Salvar(new Equipamento { Descricao = "PORTARIA", IP = Terminal.Ip, Porta = "80", Usuario = "admin", Senha = "admin", Ativo = true, Facial = "iDFace" });
                var equipamento = service.ObterTodos().Single();

                service.Editar(new Equipamento { Id = equipamento.Id, Descricao = "GARAGEM", IP = Terminal.Ip, Porta = "80", Usuario = "admin", Senha = "admin", Ativo = false, Facial = "iDFace" }, equipamento.Id);
                // Clear evicts every object from the session, so GetById reads the edited row from
                // the database instead of returning the instance already in memory.
                session.Clear();
                Assert.Equal("GARAGEM", service.GetById(equipamento.Id).Descricao);

                // Removal by Id. The empty list that follows confirms the row is gone.
                service.Remover(equipamento.Id);
                Assert.Empty(service.ObterTodos());
            }
        }

        [Fact]
        public void CargaLevaPessoasEVisitantesComFotoAoTerminal()
        {
            using (var session = Config.OpenSession())
            {
                // A fresh database: persons and visitors saved through their services, ids as the schema gives them.
                var helena = new Pessoa { Nome = "HELENA", CPF = "555.555.555-55", Ativo = true, Foto = Terminal.Foto, DataCadastro = DateTime.Now };
                var jorge = new Pessoa { Nome = "JORGE", RG = "55.555.555-5", Ativo = true, Foto = Terminal.Foto, DataCadastro = DateTime.Now };
                new PessoaService(session).Salvar(helena);
                new PessoaService(session).Salvar(jorge);
                var visitantes = new VisitanteService(session);
                visitantes.Salvar(new Visitante { Nome = "IGOR", RG = "12.345.678-9", Ativo = true, Foto = Terminal.Foto, Responsavel = helena, DataCadastro = DateTime.Now });
                // This visitor has no Responsavel and no photo, so the load filter below never
                // sends it to the terminal.
                visitantes.Salvar(new Visitante { Nome = "SEM RESPONSAVEL", RG = "1", Ativo = true, DataCadastro = DateTime.Now });
                visitantes.Salvar(new Visitante { Nome = "KATIA", CPF = "666.666.666-66", Ativo = true, Foto = Terminal.Foto, Responsavel = jorge, DataCadastro = DateTime.Now });
            }

            // The provider is logged in once and used for every call below.
            var provider = Terminal.Logar();
            using (var session = Config.OpenSession())
            {
                // ConfiguracoesBD's load: every person, and the visitors with a responsible person.
                var pessoas = new PessoaService(session).ObterTodos();
                var visitantes = new VisitanteService(session).ObterTodos().Where(x => x.Responsavel != null).ToList();
                foreach (var pessoa in pessoas)
                {
                    // The registration is the RG when there is one, otherwise the CPF. HELENA has
                    // only a CPF and JORGE only an RG, so both paths are taken.
                    provider.CriarPessoa(pessoa.Id, pessoa.Nome, !string.IsNullOrEmpty(pessoa.RG) ? pessoa.RG : pessoa.CPF);
                    // Each photo upload must report success.
                    Assert.True(provider.CriarImagemUsuario(pessoa.Id, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, pessoa.Foto));
                }
                foreach (var visitante in visitantes)
                {
                    provider.CriarVisitante(visitante.Id, visitante.Nome, !string.IsNullOrEmpty(visitante.RG) ? visitante.RG : visitante.CPF, 1);
                    Assert.True(provider.CriarImagemUsuario(visitante.Id, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 0, visitante.Foto));
                }

                // Expects the persons back in the order they were saved, with each registration
                // chosen as above.
                Assert.Equal(new[] { "555.555.555-55", "55.555.555-5" }, pessoas.Select(x => provider.ObterUsuario(x.Id).users.Single().registration));
                Assert.Equal(new[] { "IGOR", "KATIA" }, visitantes.Select(x => provider.ObterVisitante(x.Id).users.Single().name));
                // The visitor without a responsible person must be absent from the terminal's
                // whole user list.
                Assert.DoesNotContain(provider.ObterUsers(), x => x.name == "SEM RESPONSAVEL");

                // Deletes every user this test created, by person and visitor Id, so they are not
                // left on the terminal.
                foreach (var id in pessoas.Select(x => x.Id).Concat(visitantes.Select(x => x.Id)))
                    provider.DeletarPessoa(id);
            }
        }
    }
}
