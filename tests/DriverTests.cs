/*
 * Runs the driver against the gateway stub in the same process, with a fresh pair for each test,
 * since xUnit builds a new class instance per test and calls Dispose after it. start binds a free
 * loopback port, lets a test edit the gateway's loaded XML, then starts the gateway and the
 * driver. Each command is checked on both sides: node reads the changed gateway XML, shadow reads
 * the driver's device objects, and poll makes the driver read the gateway again. Tests in the
 * assembly run one at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using FritzBox;
using SOLNOTEC.Devices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SOLNOTEC.Tests
{
  /// <summary>The driver against the in-process gateway stand-in</summary>
  public sealed class DriverTests : IDisposable
  {
    /// <summary>
    /// AINs keep their spaces as in the gateway's XML; the gateway strips spaces before comparing,
    /// so Hidden must be given the space-less form.
    /// </summary>
    public const string cOutlet = "08761 0000434";
    public const string cGroup = "grp303E4F-3F7A99";
    public const string cBulb = "12701 0085097-1";
    public const string cRadiator = "13979 0878454";
    public const string cDoor = "11934 0059978-1";

    private FritzBoxGateway gateway;
    private SOLNOTECFritz fritz;

    /// <summary>Starts a gateway on a free port and the driver against it</summary>
    private void start(string password = "secret", bool md5 = false, Action<FritzBoxGateway> prepare = null)
    {
      // Binding port 0 makes the system pick an unused port, which is released at once so the
      // gateway can bind it.
      TcpListener free = new TcpListener(IPAddress.Loopback, 0);
      free.Start();
      int port = ((IPEndPoint)free.LocalEndpoint).Port;
      free.Stop();
      // The gateway always expects admin and secret; the password argument changes only what the
      // driver sends, so any other value makes every login fail.
      gateway = new FritzBoxGateway(port, "admin", "secret", md5);
      // prepare runs before Start, so its edits to the XML are in place before the driver's first
      // request.
      prepare?.Invoke(gateway);
      gateway.Start();
      fritz = new SOLNOTECFritz("127.0.0.1:" + port, "admin", password);
      fritz.Start();
    }

    public void Dispose()
    {
      fritz?.Dispose();
      gateway?.Stop();
    }

    private T shadow<T>(string id)
    {
      // Single throws unless exactly one shadow has that ID and type, so a missing or duplicated
      // shadow fails the test.
      return fritz.Devices.Select(d => d.Device).Where(d => d.ID == id).OfType<T>().Single();
    }

    private string node(string ain, string path)
    {
      return gateway.Devices.SelectSingleNode("//*[@identifier='" + ain + "']/" + path).InnerText;
    }

    private static void until(Func<bool> done)
    {
      // Tries up to 50 times 100 ms, about five seconds, and the last assert checks once more
      // after the loop.
      for (int i = 0; i < 50 && !done(); i++) Thread.Sleep(100);
      Assert.True(done());
    }

    [Fact]
    public void LoginWithPbkdf2MakesOneShadowPerAinByFunctionBits()
    {
      start(prepare: g =>
      {
        XmlElement alarm = (XmlElement)g.Devices.DocumentElement.AppendChild(g.Devices.CreateElement("device"));
        alarm.SetAttribute("identifier", "99999 0000001");
        alarm.SetAttribute("functionbitmask", "16");
        alarm.InnerXml = "<present>1</present><alert><state>1</state></alert>";
      });
      Assert.True(fritz.isOnline);
      Assert.True(shadow<FritzSwitch>(cOutlet).isOutlet);
      Assert.Equal(21.5, shadow<FritzMeasure>(cOutlet + FritzMeasure.cSuffix).temperature);
      Assert.Equal(12.34, shadow<FritzMeasure>(cOutlet + FritzMeasure.cSuffix).powerMeter.power);
      Assert.IsType<FritzSwitch>(shadow<FritzSwitch>(cGroup));
      Assert.IsType<FritzLight>(shadow<FritzLight>(cBulb));
      Assert.IsType<FritzThermostat>(shadow<FritzThermostat>(cRadiator));
      Assert.IsType<FritzMeasure>(shadow<FritzMeasure>(cRadiator + FritzMeasure.cSuffix));
      Assert.Equal(FritzMeasureKind.contact, shadow<FritzMeasure>(cDoor).Kind);
      Assert.Equal("11934 0059978", shadow<FritzMeasure>("11934 0059978").ID);
      Assert.True(shadow<FritzSensor>("99999 0000001").isOn);
      // Nine shadows both before and after poll shows that a second read updates the existing
      // shadows instead of adding new ones.
      Assert.Equal(9, fritz.Devices.Count);
      fritz.poll();
      Assert.Equal(9, fritz.Devices.Count);
      Assert.Equal(new[] { "All off", "Evening" }, fritz.TemplateList.List.Labels);
    }

    [Fact]
    public void LoginWithMd5Challenge()
    {
      start(md5: true);
      Assert.True(fritz.isOnline);
      Assert.NotEmpty(fritz.Devices);
    }

    [Fact]
    public void WrongPasswordIsRefusedAndTheBlockTimeHonoured()
    {
      start(password: "wrong");
      Assert.False(fritz.isOnline);
      Assert.Empty(fritz.Devices);
      // A poll during the block time still yields no devices.
      fritz.poll();
      Assert.Empty(fritz.Devices);
    }

    [Fact]
    public void SwitchesOutletAndGroup()
    {
      start();
      shadow<FritzSwitch>(cOutlet).setOpen();
      shadow<FritzSwitch>(cGroup).setClose();
      Assert.Equal("0", node(cOutlet, "switch/state"));
      Assert.Equal("1", node(cGroup, "switch/state"));
      fritz.poll();
      Assert.False(shadow<FritzSwitch>(cOutlet).isOn);
      Assert.True(shadow<FritzSwitch>(cGroup).isOn);
    }

    [Fact]
    public void SensorReadsInvertedContactAndParentBatteryAndRefusesCommands()
    {
      start();
      FritzMeasure door = shadow<FritzMeasure>(cDoor);
      Assert.True(door.isOn);
      Assert.Equal(55, door.batteryLevel);
      door.setOpen();
      Assert.Equal("0", node(cDoor, "alert/state"));
      Assert.Equal("406", fritz.parentOf(door.State).Id);
      Assert.Null(fritz.parentOf(shadow<FritzSwitch>(cOutlet).State));
    }

    [Fact]
    public void BulbLevelTemperatureAndColours()
    {
      start();
      FritzLight bulb = shadow<FritzLight>(cBulb);
      // 0.4 becomes 40 percent; the gateway also sets its raw level to round(40 × 2.55) = 102.
      bulb.I = 0.4;
      bulb.setI();
      Assert.Equal("40", node(cBulb, "levelcontrol/levelpercentage"));
      Assert.Equal("1", node(cBulb, "simpleonoff/state"));
      // 3100 K becomes 3000 K, the nearest of the gateway's colour-temperature defaults.
      bulb.T = 3100;
      bulb.setT();
      Assert.Equal("3000", node(cBulb, "colorcontrol/temperature"));
      bulb.H = 120 / 360d;
      // Saturation 0.6 becomes 0.6 × 255 = 153.
      bulb.S = 0.6;
      bulb.setH();
      Assert.Equal("153", node(cBulb, "colorcontrol/saturation"));
      bulb.R = 0;
      bulb.G = 0;
      // Pure blue gives hue 240 and full level 100.
      bulb.B = 255;
      bulb.setRGB();
      Assert.Equal("240", node(cBulb, "colorcontrol/hue"));
      Assert.Equal("100", node(cBulb, "levelcontrol/levelpercentage"));
      fritz.poll();
      Assert.Equal(SOLNOTEC.BaseClass.SOLNOTECLightMode.hsv, bulb.Mode);
      // The stored saturation 255 reads back as 1.
      Assert.Equal(1d, bulb.S);
      bulb.setOff();
      Assert.Equal("0", node(cBulb, "simpleonoff/state"));
    }

    [Fact]
    public void BulbWithoutFullColourGetsTheNearestDefault()
    {
      start(prepare: g => ((XmlElement)g.Devices.SelectSingleNode("//colorcontrol")).SetAttribute("fullcolorsupport", "0"));
      FritzLight bulb = shadow<FritzLight>(cBulb);
      // Without full colour support, 350° at 0.7 (178.5 of 255) goes to the default 358/180.
      bulb.H = 350 / 360d;
      bulb.S = 0.7;
      bulb.setH();
      Assert.Equal("358", node(cBulb, "colorcontrol/hue"));
      Assert.Equal("180", node(cBulb, "colorcontrol/saturation"));
    }

    [Fact]
    public void ThermostatModesSetPointAndSmartModesReadBack()
    {
      start();
      FritzThermostat radiator = shadow<FritzThermostat>(cRadiator);
      radiator.sendModeCommand(SOLNOTECFritzLibrary.cCommandOff);
      // Off is sent as 253; 30 °C (60 in half degrees) becomes 56, the top set point the gateway
      // accepts.
      Assert.Equal("253", node(cRadiator, "hkr/tsoll"));
      radiator.setHeatTemp(30);
      Assert.Equal("56", node(cRadiator, "hkr/tsoll"));
      // 22.3 °C is 44.6 half degrees, rounded to 45, which reads back at the end as 22.5.
      radiator.setHeatTemp(22.3);
      Assert.Equal("45", node(cRadiator, "hkr/tsoll"));
      foreach (string mode in new[] { SOLNOTECFritzLibrary.cBoost, SOLNOTECFritzLibrary.cNormal, SOLNOTECFritzLibrary.cHoliday, SOLNOTECFritzLibrary.cNormal })
      {
        radiator.sendSmartCommand(mode);
        fritz.poll();
        Assert.Equal(mode, radiator.currentSmart);
      }
      Assert.Equal(22.5, radiator.heat.value);
      Assert.True(radiator.isOn);
    }

    [Fact]
    public void ShadowsGoUnavailableAndComeBack()
    {
      start();
      // Only the outlet leaves the list, so its shadows go unavailable while the bulb stays
      // available.
      gateway.Hidden.Add(cOutlet.Replace(" ", string.Empty));
      fritz.poll();
      Assert.False(shadow<FritzSwitch>(cOutlet).isAvailable);
      Assert.True(shadow<FritzLight>(cBulb).isAvailable);
      gateway.Hidden.Clear();
      // Hidden is cleared before Stop so that after the restart every device is listed again.
      gateway.Stop();
      fritz.poll();
      Assert.False(fritz.isOnline);
      Assert.False(shadow<FritzLight>(cBulb).isAvailable);
      gateway.Start();
      fritz.poll();
      Assert.True(shadow<FritzSwitch>(cOutlet).isAvailable);
      Assert.True(shadow<FritzMeasure>(cOutlet + FritzMeasure.cSuffix).isAvailable);
    }

    [Fact]
    public void ExpiredSessionLogsInAgain()
    {
      start();
      // With every SID forgotten, the command can only land if the driver logs in again on its
      // own.
      gateway.expireSessions();
      shadow<FritzSwitch>(cOutlet).setOpen();
      Assert.Equal("0", node(cOutlet, "switch/state"));
      Assert.True(fritz.isOnline);
    }

    [Fact]
    public void CommandReadsBackSoon()
    {
      start();
      FritzSwitch outlet = shadow<FritzSwitch>(cOutlet);
      outlet.setOpen();
      Assert.True(outlet.pendingRead);
      until(() => !outlet.pendingRead);
    }

    [Fact]
    public void NearestTemperatureAndColour()
    {
      // A driver that was never started has no defaults, so 3100 comes back unchanged.
      Assert.Equal(3100, new SOLNOTECFritz("127.0.0.1:1", "a", "b").nearestTemperature(3100));
      start();
      Assert.Equal(3000, fritz.nearestTemperature(3100));
      Assert.Equal(new[] { 358, 180 }, fritz.nearestColor(5, 170));
      Assert.Equal(new[] { 120, 82 }, fritz.nearestColor(118, 90));
    }

    [Fact]
    public void PressingATemplateButtonAppliesItAndMakesItCurrent()
    {
      start();
      // Index 1 picks "Evening", the second label; press(2) is past the two templates, returns
      // false and applies nothing.
      Assert.True(fritz.TemplateList.List.press(1));
      Assert.Equal(new[] { "Evening" }, gateway.Applied);
      Assert.Equal("Evening", fritz.TemplateList.Current);
      Assert.False(fritz.TemplateList.List.press(2));
      Assert.Single(gateway.Applied);
    }
  }
}
