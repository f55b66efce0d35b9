/*
 * Opens NHibernate sessions against a database chosen from the application configuration. The
 * connection entry's provider name selects PostgreSQL or SQL Server, and Fluent mappings are
 * loaded from the entities assembly. Any failure surfaces as an infrastructure exception that
 * keeps the original cause as its inner exception.
 */
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using BRAVITRA.Entities;
using NHibernate;
using NHibernate.Driver;
using System;
using System.Configuration;

namespace BRAVITRA.Infraestructure.NHibernate
{
    public class Config
    {        
        public static ISessionFactory SessionFactory;
        public ISession Session;
        public ITransaction Transaction;

        public class InfraestruturaException : Exception
        {
            public InfraestruturaException(string message, Exception inner) : base(message, inner) { }
        }

        public static ISession OpenSession()
        {
            try
            {
                // A missing entry yields null here, so the next statement throws and the catch
                // wraps that error.
                var conexao = ConfigurationManager.ConnectionStrings["Conectionstrings"];
                // A new session factory is built on every call, and any provider name other than
                // exactly "Npgsql" falls through to SQL Server.
                return Fluently.Configure()
                    .Database(conexao.ProviderName == "Npgsql"
                        ? PostgreSQLConfiguration.PostgreSQL82.Driver<NpgsqlCitextDriver>().ConnectionString(conexao.ConnectionString).ShowSql()
                        : (IPersistenceConfigurer)MsSqlConfiguration.MsSql2012
                        .Driver<MicrosoftDataSqlClientDriver>()
                        .ConnectionString(conexao.ConnectionString)
                        .ShowSql()
                    )
                    .Mappings(m => m.FluentMappings.AddFromAssemblyOf<Operador>())
                    .ExposeConfiguration(cfg => new global::NHibernate.Tool.hbm2ddl.SchemaExport(cfg).Create(false, false))
                    .BuildSessionFactory().OpenSession();
            }
            catch (Exception mensagem)
            {
                throw new InfraestruturaException("Falha ao conectar com o banco de dados.", mensagem);
            }
        }
    }
}
