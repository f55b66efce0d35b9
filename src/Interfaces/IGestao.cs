/*
 * Generic CRUD contract for reference types; Editar receives the id separately from the entity,
 * and GetById returns T, which as a class can be null.
 */
using System.Collections.Generic;

namespace BRAVITRA.Interfaces
{
    public interface IGestao<T> where T : class
    {
        void Editar(T entidade, long id);
        void Remover(long id);
        List<T> ObterTodos();
        void Salvar(T entidade);
        T GetById(long id);
    }
}
