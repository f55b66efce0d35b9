/*
 * Renews an expired license by key. The entered key is looked up through LicencaService. If the
 * stored expiry has already passed, it is moved into the current month and saved, and the window
 * closes; otherwise the user is told the license is still valid. Status text goes to lblMensagem
 * and unexpected errors to a message box, and one NHibernate session covers both the lookup and
 * the update.
 */
using BRAVITRA.Entities.Licenca;
using BRAVITRA.Infraestructure.NHibernate;
using BRAVITRA.Services.Licenca;
using System;
using System.Windows;

namespace BRAVITRA.Views.Licenca
{
    /// <summary>
    /// Interação lógica para ValidaLicenca.xaml
    /// </summary>
    public partial class ValidaLicenca : Window
    {
        public ValidaLicenca()
        {
            InitializeComponent();
        }
        private void Validar_Click(object sender, RoutedEventArgs e)
        {

        }
        private void btnValidarLicenca_Click(object sender, RoutedEventArgs e)
        {
            string chave = txtChaveLicenca.Text;

            using (var session = Config.OpenSession())
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(chave))
                    {
                        lblMensagem.Text = "A chave de licença não pode ser vazia.";
                        return;
                    }

                    var licencaService = new LicencaService(session);
                    LicencaSistema licenca = licencaService.ObterPorChave(chave);

                    if (licenca != null)
                    {
                        // UTC is used both for the expiry check and for the month and year written
                        // below.
                        DateTime agora = DateTime.UtcNow;

                        if (licenca.DataValidade < agora)
                        {
                            // Apenas atualiza mês e ano, mantém dia; se o dia original for maior que o último dia do mês atual, ajusta para o último dia
                            int dia = Math.Min(licenca.DataValidade.Day, DateTime.DaysInMonth(agora.Year, agora.Month));
                            // The new value carries no time part, so it falls at midnight of that
                            // day.
                            licenca.DataValidade = new DateTime(agora.Year, agora.Month, dia);

                            // Saved through the same service and session used for the lookup; the
                            // window closes right after the success text is set.
                            licencaService.Editar(licenca, licenca.Id);
                            lblMensagem.Text = "Chave atualizada com sucesso!";
                            this.Close();
                        }
                        else
                        {
                            lblMensagem.Text = "Licença ainda está válida.";
                        }
                    }
                    else
                    {
                        lblMensagem.Text = "Chave inválida ou não encontrada.";
                    }
                    return;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Ocorreu um erro inesperado: {ex.Message}",
                                              "Erro",
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Hand);
                }
            }
        }
    }
}
