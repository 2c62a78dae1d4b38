/*
 * The shadow bases the host knows: identity, availability and battery fields shared by every
 * device, with console and exception hooks the driver sets.
 */
namespace SOLNOTEC.BaseClass
{
  using System;

  public enum SOLNOTECMoveState { closed, opened }

  public enum SOLNOTECSwitchCat { generic, outlet }

  public enum SOLNOTECLightMode { hsv, cct }

  /// <summary>A settable value with its limits</summary>
  public class SOLNOTECRange
  {
    public double min;
    public double max;
    public double step;
    public double value;
  }

  /// <summary>Identity and presence of one shadow device</summary>
  public abstract class SOLNOTECBaseDevice
  {
    public const string cLog = "update ";
    public const string cLogSetClose = "setClose ";
    public const string cLogSetOpen = "setOpen ";
    public const string cLogOnTrace = "{0} on={1}";
    public const string cReadOnly = " is read-only";

    public Action<string> onConsole;
    public Action<string, Exception> onException;

    public string ID;
    public string Name;
    public string Address;
    public string Manufacturer;
    public string Model;
    public string FirmwareVersion;
    public bool hasPolling;
    public bool isAvailable;
    public bool isInitialized;
    public bool isReadOnly;
    public bool hasTransition;
    public long batteryLevel;
    public bool hasBatteryLevel;
  }

  /// <summary>A relay: on shows as opened</summary>
  public abstract class SOLNOTECRelayDevice : SOLNOTECBaseDevice
  {
    public bool isOn;
    public SOLNOTECMoveState state;

    public abstract void setClose();

    public abstract void setOpen();
  }

  /// <summary>A sensor: a relay state plus readings</summary>
  public abstract class SOLNOTECSensorDevice : SOLNOTECRelayDevice
  {
    public double temperature;
    public double humidity;
    public bool isCelsius;
    public bool hasTemperature;
    public bool hasHumidity;
    public SOLNOTECPowerMeter powerMeter = new SOLNOTECPowerMeter();
  }

  /// <summary>Power meter readings and which of them exist</summary>
  public class SOLNOTECPowerMeter
  {
    public bool hasPower;
    public bool hasEnergy;
    public bool hasVoltage;
    public double power;
    public double energy;
    public double voltage;
  }

  /// <summary>A device of pressable buttons</summary>
  public abstract class SOLNOTECListButtonsDevice : SOLNOTECBaseDevice
  {
    public bool usePress;

    public virtual void setPress(int index, string[] values)
    {
    }
  }
}
