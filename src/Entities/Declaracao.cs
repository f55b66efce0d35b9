/*
 * Records whether a client accepted and when. Its properties are not virtual.
 */
using System;

namespace BRAVITRA.Entities
{
    public class Declaracao
    {
        public long Id { get; set; }
        public long ClienteId { get; set; }
        public bool Aceite { get; set; }
        public DateTime DataAceite { get; set; }
    }
}
