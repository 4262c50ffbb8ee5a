// Stand-in for nopCommerce's Nop.Services.Security.IEncryptionService / EncryptionService.
using System.Security.Cryptography;
using System.Text;

namespace Nop.Services.Security;

/// <summary>
/// Encryption service
/// </summary>
public partial interface IEncryptionService
{
    string CreateSaltKey(int size);
    string CreatePasswordHash(string password, string saltKey, string passwordFormat);
    string EncryptText(string plainText, string encryptionPrivateKey = "");
}

/// <summary>
/// Hashes with the named algorithm and encrypts with AES (under a key made at start unless one is given)
/// </summary>
public partial class EncryptionService : IEncryptionService
{
    protected static readonly string _encryptionKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    public virtual string CreateSaltKey(int size) => Convert.ToBase64String(RandomNumberGenerator.GetBytes(size));

    /// <summary>
    /// Hashes password + salt with the algorithm named by passwordFormat (e.g. SHA512), as upper-case hex
    /// </summary>
    public virtual string CreatePasswordHash(string password, string saltKey, string passwordFormat)
    {
        var data = Encoding.UTF8.GetBytes(string.Concat(password, saltKey));
        var hash = passwordFormat?.ToUpperInvariant() switch
        {
            "SHA1" => SHA1.HashData(data),
            "SHA256" => SHA256.HashData(data),
            "SHA384" => SHA384.HashData(data),
            "SHA512" => SHA512.HashData(data),
            "MD5" => MD5.HashData(data),
            _ => throw new ArgumentException("Wrong hash algorithm", nameof(passwordFormat))
        };
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Encrypts the text with AES (IV first), as base64
    /// </summary>
    public virtual string EncryptText(string plainText, string encryptionPrivateKey = "")
    {
        if (string.IsNullOrEmpty(plainText))
            return plainText;

        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(encryptionPrivateKey) ? _encryptionKey : encryptionPrivateKey));
        var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String(aes.IV.Concat(encrypted).ToArray());
    }
}
