/*
 * Inside this namespace the bare name Cliente means the namespace itself, so the entity is written
 * as Entities.Cliente.
 */
namespace BRAVITRA.Interfaces.Cadastro.Cliente
{
    public interface ICliente
    {        
        Entities.Cliente ObterPorDocumento(string documento);        
        void SalvarClienteComChave(Entities.Cliente cliente);
    }
}
