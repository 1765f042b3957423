/*
 * Encrypts and decrypts bundle bytes with AES, deriving the key and IV from the class's Password
 * and Salt through PasswordDeriveBytes. Decrypt fulfils IBundleDecryptor, and the static Encrypt
 * performs the inverse, so its output round-trips through Decrypt while both keep the same
 * derivation.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

namespace CoreFoundation.Assets.Bundle
{
    [DisplayName("Default Decryptor")]
    public class BundleDefaultDecryptor : IBundleDecryptor
    {
        private static readonly byte[] Salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private const string Password = "<BUNDLE_PASSWORD>";

        public byte[] Decrypt(byte[] bytes)
        {
            return AESDecrypt(bytes);
        }

        public static byte[] Encrypt(byte[] datas)
        {
            AesManaged aesManaged = new AesManaged();
            PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Password, Salt);

            // The key is taken before the IV from the same PasswordDeriveBytes, which keeps
            // producing bytes. Swapping the two calls would change both values and break
            // decryption of existing data. AesManaged defaults give 32 key bytes and 16 IV bytes.
            byte[] key = passwordDeriveBytes.GetBytes(aesManaged.KeySize / 8);
            byte[] iV = passwordDeriveBytes.GetBytes(aesManaged.BlockSize / 8);

            ICryptoTransform transform = aesManaged.CreateEncryptor(key, iV);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(datas, 0, datas.Length);
                    // FlushFinalBlock writes the padded last block. Reading ms before it would
                    // miss that data.
                    cs.FlushFinalBlock();

                    return ms.ToArray();
                }
            }
        }

        private static byte[] AESDecrypt(byte[] datas)
        {
            AesManaged aesManaged = new AesManaged();
            PasswordDeriveBytes passwordDeriveBytes = new PasswordDeriveBytes(Password, Salt);

            byte[] key = passwordDeriveBytes.GetBytes(aesManaged.KeySize / 8);
            byte[] iV = passwordDeriveBytes.GetBytes(aesManaged.BlockSize / 8);

            ICryptoTransform transform = aesManaged.CreateDecryptor(key, iV);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(datas, 0, datas.Length);
                    // For input that Encrypt did not produce, the final padding check usually
                    // throws a CryptographicException.
                    cs.FlushFinalBlock();

                    return ms.ToArray();
                }
            }
        }
    }
}
