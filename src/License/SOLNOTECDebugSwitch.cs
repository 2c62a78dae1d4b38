/*
 * Decides whether debug output is on for one driver module and starts a logger when it turns on.
 * The switch is on when it was on at construction, when alsoOn last returned true, or when either
 * file flag in the debug folder reports set; one flag is named after the module's assembly and the
 * other is ALL. Flag changes and the alsoOn poll both lead into refresh, which recomputes the
 * state under a lock and raises onChanged only on a real transition. alsoOn must be assigned
 * before Start, because the poll is only created if it is set at that point.
 */
using System;
using System.Reflection;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
  public class SOLNOTECDebugSwitch : IDisposable
  {
    public Action<bool> onChanged;
    public Action<string, Exception> onException;
    public Action<string> onConsole;
    public Func<bool> alsoOn;

    private SOLNOTECLogger logger = new SOLNOTECLogger();
    public SOLNOTECLogger Logger { get { return logger; } }
    private void setLogger(SOLNOTECLogger value) { logger = value; }

    private bool on;

    public bool isOn { get { return on; } }

    private void setOn(bool value) { on = value; }

    private Assembly driverAssembly;

    private string moduleName;

    private bool onAtStart;

    private string version = SOLNOTECConstants.cZero;

    public string driverVersion { get { return version; } }

    private void setDriverVersion(string value) { version = value; }

    private SOLNOTECFileFlag moduleFlag;

    private SOLNOTECFileFlag allFlag;

    private SOLNOTECPolling polling;

    private bool alsoState;

    private bool disposed;

    private object sync = new object();

    /// <summary>
    /// With atStart the switch is on at once and stays on, because refresh always ORs onAtStart
    /// into the result.
    /// </summary>
    public SOLNOTECDebugSwitch(Assembly assembly, string module, bool atStart)
    {
      driverAssembly = assembly;
      moduleName = module;
      onAtStart = atStart;
      setOn(atStart);
      if (isOn) startLogger();
    }

    /// <summary>
    /// disposed is set before the flags and timer are released, so callbacks already in flight
    /// return early from pollAlsoOn and refresh.
    /// </summary>
    public void Dispose()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CDebugSwitch_Dispose());
      disposed = true;
      if (polling != null) polling.Dispose();
      if (moduleFlag != null) moduleFlag.Dispose();
      if (allFlag != null) allFlag.Dispose();
      if (Logger != null) Logger.Stop();
    }

    public void Start()
    {
      var module = driverAssembly.GetName().Name;
      setDriverVersion(SOLNOTECLicenseFiles.driverVersion(driverAssembly));
      // An empty version read from the embedded resource falls back to the zero constant.
      if (driverVersion == string.Empty) setDriverVersion(SOLNOTECConstants.cZero);
      onConsole?.Invoke(SOLNOTECLanguage.CDebugSwitch_Start() + module);
      if (onAtStart) CrestronConsole.PrintLine(moduleName + SOLNOTECConstants.cSPC + driverVersion + SOLNOTECLanguage.CDebugSwitch_ToStart());
      moduleFlag = new SOLNOTECFileFlag(SOLNOTECLicensePaths.cDebug, module);
      allFlag = new SOLNOTECFileFlag(SOLNOTECLicensePaths.cDebug, SOLNOTECLicensePaths.cAll);
      foreach (var flag in new SOLNOTECFileFlag[] { moduleFlag, allFlag })
      {
        flag.onException = flagException;
        flag.onChanged = flagChanged;
        flag.Start();
      }
      if (alsoOn == null) return;
      polling = new SOLNOTECPolling();
      polling.lowPriority = false;
      polling.onException = pollingException;
      polling.onTimedout = pollAlsoOn;
      // Polls at interval 30 and also evaluates once right away, so a true result takes effect
      // without waiting for the first tick.
      polling.Start(30);
      pollAlsoOn();
    }

    private void pollAlsoOn()
    {
      if (disposed) return;
      var alsoResult = false;
      // A delegate that throws counts as false. Only a change from the last result triggers
      // refresh.
      try { alsoResult = alsoOn?.Invoke() ?? false; }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CDebugSwitch_AlsoOn(), exception); }
      if (alsoResult == alsoState) return;
      alsoState = alsoResult;
      refresh();
    }

    public void Log(string message)
    {
      Logger.Log(message);
    }

    private void refresh()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CDebugSwitch_Changed());
      if (disposed) return;
      bool now;
      lock (sync)
      {
        now = onAtStart || alsoState || (moduleFlag?.isSet ?? false) || (allFlag?.isSet ?? false);
        // An unchanged result returns without printing or notifying. Only a turn-on starts the
        // logger.
        if (now == isOn) return;
        CrestronConsole.PrintLine(moduleName + SOLNOTECConstants.cSPC + driverVersion + SOLNOTECLanguage.CDebugSwitch_IsNow() + (now ? SOLNOTECConstants.cOn : SOLNOTECConstants.cOff));
        setOn(now);
        if (now) startLogger();
      }
      // onChanged is raised outside the lock and receives the new value.
      if (onChanged == null) return;
      onChanged(now);
    }

    private void startLogger()
    {
      Logger.Start();
      // A display delegate set elsewhere is kept. Otherwise messages print to the console,
      // prefixed with the module name.
      if (Logger.displayMessage == null) Logger.displayMessage = display;
    }

    private void flagException(string message, Exception exception)
    {
      if (onException == null) return;
      onException(message, exception);
    }

    private void flagChanged(bool value)
    {
      refresh();
    }

    private void pollingException(string message, Exception exception)
    {
      onException?.Invoke(message, exception);
    }

    private void display(string message)
    {
      CrestronConsole.PrintLine(moduleName + SOLNOTECConstants.cSPC + message);
    }
  }
}
