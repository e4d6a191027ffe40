/*
 * Encrypts and decrypts byte arrays under a password. Each call derives an AES key and an HMAC key
 * from the password and a salt. decrypt checks the tag before it decrypts. init must run first:
 * iterations stays 0 until then, and PBKDF2 needs a positive count.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace LandeRen.Foundation.Crypto
{
    /// <summary>
    /// Password-based encryption: AES-256-CBC with a key derived from the password by PBKDF2, and
    /// an HMAC-SHA256 tag over salt, IV and ciphertext. The output is salt | IV | ciphertext | tag.
    /// </summary>
    public class CryptoManagerPBE
    {
        private const int SALT_SIZE = 16;
        private const int TAG_SIZE = 32;
        private int iterations;

        public void init()
        {
            iterations = 10000;
        }

        public byte[] encrypt(string password, byte[] data)
        {
            // A fresh random salt on each call makes two encryptions of the same data differ.
            byte[] salt = new byte[SALT_SIZE];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            using (Aes aes = CreateAes(password, salt, out byte[] macKey))
            {
                aes.GenerateIV();
                byte[] cipherText = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] message = salt.Concat(aes.IV).Concat(cipherText).ToArray();
                // For 5 bytes of data the layout is 16 bytes of salt, 16 of IV, 16 of PKCS7-padded
                // ciphertext and 32 of tag, 80 bytes in all.
                return message.Concat(new HMACSHA256(macKey).ComputeHash(message)).ToArray();
            }
        }

        /// <summary>
        /// Throws CryptographicException when the data were not encrypted with this password.
        /// </summary>
        public byte[] decrypt(string password, byte[] data)
        {
            byte[] salt = data.Take(SALT_SIZE).ToArray();
            using (Aes aes = CreateAes(password, salt, out byte[] macKey))
            {
                int messageLength = data.Length - TAG_SIZE;
                byte[] tag = new HMACSHA256(macKey).ComputeHash(data, 0, messageLength);
                // Data too short to hold both the salt and the IV is rejected along with a tag
                // mismatch, before any decryption.
                if (messageLength < 2 * SALT_SIZE || !tag.SequenceEqual(data.Skip(messageLength)))
                {
                    throw new CryptographicException("The data cannot be decrypted with this password.");
                }
                // The IV is 16 bytes like the salt, so SALT_SIZE also serves as its length.
                aes.IV = data.Skip(SALT_SIZE).Take(SALT_SIZE).ToArray();
                return aes.CreateDecryptor().TransformFinalBlock(data, 2 * SALT_SIZE, messageLength - 2 * SALT_SIZE);
            }
        }

        private Aes CreateAes(string password, byte[] salt, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations, HashAlgorithmName.SHA256))
            {
                Aes aes = Aes.Create();
                aes.Key = pbkdf2.GetBytes(32);
                // The two GetBytes calls take consecutive 32-byte blocks of one PBKDF2 output, so
                // the AES key and the MAC key differ.
                macKey = pbkdf2.GetBytes(32);
                return aes;
            }
        }
    }
}
