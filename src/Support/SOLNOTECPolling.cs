/*
 * The timers and the logger behind the debug switch and the driver's polling.
 */
namespace SOLNOTEC.Support
{
  using System;
  using System.IO;
  using System.Threading;

  /// <summary>Calls onTimedout every period until disposed</summary>
  public class SOLNOTECPolling : IDisposable
  {
    public Action onTimedout;
    public Action<string, Exception> onException;
    /// <summary>Kept for the host; the timer runs on the thread pool either way</summary>
    public bool lowPriority;

    private Timer timer;

    public void Start(int seconds)
    {
      timer?.Dispose();
      timer = new Timer(timedout, null, seconds * 1000, seconds * 1000);
    }

    private void timedout(object state)
    {
      try { onTimedout?.Invoke(); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CPolling_Timedout(), exception); }
    }

    public void Dispose()
    {
      timer?.Dispose();
    }
  }

  /// <summary>Watches whether one file exists, checked every second</summary>
  public class SOLNOTECFileFlag : IDisposable
  {
    public Action<bool> onChanged;
    public Action<string, Exception> onException;

    private readonly string path;
    private readonly SOLNOTECPolling polling = new SOLNOTECPolling();

    public SOLNOTECFileFlag(string folder, string name)
    {
      path = Path.Combine(folder, name);
    }

    public bool isSet { get; private set; }

    public void Start()
    {
      polling.onException = (text, exception) => onException?.Invoke(text, exception);
      polling.onTimedout = check;
      check();
      polling.Start(1);
    }

    private void check()
    {
      bool now = File.Exists(path);
      if (now == isSet) return;
      isSet = now;
      onChanged?.Invoke(now);
    }

    public void Dispose()
    {
      polling.Dispose();
    }
  }

  /// <summary>Hands messages to displayMessage while started</summary>
  public class SOLNOTECLogger
  {
    public Action<string> displayMessage;

    private bool started;

    public void Start()
    {
      started = true;
    }

    public void Stop()
    {
      started = false;
    }

    public void Log(string message)
    {
      if (started) displayMessage?.Invoke(message);
    }
  }
}
