// Game server stand-in (a plain stand-in for the game's servers): reads the form values that the game
// encrypts with Encryption.EncryptString, as the game's server does (Rijndael, 256-bit block, CBC,
// PKCS7 padding, the key and IV that Encryption.cs holds, a trailing "@" salt on the text).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GameServer
{
    /// <summary>Decrypts a value sent by Encryption.EncryptString.</summary>
    public static class FormDecryption
    {
        private const string Key = "ENCRYPTION_KEY_PLACEHOLDER_32B!!";
        private const string InitVector = "INIT_VECTOR_PLACEHOLDER_32BYTES!";
        private const string Salt = "@";

        public static string Decrypt(string base64)
        {
            // A '+' that reached the form unescaped reads back as a space.
            byte[] cipher = Convert.FromBase64String(base64.Replace(' ', '+'));
            using (var rijndael = new RijndaelManaged { BlockSize = 256, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 })
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor(Encoding.UTF8.GetBytes(Key), Encoding.UTF8.GetBytes(InitVector)))
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(cipher), decryptor, CryptoStreamMode.Read), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return text.EndsWith(Salt, StringComparison.Ordinal) ? text.Substring(0, text.Length - Salt.Length) : text;
            }
        }
    }
}
