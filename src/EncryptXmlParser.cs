/*
 * Encrypts text with Rijndael in CBC mode with PKCS7 padding, and saverEncrypt stores the Base64
 * result in a file. Decrypt reverses the Base64 and cipher steps using the same fixed key and IV,
 * so passing a saved file's contents to Decrypt returns the original text.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
public class EncryptXmlParser
{
    public void saverEncrypt(string path,string text)
    {
        // Any missing parent folders are created first; File.Create then overwrites an existing
        // file rather than appending to it.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        string data = Encrypt(text);
        using (FileStream fileStream = File.Create(path))
        {
            byte[] buffer = Encoding.UTF8.GetBytes(data);
            fileStream.Write(buffer, 0, buffer.Length);
        }       
    }
    public string Encrypt(string plainText)
    {
        // The key is the UTF-8 bytes of a 32-character literal, which gives a 256-bit key with the
        // default 128-bit block.
        byte[] keyArray = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");//256/8=32 bit  

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        // The IV is not stored with the text, so both sides use the same one.
        rDel.IV = new byte[16];
        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] toEncryptArray = Encoding.UTF8.GetBytes(plainText);
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        // PKCS7 always adds padding: 5 bytes of UTF-8 become one 16-byte block and 24 Base64
        // characters, while 16 bytes become 32 bytes and 44 characters.
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    public string Decrypt(string cipherText)
    {
        // Key, IV, mode and padding must stay identical to Encrypt.
        byte[] keyArray = Encoding.UTF8.GetBytes("REPLACE_WITH_32_BYTE_SECRET_KEY!");//256/8=32 bit  

        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        rDel.IV = new byte[16];
        ICryptoTransform cTransform = rDel.CreateDecryptor();
        byte[] toDecryptArray = Convert.FromBase64String(cipherText);
        // Input that is not valid Base64 throws FormatException above, and a wrong key or damaged
        // data usually fails here on the padding check with a CryptographicException.
        byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
        return Encoding.UTF8.GetString(resultArray);
    }

}
