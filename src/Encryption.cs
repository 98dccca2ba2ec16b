/*
 * Encrypts a string with Rijndael at a 256-bit block size in CBC mode, using the UTF-8 bytes of
 * two fixed strings as key and IV. It returns the ciphertext as Base64, or logs and returns null
 * on a CryptographicException.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

public static class Encryption
{
    public static string EncryptString(string message)
    {
        string sDefaultSalt = "@";
        string sEncryptionKey = @"ENCRYPTION_KEY_PLACEHOLDER_32B!!";
        string sInitVector = @"INIT_VECTOR_PLACEHOLDER_32BYTES!";

        // A fixed one-character suffix is added before encryption, so whatever decrypts this must
        // strip it to get the input back.
        message += sDefaultSalt;

        byte[] _key = Encoding.UTF8.GetBytes(sEncryptionKey);
        byte[] _iv = Encoding.UTF8.GetBytes(sInitVector);

        string retVal = null;

        RijndaelManaged RM = new RijndaelManaged();
        RM.Key = _key;
        // With a 256-bit block the IV must encode to exactly 32 bytes.
        RM.BlockSize = 256;
        RM.IV = _iv;
        RM.Mode = CipherMode.CBC;

        //Encrypt from plain text to byte array
        try
        {
            MemoryStream resultStream = new MemoryStream();
            using (CryptoStream aesStream = new CryptoStream(resultStream, RM.CreateEncryptor(_key, _iv), CryptoStreamMode.Write))
            using (StreamWriter plainStream = new StreamWriter(aesStream))
            {
                plainStream.Write(message);
                // Closing the writer and the crypto stream flushes the final padded block into
                // resultStream; ToArray still works after the MemoryStream is closed.
                plainStream.Close();
                aesStream.Close();
            }

            byte[] _encrypted = resultStream.ToArray();
            retVal = Convert.ToBase64String(_encrypted);
            resultStream.Close();
        }
        catch (CryptographicException e)
        {
            Debug.Log("A Cryptographic error occurred: " + e.Message);
            return null;
        }
        finally
        {
            RM.Clear();
        }
        return retVal;
    }
}
