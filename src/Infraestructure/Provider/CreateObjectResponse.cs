/*
 * The ids returned for created objects. The array may be null.
 */
namespace BRAVITRA.Infraestructure.Provider
{
    public class CreateObjectResponse
    {
        public long[]? ids { get; set; }
    }
}
