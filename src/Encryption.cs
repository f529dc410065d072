/*
 * Turns a string into Base64 text under a password, and back again. EncryptString lays out the
 * salt (16 bytes), the IV (16), the cipher text and the MAC (32). DecryptString reads the same
 * offsets. Both methods get their two keys from DeriveKeys, using the stored salt. A fresh salt
 * and IV on each call make two encryptions of the same text differ. DecryptString checks the MAC
 * before decrypting, so a wrong password fails there rather than in the padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PersonalMailer
{
    /// <summary>
    /// Encrypts the credentials and registration fields of config.xml: AES-256-CBC with a key derived from the
    /// password (PBKDF2, random salt) and an HMAC-SHA256 over salt, IV and cipher text, all as Base64 text.
    /// Another password or damaged text throws.
    /// </summary>
    public static class Encryption
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        /// <summary>
        /// Both methods compute the layout and the keys from these constants, so changing any of
        /// them makes values already stored in config.xml unreadable.
        /// </summary>
        private const int Iterations = 10000;

        public static string EncryptString(string text, string password)
        {
            byte[] salt = new byte[SaltSize];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(salt);
            using (Aes aes = Aes.Create())
            {
                byte[] macKey = DeriveKeys(password, salt, aes);
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                // For a 5-byte UTF-8 text, the PKCS7-padded cipher text is 16 bytes. The data is
                // then 16 + 16 + 16 + 32 = 80 bytes, which becomes 108 Base64 characters.
                byte[] data = new byte[SaltSize + IvSize + cipher.Length + MacSize];
                Buffer.BlockCopy(salt, 0, data, 0, SaltSize);
                Buffer.BlockCopy(aes.IV, 0, data, SaltSize, IvSize);
                Buffer.BlockCopy(cipher, 0, data, SaltSize + IvSize, cipher.Length);
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    Buffer.BlockCopy(hmac.ComputeHash(data, 0, data.Length - MacSize), 0, data, data.Length - MacSize, MacSize);
                return Convert.ToBase64String(data);
            }
        }

        public static string DecryptString(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            if (data.Length < SaltSize + IvSize + MacSize)
                throw new CryptographicException("The encrypted text is too short.");
            byte[] salt = new byte[SaltSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            using (Aes aes = Aes.Create())
            {
                byte[] macKey = DeriveKeys(password, salt, aes);
                byte[] mac;
                using (HMACSHA256 hmac = new HMACSHA256(macKey))
                    mac = hmac.ComputeHash(data, 0, data.Length - MacSize);
                int difference = 0;
                // Every byte difference is ORed in, and the result is tested only once at the end.
                // The loop therefore always runs all 32 bytes, and the time taken does not reveal
                // where the first mismatch lies.
                for (int i = 0; i < MacSize; i++)
                    difference |= mac[i] ^ data[data.Length - MacSize + i];
                if (difference != 0)
                    throw new CryptographicException("The password is wrong or the encrypted text is damaged.");
                byte[] iv = new byte[IvSize];
                Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, SaltSize + IvSize, data.Length - SaltSize - IvSize - MacSize));
            }
        }

        /// <summary>Sets the AES key derived from the password and salt, and returns the HMAC key.</summary>
        private static byte[] DeriveKeys(string password, byte[] salt, Aes aes)
        {
#pragma warning disable SYSLIB0060 // the tests' newer runtime prefers Rfc2898DeriveBytes.Pbkdf2, which .NET Framework lacks
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, Iterations, HashAlgorithmName.SHA256))
#pragma warning restore SYSLIB0060
            {
                // GetBytes continues one PBKDF2 output, so the AES-256 key is bytes 0–31 and the
                // MAC key is bytes 32–63. Swapping these two calls changes both keys and leaves
                // existing stored values undecryptable.
                aes.Key = pbkdf2.GetBytes(32);
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
