/*
 * Encrypts and decrypts strings with TripleDES in ECB mode with PKCS7 padding, keyed by the MD5
 * hash of a constant string. EncryptData turns UTF-8 bytes into ciphertext and then Base64, and
 * DecryptString reverses each step. The two round-trip only while both keep the same key, mode and
 * padding.
 */
using System;
using System.Security.Cryptography;

public static class EncryptionClient  
{
    private const string elo = "CLIENT_ENCRYPTION_SECRET_PLACEHOLDER";

    public static string EncryptData(string Message)
    {

        byte[] Results;
        System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

        MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
        // MD5 yields 16 bytes, which TripleDES accepts as a two-part key.
        byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(elo));

        TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
        TDESAlgorithm.Key = TDESKey;
        TDESAlgorithm.Mode = CipherMode.ECB;
        TDESAlgorithm.Padding = PaddingMode.PKCS7;

        byte[] DataToEncrypt = UTF8.GetBytes(Message);
        try
        {
            ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
            Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
        }
        finally
        {
            // Runs even when the transform throws, clearing both algorithm objects.
            TDESAlgorithm.Clear();
            HashProvider.Clear();
        }
        return Convert.ToBase64String(Results);

    }


    public static string DecryptString(string Message)
    {
        byte[] Results;
        System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();

        MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
        byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(elo));

        TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
        TDESAlgorithm.Key = TDESKey;
        TDESAlgorithm.Mode = CipherMode.ECB;
        TDESAlgorithm.Padding = PaddingMode.PKCS7;

        // Input that is not Base64 throws FormatException here, before the try block is entered.
        byte[] DataToDecrypt = Convert.FromBase64String(Message);
        try
        {
            ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
            // Ciphertext made with another key, or truncated, usually fails the padding check and
            // throws; nothing here catches it.
            Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
        }
        finally
        {
            TDESAlgorithm.Clear();
            HashProvider.Clear();
        }
        return UTF8.GetString(Results);
    }
}
