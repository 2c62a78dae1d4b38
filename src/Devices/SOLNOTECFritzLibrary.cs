/*
 * Radiator and template paths and commands of the AHA interface, the item keys, the sensor kinds
 * and the interface every Fritz shadow implements.
 */
namespace SOLNOTEC.Devices
{
  using SOLNOTEC.BaseClass;

  public static class SOLNOTECFritzLibrary
  {
    public const string cCommandOff = "Off";
    public const string cCommandOn = "On";
    public const string cNormal = "Normal";
    public const string cBoost = "Boost";
    public const string cHoliday = "Holiday";
    /// <summary>Set point in half degrees, 253 off and 254 on</summary>
    public const string cName_hkr_tsoll = "hkr/tsoll";
    /// <summary>Measured temperature of the regulator in half degrees</summary>
    public const string cName_tist = "hkr/tist";
    /// <summary>Read as Boost: the flag that cWebFormat_Boost sets</summary>
    public const string cName_boostactive = "hkr/boostactive";
    /// <summary>Read as Holiday: the flag that cWebFormat_WindowOpen sets</summary>
    public const string cName_windowopenactiv = "hkr/windowopenactiv";
    public const string cTrue = "1";
    public const string cErrorCode = "hkr/errorcode";
    public const string cWebFormat_TargetTemperature = "sethkrtsoll&param={0}";
    public const string cWebFormat_Boost = "sethkrboost&endtimestamp={0}";
    public const string cWebFormat_WindowOpen = "sethkrwindowopen&endtimestamp={0}";
    public const string cWebFormat_EndBoost = "sethkrboost&endtimestamp=0";
    public const string cWebFormat_EndWindowOpen = "sethkrwindowopen&endtimestamp=0";
    public const string cEPath_Template = "template";
    public const string cUID = "identifier";
    public const string cName = "name";
    public const string cTemplateType = "type";
    public const string cHelper = "helper";
    public const string cEPath_ApplyMask = "applymask/*";
  }

  public static class CPLLCDDVC01ItemKeys
  {
    public const string cTemplates = "templates";
  }

  public enum FritzMeasureKind { none, contact, motion, water }

  /// <summary>A shadow of one AIN, kept and updated by its owner</summary>
  public interface IFritzDevice
  {
    string Ain { get; }
    SOLNOTECFritz Owner { get; }
    FritzState State { get; set; }
    SOLNOTECBaseDevice Device { get; }
    bool pendingRead { get; set; }
    void update();
  }
}
