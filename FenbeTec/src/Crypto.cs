/*
 * Computes HMAC-SHA1 over the UTF-8 input with a UTF-8 key, Base64-encodes the digest, then
 * URL-encodes it with uppercase escapes. UrlEncode emits lowercase hex, which the regex raises, so
 * a Base64 "+" ends as %2B and "=" as %3D.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Web;
using System.Text.RegularExpressions;

namespace FenbeTec
{
  static class Crypto
  {
    // HMAC -> HashMethods.HMAC_SHA1
    public static string DoHMacSH1(string input, string key)
    {
      string encoded = "";
      using (HMACSHA1 sha1 = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
      {
        string secret = Convert.ToBase64String(sha1.ComputeHash(Encoding.UTF8.GetBytes(input)));
        encoded = UrlEncodeUpperCase(secret);
      }
      return encoded;
    }


    public static string UrlEncodeUpperCase(string value)
    {
      value = HttpUtility.UrlEncode(value);
      return Regex.Replace(value, "(%[0-9a-f][0-9a-f])", match => match.ToString().ToUpper());
    }
  }
}
