/*
 * Operator lookups by name, by CPF, or by CPF with password, plus listing, saving and editing;
 * Editar takes the target id separately from the object.
 */
using BRAVITRA.Entities;
using System.Collections.Generic;

namespace BRAVITRA.Interfaces.Administracao
{
    public interface IOperador
    {
        void Editar(Operador operador, long id);
        Operador ObterPorNome(string nome);
        Operador ObterOperador(string cpf, string senha);
        Operador ObterPorCpf(string cpf);
        List<Operador> ObterTodos();
        void Salvar(Operador operador);        
    }
}
