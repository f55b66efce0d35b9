/*
 * Holds one device record: connection details (IP, Porta, Usuario, Senha), an active flag, a
 * Facial string, and lists of the people, visitors and link rows tied to it. Every member is
 * virtual, so a runtime subclass can override any of them.
 */
using BRAVITRA.Enums;
using System.Collections.Generic;

namespace BRAVITRA.Entities.Configuracoes
{
    public class Equipamento
    {
        public virtual long Id { get; set; }
        public virtual string Descricao { get; set; }
        public virtual string IP { get; set; }
        public virtual string Porta { get; set; }
        public virtual string Usuario { get; set; }
        public virtual string Senha { get; set; }
        public virtual bool Ativo { get; set; }
        public virtual string Facial { get; set; }
        /// <summary>
        /// Each list starts empty, so a new instance can be iterated without a null check until a
        /// setter replaces it.
        /// </summary>
        public virtual IList<Pessoa> Pessoas { get; set; } = new List<Pessoa>();
        public virtual IList<Visitante> Visitantes { get; set; } = new List<Visitante>();
        public virtual IList<PessoaVisitanteEquipamento> PessoaEquipamentos { get; set; } = new List<PessoaVisitanteEquipamento>();
        public virtual IList<CartaoPessoaVisitanteEquipamento> CartaoEquipamento { get; set; } = new List<CartaoPessoaVisitanteEquipamento>();
    }
}
