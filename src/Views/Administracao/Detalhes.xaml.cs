using MahApps.Metro.Controls;
using BRAVITRA.Entities;
namespace BRAVITRA.Views.Administracao
{
    public partial class Detalhes : MetroWindow
    {
        /// <summary>
        /// The operator argument is optional, but PreencherDetalhePessoa reads it without a null
        /// check, so passing null throws.
        /// </summary>
        public Detalhes(Entities.Operador operador = null)
        {
            InitializeComponent();

            PreencherDetalhePessoa(operador);
        }
        private void PreencherDetalhePessoa(Entities.Operador pessoa)
        {
            txtEndereco.Text = pessoa.Endereco;
            txtCidade.Text = pessoa.Cidade;
            txtBairro.Text = pessoa.Bairro;
            txtCep.Text = pessoa.Cep;
            txtEstado.Text = pessoa.Estado;
            txtDataNascimento.Text = pessoa.DataNascimento.HasValue
            ? pessoa.DataNascimento.Value.ToString("dd/MM/yyyy")
            : string.Empty;
        }

    }
}
