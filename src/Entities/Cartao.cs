/*
 * A card record that links a code and card number to a Pessoa and a Visitante, by raw id and by
 * object reference.
 */
namespace BRAVITRA.Entities
{
    public class Cartao 
    {
        public virtual long Id { get; set; }
        public virtual string Codigo { get; set; }                
        public virtual long IdPessoa { get; set; }                
        public virtual long IdVisitante { get; set; }                
        public virtual string NumeroCartao { get; set; }                
        public virtual Pessoa Pessoa { get; set; }
        public virtual Visitante Visitante { get; set; }
    }
}
