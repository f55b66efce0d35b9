/*
 * Integration tests for vehicle registration, run against a database session and the provider
 * returned by Terminal.Logar. Each test saves vehicles through VeiculoService and then checks
 * three things: the stored Cartao rows, the links between cards and the terminal, and the user the
 * terminal holds under the vehicle's Id. The constructor calls Banco.Limpar, registers one
 * terminal and saves one person and one visitor. The helper Salvar and the tests use these as
 * owners and as the target equipment. Tests that put users on the terminal remove them before they
 * end.
 */
using BRAVITRA.Entities;
using BRAVITRA.Entities.Configuracoes;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Pessoa;
using BRAVITRA.Services.Cadastro.Veiculo;
using BRAVITRA.Services.Cadastro.Visitante;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class VeiculoTests
    {
        private readonly Equipamento _equipamento;
        private readonly Pessoa _pessoa;
        private readonly Visitante _visitante;

        /// <summary>
        /// xUnit builds a new instance for every Fact, so this setup runs before each test. The
        /// person and the visitor are saved in their own session so they are stored before any
        /// vehicle refers to them.
        /// </summary>
        public VeiculoTests()
        {
            Banco.Limpar();
            _equipamento = Terminal.Salvar();
            _pessoa = new Pessoa { Nome = "Dono Carro", CPF = "121.000.000-01", Ativo = true, DataCadastro = DateTime.Now };
            _visitante = new Visitante { Nome = "Visita Moto", RG = "12.1", Ativo = true, DataCadastro = DateTime.Now };
            using (var session = Config.OpenSession())
            {
                new PessoaService(session).Salvar(_pessoa);
                new VisitanteService(session).Salvar(_visitante);
            }
        }

        /// <summary>
        /// Saves one vehicle in a fresh session and returns the same instance. With a null tag, a
        /// null card and a null equipment are passed. Otherwise a new card carrying the tag as
        /// NumeroCartao, tied to the vehicle's person or visitor, goes with the stored terminal.
        /// </summary>
        private Veiculo Salvar(Veiculo veiculo, string tag)
        {
            using (var session = Config.OpenSession())
            {
                // CriarVeiculo sends the tag read on the terminal as "fc,cn".
                var cartao = tag == null ? null : new Cartao { NumeroCartao = tag, Pessoa = veiculo.Pessoa, Visitante = veiculo.Visitante };
                new VeiculoService(session).SalvarVeiculo(veiculo, cartao, tag == null ? null : _equipamento);
            }
            return veiculo;
        }

        [Fact]
        public void VeiculoComTagGravaCartaoVinculoETerminal()
        {
            // The tag "7,1234" must come back in Cartao.Codigo as the API value of 7 and 1234,
            // which the last test pins at 7 × 4294967296 + 1234 = 30064772306.
            var veiculo = Salvar(new Veiculo { Pessoa = _pessoa, Marca = "FIAT", Modelo = "UNO", Cor = "PRATA", Placa = "AAA1B22", DataCadastro = DateTime.Now }, "7,1234");

            using (var session = Config.OpenSession())
            {
                var cartao = session.Query<Cartao>().Single();
                Assert.Equal(CartaoConverter.ConvertToApiValue(7, 1234).ToString(), cartao.Codigo);
                // The link row for this card must point at the terminal saved in the constructor.
                Assert.Equal(_equipamento.Id, session.Query<CartaoPessoaVisitanteEquipamento>().Single(x => x.Cartao.Id == cartao.Id).Equipamento.Id);
                // Reading the vehicle back by Id must return it together with the card just
                // created.
                Assert.Equal(cartao.Id, new VeiculoService(session).ObterVeiculoPorId(veiculo.Id).Cartao.Id);
            }

            // CriarVeiculo saves an edit with the vehicle's own card: still one card and one link.
            Veiculo editado;
            using (var session = Config.OpenSession())
            {
                // The vehicle is loaded in one session and changed after that session has closed,
                // so the edit below works on a detached instance.
                editado = new VeiculoService(session).ObterVeiculoPorId(veiculo.Id);
            }
            editado.Modelo = "UNO WAY";
            using (var session = Config.OpenSession())
            {
                var service = new VeiculoService(session);
                // The card is fetched with Get in the edit's own session and then assigned to the
                // vehicle, so SalvarVeiculo and Editar both use the instance held by that session.
                var cartao = session.Get<Cartao>(editado.Cartao.Id);
                service.SalvarVeiculo(editado, cartao, _equipamento, true);
                editado.Cartao = cartao;
                service.Editar(editado, editado.Id);
            }
            using (var session = Config.OpenSession())
            {
                // Saving again with the vehicle's existing card must not add a second card or a
                // second link.
                Assert.Single(session.Query<Cartao>().ToList());
                Assert.Single(session.Query<CartaoPessoaVisitanteEquipamento>().ToList());
            }

            var provider = Terminal.Logar();
            // On the terminal the vehicle is a user whose Id is the vehicle's Id, whose name is
            // the model and whose registration is the plate, so the edited model "UNO WAY" must
            // show there.
            var usuario = provider.ObterUsuario(veiculo.Id).users.Single();
            Assert.Equal("UNO WAY", usuario.name);
            Assert.Equal("AAA1B22", usuario.registration);
            Assert.Single(provider.ObterCartao(veiculo.Id));

            // CriarVeiculo clears the vehicle's card, then removes the tag from the terminal and
            // the database.
            using (var session = Config.OpenSession())
            {
                var service = new VeiculoService(session);
                var carregado = service.GetById(veiculo.Id);
                // The card Id is read before Cartao is set to null, because afterwards the vehicle
                // no longer reaches the card and RemoverTag still needs its Id.
                var cartaoId = carregado.Cartao.Id;
                carregado.Cartao = null;
                service.Editar(carregado, carregado.Id);
                service.RemoverTag(cartaoId, carregado, _equipamento);
            }
            // Once the tag is removed, the terminal has no user for the vehicle, and both the card
            // and its link are gone from the database.
            Assert.Empty(provider.ObterUsuario(veiculo.Id).users);
            using (var session = Config.OpenSession())
            {
                Assert.Empty(session.Query<Cartao>().ToList());
                Assert.Empty(session.Query<CartaoPessoaVisitanteEquipamento>().ToList());
            }
        }

        [Fact]
        public void RecusaDoTerminalDesfazOVeiculo()
        {
            // The terminal refuses a card number another user already has, after the vehicle's
            // user was created: that user is removed again and nothing is saved.
            var provider = Terminal.Logar();
            // User 7301 is created directly on the terminal and given the card value for 8 and
            // 888, the same numbers as the tag "8,888" below, so the conflict exists before the
            // vehicle is saved.
            provider.CriarPessoa(7301, "OUTRO", "1");
            provider.CriarCartao(7301, CartaoConverter.ConvertToApiValue(8, 888));

            var veiculo = new Veiculo { Pessoa = _pessoa, Modelo = "FOX", Placa = "REC0U51", DataCadastro = DateTime.Now };
            // ThrowsAny accepts any exception type raised while saving.
            Assert.ThrowsAny<Exception>(() => Salvar(veiculo, "8,888"));

            Assert.Empty(provider.ObterUsuario(veiculo.Id).users);
            using (var session = Config.OpenSession())
            {
                Assert.Empty(session.Query<Veiculo>().ToList());
                Assert.Empty(session.Query<Cartao>().ToList());
            }
            // The terminal user made by this test is deleted here, since nothing else in the test
            // removes it.
            provider.DeletarPessoa(7301);
        }

        [Fact]
        public void VeiculoDeVisitanteVaiAoTerminalComoVisitante()
        {
            var veiculo = Salvar(new Veiculo { Visitante = _visitante, Modelo = "CG", Placa = "MOT0A11", DataCadastro = DateTime.Now }, "3");
            var provider = Terminal.Logar();
            // A visitor's vehicle must be read through ObterVisitante and carry user_type_id 1.
            Assert.Equal(1, provider.ObterVisitante(veiculo.Id).users.Single().user_type_id);
            // The test removes the card first and then the visitor user from the terminal before
            // ending.
            provider.DeletarCartaoPorPessoaId(veiculo.Id);
            provider.DeletarVisitante(veiculo.Id);
        }

        [Fact]
        public void PlacaRepetidaEFiltros()
        {
            // Both vehicles are saved without a tag, so no card and no equipment are passed.
            Salvar(new Veiculo { Pessoa = _pessoa, Modelo = "GOL", Placa = "BBB2C33", DataCadastro = DateTime.Now }, null);
            Salvar(new Veiculo { Visitante = _visitante, Modelo = "KA", Placa = "CCC3D44", DataCadastro = DateTime.Now }, null);

            using (var session = Config.OpenSession())
            {
                var service = new VeiculoService(session);
                // ValidarVeiculoExistentePessoa finds a plate only when it belongs to the given
                // person, and ValidarVeiculoExistenteVisitante does the same for a visitor. The
                // other owner's plate gives null.
                Assert.NotNull(service.ValidarVeiculoExistentePessoa("BBB2C33", _pessoa.Id));
                Assert.Null(service.ValidarVeiculoExistentePessoa("CCC3D44", _pessoa.Id));
                Assert.NotNull(service.ValidarVeiculoExistenteVisitante("CCC3D44", _visitante.Id));
                Assert.Null(service.ValidarVeiculoExistenteVisitante("BBB2C33", _visitante.Id));

                Assert.Equal("GOL", service.ObterVeiculo("BBB2C33").Modelo);
                Assert.Equal(2, service.ObterVeiculos().Count);
                // Filters match on part of a value: "CCC" finds CCC3D44, an upper-case "DONO"
                // still finds the person's vehicle, and tipo "Visitante" keeps only the
                // visitor-owned one.
                Assert.Equal("KA", service.ObterVeiculos(placa: "CCC").Single().Modelo);
                Assert.Equal("GOL", service.ObterVeiculos(proprietario: "DONO").Single().Modelo);
                Assert.Equal("KA", service.ObterVeiculos(tipo: "Visitante").Single().Modelo);
                // With qtdRegistros 1 only one vehicle comes back, and the assertion expects the
                // one saved first.
                Assert.Equal("BBB2C33", service.ObterVeiculos(placa: null, qtdRegistros: 1).Single().Placa);
            }
        }

        [Fact]
        public void CartaoConverterIdaEVolta()
        {
            // The largest first value 65535 and int.MaxValue must survive a round trip through
            // ConvertToApiValue and ConvertToCartaoValues. The next line shows that the first
            // value is multiplied by 2^32 and the second is added to it.
            var valor = CartaoConverter.ConvertToApiValue(65535, int.MaxValue);
            Assert.Equal((65535, int.MaxValue), CartaoConverter.ConvertToCartaoValues(valor));
            Assert.Equal(7UL * 4294967296UL + 1234, CartaoConverter.ConvertToApiValue(7, 1234));
        }
    }
}
