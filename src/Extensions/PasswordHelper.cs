using System;
using System.Linq;
using System.Security.Cryptography;

namespace BRAVITRA.Extensions
{
    public class PasswordHelper
    {
        /// <summary>
        /// PBKDF2 with 10000 iterations, a 32-byte random salt and a 64-byte hash, both returned as
        /// Base64.
        /// </summary>
        public static (string Hash, string Salt) CreatePasswordHash(string password)
        {
            using (var rng = new RNGCryptoServiceProvider())
            {
                // Generate salt
                byte[] saltBytes = new byte[32];
                rng.GetBytes(saltBytes);

                // Create password hash
                using (var pbkdf2 = new Rfc2898DeriveBytes(password, saltBytes, 10000))
                {
                    var hash = Convert.ToBase64String(pbkdf2.GetBytes(64));
                    var salt = Convert.ToBase64String(saltBytes);
                    return (hash, salt);
                }
            }
        }

        /// <summary>
        /// Iterations and hash length must match CreatePasswordHash or no password verifies. Stored
        /// values that are not valid Base64 throw FormatException.
        /// </summary>
        public static bool VerifyPasswordHash(string password, string storedHash, string storedSalt)
        {
            // Convert base64-encoded stored salt to byte array
            byte[] saltBytes = Convert.FromBase64String(storedSalt);

            // Convert base64-encoded stored hash to byte array
            byte[] storedHashBytes = Convert.FromBase64String(storedHash);

            // Generate hash from entered password and stored salt
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, saltBytes, 10000))
            {
                byte[] newHashBytes = pbkdf2.GetBytes(64);

                // Compare generated hash with stored hash
                return Enumerable.SequenceEqual(newHashBytes, storedHashBytes);
            }
        }
    }
}
