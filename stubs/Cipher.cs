// Stand-in for the maker's package Melnoren.Extensions.Cipher, which no registry serves. Only the
// members that Melnoren.Logging calls are here.
using System.Security.Cryptography;
using System.Text;

namespace Melnoren.Extensions.Cipher;

public static class CipherExtensions
{
    // The key is the SHA-256 of the text "Melnoren.Extensions.Cipher key" (32 bytes, AES-256); the
    // IV is the MD5 of the text "Melnoren.Extensions.Cipher iv" (16 bytes, one AES block).
    private static readonly byte[] _key = SHA256.HashData(Encoding.UTF8.GetBytes("Melnoren.Extensions.Cipher key"));
    private static readonly byte[] _iv = MD5.HashData(Encoding.UTF8.GetBytes("Melnoren.Extensions.Cipher iv"));

    /// <summary>
    /// AES (Rijndael with a 128-bit block), CBC with PKCS7, over the UTF-8 bytes; Base64 text out.
    /// </summary>
    public static string RijndaelEncrypt(this string value)
    {
        using var aes = Aes.Create();
        aes.Key = _key;
        return Convert.ToBase64String(
            aes.EncryptCbc(Encoding.UTF8.GetBytes(value), _iv, PaddingMode.PKCS7));
    }

    /// <summary>
    /// The lowercase hex of the MD5 hash of the UTF-8 bytes.
    /// </summary>
    public static string Md5Hashing(this string value) =>
        Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(value)));

    /// <summary>
    /// The lowercase hex of the SHA-256 hash of the UTF-8 bytes.
    /// </summary>
    public static string Sha256Hashing(this string value) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
}
