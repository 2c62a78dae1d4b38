/*
 * Finds a version by running a control-system console command, then caches the parsed result for
 * the whole process. version and atLeast both call detect under one lock, so only one query runs
 * at a time and later callers reuse the cached text.
 */
using System;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;

namespace SOLNOTEC.License
{
  public static class SOLNOTECHomeVersion
  {
    public static Action<string> onConsole;
    public static Action<string, Exception> onException;

    private static readonly object sync = new object();

    private static string versionText = string.Empty;

    private static int majorVersion;

    private static int minorVersion;

    private static int attempts;

    private static int lastAttempt;

    public static string version()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CHomeVersion_Version());
      lock (sync)
      {
        detect();
        return versionText;
      }
    }

    public static bool atLeast(int major, int minor, bool unknown = false)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.CHomeVersion_AtLeast(), major, minor));
      lock (sync)
      {
        detect();
        // Until detection succeeds, the caller's unknown value is returned.
        if (versionText == string.Empty) return unknown;
        // Compares major first, then minor. With 2.3 detected, atLeast(2, 1) and atLeast(1, 9) are
        // true and atLeast(3, 0) is false.
        return majorVersion > major || (majorVersion == major && minorVersion >= minor);
      }
    }

    private static void detect()
    {
      if (versionText != string.Empty) return;
      // Once a version is found, no further queries run. The first three attempts happen on every
      // call. After that, a new attempt is made at most once per 60000 ms of
      // Environment.TickCount.
      if (attempts >= 3 && (Environment.TickCount - lastAttempt) < 60000) return;
      attempts++;
      lastAttempt = Environment.TickCount;
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.CHomeVersion_Attempt(), attempts));
      try
      {
        var response = string.Empty;
        var ok = CrestronConsole.SendControlSystemCommand(SOLNOTECConstants.cHomeVersionCommand, ref response);
        var match = parse(response);
        onConsole?.Invoke(string.Format(SOLNOTECLanguage.CHomeVersion_Result(), ok, match.Success));
        // Values are stored only on a successful match, so a failed parse leaves versionText empty
        // and detect will try again.
        if (!match.Success) return;
        // Group 1 is kept as the text, and groups 2 and 3 are parsed as major and minor. An
        // int.Parse failure is caught below, and versionText stays empty.
        majorVersion = int.Parse(match.Groups[2].Value);
        minorVersion = int.Parse(match.Groups[3].Value);
        versionText = match.Groups[1].Value;
      }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CHomeVersion_Subject(), exception); }
    }

    private static Match parse(string response)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CHomeVersion_Parse());
      var match = Match.Empty;
      foreach (var pattern in SOLNOTECServerLibrary.cHomeVersion)
      {
        // Each known prefix is escaped and followed by the shared number pattern. The first prefix
        // that matches wins, and Match.Empty is returned if none match; a null response is
        // searched as empty.
        match = Regex.Match(response ?? string.Empty, Regex.Escape(pattern) + SOLNOTECServerLibrary.cHomeVersionNumber);
        if (match.Success) break;
      }
      return match;
    }
  }
}
