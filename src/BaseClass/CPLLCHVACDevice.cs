/*
 * The climate shadow base: modes, set points and the current reading; the commands are
 * overridden by the device.
 */
namespace SOLNOTEC.BaseClass
{
  using System.Collections.Generic;

  /// <summary>
  /// Each member has a default here, so a device type sets only the fields it has; a command it
  /// does not override does nothing.
  /// </summary>
  public abstract class CPLLCHVACDevice : SOLNOTECBaseDevice
  {
    public bool isCentigrade;
    public bool useSingleSetPoint;
    public bool hasThermostat;
    public bool hasSync;
    /// <summary>
    /// The limits and current set point for heating; cool and auto hold the same for their modes.
    /// </summary>
    public SOLNOTECRange heat = new SOLNOTECRange();
    public SOLNOTECRange cool = new SOLNOTECRange();
    public SOLNOTECRange auto = new SOLNOTECRange();
    public Dictionary<string, string> modes = new Dictionary<string, string>();
    /// <summary>
    /// Keyed by mode name; the example client checks a typed name against these keys before sending
    /// it.
    /// </summary>
    public Dictionary<string, string> smartModes = new Dictionary<string, string>();
    public string currentMode = string.Empty;
    public double currentTemp;
    public bool hasCurrentTemp;
    public string currentSmart = string.Empty;
    public string acMode = string.Empty;
    public bool isOn;

    public virtual void sendModeCommand(string mode) { }
    public virtual void setHeatTemp(double temp) { }
    public virtual void setAutoTemp(double temp) { }
    public virtual void setCoolTemp(double temp) { }
    public virtual void sendSmartCommand(string command) { }
  }
}
