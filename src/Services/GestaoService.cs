/*
 * Provides generic NHibernate create, read, update and delete for any entity class over one
 * injected session, which subclasses reuse through the protected field. Each write method opens
 * its own transaction on that session, commits on success, and on failure rolls back before
 * rethrowing. Reads run without a transaction.
 */
using BRAVITRA.Interfaces;
using NHibernate;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace BRAVITRA.Services
{
    public class GestaoService<T> : IGestao<T> where T : class
    {
        /// <summary>
        /// Shared with derived services, which run their own queries on it; this class neither
        /// opens nor disposes it.
        /// </summary>
        protected readonly ISession _session;

        public GestaoService(ISession session)
        {
            _session = session;
        }

        /// <summary>
        /// Loads the stored row by id and copies every public property value of entidade onto it,
        /// so identifiers and null values in entidade overwrite the stored ones too.
        /// </summary>
        public void Editar(T entidade, long id)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    T cadastroExistente = _session.Get<T>(id);

                    if (cadastroExistente != null)
                    {
                        // Each returned property needs a setter; SetValue on a read-only property
                        // throws, which reaches the catch and rolls back.
                        var propriedades = typeof(T).GetProperties();
                        foreach (var propriedade in propriedades)
                        {
                            var valor = propriedade.GetValue(entidade, null);
                            propriedade.SetValue(cadastroExistente, valor, null);
                        }

                        _session.Update(cadastroExistente);
                        transaction.Commit();
                    }
                    else
                    {
                        // A missing row also passes through the catch below, so it is rolled back
                        // and rethrown unchanged.
                        throw new Exception("Cadastro não encontrado");
                    }
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the whole table into memory.
        /// </summary>
        public List<T> ObterTodos()
        {
            return _session.Query<T>().ToList();
        }

        /// <summary>
        /// NHibernate's Get returns null for an unknown id instead of throwing; only failures
        /// raised by the session are wrapped with the message prefix.
        /// </summary>
        public T GetById(long id)
        {
            try
            {
                return _session.Get<T>(id);
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao Obter Por Id: " + e.Message, e);
            }
        }

        public void Remover(long id)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    var entidade = _session.Get<T>(id);

                    if (entidade != null)
                    {
                        _session.Delete(entidade);
                        transaction.Commit();
                    }
                    else
                    {
                        // Caught below, so callers see "Erro ao Remover: Cadastro não encontrado."
                        // with this exception as the inner one.
                        throw new Exception("Cadastro não encontrado.");
                    }
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    throw new Exception("Erro ao Remover: " + e.Message, e);
                }
            }
        }

        public void Salvar(T entidade)
        {
            using (var transaction = _session.BeginTransaction())
            {
                try
                {
                    // SaveOrUpdate inserts a transient entity and updates a persistent one.
                    _session.SaveOrUpdate(entidade);
                    transaction.Commit();
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }
        }
    }
}
