/*
 * A dialog that turns the accept button on when the agreement box is checked and off when it is
 * cleared. Accepting shows a confirmation message and closes the window with DialogResult true;
 * cancelling closes it with false, which a caller using ShowDialog receives as the return value.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace BRAVITRA.Views.Configuracao.Declaracao
{
    /// <summary>
    /// Interaction logic for Declaracao.xaml
    /// </summary>
    public partial class Declaracao : Window
    {
        public Declaracao()
        {
            InitializeComponent();
            chkConcordo.Checked += ChkConcordo_Checked;
            chkConcordo.Unchecked += ChkConcordo_Unchecked;
        }

        private void ChkConcordo_Checked(object sender, RoutedEventArgs e)
        {
            btnAceitar.IsEnabled = true;
        }

        private void ChkConcordo_Unchecked(object sender, RoutedEventArgs e)
        {
            btnAceitar.IsEnabled = false;
        }

        private void BtnAceitar_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("Você aceitou os termos de uso e política de privacidade.", "Aceito", MessageBoxButton.OK, MessageBoxImage.Information);

            // WPF only allows DialogResult to be set on a window opened with ShowDialog; on a
            // window opened with Show it throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        private void BtnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
