using System;
using System.Text;
using System.Security.Cryptography;

namespace FenbeTec
{
  class ThreeDES
  {
    /// <summary>
    /// Setting Key throws unless keys is a valid TripleDES key (16 or 24 bytes). The result is the
    /// PKCS7-padded ciphertext as Base64.
    /// </summary>
    public static string Encrypt(string toEncrypt, byte[] keys)
    {
      byte[] toEncryptArray = UTF8Encoding.UTF8.GetBytes(toEncrypt);

      TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
      tdes.Key = keys;
      tdes.Mode = CipherMode.ECB;
      tdes.Padding = PaddingMode.PKCS7;

      ICryptoTransform cTransform = tdes.CreateEncryptor();
      byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
      tdes.Clear();
      return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }
  }
}
