/*
 * Packs an area code and a card number into one 64-bit value, with the area in the high 32 bits,
 * and splits it back.
 */
namespace BRAVITRA.Extensions
{
    public static class CartaoConverter
    {
        public static ulong ConvertToApiValue(int codigoArea, int numeroCartao)
        {
            // Example: area 5 and card 100 give 5 × 4294967296 + 100 = 21474836580. Shifting right
            // by 32 recovers 5, and the remainder is 100.
            return ((ulong)codigoArea * 4294967296UL) + (ulong)numeroCartao;
        }

        public static (int codigoArea, int numeroCartao) ConvertToCartaoValues(ulong valorAPI)
        {
            int codigoArea = (int)(valorAPI >> 32);
            int numeroCartao = (int)(valorAPI - ((ulong)codigoArea << 32));

            return (codigoArea, numeroCartao);
        }
    }
}
