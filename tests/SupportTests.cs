/*
 * Exercises the support helpers through xUnit facts, each building its input inline and checking
 * results through the public members only. The session and device-state facts feed literal XML
 * strings to the parsers. The licence facts round-trip composed file names and use a fresh
 * temporary folder for flag files. The debug-switch and host-version facts change process-wide
 * state, the console writer and an environment variable, before asserting. The interlock fact
 * checks selection by index and by label.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using SOLNOTEC.Devices;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
  /// <summary>Login rules, discovery records, the licence helpers and the interlock</summary>
  public class SupportTests
  {
    [Fact]
    public void SessionParseReadsRightsPairsAndMissingNodes()
    {
      FritzSession session = FritzSession.parse("<SessionInfo><SID>ab12</SID><Challenge> c </Challenge><BlockTime>7</BlockTime>" +
        "<Rights><Name>HomeAuto</Name><Access>1</Access><Name>Dial</Name><Access>2</Access></Rights></SessionInfo>");
      Assert.Equal("c", session.Challenge);
      Assert.Equal(7, session.BlockTime);
      Assert.False(session.HasHomeAuto);
      Assert.True(FritzSession.parse("<SessionInfo><SID>ab12</SID><Rights><Name>Dial</Name><Access>1</Access><Name>HomeAuto</Name><Access>2</Access></Rights></SessionInfo>").HasHomeAuto);
      // A SessionInfo root with no children still parses, but is not valid and has BlockTime 0. A
      // different root element yields null instead.
      FritzSession empty = FritzSession.parse("<SessionInfo></SessionInfo>");
      Assert.False(empty.isValid);
      Assert.Equal(0, empty.BlockTime);
      Assert.Null(FritzSession.parse("<html/>"));
    }

    [Fact]
    public void AnswersMatchAvmWorkedExamples()
    {
      // Expected answers are fixed strings for two challenge formats. The second format uses a
      // non-ASCII password, so the text encoding used for hashing matters.
      Assert.Equal("5A1722$1798a1672bca7c6463d6b245f82b53703b0f50813401b03e4045a5861e689adb",
        FritzSession.response("2$10000$5A1711$2000$5A1722", "1example!"));
      Assert.Equal("1234567z-9e224a41eeefa284df7bb0f26c2913e2", FritzSession.response("1234567z", "äbc"));
    }

    [Fact]
    public void StateFallsBackToAinTrimsAndTestsBits()
    {
      XmlDocument document = new XmlDocument();
      // The name is blank, so Name falls back to the trimmed identifier "123". The bitmask 65536
      // is 1 << 16, so has(16) is true and has(17) is false.
      document.LoadXml("<device identifier=' 123 ' functionbitmask='65536'><name>  </name><present> 1 </present></device>");
      FritzState state = new FritzState(document.DocumentElement);
      Assert.Equal("123", state.Name);
      Assert.True(state.isPresent);
      Assert.True(state.has(16));
      Assert.False(state.has(17));
    }

    [Fact]
    public void LicenceNamesRoundTrip()
    {
      // Round trip through the name normalises the parts: the key becomes upper case, the hyphen
      // is dropped from the id, and the leading "v" is dropped from the version.
      SkuKey entry = SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.entryName("sku", "ab-12", "id-7", "v1.2", SOLNOTECConstants.cToolkit));
      Assert.Equal(new[] { "sku", "AB-12", "id7", "1.2", "Toolkit" }, new[] { entry.sku, entry.key, entry.id, entry.version, entry.bundle });
      Assert.True(SOLNOTECLicenseFiles.isFree(SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.freeName("sku"))));
      Assert.Equal(SOLNOTECLicensePaths.cSiteSku, SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.siteName("AB")).sku);
      string bundle = SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.bundleName(SOLNOTECConstants.cToolkit, "AB")).sku;
      Assert.Equal(SOLNOTECConstants.cToolkit, SOLNOTECLicenseFiles.bundleOfSku(bundle));
      Assert.Equal(SOLNOTECLicensePaths.cBadKey, SOLNOTECLicenseFiles.fileKey("xyz"));
      // An empty key survives the round trip as an empty string.
      Assert.Equal(string.Empty, SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.entryName("sku", "")).key);
    }

    [Fact]
    public void LicenceFilesInAFolder()
    {
      string folder = Directory.CreateTempSubdirectory().FullName;
      // A single entry flag is listed back with its sku, but matches no other name.
      SOLNOTECLicenseFiles.writeFlag(folder, SOLNOTECLicenseFiles.entryName("sku", "AB"));
      Assert.Equal("sku", Assert.Single(SOLNOTECLicenseFiles.list(folder)).sku);
      Assert.False(SOLNOTECLicenseFiles.flagExists(folder, "other"));
      // Once the cAll flag is written, flagExists is true for any name, and deleting cAll undoes
      // that.
      SOLNOTECLicenseFiles.writeFlag(folder, SOLNOTECLicensePaths.cAll);
      Assert.True(SOLNOTECLicenseFiles.flagExists(folder, "other"));
      SOLNOTECLicenseFiles.delete(folder, SOLNOTECLicensePaths.cAll);
      Assert.False(SOLNOTECLicenseFiles.flagExists(folder, "other"));
      SOLNOTECLicenseFiles.clearFolder(folder);
      Assert.Empty(SOLNOTECLicenseFiles.list(folder));
      Assert.False(SOLNOTECLicenseFiles.isDevelopment());
      Assert.Equal("1.0.0", SOLNOTECLicenseFiles.driverVersion(typeof(SOLNOTECFritz).Assembly));
      Assert.True(SOLNOTECLicenseFiles.licenseRequired(typeof(SOLNOTECFritz).Assembly));
    }

    [Fact]
    public void LicenceKeyHasSevenGroupsOfFourHex()
    {
      // MAC returns upper-case text. Keys from getKey are seven dash-joined groups of four
      // upper-case hex digits.
      string mac = SOLNOTECLicenseKey.MAC();
      Assert.Equal(mac.ToUpperInvariant(), mac);
      string key = SOLNOTECLicenseKey.getKey("SOLNOTEC.Fritz.dll", "00:11:22:33:44:55");
      Assert.Matches("^([0-9A-F]{4}-){6}[0-9A-F]{4}$", key);
      // Changing only the last MAC byte must change the key.
      Assert.NotEqual(key, SOLNOTECLicenseKey.getKey("SOLNOTEC.Fritz.dll", "00:11:22:33:44:56"));
    }

    [Fact]
    public void DebugSwitchTurnsOnThroughAlsoOnAndLogs()
    {
      StringWriter output = new StringWriter();
      TextWriter console = Console.Out;
      Console.SetOut(output);
      bool? changed = null;
      // The switch starts off, so "hidden" is not written. Start turns it on through alsoOn, fires
      // onChanged with true, and prefixes later lines with the module name.
      using (SOLNOTECDebugSwitch debug = new SOLNOTECDebugSwitch(typeof(SOLNOTECFritz).Assembly, "Module", false))
      {
        debug.alsoOn = () => true;
        debug.onChanged = on => changed = on;
        debug.Log("hidden");
        debug.Start();
        debug.Log("shown");
        Assert.True(debug.isOn);
      }
      Console.SetOut(console);
      Assert.True(changed);
      Assert.DoesNotContain("hidden", output.ToString());
      Assert.Contains("Module shown", output.ToString());
    }

    [Fact]
    public void HomeVersionFromTheHostReply()
    {
      // With the variable cleared, version is empty and atLeast with true as its third argument
      // passes.
      Environment.SetEnvironmentVariable("CRESTRON_VERSION", null);
      Assert.Equal(string.Empty, SOLNOTECHomeVersion.version());
      Assert.True(SOLNOTECHomeVersion.atLeast(1, 0, true));
      // The version is taken from the bracketed "v" token. 2.8000 passes 2.8 and fails 3.0 even
      // with the flag.
      Environment.SetEnvironmentVariable("CRESTRON_VERSION", "CP4 Cntrl Eng [v2.8000.00051 (Apr 25 2023), #00000000]");
      Assert.Equal("2.8000.00051", SOLNOTECHomeVersion.version());
      Assert.True(SOLNOTECHomeVersion.atLeast(2, 8));
      Assert.False(SOLNOTECHomeVersion.atLeast(3, 0, true));
    }

    [Fact]
    public void InterlockSelectsByPressOrByName()
    {
      // The last argument, 2, caps the labels, so three are given and two are kept.
      CPLLCSDKExtensionUIListInterlock list = new CPLLCSDKExtensionUIListInterlock(null, string.Empty, 100, "item", 2);
      int pressed = -1;
      list.onPress = i => pressed = i;
      list.setLabels(new[] { "a", "b", "c" });
      Assert.Equal(2, list.Labels.Count);
      // Selecting by name sets Current without calling onPress, so pressed stays -1.
      list.setMode("b");
      Assert.Equal("b", list.Current);
      Assert.Equal(-1, pressed);
      // Index 2 is past the two labels and returns false. Index 0 selects "a" and reports 0.
      Assert.False(list.press(2));
      Assert.True(list.press(0));
      Assert.Equal("a", list.Current);
      Assert.Equal(0, pressed);
    }
  }
}
