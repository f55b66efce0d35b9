/*
 * Per-operator, per-client switches for four feature areas, each false by default, with creation
 * and update timestamps that stay DateTime.MinValue until assigned.
 */
using System;


namespace BRAVITRA.Entities.Configuracoes
{
    public class Toogle
    {
        public virtual long Id { get; set; }
        public virtual long OperadorId { get; set; }
        public virtual long ClienteId { get; set; }
        public virtual DateTime DataCriacao { get; set; }
        public virtual DateTime DataAtualizacao { get; set; }
        public virtual bool Reservas { get; set; }
        public virtual bool Veiculos { get; set; }
        public virtual bool Entregas { get; set; }
        public virtual bool Empresas { get; set; }

    }
}
