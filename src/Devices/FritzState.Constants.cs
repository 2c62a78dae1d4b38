/*
 * Node paths and attributes of a device element in the AHA device list, relative to the element,
 * and the commands built from them.
 */
namespace SOLNOTEC.Devices
{
  public partial class FritzState
  {
    public const string cManufacturer = "manufacturer";
    public const string cGroup = "group";
    public const string cBitmask = "functionbitmask";
    public const string cBattery = "battery";
    public const string cBatteryNode = "battery";
    /// <summary>Element whose attributes carry the colour modes</summary>
    public const string cLight = "colorcontrol";
    public const string cModeMask = "supported_modes";
    public const string cFullColor = "fullcolorsupport";
    public const string cColorMode = "current_mode";
    /// <summary>current_mode value of colour temperature; 1 (cActive) is hue/saturation</summary>
    public const string cModeCCT = "4";
    public const string cActive = "1";
    public const string cState = "simpleonoff/state";
    public const string cLevel = "levelcontrol/levelpercentage";
    public const string cHue = "colorcontrol/hue";
    public const string cSaturation = "colorcontrol/saturation";
    public const string cKelvin = "colorcontrol/temperature";
    public const string cOnOffSet = "setsimpleonoff&onoff={0}";
    public const string cSwitch = "switch";
    public const string cPlugState = "switch/state";
    public const string cOutletOn = "setswitchon";
    public const string cOutletOff = "setswitchoff";
    public const string cSensorState = "alert/state";
    public const string cTemperature = "temperature";
    public const string cTemperatureValue = "temperature/celsius";
    public const string cHumidity = "humidity";
    public const string cHumidityRel = "humidity/rel_humidity";
    public const string cHumidityValue = "humidity/rel_humidity";
    public const string cHumidityRelValue = "humidity/rel_humidity";
    public const string cPower = "powermeter/power";
    public const string cEnergy = "powermeter/energy";
    public const string cVoltage = "powermeter/voltage";
    /// <summary>Id of the device a HAN-FUN unit belongs to</summary>
    public const string cParent = "etsiunitinfo/etsideviceid";
  }
}
