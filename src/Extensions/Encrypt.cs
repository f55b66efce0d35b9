/*
 * Encrypts and decrypts strings with AES, using a key taken from the UTF-8 bytes of a string.
 * Encrypting prepends a fresh random IV to the ciphertext and Base64-encodes the result. Decrypt
 * expects exactly that layout.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace BRAVITRA.Extensions
{
    public static class Encrypt
    {
        public static string Encrypting(string plainText, string key)
        {
            using Aes aesAlg = Aes.Create();
            // The key string must encode to 16, 24 or 32 UTF-8 bytes; otherwise setting Key
            // throws.
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            // A new IV on each call means the same text and key give different output each time.
            aesAlg.GenerateIV();
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using MemoryStream msEncrypt = new();
            // The IV is written before the ciphertext, and Decrypt reads it back from the first
            // bytes.
            msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
            // The writer and crypto stream must close before ToArray so the final padded block is
            // flushed into msEncrypt.
            using (CryptoStream csEncrypt = new(msEncrypt, encryptor, CryptoStreamMode.Write))
            using (StreamWriter swEncrypt = new(csEncrypt))
            {
                swEncrypt.Write(plainText);
            }
            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        public static string Decrypt(string cipherText, string key)
        {
            byte[] fullCipher = Convert.FromBase64String(cipherText);
            using Aes aesAlg = Aes.Create();
            // BlockSize / 8 is 16 bytes for AES, the length of the IV prefix.
            byte[] iv = new byte[aesAlg.BlockSize / 8];
            // Input shorter than 16 bytes gives a negative length here and throws.
            byte[] cipher = new byte[fullCipher.Length - iv.Length];

            Array.Copy(fullCipher, iv, iv.Length);
            Array.Copy(fullCipher, iv.Length, cipher, 0, cipher.Length);

            // Key and IV must match those used by Encrypting, or reading the stream fails or
            // returns garbage.
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.IV = iv;
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using MemoryStream msDecrypt = new MemoryStream(cipher);
            using CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
            using StreamReader srDecrypt = new StreamReader(csDecrypt);
            return srDecrypt.ReadToEnd();
        }
    }
}
