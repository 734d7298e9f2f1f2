/*
 * Turns a non-empty string into a deterministic Base64 hash with PBKDF2 through
 * Rfc2898DeriveBytes, using a fixed salt and iteration count so the same input always yields the
 * same output.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Melrivik.Core.Services.Interfaces;

namespace Melrivik.Core.Services
{
    public class EncrypterService : IEncrypterService
    {
        private readonly int DeriveBytesIterationsCount = 10000;
        private readonly int SaltSize = 40;
        private readonly string saltDefault = "SALT_PLACEHOLDER";

        public EncrypterService()
        {
        }

        public string GetHash(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(@"Can not generate hash from an empty value.", nameof(value));
            }

            using (var deriveBytes = new Rfc2898DeriveBytes(value, GetBytes(saltDefault), DeriveBytesIterationsCount))
            {
                // Derives 40 bytes, which Base64 encodes as 56 characters.
                return Convert.ToBase64String(deriveBytes.GetBytes(SaltSize));
            }
        }

        private static byte[] GetBytes(string value)
        {
            // Copies the string's raw UTF-16 code units, two bytes per char in the machine's byte
            // order, so a 3-char string gives 6 bytes.
            byte[] bytes = new byte[value.Length * 2];
            Buffer.BlockCopy(value.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
    }
}
