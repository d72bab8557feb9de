/*
 * Converts strings to and from Base64 through their UTF-8 bytes. On any exception, such as null
 * input or malformed Base64 text, it writes the message to the console and returns an empty
 * string. A caller therefore cannot tell a failed conversion from an empty input.
 */
using System;
using System.Text;

namespace FenbeTec
{
  class Base64
  {
    public static string Encode(string WEStr)
    {
      string strEnc = null;
      byte[] encbuff;

      try
      {
        encbuff = Encoding.UTF8.GetBytes(WEStr);
        strEnc = Convert.ToBase64String(encbuff, 0, encbuff.Length);
        if (encbuff != null && encbuff.Length != 0)
        {
          Array.Clear(encbuff, 0, encbuff.Length - 1);
        }
        encbuff = null;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        encbuff = null;
        strEnc = "";
      }

      return strEnc;
    }

    public static string Decode(string WEStr)
    {
      string strDec = null;
      byte[] decbuff;

      try
      {
        // Malformed text, for example a length that is not a multiple of four, throws
        // FormatException here and ends in the catch block below.
        decbuff = Convert.FromBase64String(WEStr);
        strDec = Encoding.UTF8.GetString(decbuff, 0, decbuff.Length);
        if (decbuff != null && decbuff.Length != 0)
        {
          Array.Clear(decbuff, 0, decbuff.Length - 1);
        }
        decbuff = null;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        decbuff = null;
        strDec = "";
      }

      return strDec;
    }
  }
}
