/*
 * Stand-in for a FRITZ!Box gateway (a device, not rebuilt): it speaks login_sid.lua?version=2
 * and the AHA commands of webservices/homeautoswitch.lua on 127.0.0.1, checks each login answer
 * against its own user and password, and keeps the device list, templates and colour defaults
 * from its data files in memory, changing them on each command.
 */
namespace FritzBox
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Security.Cryptography;
  using System.Text;
  using System.Threading.Tasks;
  using System.Xml;

  public class FritzBoxGateway
  {
    private const string cNoSid = "0000000000000000";
    private readonly int port;
    private readonly string user;
    private readonly string password;
    private readonly bool md5;
    private readonly object sync = new object();
    /// <summary>
    /// SIDs stay valid here until expireSessions clears them or the process ends, whereas a
    /// FRITZ!Box drops a session after a period without use, so a session running out on its own
    /// appears only through expireSessions.
    /// </summary>
    private readonly HashSet<string> sids = new HashSet<string>();
    private HttpListener listener;
    private string challenge = string.Empty;
    private int failures;
    private DateTime blockedUntil = DateTime.MinValue;

    public FritzBoxGateway(int port, string user, string password, bool md5 = false)
    {
      this.port = port;
      this.user = user;
      this.password = password;
      this.md5 = md5;
      string folder = Path.Combine(AppContext.BaseDirectory, "data");
      Devices = load(Path.Combine(folder, "devices.xml"));
      Templates = load(Path.Combine(folder, "templates.xml"));
      Colors = load(Path.Combine(folder, "colordefaults.xml"));
    }

    public XmlDocument Devices { get; private set; }

    public XmlDocument Templates { get; private set; }

    public XmlDocument Colors { get; private set; }

    /// <summary>Names of the templates applied, in order</summary>
    public List<string> Applied { get; } = new List<string>();

    /// <summary>AINs (spaces left out) kept off the device list</summary>
    public HashSet<string> Hidden { get; } = new HashSet<string>();

    /// <summary>Forgets every SID, as a gateway does when sessions expire</summary>
    public void expireSessions()
    {
      lock (sync) sids.Clear();
    }

    public void Start()
    {
      listener = new HttpListener();
      listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      listener.Start();
      HttpListener current = listener;
      Task.Run(async () =>
      {
        while (current.IsListening)
        {
          HttpListenerContext context;
          try { context = await current.GetContextAsync(); }
          catch (Exception) { return; }
          handle(context);
        }
      });
    }

    public void Stop()
    {
      listener?.Close();
    }

    private static XmlDocument load(string path)
    {
      XmlDocument document = new XmlDocument() { XmlResolver = null };
      document.Load(path);
      return document;
    }

    private void handle(HttpListenerContext context)
    {
      int status = 200;
      string body;
      lock (sync)
      {
        try
        {
          string path = context.Request.Url.AbsolutePath;
          if (path == "/login_sid.lua") body = login(context.Request.QueryString["username"], context.Request.QueryString["response"]);
          else if (path != "/webservices/homeautoswitch.lua") { status = 404; body = "not found"; }
          else if (!sids.Contains(context.Request.QueryString["sid"] ?? string.Empty)) { status = 403; body = "forbidden"; }
          else body = command(context.Request.QueryString);
        }
        catch (ArgumentException e)
        {
          status = 400;
          body = e.Message;
        }
      }
      Console.WriteLine("{0} {1}", status, context.Request.Url.PathAndQuery);
      byte[] bytes = Encoding.UTF8.GetBytes(body);
      context.Response.StatusCode = status;
      context.Response.ContentType = "text/xml; charset=utf-8";
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.Close();
    }

    private string login(string name, string response)
    {
      int block = Math.Max(0, (int)Math.Ceiling((blockedUntil - DateTime.UtcNow).TotalSeconds));
      if (response == null || block > 0)
      {
        challenge = md5 ? RandomNumberGenerator.GetHexString(8, true)
          : "2$10000$" + RandomNumberGenerator.GetHexString(32, true) + "$2000$" + RandomNumberGenerator.GetHexString(32, true);
        return session(cNoSid, block, string.Empty);
      }
      if (name != user || response != expected())
      {
        failures++;
        blockedUntil = DateTime.UtcNow.AddSeconds(failures);
        return session(cNoSid, failures, string.Empty);
      }
      failures = 0;
      string sid = RandomNumberGenerator.GetHexString(16, true);
      sids.Add(sid);
      // Every successful login gets Dial and HomeAuto at level 2 whatever the user, whereas a
      // FRITZ!Box lists only the rights that user holds, so a login without the smart-home right
      // cannot be produced with this stub.
      return session(sid, 0, "<Name>Dial</Name><Access>2</Access><Name>HomeAuto</Name><Access>2</Access>");
    }

    /// <summary>The answer to the current challenge with this gateway's password</summary>
    private string expected()
    {
      if (md5)
      {
        // The stub hashes the UTF-16 text as it stands, whereas a FRITZ!Box first replaces each
        // character above code point 255 with a dot, so the two answers differ only for such
        // passwords.
        byte[] hash = MD5.HashData(Encoding.Unicode.GetBytes(challenge + "-" + password));
        return challenge + "-" + Convert.ToHexStringLower(hash);
      }
      string[] fields = challenge.Split('$');
      byte[] first = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), Convert.FromHexString(fields[2]), int.Parse(fields[1]), HashAlgorithmName.SHA256, 32);
      byte[] second = Rfc2898DeriveBytes.Pbkdf2(first, Convert.FromHexString(fields[4]), int.Parse(fields[3]), HashAlgorithmName.SHA256, 32);
      return fields[4] + "$" + Convert.ToHexStringLower(second);
    }

    private string session(string sid, int block, string rights)
    {
      return "<?xml version=\"1.0\" encoding=\"utf-8\"?><SessionInfo><SID>" + sid + "</SID><Challenge>" + challenge +
        "</Challenge><BlockTime>" + block + "</BlockTime><Rights>" + rights + "</Rights></SessionInfo>";
    }

    private static string key(string ain)
    {
      return (ain ?? string.Empty).Replace(" ", string.Empty);
    }

    private string command(System.Collections.Specialized.NameValueCollection query)
    {
      string cmd = query["switchcmd"];
      string ain = key(query["ain"]);
      switch (cmd)
      {
        case "getdevicelistinfos":
          XmlDocument list = (XmlDocument)Devices.CloneNode(true);
          foreach (XmlElement hidden in list.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => Hidden.Contains(key(e.GetAttribute("identifier")))).ToList())
          {
            list.DocumentElement.RemoveChild(hidden);
          }
          return list.OuterXml;
        case "gettemplatelistinfos":
          return Templates.OuterXml;
        case "getcolordefaults":
          return Colors.OuterXml;
        case "applytemplate":
          XmlElement template = Templates.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => key(e.GetAttribute("identifier")) == ain);
          if (template == null) throw new ArgumentException("unknown template");
          Applied.Add(template["name"].InnerText);
          Console.WriteLine("template applied: " + template["name"].InnerText);
          return template.GetAttribute("id");
      }
      XmlElement device = Devices.DocumentElement.ChildNodes.OfType<XmlElement>()
        .FirstOrDefault(e => key(e.GetAttribute("identifier")) == ain && !Hidden.Contains(ain));
      if (device == null) throw new ArgumentException("unknown ain");
      switch (cmd)
      {
        case "setswitchon":
        case "setswitchoff":
          string on = cmd == "setswitchon" ? "1" : "0";
          set(device, "switch/state", on);
          set(device, "simpleonoff/state", on, false);
          return on;
        case "setsimpleonoff":
          string onoff = number(query, "onoff", 0, 1).ToString(CultureInfo.InvariantCulture);
          set(device, "simpleonoff/state", onoff);
          set(device, "switch/state", onoff, false);
          return onoff;
        case "setlevelpercentage":
          int level = number(query, "level", 0, 100);
          set(device, "levelcontrol/levelpercentage", level.ToString(CultureInfo.InvariantCulture));
          set(device, "levelcontrol/level", ((int)Math.Round(level * 2.55)).ToString(CultureInfo.InvariantCulture));
          return "1";
        case "setcolor":
        case "setunmappedcolor":
          int hue = number(query, "hue", 0, 359);
          int saturation = number(query, "saturation", 0, 255);
          if (cmd == "setcolor" && Colors.SelectSingleNode("//color[@hue='" + hue + "' and @sat='" + saturation + "']") == null) throw new ArgumentException("no default colour");
          return colour(device, "1", "hue", hue, "saturation", saturation);
        case "setcolortemperature":
          int kelvin = number(query, "temperature", 2700, 6500);
          if (Colors.SelectSingleNode("//temp[@value='" + kelvin + "']") == null) throw new ArgumentException("no default temperature");
          return colour(device, "4", "temperature", kelvin, null, 0);
        case "sethkrtsoll":
          int tsoll = number(query, "param", 16, 254);
          if (tsoll > 56 && tsoll < 253) throw new ArgumentException("bad set point");
          set(device, "hkr/tsoll", tsoll.ToString(CultureInfo.InvariantCulture));
          return tsoll.ToString(CultureInfo.InvariantCulture);
        case "sethkrboost":
        case "sethkrwindowopen":
          long end = number(query, "endtimestamp", 0, int.MaxValue);
          string flag = cmd == "sethkrboost" ? "hkr/boostactive" : "hkr/windowopenactiv";
          set(device, flag, end > 0 ? "1" : "0");
          set(device, flag + "endtime", end.ToString(CultureInfo.InvariantCulture), false);
          return end.ToString(CultureInfo.InvariantCulture);
      }
      throw new ArgumentException("unknown command");
    }

    private static string colour(XmlElement device, string mode, string first, int firstValue, string second, int secondValue)
    {
      if (!(device.SelectSingleNode("colorcontrol") is XmlElement control)) throw new ArgumentException("no colour");
      control.SetAttribute("current_mode", mode);
      set(device, "colorcontrol/" + first, firstValue.ToString(CultureInfo.InvariantCulture));
      if (second != null) set(device, "colorcontrol/" + second, secondValue.ToString(CultureInfo.InvariantCulture));
      return "1";
    }

    private static int number(System.Collections.Specialized.NameValueCollection query, string name, int min, int max)
    {
      if (!int.TryParse(query[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) || value < min || value > max)
      {
        throw new ArgumentException("bad " + name);
      }
      return value;
    }

    /// <summary>Sets the node's text; a required node that the device lacks is a bad command</summary>
    private static void set(XmlElement device, string path, string value, bool required = true)
    {
      XmlNode node = device.SelectSingleNode(path);
      if (node == null && required) throw new ArgumentException("not supported: " + path);
      if (node != null) node.InnerText = value;
    }
  }
}
