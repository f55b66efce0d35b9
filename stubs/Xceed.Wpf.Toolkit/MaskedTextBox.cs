// Stand-in for the Extended WPF Toolkit package, which NuGet does not serve here: the one control
// this program uses, with only the members it calls.
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box that follows Mask: '0' takes a digit, any other character stands as typed in
    /// the mask and is filled in by itself.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        public string Mask { get; set; }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(Mask))
            {
                base.OnPreviewTextInput(e);
                return;
            }

            e.Handled = true;
            var texto = Text.Substring(0, CaretIndex);
            foreach (var c in e.Text)
            {
                while (texto.Length < Mask.Length && Mask[texto.Length] != '0')
                    texto += Mask[texto.Length];
                if (texto.Length < Mask.Length && char.IsDigit(c))
                    texto += c;
            }
            Text = texto;
            CaretIndex = texto.Length;
        }
    }
}
