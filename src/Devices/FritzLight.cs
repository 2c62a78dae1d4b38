/*
 * Mirrors a bulb in two directions. The constructor derives capability flags from function bits
 * and the color-mode mask, and update copies the state record into on/off, level, hue, saturation,
 * temperature and mode. The setter overrides send commands through Owner.command, set the shadow
 * to match without waiting for a new record, and end with one Owner.changed call. The max field
 * joins the two directions: update and setI store the last non-zero level, and turning on restores
 * it.
 */
namespace SOLNOTEC.Devices
{
  using System;

  using SOLNOTEC.BaseClass;
  using SOLNOTEC.Support;

  /// <summary>
  /// Shadow of a FRITZ!DECT bulb: on/off, level, hue/saturation and color temperature, each change
  /// forwarded to the owner as a command for this bulb.
  /// </summary>
  public partial class FritzLight : SOLNOTECLightDevice, IFritzDevice
  {
    /// <summary>Default CCT span, warm to cool</summary>
    public const int defaultWarm = 2700;

    /// <summary>Default CCT span, warm to cool</summary>
    public const int defaultCool = 6500;

    /// <summary>Last non-zero level, restored when turning on</summary>
    private double max = 1;

    /// <summary>Binds; colorability comes from the device's supported-color-modes bitmask (an absent or
    /// unparseable mask means not color)</summary>
    public FritzLight(SOLNOTECFritz owner, FritzState state)
    {
      Owner = owner;
      State = state;
      FritzDevice.establish(this, owner, state);
      // On the device side the level spans 0..100, hue 0..360 and saturation 0..255; update and
      // the setters convert through these scales.
      IScale.deviceMin = 0;
      IScale.deviceMax = 100;
      HScale.deviceMin = 0;
      HScale.deviceMax = 360;
      SScale.deviceMin = 0;
      SScale.deviceMax = 255;
      isDimmable = state.has(16);
      // Unknown or unparseable mask fails closed: without a proven color flag a bulb stays white-only
      long mask = 0;
      long.TryParse(state.attribute(FritzState.cLight, FritzState.cModeMask), System.Globalization.NumberStyles.Integer,
        System.Globalization.CultureInfo.InvariantCulture, out mask);
      // Both color flags also need function bit 17; mask bit 0 enables hue and saturation, and bit
      // 2 enables color temperature. Example: mask 5 with bit 17 set enables both.
      isColor = state.has(17) && (mask & 1) != 0;
      isCCT = state.has(17) && (mask & 4) != 0;
      fullColor = state.attribute(FritzState.cLight, FritzState.cFullColor) == FritzState.cActive;
      hasIntRamp = false;
      hasCCTRamp = false;
      cct = new SOLNOTECRange() { min = defaultWarm, max = defaultCool };
      // A bulb without color starts in CCT mode
      if (!isColor)
      {
        Mode = SOLNOTECLightMode.cct;
      }
      // update runs after the flags and the initial Mode are set because it reads them to choose
      // the mode.
      update();
      isInitialized = true;
    }

    /// <summary>The device AIN</summary>
    public string Ain => ID;

    /// <summary>Parent project driver, receiver of commands</summary>
    public SOLNOTECFritz Owner { get; private set; }

    /// <summary>Current discovery state</summary>
    public FritzState State { get; set; }

    /// <summary>This device's presence flags</summary>
    public SOLNOTECBaseDevice Device => this;

    /// <summary>Pending-read marker kept for the owner</summary>
    public bool pendingRead { get; set; }

    /// <summary>True when the bulb supports full color: hue and saturation are then sent as they are,
    /// otherwise snapped to the owner's nearest color</summary>
    public bool fullColor { get; private set; }

    public override string ToString()
    {
      return string.Format("Light:\n{{ ID={0}, Name={1}, isOn={2}, I={3}, H={4}, S={5}, T={6}, Mode={7}, isAvailable={8} }}",
        ID, Name, isOn, I, H, S, T, Mode, isAvailable);
    }

    /// <summary>Apply the current state record: on/off, level, and the color or temperature of the
    /// active color mode</summary>
    public void update()
    {
      onConsole?.Invoke(cLog + ID);
      try
      {
        FritzDevice.available(this, Owner, State);
        string value = State.get(FritzState.cState);
        if (value != null)
        {
          isOn = value == FritzState.cActive;
        }
        // An absent or zero level keeps the last one
        long? level = State.getInt(FritzState.cLevel);
        // Example: a level of 0 or a missing level leaves max unchanged, so a bulb reported off at
        // level 0 comes back at its previous level.
        if (level != null && level.Value > 0)
        {
          this.max = IScale.fromDevice(level.Value);
        }
        // A bulb that is not dimmable shows 1 whenever it is on, whatever level is reported.
        I = isOn ? isDimmable ? this.max : 1 : 0;
        string colorMode = State.attribute(FritzState.cLight, FritzState.cColorMode);
        long? hue = State.getInt(FritzState.cHue);
        long? saturation = State.getInt(FritzState.cSaturation);
        long? kelvin = State.getInt(FritzState.cKelvin);
        // Hue/saturation mode needs the color-mode attribute to be active and both values to be
        // present; otherwise a Kelvin value, if there is one, updates T.
        if (isColor && colorMode == FritzState.cActive && hue.HasValue && saturation.HasValue)
        {
          H = HScale.fromDevice(hue.Value);
          S = SScale.fromDevice(saturation.Value);
          Mode = SOLNOTECLightMode.hsv;
        }
        else if (isCCT && kelvin.HasValue)
        {
          T = (int)kelvin.Value;
          // T is stored even while another mode is active. Mode changes to cct only when the
          // attribute names that mode, so a Kelvin reading alone does not leave hsv mode.
          if (colorMode == FritzState.cModeCCT)
          {
            Mode = SOLNOTECLightMode.cct;
          }
        }
      }
      catch (Exception e)
      {
        onException?.Invoke(cLog + ID, e);
      }
    }

    public override void setOn()
    {
      onConsole?.Invoke(cLogOn + ID);
      this.transmit(true);
    }

    public override void setOff()
    {
      onConsole?.Invoke(cLogOff + ID);
      this.transmit(false);
    }

    /// <summary>Sends the on/off command and mirrors it in the shadow</summary>
    private void transmit(bool on)
    {
      onConsole?.Invoke(string.Format(cLogOnTrace, ID, on));
      Owner.command(this, string.Format(FritzState.cOnOffSet, on ? 1 : 0));
      this.isOn = on;
      this.I = on ? this.max : 0;
      Owner.changed(this);
    }

    /// <summary>Sends the level as a percent of 1..100; zero turns the bulb off, a non-dimmable bulb
    /// is only turned on</summary>
    public override void setI()
    {
      onConsole?.Invoke(string.Format(cLogI, ID, this.I));
      if (this.I <= 0)
      {
        this.setOff();
        return;
      }
      if (!isDimmable)
      {
        this.setOn();
        return;
      }
      this.max = this.I;
      // Example: a device value of 0 is sent as 1 and 150 as 100, so the level command stays
      // within 1..100.
      Owner.command(this, string.Format(cLevelSet, Math.Min(100L, Math.Max(1L, IScale.toDevice(this.I)))));
      // If the bulb was off, transmit sends the on command and makes the single changed
      // notification; otherwise changed is called here.
      if (!this.isOn)
      {
        this.transmit(true);
        return;
      }
      Owner.changed(this);
    }

    /// <summary>Snaps the temperature to the owner's nearest supported value and sends it in Kelvin</summary>
    public override void setT()
    {
      onConsole?.Invoke(string.Format(cLogT, ID, this.T));
      if (!isCCT)
      {
        return;
      }
      // Example: a T of 2000 is clamped to 2700 and 7000 to 6500; then the owner picks the nearest
      // supported value, which is written back to T.
      int t = Owner.nearestTemperature((int)Math.Min(Math.Max(this.T, cct.min), cct.max));
      Owner.command(this, string.Format(cColourTemperatureSet, t));
      this.T = t;
      Mode = SOLNOTECLightMode.cct;
      Owner.changed(this);
    }

    public override void setTV()
    {
      onConsole?.Invoke(string.Format(cLogTV, ID, this.T, this.I));
      if (this.I <= 0)
      {
        this.setOff();
        return;
      }
      this.setT();
      this.setI();
    }

    public override void setH()
    {
      onConsole?.Invoke(cLogH + ID);
      this.InvokeSetHS(false);
    }

    public override void setS()
    {
      onConsole?.Invoke(cLogS + ID);
      this.InvokeSetHS(false);
    }

    public override void setHSV()
    {
      onConsole?.Invoke(cLogHSV + ID);
      this.InvokeSetHS(true);
    }

    /// <summary>The unit has no RGB command; the color is converted to HSV first</summary>
    public override void setRGB()
    {
      onConsole?.Invoke(string.Format(cLogRGB, ID, this.R, this.G, this.B));
      if (!isColor)
      {
        return;
      }
      // The conversion must run before InvokeSetHS, which reads H and S.
      SOLNOTECLightDevice.RGBtoHSV(this);
      this.InvokeSetHS(true);
    }

    /// <summary>
    /// Sends hue (0..359) and saturation (0..255): as they are on a full-color bulb, else snapped to the
    /// owner's nearest color. With <paramref name="brighten"/> the level is sent as well.
    /// </summary>
    private void InvokeSetHS(bool brighten)
    {
      onConsole?.Invoke(string.Format(cLogColor, ID, this.H, this.S, this.I, brighten, this.isOn));
      if (!isColor)
      {
        return;
      }
      // With brighten set, a bulb that is off and has no level gets no color command at all.
      if (brighten && this.I <= 0 && !this.isOn)
      {
        return;
      }
      // The modulo folds a full turn to 0, so a device hue of 360 is sent as 0.
      int h = (int)(HScale.toDevice(this.H) % 360);
      int sat = (int)Math.Min(255L, Math.Max(0L, SScale.toDevice(this.S)));
      if (fullColor)
      {
        Owner.command(this, string.Format(cHueSatSet, h, sat));
      }
      else
      {
        // The owner returns a pair of values that is sent in place of hue and saturation for a
        // bulb without full color.
        int[] point = Owner.nearestColor(h, sat);
        Owner.command(this, string.Format(cColourSet, point[0], point[1]));
      }
      Mode = SOLNOTECLightMode.hsv;
      // setI sends the level and makes the changed call itself, so only one branch calls changed.
      if (brighten && this.I > 0)
      {
        this.setI();
      }
      else
      {
        Owner.changed(this);
      }
    }
  }
}
