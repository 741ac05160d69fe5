/*
 * Encrypts text with AES under a fixed key kept in the class, and returns it as base64 for sending
 * to the sync server.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace XMLSync {
    public static class Security {
        /// <summary>
        /// Its UTF-8 length must be a valid AES key size, and SyncServer holds the same bytes, so
        /// both must change together.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("XMLSync-Admin-Password-Key-2024!");

        //Returns base64 of the random IV followed by the AES cipher text
        public static string Encrypt(string szText) {
            using (Aes aes = Aes.Create()) {
                aes.Key = Key;
                using (MemoryStream ms = new MemoryStream()) {
                    // Each Aes.Create makes a random IV, so equal texts encrypt differently; the
                    // reader takes the first 16 bytes as the IV.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) {
                        byte[] data = Encoding.UTF8.GetBytes(szText);
                        cs.Write(data, 0, data.Length);
                    }
                    // Read only after the CryptoStream is disposed, so the final padded block is
                    // in the stream.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }
    }
}
