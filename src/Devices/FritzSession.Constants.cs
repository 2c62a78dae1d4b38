/*
 * Separators of the login_sid.lua challenges and answers.
 */
namespace SOLNOTEC.Devices
{
  public partial class FritzSession
  {
    public const string cPbkdf2Prefix = "2$";
    public const string cPbkdf2Delimiter = "$";
    public const string cChallengeSeparator = "-";
  }
}
