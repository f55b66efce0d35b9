/*
 * Tests operator login storage and client lookup against the database through NHibernate sessions.
 * Each test starts from an emptied database. Where a test saves in one session and reads in a
 * second, the read comes from the database and not from the first session's own cache. Passwords
 * are never stored as entered. PasswordHelper turns them into a hash and salt, and
 * VerifyPasswordHash later recomputes from the stored pair to accept or reject a candidate.
 */
using BRAVITRA.Entities;
using BRAVITRA.Extensions;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Administracao;
using BRAVITRA.Services.Cadastro.Cliente;
using System;
using System.Linq;
using Xunit;

namespace BRAVITRA.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so Banco.Limpar runs before each test and no
        /// test sees rows left by another.
        /// </summary>
        public LoginTests() => Banco.Limpar();

        /// <summary>
        /// Builds a non-administrator operator with a fresh hash and salt. ConfirmaSenha gets the
        /// same hash as Senha so the two fields agree. The active flag defaults to true.
        /// </summary>
        private static Operador NovoOperador(string cpf, string senha, bool ativo = true)
        {
            // Both tuple parts must be stored, because VerifyPasswordHash needs the salt to
            // recompute the hash from the candidate password.
            var (hash, salt) = PasswordHelper.CreatePasswordHash(senha);
            return new Operador
            {
                Administrador = false, Ativo = ativo, CPF = cpf, DataCadastro = DateTime.Now, Nome = "MARIA",
                Senha = hash, ConfirmaSenha = hash, Salt = salt, Endereco = "Rua A"
            };
        }

        [Fact]
        public void OperadorSalvoComoOLoginSalvaEEncontradoPeloCpfESuaSenhaConfere()
        {
            using (var session = Config.OpenSession())
            {
                new OperadorService(session).Salvar(NovoOperador("123.456.789-00", "segredo"));
            }
            using (var session = Config.OpenSession())
            {
                // The one-argument ObterOperador looks the operator up by CPF alone. The
                // two-argument form below also checks the password and returns null when it does
                // not match.
                var operador = new OperadorService(session).ObterOperador("123.456.789-00");

                Assert.NotNull(operador);
                // A positive Id shows that saving assigned a generated identifier.
                Assert.True(operador.Id > 0);
                Assert.True(PasswordHelper.VerifyPasswordHash("segredo", operador.Senha, operador.Salt));
                Assert.False(PasswordHelper.VerifyPasswordHash("errada", operador.Senha, operador.Salt));
                Assert.Null(new OperadorService(session).ObterOperador("123.456.789-00", "errada"));
                Assert.NotNull(new OperadorService(session).ObterOperador("123.456.789-00", "segredo"));
            }
        }

        [Fact]
        public void PrimeiraExecucaoCriaOsDoisOperadoresDeFabrica()
        {
            // Login's first run: neither built-in operator is found, so both are saved with a
            // hashed password and then found again by CPF.
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                // Each tuple holds a CPF, a name and the AdministradorEspecial flag. Both
                // operators become administrators, but only the first is special.
                foreach (var (cpf, nome, especial) in new[] { ("999.999.999-99", "ADMINISTRADOR", true), ("888.888.888-88", "OPERADOR", false) })
                {
                    // The operator must be absent before saving, as on a first run.
                    Assert.Null(service.ObterOperador(cpf));
                    var operador = NovoOperador(cpf, "senha-" + nome);
                    operador.Nome = nome;
                    operador.Administrador = true;
                    operador.AdministradorEspecial = especial;
                    service.Salvar(operador);
                }
            }
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                var administrador = service.ObterOperador("999.999.999-99");
                Assert.True(administrador.AdministradorEspecial);
                // The stored Senha differs from the plain password, yet it still verifies against
                // it on the next line.
                Assert.NotEqual("senha-ADMINISTRADOR", administrador.Senha);
                Assert.True(PasswordHelper.VerifyPasswordHash("senha-ADMINISTRADOR", administrador.Senha, administrador.Salt));
                Assert.False(service.ObterOperador("888.888.888-88").AdministradorEspecial);
            }
        }

        [Fact]
        public void OperadorInativoNaoEEncontrado()
        {
            using (var session = Config.OpenSession())
            {
                var service = new OperadorService(session);
                service.Salvar(NovoOperador("111.111.111-11", "segredo", ativo: false));

                // Login lookup skips inactive operators, while ObterPorCpf below still returns
                // them, so the two lookups differ only on Ativo.
                Assert.Null(service.ObterOperador("111.111.111-11"));
                Assert.NotNull(service.ObterPorCpf("111.111.111-11"));
            }
        }

        [Fact]
        public void ClienteIdaEVoltaPeloClienteService()
        {
            using (var session = Config.OpenSession())
            {
                // The client is saved in one session and read back by Documento in a second
                // session.
                new ClienteService(session).SalvarClienteComChave(new Cliente
                {
                    Nome = "CONDOMINIO SOL", Documento = "12.345.678/0001-90", Telefone = "1133334444",
                    Email = "sol@example.com", Ativo = true, DataCriacao = DateTime.Now
                });
            }
            using (var session = Config.OpenSession())
            {
                var service = new ClienteService(session);
                var cliente = service.ObterPorDocumento("12.345.678/0001-90");

                Assert.Equal("CONDOMINIO SOL", cliente.Nome);
                // After the clean start, ObterTodos holds exactly this one client, so the save
                // produced a single row.
                Assert.Single(service.ObterTodos());
                // An unknown document yields null rather than an exception.
                Assert.Null(service.ObterPorDocumento("00.000.000/0000-00"));
            }
        }
    }
}
