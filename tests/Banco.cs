using BRAVITRA.Infraestructure.NHibernate;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRAVITRA.Tests
{
    /// <summary>
    /// Empties the test database, so each test starts from the state of a first run.
    /// </summary>
    public static class Banco
    {
        public static void Limpar()
        {
            using (var session = Config.OpenSession())
            {
                session.CreateSQLQuery("truncate table CartaoPessoaVisitanteEquipamento, PessoaEquipamento, Veiculo, Cartao, Entrega, Reserva, " +
                    "Visitante, Pessoa, Empresa, Equipamento, Cliente, Licenca, Operador, SMTP, Toogle restart identity cascade").ExecuteUpdate();
            }
        }
    }
}
