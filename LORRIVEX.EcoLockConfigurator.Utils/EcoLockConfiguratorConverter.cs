/*
 * Encrypts and decrypts strings with AES, deriving the key and IV from a password and a fixed salt
 * through PasswordDeriveBytes. The same password therefore always gives the same key and IV, so
 * the same text with the same settings always encrypts to the same cipher text. The one-argument
 * public methods use the class's own key, PKCS7 padding, UTF-16 text and Base64 output. The string
 * overloads turn text into bytes, run the byte overloads and turn the result back into text.
 */
using System.Security.Cryptography;
using System.Text;

namespace LORRIVEX.EcoLockConfigurator.Utils;

/// <summary>
/// Random class for Converting things
/// </summary>
public static class EcoLockConfiguratorConverter
{
    /// <summary>
    /// Salt of the key derivation. Encryption and decryption must use the same bytes, or they
    /// derive a different key and IV and decryption fails.
    /// </summary>
    private static readonly byte[] _salt = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

    /// <summary>
    /// Password of the one-argument overloads. Changing it leaves text encrypted earlier
    /// undecryptable.
    /// </summary>
    private static readonly string key = "<encryption-key-placeholder>";
    /// <summary>
    /// Encrypts the provided value with a default key.
    /// </summary>
    /// <param name="text2Encrypt">Text to be encrypted</param>
    /// <returns>Base64 encoded and AES encrypted string</returns>
    public static string EncryptUsingAES(string text2Encrypt)
    {
        return EncryptUsingAES(text2Encrypt, key, PaddingMode.PKCS7, Encoding.Unicode, true);
    }

    /// <summary>
    /// Decrypt the provided Base64 encoded value with an AES using a default key.
    /// </summary>
    /// <param name="text2Decrypt">Text to be decrypted</param>
    /// <returns>Decrypted text</returns>
    /// <remarks>When Deserializing Base64 encoded encrypted value.</remarks>
    public static string DecryptUsingAES(string text2Decrypt)
    {
        return DecryptUsingAES(text2Decrypt, key, PaddingMode.PKCS7, Encoding.Unicode, true);
    }

    private static byte[] DecryptUsingAES(byte[] text2Decrypt, string password, PaddingMode paddingMode)
    {
        var decryptedByteArray = (byte[])null;

        using (var aes = Aes.Create())
        {
            using (var passwordDeriveBytes = new PasswordDeriveBytes(password, _salt))
            {
                // Key and IV come from one derivation stream: the first 32 bytes become the
                // 256-bit key and the next 16 the IV. Encryption reads them in the same order,
                // which keeps the two sides compatible.
                aes.Key = passwordDeriveBytes.GetBytes(32);
                aes.IV = passwordDeriveBytes.GetBytes(16);
                aes.Padding = paddingMode;
                using (var transform = aes.CreateDecryptor())
                {
                    // Decrypts everything in one call and strips the padding. With PKCS7, a wrong
                    // key or damaged input can throw CryptographicException at the padding check.
                    decryptedByteArray = transform.TransformFinalBlock(text2Decrypt, 0, text2Decrypt.Length);
                }
            }
        }

        return decryptedByteArray;
    }


    private static byte[] EncryptUsingAES(byte[] text2Encrypt, string password, PaddingMode paddingMode)
    {
        var encryptedByteArray = (byte[])null;

        using (var aes = Aes.Create())
        {
            using (var passwordDeriveBytes = new PasswordDeriveBytes(password, _salt))
            {
                aes.Key = passwordDeriveBytes.GetBytes(32);
                aes.IV = passwordDeriveBytes.GetBytes(16);
                aes.Padding = paddingMode;
                using (var transform = aes.CreateEncryptor())
                {
                    // PKCS7 pads the output up to the next multiple of 16 bytes. For example, 6
                    // input bytes give 16, and 16 input bytes give 32.
                    encryptedByteArray = transform.TransformFinalBlock(text2Encrypt, 0, text2Encrypt.Length);
                }
            }
        }

        return encryptedByteArray;
    }

    private static string DecryptUsingAES(string text2Decrypt,
        string password,
        PaddingMode paddingMode,
        Encoding encodingClass,
        bool stringIsBase64Format)
    {
        var result = "";
        byte[] byteToDecrypt;
        // FromBase64String throws FormatException on text that is not Base64. Without Base64, the
        // text's encoded bytes are taken as the cipher text.
        if (stringIsBase64Format)
            byteToDecrypt = Convert.FromBase64String(text2Decrypt);
        else
            byteToDecrypt = encodingClass.GetBytes(text2Decrypt);
        var decryptedByteArray = DecryptUsingAES(byteToDecrypt, password, paddingMode);
        if (decryptedByteArray != null)
            result = encodingClass.GetString(decryptedByteArray);
        return result;
    }

    public static string EncryptUsingAES(string text2Encrypt,
        string password,
        PaddingMode paddingMode,
        Encoding encodingClass,
        bool convertToBase64)
    {
        var result = "";

        var encryptedByteArray =
            EncryptUsingAES(encodingClass.GetBytes(text2Encrypt), password, paddingMode);
        // Traced with the defaults: "abc" becomes 6 UTF-16 bytes, then 16 cipher bytes, then 24
        // Base64 characters.
        if (encryptedByteArray != null)
            if (convertToBase64)
                result = Convert.ToBase64String(encryptedByteArray);
            else
                result = encodingClass.GetString(encryptedByteArray);
        return result;
    }
}
