/*
 * The plain texts the driver and its helpers print, one method each.
 */
namespace SOLNOTEC
{
  /// <summary>
  /// Each method returns one fixed text; those holding numbered placeholders are composite format
  /// strings, so a caller passes them to string.Format with at least highest-index-plus-one
  /// arguments, or Format throws FormatException.
  /// </summary>
  public static class SOLNOTECLanguage
  {
    public static string CrestronModes_Off() { return "Off"; }
    /// <summary>
    /// The on mode reads Heat, not On, so whatever shows the on state of a mode prints Heat beside
    /// Off.
    /// </summary>
    public static string CrestronModes_On() { return "Heat"; }
    public static string FritzSmartModes_Normal() { return "Normal"; }
    public static string FritzSmartModes_Boost() { return "Boost"; }
    public static string FritzSmartModes_Away() { return "Away"; }
    /// <summary>
    /// Doubled braces are escapes: string.Format turns {{ and }} into single braces, so seven
    /// arguments such as 4, Hall, ... give "Thermostat:" and then a line "{ ID=4, Name=Hall, ...
    /// }"; a single brace here would make Format throw.
    /// </summary>
    public static string ByFritzDeviceFormat_Thermostat() { return "Thermostat:\n{{ ID={0}, Name={1}, currentMode={2}, currentTemp={3}, heat={4}, currentSmart={5}, isAvailable={6} }}"; }
    /// <summary>
    /// These texts end in a space or punctuation because they are pieces for joining, e.g. "update
    /// " followed by a name keeps the two apart.
    /// </summary>
    public static string ByFritzDeviceSummaryUpdate() { return "update "; }
    public static string ByFritzDeviceActionString_SentCommandToDevice() { return "command to "; }
    public static string cText_TextCommand() { return ": "; }
    public static string cText_StatusReturn() { return "."; }
    /// <summary>
    /// Two arguments, a name and a value: Format with Hall and 21.5 gives "Hall set point 21.5",
    /// the number written with the current culture's decimal mark.
    /// </summary>
    public static string ByFritzThermostatActionString_SetTemperature() { return "{0} set point {1}"; }
    public static string ByFritzThermostatActionString_SetAuto() { return "{0} auto set point {1}"; }
    public static string ByFritzThermostatActionString_SetCool() { return "{0} cool set point {1}"; }
    public static string ByFritzDeviceActionString_SendSetPointToDevice() { return "{0} sends set point {1}"; }
    public static string FritzDeviceTypeNames_Templates() { return "FRITZ! templates"; }
    /// <summary>
    /// Same brace escaping as the thermostat text; {0} takes the names and {1} the availability.
    /// </summary>
    public static string ByDeviceDebugString_Templates() { return "Templates:\n{{ Names={0}, isAvailable={1} }}"; }
    public static string ByDeviceActionString_Templates() { return "templates read"; }
    public static string ByDeviceActionString_Updating() { return "templates update"; }
    public static string ByFritzActionString_PressTemplate() { return "template {0} pressed"; }
    public static string ByFritz_Login() { return "login "; }
    /// <summary>
    /// {0} takes the seconds left, e.g. 3 gives "login blocked for 3 s".
    /// </summary>
    public static string ByFritz_LoginBlocked() { return "login blocked for {0} s"; }
    public static string ByFritz_LoginRefused() { return "login refused: wrong user or password"; }
    public static string ByFritz_NoHomeAuto() { return "login refused: the user has no smart-home right"; }
    /// <summary>
    /// Ends with ": " so the reason or error text appended after it reads as its detail.
    /// </summary>
    public static string ByFritz_Offline() { return "gateway not answering: "; }
    public static string ByFritz_Poll() { return "poll"; }
    /// <summary>
    /// Joins two values with exactly one space; null arguments print as empty.
    /// </summary>
    public static string ByFritz_Command() { return "{0} {1}"; }
    public static string CDebugSwitch_Dispose() { return "debug switch disposed"; }
    /// <summary>
    /// Start ends with a space and ToStart begins with one, so Start + name + ToStart reads "debug
    /// switch started for Hall debug on at start".
    /// </summary>
    public static string CDebugSwitch_Start() { return "debug switch started for "; }
    public static string CDebugSwitch_ToStart() { return " debug on at start"; }
    public static string CDebugSwitch_AlsoOn() { return "debug switch alsoOn"; }
    public static string CDebugSwitch_Changed() { return "debug switch changed"; }
    /// <summary>
    /// Spaces on both sides let it sit between a name and the new state without further separators.
    /// </summary>
    public static string CDebugSwitch_IsNow() { return " debug is now "; }
    public static string CPolling_Timedout() { return "polling"; }
    public static string CHomeVersion_Version() { return "home version"; }
    /// <summary>
    /// {0} and {1} are the major and minor numbers, e.g. 1 and 601 give "home version at least
    /// 1.601".
    /// </summary>
    public static string CHomeVersion_AtLeast() { return "home version at least {0}.{1}"; }
    public static string CHomeVersion_Attempt() { return "home version attempt {0}"; }
    public static string CHomeVersion_Result() { return "home version answered {0}, parsed {1}"; }
    public static string CHomeVersion_Subject() { return "home version"; }
    public static string CHomeVersion_Parse() { return "home version parse"; }
    /// <summary>
    /// Texts ending in a space take the file or folder name straight after them; those without a
    /// trailing space stand alone as subjects.
    /// </summary>
    public static string CLicenseFiles_EnsureDirs() { return "licence folders"; }
    public static string CLicenseFiles_ClearFolder() { return "clear folder "; }
    public static string CLicenseFiles_ClearFolderSubject() { return "clear folder"; }
    public static string CLicenseFiles_EntryName() { return "entry name "; }
    public static string CLicenseFiles_Entry() { return "entry "; }
    public static string CLicenseFiles_FileVersion() { return "file version"; }
    public static string CLicenseFiles_FileId() { return "file id"; }
    public static string CLicenseFiles_FileKey() { return "file key"; }
    public static string CLicenseFiles_FreeName() { return "free name "; }
    public static string CLicenseFiles_IsFree() { return "is free "; }
    public static string CLicenseFiles_SiteName() { return "site name"; }
    public static string CLicenseFiles_IsBundle() { return "is bundle "; }
    public static string CLicenseFiles_BundleSku() { return "bundle sku "; }
    public static string CLicenseFiles_BundleOfSku() { return "bundle of sku "; }
    public static string CLicenseFiles_BundleName() { return "bundle name "; }
    public static string CLicenseFiles_WriteFlag() { return "write flag "; }
    public static string CLicenseFiles_Delete() { return "delete "; }
    public static string CLicenseFiles_Parse() { return "parse "; }
    public static string CLicenseFiles_List() { return "list "; }
    public static string CLicenseFiles_DriverVersion() { return "driver version"; }
    public static string CLicenseFiles_LicenseRequired() { return "licence required"; }
    public static string CLicenseFiles_Resource() { return "licence resource"; }
    public static string CLicenseFiles_IsDevelopment() { return "is development"; }
    public static string CLicenseFiles_FlagExists() { return "flag exists "; }
    public static string CLicenseFiles_Flag() { return "flag"; }
    public static string CLicenseKey_MAC() { return "MAC"; }
    public static string CLicenseKey_MACEmpty() { return "MAC empty"; }
    public static string CLicenseKey_GetKey() { return "key for "; }
    public static string CLicenseKey_Hash() { return "hash for "; }
    public static string CLicenseKey_Format() { return "key format"; }
  }

  public static class SOLNOTECConstants
  {
    /// <summary>
    /// cOn and cOff are lower case, unlike the Off mode text, so comparing them with the mode texts
    /// needs a case-insensitive check.
    /// </summary>
    public const string cZero = "0";
    public const string cSPC = " ";
    public const string cOn = "on";
    public const string cOff = "off";
    /// <summary>
    /// As a Directory.GetFiles pattern, as SOLNOTECFile.List passes it, "*" matches every file name
    /// in the folder.
    /// </summary>
    public const string cAllFiles = "*";
    /// <summary>
    /// Joins three, five and seven values with nothing between them; the caller supplies any
    /// separators as values, e.g. cTextPair with "login ", ": ", "ok" gives "login : ok".
    /// </summary>
    public const string cTextPair = "{0}{1}{2}";
    public const string cText3 = "{0}{1}{2}{3}{4}";
    public const string cText4 = "{0}{1}{2}{3}{4}{5}{6}";
    /// <summary>The licence resource's value for "required"</summary>
    public const string cXml = "true";
    public const string cKeySaltSeparatorText = "|";
    /// <summary>The host's console command that answers its version line</summary>
    public const string cHomeVersionCommand = "ver";
    /// <summary>
    /// A const copied from another const, so its value is fixed at compile time and baked into
    /// every assembly that uses it.
    /// </summary>
    public const string cToolkit = SOLNOTEC.License.SOLNOTECLicensePaths.cToolkit;
  }

  /// <summary>
  /// cHomeVersionNumber on "1.601.3456.29" gives group 1 "1.601.3456.29", group 2 "1" and group 3
  /// "601"; the trailing [\d.]* swallows further parts, and a lone "2" does not match, since a dot
  /// and a second number are required.
  /// </summary>
  public static class SOLNOTECServerLibrary
  {
    /// <summary>Texts that stand before the version number in the host's version line</summary>
    public static readonly string[] cHomeVersion = { "Cntrl Eng [v", "[v" };
    /// <summary>Group 1 the full version, 2 major, 3 minor</summary>
    public const string cHomeVersionNumber = "((\\d+)\\.(\\d+)[\\d.]*)";
  }
}
