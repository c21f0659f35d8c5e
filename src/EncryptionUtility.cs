/*
 * Encrypts and decrypts streams with AES, deriving the key and IV from a password through
 * Rfc2898DeriveBytes and using the password's UTF-8 bytes as the salt. Both methods repeat the
 * same derivation steps, so data encrypted with a password decrypts only with that same password.
 * Encrypt writes into a stream the caller supplies and then rewinds it. Decrypt buffers the
 * plaintext in memory and returns it rewound. Disposing the BinaryReader closes each method's
 * input stream.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Windows;

namespace UnderGradFlash
{
    public static class EncryptionUtility
    {
        /// <summary>
        /// Decrypts a stream.
        /// </summary>
        /// <param name="encryptedStream">An encrypted stream.</param>
        /// <param name="password">The password to decrypt with.</param>
        /// <returns>A stream holding the decrypted data, positioned at its start</returns>
        public static Stream Decrypt(Stream encryptedStream, string password)
        {
            // The salt comes from the password itself, so a given password always yields the same
            // key and IV, which lets Decrypt reproduce what Encrypt used.
            byte[] salt = System.Text.Encoding.UTF8.GetBytes(password);
            AesManaged cryptProvider = new AesManaged();
            try
            {
                Rfc2898DeriveBytes PDB = new Rfc2898DeriveBytes(password, salt);
                // These are the largest legal sizes from the first entries: for AES, a 128-bit
                // block and a 256-bit key, so 32 key bytes and 16 IV bytes are drawn below.
                cryptProvider.BlockSize = cryptProvider.LegalBlockSizes[0].MaxSize;
                cryptProvider.KeySize = cryptProvider.LegalKeySizes[0].MaxSize;
                // The key is drawn before the IV, as in Encrypt. Changing the order on only one
                // side would give different bytes.
                cryptProvider.Key = PDB.GetBytes(cryptProvider.KeySize / 8);
                cryptProvider.IV = PDB.GetBytes(cryptProvider.BlockSize / 8);
                using (ICryptoTransform decryptor = cryptProvider.CreateDecryptor())
                {
                    MemoryStream memoryStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write);
                    using (BinaryReader reader = new BinaryReader(encryptedStream))
                    {
                        int len = 0;
                        byte[] bytes = new byte[1024 * 10];
                        // Copies the input in 10 KB chunks until Read returns 0.
                        while ((len = reader.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            cryptoStream.Write(bytes, 0, len);
                        }
                    }

                    // Processes the final block and removes padding. Without this call, the last
                    // plaintext block would never be written.
                    cryptoStream.FlushFinalBlock();

                    //rewind decrypted Stream
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // The returned stream is left open, and the caller owns it.
                    return memoryStream;
 
                }
            }
            finally
            {
                if (cryptProvider != null)
                    ((IDisposable)cryptProvider).Dispose();
            }


        }

        /// <summary>
        /// Encrypts a stream.
        /// </summary>
        /// <param name="unencryptedStream">A stream to encrypt.</param>
        /// <param name="password">The password to encrypt with.</param>
        /// <param name="encryptedStream">The stream that receives the encrypted data.</param>
        public static void Encrypt(Stream unencryptedStream, string password, Stream encryptedStream)
        {
            byte[] salt = System.Text.Encoding.UTF8.GetBytes(password);
            AesManaged cryptProvider = new AesManaged();
            try
            {
                Rfc2898DeriveBytes PDB = new Rfc2898DeriveBytes(password, salt);
                cryptProvider.BlockSize = cryptProvider.LegalBlockSizes[0].MaxSize;
                cryptProvider.KeySize = cryptProvider.LegalKeySizes[0].MaxSize;
                cryptProvider.Key = PDB.GetBytes(cryptProvider.KeySize / 8);
                cryptProvider.IV = PDB.GetBytes(cryptProvider.BlockSize / 8);
                using (ICryptoTransform encryptor = cryptProvider.CreateEncryptor())
                {
                    CryptoStream cryptoStream = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write);
                    using (BinaryReader reader = new BinaryReader(unencryptedStream))
                    {
                        int len = 0;
                        byte[] bytes = new byte[1024 * 10];
                        while ((len = reader.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            cryptoStream.Write(bytes, 0, len);
                        }
                    }

                    // Pads and writes the final block. The rewind that follows needs a seekable
                    // output stream.
                    cryptoStream.FlushFinalBlock();

                    //rewind encrypted Stream
                    encryptedStream.Seek(0, SeekOrigin.Begin);

                }
            }
            finally
            {
                if (cryptProvider != null)
                    ((IDisposable)cryptProvider).Dispose();
            }
        }
    }
}
