namespace BRAVITRA.Interfaces.Configuracao
{
    /// <summary>
    /// Outgoing mail settings; the generic CRUD comes from GestaoService.
    /// </summary>
    public interface ISmtp
    {
    }
}
