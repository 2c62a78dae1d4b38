/*
 * Presents a binary contact as a read-only relay shadow. The constructor records its identity and
 * whether a battery reading exists, and update refreshes availability, battery and isOn from each
 * new record.
 */
namespace SOLNOTEC.Devices
{
  using System;

  using SOLNOTEC.BaseClass;

  /// <summary>
  /// Read-only shadow of a binary contact: isOn follows the reported state, with the battery level
  /// of the device or its parent.
  /// </summary>
  public partial class FritzSensor : SOLNOTECRelayDevice, IFritzDevice
  {
    /// <summary>Binds to its project driver and records the sensor's identity</summary>
    public FritzSensor(SOLNOTECFritz owner, FritzState state)
    {
      Owner = owner;
      State = state;
      isReadOnly = true;
      hasTransition = false;
      FritzDevice.establish(this, owner, state);
      // Fixed at construction; a device with neither its own nor a parent reading reports no
      // battery level.
      hasBatteryLevel = FritzDevice.battery(owner, state).HasValue;
      update();
      isInitialized = true;
    }

    /// <summary>The AIN</summary>
    public string Ain => ID;

    /// <summary>Parent project driver</summary>
    public SOLNOTECFritz Owner { get; private set; }

    /// <summary>Current discovery state</summary>
    public FritzState State { get; set; }

    /// <summary>This device's presence flags</summary>
    public SOLNOTECBaseDevice Device => this;

    /// <summary>Pending-read marker kept for the owner</summary>
    public bool pendingRead { get; set; }

    public override string ToString()
    {
      return string.Format("Sensor:\n{{ ID={0}, Name={1}, isOn={2}, batteryLevel={3}, isAvailable={4} }}", ID, Name, isOn, batteryLevel, isAvailable);
    }

    /// <summary>Apply the current state record; an absent state keeps the prior isOn</summary>
    public void update()
    {
      onConsole?.Invoke(cLog + ID);
      try
      {
        FritzDevice.available(this, Owner, State);
        // The battery is refreshed before the state check, so a record without a state still
        // updates it; a missing reading keeps the previous level.
        long? battery = FritzDevice.battery(Owner, State);
        if (battery != null)
        {
          batteryLevel = battery.Value;
        }
        string value = State.get(FritzState.cSensorState);
        if (value == null)
        {
          return;
        }
        // Unlike a contact in FritzMeasure, nothing is inverted here: active means isOn true and
        // state opened.
        isOn = value == FritzState.cActive;
        state = isOn ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
      }
      catch (Exception e)
      {
        onException?.Invoke(cLog + ID, e);
      }
    }

    public override void setClose()
    {
      // Read-only: nothing is sent and no shadow field changes.
      onConsole?.Invoke(cLogSetClose + ID + cReadOnly);
    }

    public override void setOpen()
    {
      onConsole?.Invoke(cLogSetOpen + ID + cReadOnly);
    }
  }
}
