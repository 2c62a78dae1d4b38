/*
 * Stand-in for the host processor's runtime (not the real host): only the members the driver
 * calls. The console prints to standard output, the version command is answered from the
 * CRESTRON_VERSION environment variable, and the MAC is this machine's first non-loopback NIC.
 */
namespace Crestron.SimplSharp
{
  using System;
  using System.Linq;
  using System.Net.NetworkInformation;

  public static class CrestronConsole
  {
    /// <summary>Environment variable holding the host's version line</summary>
    public const string cVersionVariable = "CRESTRON_VERSION";

    public static void PrintLine(string message)
    {
      Console.WriteLine(message);
    }

    /// <summary>Answers the version command from the setting; anything else has no answer</summary>
    public static bool SendControlSystemCommand(string command, ref string response)
    {
      string version = Environment.GetEnvironmentVariable(cVersionVariable) ?? string.Empty;
      response = command == "ver" ? version : string.Empty;
      return response != string.Empty;
    }
  }

  public static class CrestronEthernetHelper
  {
    public enum ETHERNET_PARAMETER_TO_GET { GET_MAC_ADDRESS }

    /// <summary>The MAC of the first non-loopback interface as colon-separated hex, "" without one</summary>
    public static string GetEthernetParameter(ETHERNET_PARAMETER_TO_GET parameter, short adapter)
    {
      NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
        .Skip(adapter).FirstOrDefault();
      return nic == null ? string.Empty : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
    }
  }
}
