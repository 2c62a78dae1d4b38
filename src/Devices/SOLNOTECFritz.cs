/*
 * The driver the host creates for one FRITZ!Box. It logs in through login_sid.lua, polls the
 * device list, keeps one shadow per AIN (and a readings shadow for an actuator that measures),
 * reads the templates and colour defaults, and sends the shadows' commands with its SID. A 403
 * logs in again once; while a block time runs no login is tried.
 */
namespace SOLNOTEC.Devices
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Threading.Tasks;
  using System.Xml;

  using Crestron.SimplSharp;

  using SOLNOTEC.License;
  using SOLNOTEC.SDK;
  using SOLNOTEC.SDK.Device;
  using SOLNOTEC.Support;

  /// <summary>Driver of one FRITZ!Box's smart-home devices</summary>
  public class SOLNOTECFritz : ICPLLCOwner, IDisposable
  {
    public const string cModule = "SOLNOTEC.Fritz";
    /// <summary>
    /// Seconds between timer polls; a command asks for one more poll cQuickPollMilliseconds after
    /// it is sent.
    /// </summary>
    public const int cPollSeconds = 10;
    public const int cQuickPollMilliseconds = 500;
    public const string cSwitchPath = "webservices/homeautoswitch.lua";
    public const string cDeviceList = "getdevicelistinfos";
    public const string cTemplateList = "gettemplatelistinfos";
    public const string cColorDefaults = "getcolordefaults";
    public const string cApplyTemplate = "applytemplate";
    public const string cDevice = "device";
    public const string cDefaultTemperature = "temperaturedefaults/temp";
    public const string cDefaultColor = "hsdefaults/hs/color";

    /// <summary>Tells the host that a shadow changed</summary>
    public Action<IFritzDevice> onChanged;

    private readonly string user;
    private readonly string password;
    /// <summary>
    /// A five-second timeout, so a gateway that does not answer makes a request fail instead of
    /// holding the lock for long.
    /// </summary>
    private readonly HttpClient http = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Guards devices, records, temperatures, colors and the session; each HTTP exchange runs under
    /// it, so the box sees one request at a time.
    /// </summary>
    private readonly object sync = new object();
    /// <summary>
    /// Keyed by each shadow's Device.ID; a readings shadow is found under its AIN plus
    /// FritzMeasure.cSuffix.
    /// </summary>
    private readonly Dictionary<string, IFritzDevice> devices = new Dictionary<string, IFritzDevice>();
    /// <summary>
    /// Replaced as a whole on every poll that reads a device list, so parentOf sees only the latest
    /// records.
    /// </summary>
    private Dictionary<string, FritzState> records = new Dictionary<string, FritzState>();
    private readonly List<int> temperatures = new List<int>();
    private readonly List<int[]> colors = new List<int[]>();
    private FritzSession session = new FritzSession();
    /// <summary>
    /// While UtcNow is before this, login returns false at once without contacting the box.
    /// </summary>
    private DateTime blockedUntil = DateTime.MinValue;
    private SOLNOTECPolling polling;
    private SOLNOTECDebugSwitch debug;
    private bool disposed;

    public SOLNOTECFritz(string address, string user, string password)
    {
      Address = address;
      this.user = user;
      this.password = password;
    }

    /// <summary>Host or host:port of the gateway</summary>
    public string Address { get; private set; }

    /// <summary>True while the last exchange with the gateway succeeded</summary>
    public bool isOnline { get; private set; }

    public FritzTemplates Templates { get; private set; }

    /// <summary>The templates as an interlocked button list</summary>
    public CPLLCSDKDeviceListInterlock TemplateList { get; private set; }

    /// <summary>Every shadow, readings shadows included</summary>
    public List<IFritzDevice> Devices
    {
      // A copy, so callers can enumerate it while a poll changes the dictionary.
      get { lock (sync) return devices.Values.ToList(); }
    }

    public void Start()
    {
      // Made first because log writes through it and the later steps log.
      debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECFritz).Assembly, cModule, false);
      debug.onException = exception;
      debug.Start();
      Templates = new FritzTemplates(this);
      Templates.onConsole = log;
      TemplateList = new CPLLCSDKDeviceListInterlock(this, Templates, CPLLCDDVC01ItemKeys.cTemplates);
      TemplateList.onConsole = log;
      // The first poll runs on the calling thread, before the timer repeats it every cPollSeconds.
      poll();
      polling = new SOLNOTECPolling() { lowPriority = true, onException = exception, onTimedout = poll };
      polling.Start(cPollSeconds);
    }

    public void Dispose()
    {
      // Set before the timer stops so a poll still queued by command returns at once.
      disposed = true;
      polling?.Dispose();
      debug?.Dispose();
    }

    /// <summary>The record whose id the state names as its parent device, else null</summary>
    public FritzState parentOf(FritzState state)
    {
      string id = state.get(FritzState.cParent);
      // Null when the record names no parent or the parent was not in the last device list.
      lock (sync) return id != null && records.TryGetValue(id, out FritzState parent) ? parent : null;
    }

    /// <summary>Sends the command for the device's AIN, then reads it back soon</summary>
    public void command(IFritzDevice device, string cmd)
    {
      log(string.Format(SOLNOTECLanguage.ByFritz_Command(), device.Ain, cmd));
      lock (sync) request(cmd, device.Ain);
      // Cleared by refresh when the quick poll below reads the device again.
      device.pendingRead = true;
      Task.Delay(cQuickPollMilliseconds).ContinueWith(task => poll());
    }

    public void changed(IFritzDevice device)
    {
      log(device.ToString());
      onChanged?.Invoke(device);
    }

    /// <summary>Applies the template of that identifier</summary>
    public void applyTemplate(string key)
    {
      log(string.Format(SOLNOTECLanguage.ByFritz_Command(), key, cApplyTemplate));
      lock (sync) request(cApplyTemplate, key);
    }

    /// <summary>The nearest default colour temperature, the input itself without defaults</summary>
    public int nearestTemperature(int kelvin)
    {
      // Closest by absolute difference; on a tie the first default in the list wins, e.g. 2700 and
      // 3300 for 3000 give 2700.
      lock (sync) return temperatures.Count == 0 ? kelvin : temperatures.OrderBy(t => Math.Abs(t - kelvin)).First();
    }

    /// <summary>The nearest default hue (0..359) and saturation (0..255), the input itself without defaults</summary>
    public int[] nearestColor(int hue, int saturation)
    {
      lock (sync)
      {
        if (colors.Count == 0) return new[] { hue, saturation };
        // The copy keeps callers from changing a stored default.
        return colors.OrderBy(c => distance(c, hue, saturation)).First().ToArray();
      }
    }

    private static double distance(int[] color, int hue, int saturation)
    {
      // Hue wraps around the circle: 350 against 10 gives 340, then the shorter way 20, so 20/180
      // = 0.111; saturation 200 against 100 gives 100/255 = 0.392, and the distance is 0.012 +
      // 0.154 = 0.166.
      double h = Math.Abs(color[0] - hue) % 360;
      h = Math.Min(h, 360 - h) / 180d;
      double s = (color[1] - saturation) / 255d;
      return h * h + s * s;
    }

    /// <summary>Reads the device list, templates and colour defaults now; the timer calls it every cPollSeconds</summary>
    public void poll()
    {
      if (disposed) return;
      lock (sync)
      {
        log(SOLNOTECLanguage.ByFritz_Poll());
        XmlElement list = document(request(cDeviceList, null));
        if (list == null)
        {
          isOnline = false;
          // With no list the stored records are applied again, so each shadow runs update with its
          // last data and the host hears of any change.
          foreach (IFritzDevice device in devices.Values) refresh(device, device.State);
          Templates.update();
          return;
        }
        // Groups are read like devices, so a group gets its own shadow by its AIN.
        List<FritzState> states = list.ChildNodes.OfType<XmlElement>().Where(e => e.Name == cDevice || e.Name == FritzState.cGroup)
          .Select(e => new FritzState(e)).ToList();
        records = new Dictionary<string, FritzState>();
        foreach (FritzState state in states) records[state.Id] = state;
        foreach (FritzState state in states)
        {
          // A new AIN is one with neither its own shadow nor a readings shadow; create makes them
          // and they are not refreshed in the same poll.
          if (!devices.TryGetValue(state.Ain, out IFritzDevice device) && !devices.ContainsKey(state.Ain + FritzMeasure.cSuffix))
          {
            create(state);
            continue;
          }
          // An AIN may have only a readings shadow, so device can be null here.
          if (device != null) refresh(device, state);
          if (devices.TryGetValue(state.Ain + FritzMeasure.cSuffix, out IFritzDevice readings)) refresh(readings, state);
        }
        HashSet<string> seen = new HashSet<string>(states.Select(s => s.Ain));
        // Only shadows still marked available are reported, so a missing device causes one change,
        // not one on every poll.
        foreach (IFritzDevice device in devices.Values.Where(d => !seen.Contains(d.Ain) && d.Device.isAvailable))
        {
          device.Device.isAvailable = false;
          changed(device);
        }
        // The names go to the button list only when take returns true.
        if (Templates.take(document(request(cTemplateList, null)))) TemplateList.setNames(Templates.Names());
        Templates.update();
        // Fetched until one default is found; while the box returns none, each poll asks again.
        if (temperatures.Count == 0 && colors.Count == 0) defaults(document(request(cColorDefaults, null)));
      }
    }

    /// <summary>Updates the shadow from the record and tells the host when it shows something new</summary>
    private void refresh(IFritzDevice device, FritzState state)
    {
      string before = device.ToString();
      device.State = state;
      device.update();
      device.pendingRead = false;
      // The host is told only when the shadow's text changes, e.g. a changed level, not when the
      // same values come back.
      if (device.ToString() != before) changed(device);
    }

    /// <summary>Makes the shadows of a new AIN by its function bits</summary>
    private void create(FritzState state)
    {
      IFritzDevice device;
      // Checked in this order, so a record with both function bits 6 and 2 becomes a thermostat; a
      // record with none of the tested bits and no measurement gets no shadow.
      if (state.has(6)) device = new FritzThermostat(this, state);
      else if (state.has(2)) device = new FritzLight(this, state);
      else if (state.has(9) || state.has(15)) device = new FritzSwitch(this, state);
      else if (state.has(4) && FritzMeasure.kindOf(state) == FritzMeasureKind.none) device = new FritzSensor(this, state);
      else if (state.has(4) || FritzMeasure.measures(state)) device = new FritzMeasure(this, state);
      else return;
      add(device);
      // An actuator that also measures gets a second, readings shadow made from the same record
      // and linked to it.
      if (!(device is FritzMeasure) && !(device is FritzSensor) && FritzMeasure.measures(state)) add(new FritzMeasure(this, state, device));
    }

    private void add(IFritzDevice device)
    {
      device.Device.onConsole = log;
      device.Device.onException = exception;
      // A shadow with the same ID replaces the one stored before.
      devices[device.Device.ID] = device;
      changed(device);
    }

    private void defaults(XmlElement list)
    {
      if (list == null) return;
      foreach (XmlElement temp in list.SelectNodes(cDefaultTemperature))
      {
        if (int.TryParse(temp.GetAttribute("value"), out int kelvin)) temperatures.Add(kelvin);
      }
      foreach (XmlElement color in list.SelectNodes(cDefaultColor))
      {
        if (int.TryParse(color.GetAttribute("hue"), out int hue) && int.TryParse(color.GetAttribute("sat"), out int sat)) colors.Add(new[] { hue, sat });
      }
    }

    private string url(string path)
    {
      return "http://" + Address + "/" + path;
    }

    private static XmlElement document(string xml)
    {
      if (string.IsNullOrEmpty(xml)) return null;
      // With no resolver, external entities and DTDs named in the reply are not fetched.
      XmlDocument document = new XmlDocument() { XmlResolver = null };
      document.LoadXml(xml);
      return document.DocumentElement;
    }

    /// <summary>Sends the command with the SID; a 403 logs in again once. Null on any failure</summary>
    private string request(string cmd, string ain)
    {
      for (int attempt = 0; attempt < 2; attempt++)
      {
        // A missing or dropped session logs in first; a failed or blocked login ends the request
        // with null.
        if (!session.isValid && !login()) return null;
        string path = cSwitchPath + "?switchcmd=" + cmd + "&sid=" + session.Sid + (ain == null ? string.Empty : "&ain=" + Uri.EscapeDataString(ain));
        try
        {
          using (HttpResponseMessage response = http.GetAsync(url(path)).GetAwaiter().GetResult())
          {
            // Any HTTP answer, even an error status, shows the box is reachable.
            isOnline = true;
            if (response.StatusCode == HttpStatusCode.Forbidden)
            {
              // A 403 drops the SID and the loop logs in again; a second 403 leaves the loop and
              // gives null.
              session = new FritzSession();
              continue;
            }
            string body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            if (response.IsSuccessStatusCode) return body;
            say(string.Format(SOLNOTECLanguage.ByFritz_Command(), (int)response.StatusCode, cmd));
            return null;
          }
        }
        catch (Exception e)
        {
          isOnline = false;
          exception(SOLNOTECLanguage.ByFritz_Offline() + Address, e);
          return null;
        }
      }
      return null;
    }

    /// <summary>Answers the challenge; needs the smart-home right, honours the block time</summary>
    private bool login()
    {
      if (DateTime.UtcNow < blockedUntil)
      {
        // The message gives the remaining seconds rounded up, e.g. 4.2 seconds left shows 5.
        say(string.Format(SOLNOTECLanguage.ByFritz_LoginBlocked(), Math.Ceiling((blockedUntil - DateTime.UtcNow).TotalSeconds)));
        return false;
      }
      log(SOLNOTECLanguage.ByFritz_Login() + user);
      try
      {
        FritzSession info = FritzSession.parse(http.GetStringAsync(url(FritzSession.cLogin)).GetAwaiter().GetResult());
        // A block time in the challenge reply stops the login before any answer is sent.
        if (info == null || block(info.BlockTime)) return false;
        string answer = FritzSession.response(info.Challenge, password);
        FritzSession result = FritzSession.parse(http.GetStringAsync(url(FritzSession.cLogin + "&username=" +
          Uri.EscapeDataString(user ?? string.Empty) + "&response=" + Uri.EscapeDataString(answer))).GetAwaiter().GetResult());
        isOnline = true;
        if (result == null) return false;
        if (!result.isValid)
        {
          say(SOLNOTECLanguage.ByFritz_LoginRefused());
          // A refused login can carry a block time, which then holds off the next attempts.
          block(result.BlockTime);
          return false;
        }
        // A valid login without the smart-home right is not stored, so the next request tries
        // again.
        if (!result.HasHomeAuto)
        {
          say(SOLNOTECLanguage.ByFritz_NoHomeAuto());
          return false;
        }
        session = result;
        return true;
      }
      catch (Exception e)
      {
        isOnline = false;
        exception(SOLNOTECLanguage.ByFritz_Offline() + Address, e);
        return false;
      }
    }

    private bool block(int seconds)
    {
      // Zero or less sets no block, so login goes on; e.g. 8 blocks logins for the next 8 seconds.
      if (seconds <= 0) return false;
      blockedUntil = DateTime.UtcNow.AddSeconds(seconds);
      say(string.Format(SOLNOTECLanguage.ByFritz_LoginBlocked(), seconds));
      return true;
    }

    private void log(string text)
    {
      // Debug text appears only while the debug switch is on, unlike say, which always prints.
      if (debug != null && debug.isOn) debug.Log(text);
    }

    private void say(string text)
    {
      CrestronConsole.PrintLine(cModule + SOLNOTECConstants.cSPC + text);
    }

    private void exception(string text, Exception e)
    {
      // Only the exception's message is printed, not its stack trace.
      say(text + SOLNOTECConstants.cSPC + e.Message);
    }
  }
}
