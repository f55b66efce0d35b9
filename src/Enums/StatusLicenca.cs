/*
 * Three license states numbered 0 to 2 by position, so an unset value reads as Ativa.
 */
namespace BRAVITRA.Enums
{
    public enum StatusLicenca
    {
        Ativa,
        Aviso,
        Bloqueada        
    }
}
