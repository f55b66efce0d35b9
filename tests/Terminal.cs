using BRAVITRA.Infraestructure.Provider;

namespace BRAVITRA.Tests
{
    /// <summary>
    /// The terminal stand-in that tests/run.sh starts, as an Equipamento's IP would name it.
    /// </summary>
    public static class Terminal
    {
        public const string Ip = "127.0.0.1:18081";
        public const string Usuario = "admin";
        public const string Senha = "admin";

        public static IdFaceProvider Logar() => new IdFaceProvider(Ip, Usuario, Senha);

        /// <summary>
        /// The smallest JPEG header the terminal takes as an image.
        /// </summary>
        public static readonly byte[] Foto = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0xFF, 0xD9 };
    }
}
