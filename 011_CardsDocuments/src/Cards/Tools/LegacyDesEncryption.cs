/*
 * Recognizes and decrypts values produced by an older DES scheme that writes ciphertext bytes as
 * three-digit decimal groups. LooksEncrypted checks the shape of the text, and TryDecrypt returns
 * the input unchanged on any mismatch or failure. strDecrypt turns the digits back into bytes and
 * decrypts them with a key and IV, each derived from a string by objLockKey.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Cards.Tools;

/// <summary>
/// Decodes old VB desEncryption ciphertext: ASCII decimal byte triplets, 8-byte DES block (64-bit key/IV).
/// </summary>
public static class LegacyDesEncryption
{
    private const string Key1 = "KEY1_PLACEHOLDER";
    private const string Key2 = "KEY2_PLACEHOLDER";

    public static bool LooksEncrypted(string value)
    {
        if (string.IsNullOrEmpty(value))
            return false;

        // Three-character decimal byte groups; must split into complete 8-byte DES blocks
        if (value.Length < 24 || value.Length % 3 != 0)
            return false;

        // For example, 48 characters are 16 bytes, two full blocks, and pass; 30 characters are 10
        // bytes and fail.
        if ((value.Length / 3) % 8 != 0)
            return false;

        for (int i = 0; i < value.Length; i += 3)
        {
            if (!char.IsDigit(value[i]) || !char.IsDigit(value[i + 1]) || !char.IsDigit(value[i + 2]))
                return false;

            // A digit group above 255, such as 300, cannot be a byte.
            if (!int.TryParse(value.AsSpan(i, 3), NumberStyles.None, CultureInfo.InvariantCulture, out int b) ||
                b > 255)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the value as-is when not recognized as legacy DES output.
    /// </summary>
    public static string? TryDecrypt(string? value)
    {
        if (!LooksEncrypted(value))
            return value;

        try
        {
            return strDecrypt(value, Key1, Key2);
        }
        catch
        {
            // Any exception during decryption, such as invalid padding, leaves the original text
            // as the result.
            return value;
        }
    }

    private static string? strDecrypt(string strData, string strKey1, string strKey2)
    {
        using (DES des = DES.Create())
        {
            des.Key = objLockKey(strKey1);
            des.IV = objLockKey(strKey2);

            int n = strData.Length / 3;
            byte[] rgb = new byte[n];

            for (int i = 0; i < n; i++)
            {
                string sect = strData.Substring(i * 3, 3);
                rgb[i] = Convert.ToByte(sect);
            }

            using var ms = new MemoryStream(rgb);
            using var cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Read);
            using var sr = new StreamReader(cs);

            // Only the first line of the plaintext is returned; empty plaintext gives null.
            return sr.ReadLine();
        }
    }

    private static byte[] objLockKey(string strPassword)
    {
        // Short strings are padded with dots and long ones cut to 8 characters, so "abc" becomes
        // "abc....."; each character then becomes one byte.
        strPassword = strPassword.PadRight(8, Convert.ToChar(".")).Substring(0, 8);

        byte[] rgb = new byte[strPassword.Length];

        for (int i = 0; i < strPassword.Length; i++)
        {
            rgb[i] = Convert.ToByte(Convert.ToChar(strPassword.Substring(i, 1)));
        }

        return rgb;
    }
}
