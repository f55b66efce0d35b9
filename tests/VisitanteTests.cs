/*
 * Integration tests for visitor registration, checking both the database and what reaches the
 * terminal. The constructor calls Banco.Limpar, registers one terminal and saves one active
 * responsible person. NovoVisitante builds visitors aimed at that terminal, Salvar and Editar pass
 * them to SalvarVisitante and EditarVisitante, and Carregar reads one back by document in a
 * session of its own. The tests cover which visitors the terminal accepts, edits that switch a
 * visitor off and on or change its card, removal, and the search filters.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class VisitanteTests
    {
        private readonly Equipamento _equipamento;
        private readonly Pessoa _responsavel;

        /// <summary>
        /// Runs before every Fact. The responsible person is saved here so visitors built later can
        /// refer to a stored, active person.
        /// </summary>
        public VisitanteTests()
        {
            Banco.Limpar();
            _equipamento = Terminal.Salvar();
            _responsavel = new Pessoa { Nome = "Morador Um", CPF = "111.000.000-01", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).Salvar(_responsavel);
            }
        }

        /// <summary>
        /// Every visitor built here lists the constructor's terminal as its only equipment, carries
        /// the photo from Terminal.Foto, and starts its release at the current time.
        /// </summary>
        private Visitante NovoVisitante(string nome, string rg, bool ativo = true, Pessoa responsavel = null, string tag = null) => new Visitante
        {
            Nome = nome, RG = rg, Ativo = ativo, Responsavel = responsavel, Foto = Terminal.Foto, NumeroTag = tag,
            DataCadastro = DateTime.Now, InicioLiberacao = DateTime.Now,
            Equipamentos = new List<Equipamento> { _equipamento }
        };

        private Visitante Salvar(Visitante visitante)
        {
            using (var session = Config.OpenSession())
            {
                // The equipment list is copied with ToList before it is handed to the service.
                new VisitanteService(session).SalvarVisitante(visitante, visitante.Equipamentos.ToList());
            }
            return visitante;
        }

        /// <summary>
        /// The visitor as CriarVisitante edits it: found by its document, changed, handed back.
        /// </summary>
        private static Visitante Carregar(string documento)
        {
            using (var session = Config.OpenSession())
            {
                return new VisitanteService(session).ObterDocumento(documento);
            }
        }

        /// <summary>
        /// Every edit is sent with the constructor's terminal as the only equipment, whatever the
        /// visitor's own list holds.
        /// </summary>
        private void Editar(Visitante visitante)
        {
            using (var session = Config.OpenSession())
            {
                new VisitanteService(session).EditarVisitante(visitante, visitante.Id, new List<Equipamento> { _equipamento });
            }
        }

        [Fact]
        public void CadastroSoVaiAoTerminalAtivoComResponsavelEEquipamento()
        {
            var provider = Terminal.Logar();
            // This visitor is active and has a responsible person, a terminal and the tag "10,20".
            // It must reach the terminal as user type 1, with its RG as registration, a photo and
            // one card.
            var completo = Salvar(NovoVisitante("Ana Visita", "1.111", responsavel: _responsavel, tag: "10,20"));
            var usuario = provider.ObterVisitante(completo.Id).users.Single();
            Assert.Equal(1, usuario.user_type_id);
            Assert.Equal("1.111", usuario.registration);
            Assert.True(Terminal.TemFoto(provider, completo.Id));
            Assert.Single(provider.ObterCartao(completo.Id));

            var inativo = Salvar(NovoVisitante("Bia Visita", "2.222", ativo: false, responsavel: _responsavel));
            // A company's visitor goes to the terminal as a person's does.
            var deEmpresa = NovoVisitante("Duda Visita", "7.777");
            deEmpresa.Empresa = new Empresa { Nome = "Entregas Rapidas", CNPJ = "55.555.555/0001-55", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                // The company is saved in its own session before the visitor that refers to it.
                new GestaoService<Empresa>(session).Salvar(deEmpresa.Empresa);
            }
            Assert.Single(provider.ObterVisitante(Salvar(deEmpresa).Id).users);
            var semResponsavel = Salvar(NovoVisitante("Caio Visita", "3.333"));
            // Neither the inactive visitor nor the one with no responsible person or company may
            // have a user on the terminal.
            Assert.Empty(provider.ObterUsuario(inativo.Id).users);
            Assert.Empty(provider.ObterUsuario(semResponsavel.Id).users);

            using (var session = Config.OpenSession())
            {
                // A document or tag already used is refused, and so is an inactive responsible person.
                var service = new VisitanteService(session);
                Assert.Equal("Ana Visita", service.ObterDocumento("1.111").Nome);
                // Assert.Throws passes only when the exception's type is exactly Exception. Here
                // the tag "10,20" already belongs to the first visitor.
                Assert.Throws<Exception>(() => service.SalvarVisitante(NovoVisitante("Outra", "9.999", tag: "10,20"), new List<Equipamento>()));
                var inativa = new Pessoa { Nome = "Morador Inativo", CPF = "222.000.000-02", Ativo = false, DataCadastro = DateTime.Now };
                new PessoaService(session).Salvar(inativa);
                // This responsible person exists but is inactive, and that is refused just as the
                // repeated tag is.
                Assert.Throws<Exception>(() => service.SalvarVisitante(NovoVisitante("Dani", "4.444", responsavel: inativa), new List<Equipamento>()));
            }

            using (var session = Config.OpenSession())
            {
                // Only the two visitors that reached the terminal are passed to RemoverFaceId with
                // the provider.
                new VisitanteService(session).RemoverFaceId(completo.Id, provider);
                new VisitanteService(session).RemoverFaceId(deEmpresa.Id, provider);
            }
        }

        [Fact]
        public void EdicaoDesativaAtivaAtualizaETrocaOCartao()
        {
            var provider = Terminal.Logar();
            var visitante = Salvar(NovoVisitante("Edu Visita", "5.555", responsavel: _responsavel, tag: "1,1"));

            // Each step reloads the visitor with Carregar, so every edit starts from a copy read
            // in a session that has already closed.
            var editado = Carregar("5.555");
            editado.Ativo = false;
            // Switching Ativo off and editing must take the visitor's user off the terminal.
            Editar(editado);
            Assert.Empty(provider.ObterUsuario(visitante.Id).users);
            // Edited again while inactive, the visitor stays off the terminal.
            Editar(Carregar("5.555"));
            Assert.Empty(provider.ObterUsuario(visitante.Id).users);

            editado = Carregar("5.555");
            editado.Ativo = true;
            // Switching it back on puts it on the terminal again under the same Id, with its
            // current name.
            Editar(editado);
            Assert.Equal("Edu Visita", provider.ObterVisitante(visitante.Id).users.Single().name);

            editado = Carregar("5.555");
            editado.Nome = "Eduardo Visita";
            editado.RG = "5.556";
            editado.NumeroTag = "2,2";
            // Name, RG and tag change together. The terminal user must show the new name and RG
            // and still hold exactly one card, and the database must find the visitor under the
            // new RG 5.556 with NumeroTag "2,2".
            Editar(editado);
            var usuario = provider.ObterVisitante(visitante.Id).users.Single();
            Assert.Equal("Eduardo Visita", usuario.name);
            Assert.Equal("5.556", usuario.registration);
            Assert.Single(provider.ObterCartao(visitante.Id));
            Assert.Equal("2,2", Carregar("5.556").NumeroTag);

            // Without a responsible person or a company the edit is refused.
            editado = Carregar("5.556");
            // This visitor was built without a company, so clearing Responsavel leaves it with
            // neither.
            editado.Responsavel = null;
            Assert.Throws<Exception>(() => Editar(editado));

            using (var session = Config.OpenSession())
            {
                new VisitanteService(session).RemoverFaceId(visitante.Id, provider);
            }
        }

        [Fact]
        public void ExclusaoTiraDoTerminal()
        {
            var provider = Terminal.Logar();
            var visitante = Salvar(NovoVisitante("Fabio Visita", "6.666", responsavel: _responsavel, tag: "3,3"));
            using (var session = Config.OpenSession())
            {
                var service = new VisitanteService(session);
                var carregado = service.ObterVisitantes().Single(x => x.Id == visitante.Id);
                // The visitor is found through ObterVisitantes, and its own Equipamentos list is
                // passed to RemoverVisitante.
                service.RemoverVisitante(id: carregado.Id, equipamentos: carregado.Equipamentos.ToList());
            }
            // After removal the terminal has neither a user nor a card for the old Id, and the
            // document no longer finds a visitor.
            Assert.Empty(provider.ObterUsuario(visitante.Id).users);
            Assert.Empty(provider.ObterCartao(visitante.Id));
            using (var session = Config.OpenSession())
            {
                Assert.Null(new VisitanteService(session).ObterDocumento("6.666"));
            }
        }

        [Fact]
        public void FiltrosEDetalhesComVeiculos()
        {
            using (var session = Config.OpenSession())
            {
                var service = new VisitanteService(session);
                // These visitors are stored through the plain Salvar rather than SalvarVisitante,
                // with an empty equipment list.
                var gil = NovoVisitante("Gil Souza", "7.777", responsavel: _responsavel);
                gil.Equipamentos = new List<Equipamento>();
                service.Salvar(gil);
                // The vehicle is saved in the same session after its visitor, so it points at a
                // stored visitor.
                new GestaoService<Veiculo>(session).Salvar(new Veiculo { Placa = "GIL1A23", Modelo = "KA", Visitante = gil });
                // No responsible person is given here, which is why the pessoa filter below finds
                // only the first visitor.
                var inativo = NovoVisitante("Hugo Souza", "8.888", ativo: false);
                inativo.Equipamentos = new List<Equipamento>();
                service.Salvar(inativo);
            }

            using (var session = Config.OpenSession())
            {
                var service = new VisitanteService(session);
                // "Souza" matches part of both names, status "Inativo" picks the inactive one,
                // pessoa "Morador" matches the responsible person's name, and qtdRegistros 1 caps
                // the result at one row.
                Assert.Equal(2, service.ObterVisitantes(nome: "Souza").Count);
                Assert.Equal("Gil Souza", service.ObterVisitantes(rg: "7.777").Single().Nome);
                Assert.Equal("Hugo Souza", service.ObterVisitantes(status: "Inativo").Single().Nome);
                Assert.Equal("Gil Souza", service.ObterVisitantes(pessoa: "Morador").Single().Nome);
                Assert.Single(service.ObterVisitantes(nome: null, qtdRegistros: 1));
            }

            // Detalhes reads the vehicles after the search's session has closed.
            Assert.Equal("GIL1A23", Carregar("7.777").Veiculos.Single().Placa);
        }
    }
}
