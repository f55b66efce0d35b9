/*
 * Read-only details window that copies a delivery's fields into text boxes; when a person is
 * linked, it reads that person again from the database by Id, so the contact fields show the
 * stored values.
 */
using MahApps.Metro.Controls;
using BRAVITRA.Entities;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Cadastro.Pessoa;
using System.Windows.Controls;

namespace BRAVITRA.Views.Cadastro.Entrega
{
    public partial class Detalhes : MetroWindow
    {
        public Detalhes(Entities.Entrega entrega = null)
        {
            InitializeComponent();
            PreencherDetalheEntrega(entrega);
        }

        private void PreencherDetalheEntrega(Entities.Entrega entrega)
        {
            txtEmpresa.Text = entrega.Empresa;
            txtObs.Text = entrega.Descricao;
            // Dates are shown with ToString, so their format follows the current culture.
            txtDataAtualizacao.Text = entrega.DataAtualizacao.ToString();
            txtDataCadastro.Text = entrega.DataCadastro.ToString();
            txtConfirmado.Text = entrega.ConfirmadoPor;

            if (entrega.Pessoa != null)
            {
                using (var session = Config.OpenSession())
                {
                    var service = new PessoaService(session);

                    var result = service.ObterPorId(entrega.Pessoa.Id);

                    // A person missing from the database leaves the contact fields blank.
                    if (result != null)
                    {
                        txtNome.Text = result.Nome;
                        txtEmail.Text = result.Email;
                        txtNumero.Text = result.Numero;
                        txtTelefone.Text = result.Telefone;
                        txtBloco.Text = result.Bloco;
                        txtAndar.Text = result.Andar;
                    }
                }
            }

        }
    }
}
