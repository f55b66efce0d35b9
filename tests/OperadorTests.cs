/*
 * Runs an operator through create, list, fetch, edit and remove with OperadorService, giving each
 * stage its own session so every check reads committed data. It also checks that removing or
 * editing an Id with no row throws a plain Exception.
 */
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class OperadorTests
    {
        public OperadorTests() => Banco.Limpar();

        private static Operador Novo(string cpf, string nome)
        {
            var (hash, salt) = PasswordHelper.CreatePasswordHash("senha123");
            return new Operador
            {
                Nome = nome, CPF = cpf, Ativo = true, Administrador = true, Endereco = "Rua B",
                Senha = hash, ConfirmaSenha = hash, Salt = salt, DataCadastro = DateTime.Now
            };
        }

        [Fact]
        public void CriarListarBuscarEditarERemoverOperador()
        {
            // The Id read in the first session is the only link to the operator in the later
            // sessions.
            long id;
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                service.Salvar(Novo("222.222.222-22", "JOAO"));
                service.Salvar(Novo("333.333.333-33", "ANA"));
                // Two saves on a clean database give a count of exactly two.
                Assert.Equal(2, service.ObterTodos().Count);
                id = service.ObterPorCpf("222.222.222-22").Id;
            }

            // CriarOperador edits a loaded operator with its own Id, as the window does.
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                // The operator is loaded in a fresh session, changed, and passed to Editar
                // together with its own Id.
                var operador = service.GetById(id);
                operador.Nome = "JOAO SILVA";
                operador.DataAtualizacao = DateTime.Now;
                service.Editar(operador, operador.Id);
            }

            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                Assert.Equal("JOAO SILVA", service.ObterPorCpf("222.222.222-22").Nome);
                // Once Remover runs, ObterPorCpf in the same session already returns null.
                service.Remover(id);
                Assert.Null(service.ObterPorCpf("222.222.222-22"));
                Assert.Equal("ANA", service.ObterTodos().Single().Nome);
            }
        }

        [Fact]
        public void RemoverOuEditarUmIdQueNaoExisteFalha()
        {
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                // Assert.Throws requires exactly the type Exception, not a subclass, and the
                // message must match character for character.
                var erro = Assert.Throws<Exception>(() => service.Remover(12345));
                Assert.Equal("Erro ao Remover: Cadastro não encontrado.", erro.Message);
                // Editing with an unsaved operator and an Id that has no row also throws.
                Assert.Throws<Exception>(() => service.Editar(Novo("444.444.444-44", "X"), 12345));
            }
        }
    }
}
