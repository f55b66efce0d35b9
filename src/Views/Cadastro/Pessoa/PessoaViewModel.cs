using BRAVITRA.Entities.Configuracoes;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace BRAVITRA.Views.Cadastro.Pessoa
{
    /// <summary>
    /// A person's face as a terminal holds it: the terminal's user id, name and photo, and the
    /// terminals the person is on.
    /// </summary>
    public class PessoaViewModel
    {
        public long Id { get; set; }
        public string Nome { get; set; }
        public BitmapImage Foto { get; set; }
        public List<Equipamento> Equipamentos { get; set; }
    }

    /// <summary>
    /// A visitor's face as a terminal holds it.
    /// </summary>
    public class VisitanteViewModel
    {
        public long Id { get; set; }
        public string Nome { get; set; }
        public BitmapImage Foto { get; set; }
        public List<Equipamento> Equipamentos { get; set; }
    }
}
