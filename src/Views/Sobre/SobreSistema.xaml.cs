/*
 * Shows an about window with the running assembly's version and the latest expiry date among the
 * licenses stored for the current client. The licenses are read through LicencaService using a
 * session opened with Config.OpenSession.
 */
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Licenca;
using BRAVITRA.Extensions;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace BRAVITRA.Views.Sobre
{
    /// <summary>
    /// Lógica interna para SobreSistema.xaml
    /// </summary>
    public partial class SobreSistema : Window
    {
        public SobreSistema()
        {
            InitializeComponent();
            string version = ObterVersao();
            txtVersao.Text = $"Versão do Sistema: {version}";

            ObterChave();
            

        }

        private string ObterVersao()
        {
            // Version.ToString() gives all four parts, Major.Minor.Build.Revision, for example
            // 1.2.0.0.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();

        }

        private void ObterChave()
        {
            try
            {
                var clienteId = SessionContext.ClienteId;

                using (var session = Config.OpenSession())
                {
                    var service = new LicencaService(session);

                    // Max takes the latest DataValidade across all of the client's licenses, so an
                    // older, expired license does not hide a newer one.
                    var dataValidade = service.ObterChavePorCliente(clienteId).Max(l => l.DataValidade);

                    // The format prints the date, a literal space, colon and space, and then the
                    // time. The query has already run by this point, before the session is
                    // disposed at the end of the using block.
                    chave.Text = $"Sua chave de acesso expira em: {dataValidade:dd/MM/yyyy : HH:mm:ss}";

                }
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
