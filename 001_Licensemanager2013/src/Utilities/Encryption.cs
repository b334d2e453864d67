/*
 * Decrypts base64 ciphertext with Rijndael using a key and IV that PBKDF2 derives from a password
 * and a fixed salt, then returns the result as UTF-8 text.
 */
using System.Linq;
using System.Web;
using System.IO;
using System.Security.Cryptography;

namespace veldeZa.Utilities
{
    public class Encryption
    {
        /// <summary>
        /// Every call uses this one salt, so a given password always yields the same key and IV.
        /// </summary>
        static readonly byte[] Salt = System.Text.Encoding.ASCII.GetBytes("veldeZa.Utilities");

        // Decrypts a base64 text encrypted with the password; a text that does not decrypt gives "".
        public static string DecryptString(string cipherText, string password)
        {
            try
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, Salt);
                // The two GetBytes calls read one PBKDF2 stream in order: the first 32 bytes
                // become the key and the next 16 the IV.
                byte[] data = DecryptString(System.Convert.FromBase64String(cipherText), pdb.GetBytes(32), pdb.GetBytes(16));
                return System.Text.Encoding.UTF8.GetString(data);
            }
            catch (System.FormatException) { return ""; }
            catch (CryptographicException) { return ""; }
        }

        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            // Close decrypts the final block and checks its padding; a wrong password usually
            // throws CryptographicException here.
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

    }
}
