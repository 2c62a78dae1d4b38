/*
 * Bulb commands of the AHA interface and the bulb's log texts.
 */
namespace SOLNOTEC.Devices
{
  public partial class FritzLight
  {
    /// <summary>
    /// Formats filled by string.Format; {0} of this one is the level in percent.
    /// </summary>
    public const string cLevelSet = "setlevelpercentage&level={0}";
    public const string cColourTemperatureSet = "setcolortemperature&temperature={0}&duration=0";
    /// <summary>
    /// Takes a hue and saturation; cColourSet below has the same arguments but another command
    /// name.
    /// </summary>
    public const string cHueSatSet = "setunmappedcolor&hue={0}&saturation={1}&duration=0";
    public const string cColourSet = "setcolor&hue={0}&saturation={1}&duration=0";
    public const string cLogOn = "setOn ";
    public const string cLogOff = "setOff ";
    public const string cLogI = "{0} setI {1}";
    public const string cLogT = "{0} setT {1}";
    public const string cLogTV = "{0} setTV {1} {2}";
    public const string cLogH = "setH ";
    public const string cLogS = "setS ";
    public const string cLogHSV = "setHSV ";
    public const string cLogRGB = "{0} setRGB {1} {2} {3}";
    /// <summary>
    /// Six arguments: the device, H, S, I, the brighten value and the on state.
    /// </summary>
    public const string cLogColor = "{0} colour H={1} S={2} I={3} brighten={4} on={5}";
  }
}
