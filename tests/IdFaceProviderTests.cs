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

            Assert.True(provider.CriarImagemUsuario(7001, 1700000000, 1, Terminal.Foto));
            provider.EnviarImagem(Terminal.Foto);
            Assert.Throws<Exception>(() => provider.EnviarImagem(new byte[] { 1, 2, 3 }));

            provider.CriarCartao(7001, 18446744073709551000UL);
            var cartao = provider.ObterCartao(7001).Single();
            Assert.Equal(7001, cartao.user_id);

            provider.DeletarCartao(cartao.id);
            Assert.Empty(provider.ObterCartao(7001));
            provider.DeletarFotoPessoa(7001);
            provider.DeletarPessoa(7001);
            Assert.Empty(provider.ObterUsuario(7001).users);
        }

        [Fact]
        public void HorarioCriadoListadoERemovido()
        {
            var provider = Terminal.Logar();
            provider.CriarTimeSpans(new TimeSpan { name = "COMERCIAL", start = 8 * 3600, end = 18 * 3600, mon = 1, fri = 1 });

            var horario = provider.ObterTodosOsTimeZones().Single(x => x.name == "COMERCIAL");
            var faixa = provider.ObterTimeSpans().Single(x => x.time_zone_id == horario.id);
            Assert.Equal(8 * 3600, faixa.start);
            Assert.Equal(18 * 3600, faixa.end);
            Assert.Equal(1, faixa.mon);
            Assert.Equal(0, faixa.sun);

            provider.DeletarTimeSpans(horario.id);
            provider.DeletarTimeZone(horario.id);
            Assert.DoesNotContain(provider.ObterTodosOsTimeZones(), x => x.name == "COMERCIAL");
            Assert.DoesNotContain(provider.ObterTimeSpans(), x => x.time_zone_id == horario.id);
        }

        [Fact]
        public void GrupoComUsuarioContadoERemovido()
        {
            var provider = Terminal.Logar();
            provider.CriarPessoa(7002, "BEATRIZ", "987.654.321-00");
            var grupo = provider.CriarGroups("PORTARIA");
            provider.CadastrarNoUserGroupComUserEGroupId(grupo, 7002);

            Assert.Single(provider.ContarUsuariosPorGrupo(grupo));
            Assert.Equal("BEATRIZ", provider.ObterUsersVinculados(grupo).Single().name);

            provider.DeletarUserGroup(grupo, 7002);
            Assert.Empty(provider.ObterUsersVinculados(grupo));
            provider.DeletarGroup(grupo);
            Assert.DoesNotContain(provider.ObterGroups().groups, x => x.id == grupo);
            provider.DeletarPessoa(7002);
        }
    }
}
