/*
 * Provides a salted SHA-256 hex digest and Rijndael stream wrappers for encrypted binary files.
 * The writer and reader share the static key and IV set once in the static constructor, so data
 * written through getStreamWriter is read back through getStreamReader.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace teldavik.dns.Utils
{
    public class Crypto
    {
      
        private static readonly byte[]  _key;
        private static readonly byte[] _iv;

        static Crypto()
        {
            _key = new byte[16]
            {
                0x00,0x00,0x00,0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,0x00,0x00,0x00,0x00
            };
            _iv = new byte[16]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00
            };
        }
        /// <summary>
        /// The salt is appended after the text, so the same input with a different salt gives a
        /// different digest.
        /// </summary>
        public static string computeSha256Hash(string rawData, string salt= "SALT_PLACEHOLDER")
        {
            rawData = rawData + salt;
            // Create a SHA256   
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array  
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string   
                StringBuilder builder = new StringBuilder();
                // Each byte becomes two lowercase hex digits, so the 32-byte digest yields a
                // 64-character string.
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// The BinaryWriter wraps the CryptoStream and must be closed so the final padded block is
        /// flushed to outStream.
        /// </summary>
        public static BinaryWriter getStreamWriter(FileStream outStream)
        {
            RijndaelManaged crypto = new RijndaelManaged();

            ICryptoTransform encryptor=null;
            CryptoStream cryptostream=null;
           
            try
            {
                 encryptor = crypto.CreateEncryptor(_key, _iv);
                 cryptostream = new CryptoStream(outStream, encryptor, CryptoStreamMode.Write);
            }
            catch (System.Exception)
            {
                // ignored;
            }
            return new BinaryWriter(cryptostream);
        }

        /// <summary>
        /// A decryptor with the writer's key and IV undoes its output; RijndaelManaged defaults to
        /// CBC mode with PKCS7 padding.
        /// </summary>
        public static BinaryReader getStreamReader(FileStream inStream)
        {
            RijndaelManaged crypto = new RijndaelManaged();
            return new BinaryReader(new CryptoStream(inStream, (crypto.CreateDecryptor(_key, _iv)), CryptoStreamMode.Read));
        }
    }
}
