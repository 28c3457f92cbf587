/*
 * Encrypts and decrypts password strings with Rijndael, taking the key and IV from two Guid fields
 * through PasswordDeriveBytes. EncryptPassword turns the UTF-16 bytes of the text into Base64 with
 * line breaks, and DecryptPassword reverses this. Both methods derive the key and IV the same way,
 * so the output of one is the input of the other. Null or empty input gives an empty string in
 * both directions.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace belrovio.CoreLibrary
{
    /// <summary>
    /// Verschlüsselungstools.
    /// </summary>
    public static class PasswordTools
    {
        #region API

        /// <summary>
        /// Verschlüsselt das Passwort.
        /// </summary>
        /// <param name="plainPassword">Klartext-Passwort</param>
        /// <returns>verschluesseltes Password</returns>
        public static string EncryptPassword(string plainPassword)
        {
            if (string.IsNullOrEmpty(plainPassword))
                return "";
            // Key and IV come from successive GetBytes calls on the same instance, so the 32 key
            // bytes must be drawn before the 16 IV bytes. DecryptPassword repeats this order to
            // get matching values.
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(KeyPassword.ToByteArray(), KeySalt.ToByteArray());
            byte[] bytes = Encoding.Unicode.GetBytes(plainPassword);

            Rijndael alg = Rijndael.Create();
            alg.Key = pwd.GetBytes(32);
            alg.IV = pwd.GetBytes(16);

            MemoryStream memStream = new MemoryStream();
            // Disposing the CryptoStream writes the final padded block to memStream, so ToArray
            // must run after the using block.
            using (CryptoStream cs = new CryptoStream(memStream, alg.CreateEncryptor(), CryptoStreamMode.Write))
            {
                cs.Write(bytes, 0, bytes.Length);
            }
            return System.Convert.ToBase64String(memStream.ToArray(), Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// Entschlüsselt das Headpasswort
        /// </summary>
        /// <param name="encryptedText">verschluesseltes Password</param>
        /// <returns>Klartext</returns>
        public static string DecryptPassword(string encryptedText)
        {
            if (string.IsNullOrEmpty(encryptedText))
                return "";
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(KeyPassword.ToByteArray(), KeySalt.ToByteArray());
            // Trim drops surrounding whitespace. FromBase64String ignores the line breaks that
            // EncryptPassword inserts.
            byte[] bytes = System.Convert.FromBase64String(encryptedText.Trim());

            Rijndael alg = Rijndael.Create();
            alg.Key = pwd.GetBytes(32);
            alg.IV = pwd.GetBytes(16);

            MemoryStream memStream = new MemoryStream();
            using (CryptoStream cs = new CryptoStream(memStream, alg.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(bytes, 0, bytes.Length);
            }
            return Encoding.Unicode.GetString(memStream.ToArray());
        }
        #endregion

        #region business

        private static readonly Guid KeyPassword = new Guid("{00000000-0000-0000-0000-000000000001}");
        private static readonly Guid KeySalt = new Guid("{00000000-0000-0000-0000-000000000002}");
        #endregion
    }

}
