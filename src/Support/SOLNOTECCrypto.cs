/*
 * Hex copies and the hashes the login answers and licence keys use, on the framework's own
 * PBKDF2 and MD5.
 */
namespace SOLNOTEC.Support
{
  using System;
  using System.Security.Cryptography;
  using System.Text;

  /// <summary>Hex text to bytes and back</summary>
  public static class SOLNOTECCopy
  {
    public static byte[] FromHex(string hex)
    {
      return Convert.FromHexString(hex ?? string.Empty);
    }

    public static string ToHex(byte[] bytes, bool upper, string separator)
    {
      StringBuilder text = new StringBuilder();
      foreach (byte b in bytes)
      {
        if (text.Length > 0) text.Append(separator);
        text.Append(b.ToString(upper ? "X2" : "x2"));
      }
      return text.ToString();
    }
  }

  /// <summary>PBKDF2-HMAC-SHA256</summary>
  public static class SOLNOTECPbkdf2
  {
    /// <summary>The password is taken as UTF-8</summary>
    public static byte[] sha256(string password, byte[] salt, int iterations, int length)
    {
      return sha256(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, iterations, length);
    }

    public static byte[] sha256(byte[] password, byte[] salt, int iterations, int length)
    {
      return Rfc2898DeriveBytes.Pbkdf2(password, salt, iterations, HashAlgorithmName.SHA256, length);
    }
  }

  /// <summary>MD5 as hex</summary>
  public static class CPLLCMD5
  {
    public static string computeHex(byte[] bytes, bool upper)
    {
      return SOLNOTECCopy.ToHex(MD5.HashData(bytes), upper, string.Empty);
    }
  }
}
