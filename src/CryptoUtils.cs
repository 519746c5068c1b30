/*
 * Hashes a string, with an optional salt appended, using SHA-1 over its UTF-8 bytes, and returns
 * the digest as lowercase hex.
 */
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class CryptoUtils {
    public static string SHA1(string s, string salt = ""){
        return SHA1HashStringForUTF8String(s + salt);
    }

    public static string SHA1HashStringForUTF8String(string s)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(s);
     
        var sha1 = System.Security.Cryptography.SHA1.Create();
        byte[] hashBytes = sha1.ComputeHash(bytes);
     
        return HexStringFromBytes(hashBytes);
    }

    public static string HexStringFromBytes(byte[] bytes)
    {
        var sb = new StringBuilder();
        foreach (byte b in bytes)
        {
            // The x2 format gives two lowercase hex digits per byte, so a 20-byte digest becomes
            // 40 characters.
            var hex = b.ToString("x2");
            sb.Append(hex);
        }
        return sb.ToString();
    }
}
