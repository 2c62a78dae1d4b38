/*
 * Derives a machine-bound key string from a driver name and the processor's MAC address. MAC reads
 * adapter 0, and getKey hashes both inputs and formats the hex result into dash-separated groups.
 * Any failure gives an empty string.
 */
using System;
using System.Text;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
  public static class SOLNOTECLicenseKey
  {
    public static Action<string> onConsole;
    public static Action<string, Exception> onException;

    public static string MAC()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseKey_MAC());
      try
      {
        var raw = CrestronEthernetHelper.GetEthernetParameter(CrestronEthernetHelper.ETHERNET_PARAMETER_TO_GET.GET_MAC_ADDRESS, 0) ?? string.Empty;
        var mac = raw.Trim().ToUpperInvariant();
        if (mac == string.Empty) onConsole?.Invoke(SOLNOTECLanguage.CLicenseKey_MACEmpty());
        return mac;
      }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseKey_MAC(), exception); return string.Empty; }
    }

    public static string getKey(string dll, string mac)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseKey_GetKey() + dll);
      try { return format(hash(dll, mac)); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseKey_GetKey(), exception); }
      return string.Empty;
    }

    private static string hash(string dll, string mac)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseKey_Hash() + dll);
      // Both parts are upper-cased, so inputs that differ only in case give the same key. The text
      // is encoded as UTF-16 little-endian, two bytes per character, before hashing.
      var source = dll.ToUpperInvariant() + SOLNOTECConstants.cKeySaltSeparatorText + mac.ToUpperInvariant();
      var encoder = Encoding.Unicode.GetEncoder();
      var bytes = new byte[source.Length * 2];
      encoder.GetBytes(source.ToCharArray(), 0, source.Length, bytes, 0, true);
      return CPLLCMD5.computeHex(bytes, true);
    }

    private static string format(string hex)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseKey_Format());
      var result = new StringBuilder();
      // Takes the first 28 hex characters as seven groups of four with dashes between them, 34
      // characters in all; the break skips the dash after the last group. Shorter input throws,
      // and getKey then returns an empty string.
      for (var i = 0; i < 28; i += 4)
      {
        int j = 0;
        for (j = i; j < 4 + i; j++) result.Append(hex[j]);
        if (j == 28) break;
        result.Append('-');
      }
      return result.ToString();
    }
  }
}
