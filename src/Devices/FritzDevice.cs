/*
 * Projects a parsed discovery record onto a shadow device. establish fills the identity fields
 * once from the record and the owner, available recomputes availability on each update, and
 * battery supplies a clamped percentage. The Fritz shadows call these from their constructors and
 * update methods, and nothing is kept between calls.
 */
namespace SOLNOTEC.Devices
{
  using System;

  using SOLNOTEC.BaseClass;

  /// <summary>
  /// Shared projection of discovery state onto a shadow device's base fields, plus the availability and
  /// battery helpers used by every <c>Fritz*Device</c>; stateless.
  /// </summary>
  public static class FritzDevice
  {
    /// <summary>Vendor written to every shadow</summary>
    public const string cMaker = "FRITZ!";

    /// <summary>Projects the discovery state onto the shadow's identity fields</summary>
    public static void establish(SOLNOTECBaseDevice device, SOLNOTECFritz owner, FritzState state)
    {
      device.ID = state.Ain;
      device.Name = state.Name;
      device.Address = owner.Address;
      device.Manufacturer = cMaker;
      // A group gets the fixed group model; any other device with an empty product name falls back
      // to the generic model.
      device.Model = state.isGroup ? "FRITZ!DECT switch group" : state.Product == string.Empty ? "FRITZ!DECT" : state.Product;
      device.FirmwareVersion = state.Firmware;
      device.hasPolling = false;
    }

    /// <summary>Available only while the owner is online and the device reports itself present</summary>
    public static void available(SOLNOTECBaseDevice device, SOLNOTECFritz owner, FritzState state)
    {
      device.isAvailable = owner.isOnline && state.isPresent;
    }

    /// <summary>Battery percent, clamped to 0..100; without an own reading the parent's is used</summary>
    public static long? battery(SOLNOTECFritz owner, FritzState state)
    {
      // The parent's reading is used only when the record has no integer battery value of its own;
      // a null owner or parent yields null.
      long? value = state.getInt(FritzState.cBattery) ?? owner?.parentOf(state)?.getInt(FritzState.cBattery);
      // Example: 120 becomes 100, -5 becomes 0 and 57 stays 57.
      return value == null ? value : Math.Min(100, Math.Max(0, value.Value));
    }
  }
}
