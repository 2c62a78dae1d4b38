/*
 * Holds a login_sid.lua session and computes challenge answers. parse turns an XML reply into a
 * session with its SID, challenge, block time and smart-home flag. response chooses the PBKDF2 or
 * MD5 answer from the prefix of a challenge, such as the Challenge of a parsed reply.
 */
namespace SOLNOTEC.Devices
{
  using System;
  using System.Globalization;
  using System.Text;
  using System.Xml;

  using SOLNOTEC.Support;

  /// <summary>
  /// Session state of the FRITZ!OS login_sid.lua dialect and the challenge responses (MD5 and PBKDF2).
  /// </summary>
  public partial class FritzSession
  {
    /// <summary>The SID value reported when there is no session</summary>
    public const string cNoSid = "0000000000000000";

    /// <summary>Session state endpoint</summary>
    public const string cLogin = "login_sid.lua?version=2";

    /// <summary>Name of the smart-home right</summary>
    public const string cHomeAuto = "HomeAuto";

    private string sid = FritzSession.cNoSid;
    private string challenge = string.Empty;
    private int blockTime;
    private bool hasHomeAuto;

    /// <summary>Current SID; defaults to the all-zero "no session" SID</summary>
    public string Sid
    {
      get { return sid; }
      set { sid = value; }
    }

    /// <summary>Challenge of the last login response</summary>
    public string Challenge
    {
      get { return challenge; }
      set { challenge = value; }
    }

    /// <summary>Seconds before the next accepted login attempt</summary>
    public int BlockTime
    {
      get { return blockTime; }
      set { blockTime = value; }
    }

    /// <summary>True when the session holds the smart-home right with access level 2</summary>
    public bool HasHomeAuto
    {
      get { return hasHomeAuto; }
      set { hasHomeAuto = value; }
    }

    /// <summary>True when the SID authenticates (non-empty and not the all-zero SID)</summary>
    public bool isValid => !string.IsNullOrEmpty(Sid) && Sid != FritzSession.cNoSid;

    public override string ToString()
    {
      return string.Format("Session:\n{{ Sid={0}, BlockTime={1}, HasHomeAuto={2} }}", Sid, BlockTime, HasHomeAuto);
    }

    /// <summary>Parses a login_sid.lua response: SID, challenge, block time and the smart-home right; null
    /// when the text is no session info</summary>
    public static FritzSession parse(string xml)
    {
      // Text without a SessionInfo tag returns null before any XML parsing; malformed text that
      // does contain the tag throws from LoadXml.
      if (string.IsNullOrEmpty(xml) || !xml.Contains("<SessionInfo"))
      {
        return null;
      }

      XmlDocument document = new XmlDocument();
      // With no resolver, external references in the text are not fetched while it loads.
      document.XmlResolver = null;
      document.LoadXml(xml);
      XmlElement root = document.DocumentElement;
      if (root == null)
      {
        return null;
      }

      FritzSession session = new FritzSession();
      // A missing SID node yields the no-session value, so isValid is false.
      session.Sid = (root.SelectSingleNode("SID")?.InnerText ?? FritzSession.cNoSid).Trim();
      session.Challenge = (root.SelectSingleNode("Challenge")?.InnerText ?? string.Empty).Trim();
      // A missing node parses as 0, and unparseable text also leaves BlockTime at 0.
      if (int.TryParse(root.SelectSingleNode("BlockTime")?.InnerText ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out int blockTime))
      {
        session.BlockTime = blockTime;
      }

      XmlNode rights = root.SelectSingleNode("Rights");
      if (rights != null)
      {
        string rightName = null;
        // Rights are read as pairs in document order, and each Access applies to the most recent
        // Name. Example: Name HomeAuto followed by Access 2 sets the flag; Access 1 leaves it
        // false.
        foreach (XmlNode entry in rights.ChildNodes)
        {
          if (entry.Name == "Name")
          {
            rightName = entry.InnerText.Trim();
          }
          else if (entry.Name == "Access" && rightName == cHomeAuto && entry.InnerText.Trim() == "2")
          {
            session.HasHomeAuto = true;
          }
        }
      }

      return session;
    }

    /// <summary>Challenge response: a challenge with the PBKDF2 prefix gets the PBKDF2 answer, any other the MD5 one</summary>
    public static string response(string challenge, string password)
    {
      challenge = challenge ?? string.Empty;
      password = password ?? string.Empty;
      // Null inputs have already become empty strings; an empty challenge takes the MD5 path.
      if (challenge.StartsWith(cPbkdf2Prefix))
      {
        return FritzSession.pbkdf2Response(challenge, password);
      }
      return FritzSession.md5Response(challenge, password);
    }

    /// <summary>PBKDF2 response: salt 2, delimiter and the lowercase hex of
    /// PBKDF2-HMAC-SHA256(PBKDF2-HMAC-SHA256(password, salt 1, iterations 1, 32), salt 2, iterations 2, 32)</summary>
    public static string pbkdf2Response(string challenge, string password)
    {
      // Example: fields 2, 10000, salt 1, 5000 and salt 2 give 10000 iterations over salt 1 and
      // then 5000 over salt 2.
      string[] fields = challenge.Split(new[] { '$' });
      // Fields: version, iterations 1, salt 1, iterations 2, salt 2; too few yields an empty response
      if (fields.Length < 5)
      {
        return string.Empty;
      }
      int iterations1 = int.Parse(fields[1], CultureInfo.InvariantCulture);
      byte[] salt1 = SOLNOTECCopy.FromHex(fields[2]);
      int iterations2 = int.Parse(fields[3], CultureInfo.InvariantCulture);
      byte[] salt2 = SOLNOTECCopy.FromHex(fields[4]);
      // The 32 bytes from the first derivation are the password input of the second, and only the
      // second result is sent.
      byte[] derived = SOLNOTECPbkdf2.sha256(SOLNOTECPbkdf2.sha256(password, salt1, iterations1, 32), salt2, iterations2, 32);
      // The answer starts with salt 2 as it was received, followed by the delimiter and the
      // derived hex.
      return fields[4] + cPbkdf2Delimiter + SOLNOTECCopy.ToHex(derived, false, string.Empty).ToLowerInvariant();
    }

    /// <summary>MD5 response: challenge, separator and the hex MD5 of the UTF-16-LE bytes of challenge,
    /// separator and password, with password characters above 255 replaced by '.'</summary>
    public static string md5Response(string challenge, string password)
    {
      StringBuilder composite = new StringBuilder(challenge + cChallengeSeparator);
      foreach (char c in password)
      {
        // Example: a password character with code 300 is hashed as '.', while characters up to 255
        // are kept as they are.
        composite.Append(c > 255 ? '.' : c);
      }
      // Encoding.Unicode gives UTF-16 little-endian, two bytes per character.
      string token = CPLLCMD5.computeHex(Encoding.Unicode.GetBytes(composite.ToString()), false);
      return challenge + cChallengeSeparator + token;
    }
  }
}
