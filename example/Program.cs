/*
 * Does the host's part: starts the driver for <address> <user> <password>, prints every shadow
 * and the template buttons, then reads typed commands that call the shadows' own setters and
 * prints what the driver reports as changed. An AIN may be typed without its spaces.
 */
namespace Example
{
  using System;
  using System.Globalization;
  using System.Linq;

  using SOLNOTEC.BaseClass;
  using SOLNOTEC.Devices;

  /// <summary>
  /// Has no state of its own: each command line is handled against the one driver made in Main, and
  /// every change the driver reports is printed as it comes.
  /// </summary>
  public static class Program
  {
    /// <summary>
    /// Kept as one string so that the same text is printed at start and when a command lacks its
    /// AIN.
    /// </summary>
    private const string cHelp = "commands: list | on <ain> | off <ain> | level <ain> <0-100> | temp <ain> <kelvin> | hs <ain> <hue 0-359> <sat 0-100> | " +
      "rgb <ain> <r> <g> <b> | setpoint <ain> <celsius> | smart <ain> Normal|Boost|Holiday | press <button> | quit";

    public static void Main(string[] args)
    {
      if (args.Length < 3)
      {
        Console.WriteLine("usage: Example <address[:port]> <user> <password>");
        return;
      }
      // Start runs the first poll synchronously, so the shadows and template labels exist before
      // list prints them.
      SOLNOTECFritz fritz = new SOLNOTECFritz(args[0], args[1], args[2]);
      fritz.Start();
      list(fritz);
      // Assigned after list because the first poll already reported every new shadow while
      // onChanged was still null; list shows them instead.
      fritz.onChanged = device => Console.WriteLine("changed: " + device);
      Console.WriteLine(cHelp);
      string line;
      // Ends on end of input as well as on quit; Dispose then stops the polling timer.
      while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
      {
        try
        {
          run(fritz, line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
        }
        catch (FormatException)
        {
          // Only a bad number reaches here; number throws FormatException for text such as "abc".
          Console.WriteLine("not a number: " + line);
        }
      }
      fritz.Dispose();
    }

    private static void list(SOLNOTECFritz fritz)
    {
      Console.WriteLine(fritz.isOnline ? "online" : "offline");
      foreach (IFritzDevice device in fritz.Devices) Console.WriteLine(device);
      Console.WriteLine("template buttons (current: " + fritz.TemplateList.Current + ")");
      for (int i = 0; i < fritz.TemplateList.List.Labels.Count; i++) Console.WriteLine("  " + i + " " + fritz.TemplateList.List.Labels[i]);
    }

    private static double number(string text)
    {
      // Invariant culture so "21.5" parses the same on every machine; a comma decimal is rejected.
      return double.Parse(text, CultureInfo.InvariantCulture);
    }

    private static void run(SOLNOTECFritz fritz, string[] words)
    {
      if (words.Length == 0) return;
      if (words[0] == "list")
      {
        list(fritz);
        return;
      }
      if (words[0] == "press" && words.Length == 2)
      {
        // The double is truncated, so "press 2.7" presses button 2; an index outside the labels
        // gives false.
        if (!fritz.TemplateList.List.press((int)number(words[1]))) Console.WriteLine("no template button " + words[1]);
        return;
      }
      // The actuator, not its readings shadow, takes the commands.
      IFritzDevice device = words.Length < 2 ? null : fritz.Devices.FirstOrDefault(d => d.Ain.Replace(" ", string.Empty) == words[1].Replace(" ", string.Empty) && d.Device.ID == d.Ain);
      // A null device covers both a missing AIN word and an AIN with no actuator shadow.
      if (device == null)
      {
        Console.WriteLine(words.Length < 2 ? cHelp : "unknown AIN: " + words[1]);
        return;
      }
      SOLNOTECRelayDevice relay = device.Device as SOLNOTECRelayDevice;
      SOLNOTECLightDevice light = device.Device as SOLNOTECLightDevice;
      CPLLCHVACDevice hvac = device.Device as CPLLCHVACDevice;
      // The key joins the command with its count of arguments after the AIN, e.g. "hs 11630 120
      // 50" has four words and gives "hs2"; a wrong count or a guard that fails ends at the
      // message below.
      switch (words[0] + (words.Length - 2))
      {
        case "on0":
        case "off0":
          bool on = words[0] == "on";
          if (device.Device.isReadOnly) Console.WriteLine(device.Device.Name + " is read-only");
          // For a relay, on closes it and off opens it.
          if (relay != null) { if (on) relay.setClose(); else relay.setOpen(); }
          else if (light != null) { if (on) light.setOn(); else light.setOff(); }
          else if (hvac != null) hvac.sendModeCommand(on ? SOLNOTECFritzLibrary.cCommandOn : SOLNOTECFritzLibrary.cCommandOff);
          return;
        case "level1" when light != null:
          // Percent to the light's fraction, e.g. 50 gives 0.5.
          light.I = number(words[2]) / 100;
          light.setI();
          return;
        case "temp1" when light != null:
          light.T = (int)number(words[2]);
          light.setT();
          return;
        case "hs2" when light != null:
          // Hue in degrees and saturation in percent become fractions, e.g. 120 and 50 give 0.333
          // and 0.5; only setH is then called.
          light.H = number(words[2]) / 360;
          light.S = number(words[3]) / 100;
          light.setH();
          return;
        case "rgb3" when light != null:
          light.R = (int)number(words[2]);
          light.G = (int)number(words[3]);
          light.B = (int)number(words[4]);
          light.setRGB();
          return;
        case "setpoint1" when hvac != null:
          hvac.setHeatTemp(number(words[2]));
          return;
        case "smart1" when hvac != null:
          // The smart mode must be a key of the shadow's smartModes, and the match is
          // case-sensitive.
          if (!hvac.smartModes.ContainsKey(words[2])) Console.WriteLine("unknown smart mode: " + words[2]);
          else hvac.sendSmartCommand(words[2]);
          return;
      }
      Console.WriteLine("unknown command for " + device.Device.Name + ": " + string.Join(" ", words));
    }
  }
}
