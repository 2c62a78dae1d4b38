/*
 * Presents sensor readings as a read-only shadow. The constructor decides from the record which
 * readings exist and whether a contact kind applies, and update copies scaled values into the base
 * sensor fields on each new record. The static measures and kindOf let callers test a record
 * before they build a shadow. When Of is set, the shadow belongs to an actuator: it gets a
 * suffixed id and name, no contact kind and no battery, and it is available only while that
 * actuator is.
 */
namespace SOLNOTEC.Devices
{
  using System;

  using SOLNOTEC.BaseClass;

  /// <summary>
  /// Read-only shadow of a sensor: contact, motion or water state, temperature, humidity, power meter
  /// and battery. A readings shadow (Of set) carries the readings of an actuator under its own id.
  /// </summary>
  public partial class FritzMeasure : SOLNOTECSensorDevice, IFritzDevice
  {
    /// <summary>Id suffix of the readings shadow paired with an actuator</summary>
    public const string cSuffix = "-readings";

    /// <summary>Binds; a readings shadow (Of set) gets the suffixed id, no contact kind and no battery</summary>
    public FritzMeasure(SOLNOTECFritz owner, FritzState state, IFritzDevice of = null)
    {
      Owner = owner;
      State = state;
      Of = of;
      hasTransition = false;
      isReadOnly = true;
      FritzDevice.establish(this, owner, state);
      if (of != null)
      {
        // Example: AIN 12345 becomes the id 12345-readings, which keeps it apart from the actuator
        // that establish gave the same AIN.
        ID = state.Ain + cSuffix;
        Name = state.Name + " Readings";
      }
      Kind = of == null ? kindOf(state) : FritzMeasureKind.none;
      isCelsius = true;
      hasTemperature = state.hasNode(FritzState.cTemperature);
      // Either humidity node enables humidity; update takes the first of the two that holds an
      // integer.
      hasHumidity = state.hasNode(FritzState.cHumidity) || state.hasNode(FritzState.cHumidityRel);
      powerMeter.hasPower = state.hasNode(FritzState.cPower);
      powerMeter.hasEnergy = state.hasNode(FritzState.cEnergy);
      powerMeter.hasVoltage = state.hasNode(FritzState.cVoltage);
      // The battery flag is fixed here, and update reads the battery only when it is set.
      hasBatteryLevel = of == null && FritzDevice.battery(owner, state).HasValue;
      update();
      isInitialized = true;
    }

    /// <summary>The AIN; null without a state</summary>
    public string Ain => State?.Ain;

    /// <summary>Parent project driver</summary>
    public SOLNOTECFritz Owner { get; private set; }

    /// <summary>Current discovery state</summary>
    public FritzState State { get; set; }

    /// <summary>This device's presence flags</summary>
    public SOLNOTECBaseDevice Device => this;

    /// <summary>Pending-read marker kept for the owner</summary>
    public bool pendingRead { get; set; }

    /// <summary>The contact kind; none marks a pure reading device</summary>
    public FritzMeasureKind Kind { get; private set; }

    /// <summary>The actuator the readings shadow belongs to; null for a self-contained sensor</summary>
    public IFritzDevice Of { get; private set; }

    public override string ToString()
    {
      return string.Format("Measure:\n{{ ID={0}, Name={1}, Kind={2}, isOn={3}, temperature={4}, humidity={5}, power={6}, energy={7}, " +
        "batteryLevel={8}, isAvailable={9} }}",
        ID, Name, Kind, isOn, temperature, humidity, powerMeter.power, powerMeter.energy, batteryLevel, isAvailable);
    }

    /// <summary>True when a discovery state exposes at least one measurement node</summary>
    public static bool measures(FritzState state)
    {
      return state.hasNode(FritzState.cBatteryNode) || state.hasNode(FritzState.cTemperature) ||
        state.hasNode(FritzState.cHumidity) || state.hasNode(FritzState.cHumidityRel);
    }

    /// <summary>Contact kind from the unit type, only for devices with function bit 4; anything else is none</summary>
    public static FritzMeasureKind kindOf(FritzState state)
    {
      // Without function bit 4 the unit type is not checked, so such a device is never a contact,
      // motion or water sensor.
      if (!state.has(4))
      {
        return FritzMeasureKind.none;
      }
      switch (state.UnitType)
      {
        case 513:
        case 514:
          return FritzMeasureKind.contact;
        case 515:
          return FritzMeasureKind.motion;
        case 518:
          return FritzMeasureKind.water;
        default:
          return FritzMeasureKind.none;
      }
    }

    /// <summary>Apply the current state record. A contact reads inverted (isOn is open on an inactive
    /// state); temperature comes in tenths of a degree, power, energy and voltage in thousandths;
    /// humidity outside 0..100 is ignored</summary>
    public void update()
    {
      onConsole?.Invoke(cLog + ID);
      try
      {
        FritzDevice.available(this, Owner, State);
        // A readings shadow is available only together with its actuator
        if (this.Of != null)
        {
          // This check comes after the shadow's own availability, so a present companion still
          // becomes unavailable when its actuator does.
          this.isAvailable = this.isAvailable && this.Of.Device.isAvailable;
        }
        string value = State.get(FritzState.cSensorState);
        // Pure reading shadows skip the state node, which leaves isOn and state unchanged.
        if (value != null && Kind != FritzMeasureKind.none)
        {
          bool active = value == FritzState.cActive;
          // Example: a contact reporting active gets isOn false and state closed; a motion or
          // water sensor reporting active gets isOn true and state opened.
          isOn = Kind == FritzMeasureKind.contact ? !active : active;
          state = isOn ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
        }
        long? celsius10 = State.getInt(FritzState.cTemperatureValue);
        if (celsius10 != null)
        {
          // Example: 215 becomes 21.5 degrees.
          temperature = celsius10.Value / 10.0;
        }
        long? humidity = State.getInt(FritzState.cHumidityValue) ?? State.getInt(FritzState.cHumidityRelValue);
        // Values outside 0..100 keep the previous humidity; for example, 101 is dropped.
        if (humidity != null && humidity.Value >= 0 && humidity.Value <= 100)
        {
          this.humidity = humidity.Value;
        }
        long? power = State.getInt(FritzState.cPower);
        if (power != null)
        {
          // Example: 12345 becomes 12.345; energy and voltage below use the same division by 1000.
          powerMeter.power = power.Value / 1000.0;
        }
        long? energy = State.getInt(FritzState.cEnergy);
        if (energy != null)
        {
          powerMeter.energy = energy.Value / 1000.0;
        }
        long? voltage = State.getInt(FritzState.cVoltage);
        if (voltage != null)
        {
          powerMeter.voltage = voltage.Value / 1000.0;
        }
        if (hasBatteryLevel)
        {
          long? battery = FritzDevice.battery(Owner, State);
          if (battery != null)
          {
            batteryLevel = battery.Value;
          }
        }
      }
      catch (Exception e)
      {
        onException?.Invoke(cLog + ID, e);
      }
    }

    /// <summary>A sensor is read-only: the request is only logged</summary>
    public override void setClose()
    {
      // Nothing is sent and no shadow field changes.
      onConsole?.Invoke(cLogSetClose + ID + cReadOnly);
    }

    public override void setOpen()
    {
      onConsole?.Invoke(cLogSetOpen + ID + cReadOnly);
    }
  }
}
