using MahApps.Metro.Controls;
using BRAVITRA.Entities;
namespace BRAVITRA.Views.Administracao
{
    public partial class Detalhes : MetroWindow
    {
        /// <summary>
        /// The operator argument is optional, but PreencherDetalheOperador reads it without a null
        /// check, so passing null throws.
        /// </summary>
        public Detalhes(Entities.Operador operador = null)
        {
            InitializeComponent();

            PreencherDetalheOperador(operador);
        }
        private void PreencherDetalheOperador(Entities.Operador operador)
        {
            txtEndereco.Text = operador.Endereco;
            txtCidade.Text = operador.Cidade;
            txtBairro.Text = operador.Bairro;
            txtCep.Text = operador.Cep;
            txtEstado.Text = operador.Estado;
            txtDataNascimento.Text = operador.DataNascimento.HasValue
            ? operador.DataNascimento.Value.ToString("dd/MM/yyyy")
            : string.Empty;
        }

    }
}
