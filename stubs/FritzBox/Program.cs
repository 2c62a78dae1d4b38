/*
 * Starts the gateway stand-in: FritzBox <port> [user] [password] [--md5]. Typed lines
 * "hide <ain>" and "show <ain>" take a device off the list and back; "quit" stops.
 */
namespace FritzBox
{
  using System;
  using System.Linq;

  public static class Program
  {
    public static void Main(string[] args)
    {
      string[] plain = args.Where(a => a != "--md5").ToArray();
      int port = plain.Length > 0 ? int.Parse(plain[0]) : 8080;
      FritzBoxGateway gateway = new FritzBoxGateway(port, plain.Length > 1 ? plain[1] : "admin", plain.Length > 2 ? plain[2] : "secret", args.Contains("--md5"));
      gateway.Start();
      Console.WriteLine("FRITZ!Box stand-in on 127.0.0.1:" + port);
      string line;
      while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
      {
        string[] words = line.Trim().Split(' ', 2);
        string ain = words.Length > 1 ? words[1].Replace(" ", string.Empty) : string.Empty;
        if (words[0] == "hide") gateway.Hidden.Add(ain);
        else if (words[0] == "show") gateway.Hidden.Remove(ain);
        else Console.WriteLine("commands: hide <ain>, show <ain>, quit");
      }
      // Without a console (started in the background) it serves until killed.
      if (line == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
      gateway.Stop();
    }
  }
}
