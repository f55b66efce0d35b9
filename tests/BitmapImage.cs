// Test-only stand-in for the one PresentationCore type that IdFaceProvider names. Mono has no
// PresentationCore, and without this type the provider cannot load at all; ObterImagem, the one
// method that uses it, is left out of the tests.
using System.IO;

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption { Default, OnDemand, OnLoad, None }

    public class BitmapImage
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Stream StreamSource { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
        public void Freeze() { }
    }
}
