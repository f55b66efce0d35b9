/*
 * Tests IdFaceProvider against a live terminal. A wrong password must fail in the constructor. One
 * user is taken from creation to deletion, with a photo and a card in between, and is read back
 * after each change.
 */
using BRAVITRA.Infraestructure.Provider;
using System;
using System.Linq;
using Xunit;
using TimeSpan = BRAVITRA.Entities.DTO.TimeSpan;

namespace BRAVITRA.Tests
{
    public class IdFaceProviderTests
    {
        [Fact]
        public void SenhaErradaERecusadaNoLogin()
        {
            // Login happens in the constructor, so a bad password throws there, as a plain
            // Exception.
            Assert.Throws<Exception>(() => new IdFaceProvider(Terminal.Ip, Terminal.Usuario, "errada"));
        }

        [Fact]
        public void PessoaComFotoECartaoCriadaLidaERemovida()
        {
            var provider = Terminal.Logar();
            provider.CriarPessoa(7001, "CARLOS", "123.456.789-00");

            var usuario = provider.ObterUsuario(7001).users.Single();
            Assert.Equal("CARLOS", usuario.name);
            Assert.Equal("123.456.789-00", usuario.registration);
            // A name and a document changed together both reach the terminal.
            provider.AlterarPessoa("CARLOS NETO", 7001, "12.345.678-9");
            usuario = provider.ObterUsuario(7001).users.Single();
            Assert.Equal("CARLOS NETO", usuario.name);
            Assert.Equal("12.345.678-9", usuario.registration);

            // The photo is stored for user 7001 and then sent alone. EnviarImagem throws on three
            // arbitrary bytes.
            Assert.True(provider.CriarImagemUsuario(7001, 1700000000, 1, Terminal.Foto));
            provider.EnviarImagem(Terminal.Foto);
            Assert.Throws<Exception>(() => provider.EnviarImagem(new byte[] { 1, 2, 3 }));

            provider.CriarCartao(7001, 18446744073709551000UL);
            // The card is found by its user, but DeletarCartao takes the card's own id, not the
            // user id.
            var cartao = provider.ObterCartao(7001).Single();
            Assert.Equal(7001, cartao.user_id);

            provider.DeletarCartao(cartao.id);
            Assert.Empty(provider.ObterCartao(7001));
            // The card and photo are removed before the user. After deletion, ObterUsuario returns
            // an empty list, not null.
            provider.DeletarFotoPessoa(7001);
            provider.DeletarPessoa(7001);
            Assert.Empty(provider.ObterUsuario(7001).users);
        }
    }
}
