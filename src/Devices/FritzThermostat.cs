/*
 * Maps one Fritz thermostat onto the generic HVAC device model. Setpoints travel in the Fritz
 * encoding: 253 is off, 254 is on at the top of the range, and 16 to 56 are half degrees, so 16 is
 * 8 °C and 56 is 28 °C, matching the ranges set in the constructor. update reads the shared
 * FritzState into mode, setpoint, room temperature, smart mode and error code. The set and send
 * methods turn user input into owner commands, update the same fields locally, then call
 * Owner.changed.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.Devices
{
  public class FritzThermostat : SOLNOTEC.BaseClass.CPLLCHVACDevice, IFritzDevice
  {
    public const string cNormal = "Normal";
    public const string cBoost = "Boost";
    public const string cWindowOpen = "Window Open";
    /// <summary>
    /// Length of a boost or window-open period requested by sendSmartCommand, clamped there to
    /// 1..1440 minutes. It is static, so it is shared by every instance.
    /// </summary>
    public static int boostMinutes = 30;
    public const int cHkrOff = 253;
    public const int cHkrOn = 254;
    /// <summary>
    /// In half degrees 42 is 21 °C. It is used when turning on without a valid stored setpoint.
    /// </summary>
    public const int cDefaultHeat = 42;

    public string Ain { get { return ID; } }

    private SOLNOTECFritz parent;

    public SOLNOTECFritz Owner { get { return parent; } }

    private void setOwner(SOLNOTECFritz value) { parent = value; }

    private FritzState deviceState;

    public FritzState State
    {
      get { return deviceState; }
      set { deviceState = value; }
    }

    public BaseClass.SOLNOTECBaseDevice Device { get { return this; } }

    private bool pending;

    public bool pendingRead
    {
      get { return pending; }
      set { pending = value; }
    }

    private long errorCode;

    public long ErrorCode { get { return errorCode; } }

    private void setErrorCode(long value) { errorCode = value; }

    public FritzThermostat(SOLNOTECFritz owner, FritzState state)
    {
      setOwner(owner);
      State = state;
      FritzDevice.establish(this, owner, state);
      isCentigrade = true;
      useSingleSetPoint = false;
      hasThermostat = true;
      hasSync = false;
      // All three ranges cover 8 to 28 °C in half-degree steps, which is what the Fritz encoding
      // can express. Cool and auto requests are routed to the heat setpoint.
      heat = new BaseClass.SOLNOTECRange { min = 8d, max = 28d, step = 0.5, value = 21d };
      cool = new BaseClass.SOLNOTECRange { min = 8d, max = 28d, step = 0.5, value = 21d };
      auto = new BaseClass.SOLNOTECRange { min = 8d, max = 28d, step = 0.5, value = 21d };
      modes = new Dictionary<string, string>
      {
        { SOLNOTECFritzLibrary.cCommandOff, SOLNOTECLanguage.CrestronModes_Off() },
        { SOLNOTECFritzLibrary.cCommandOn, SOLNOTECLanguage.CrestronModes_On() }
      };
      smartModes = new Dictionary<string, string>
      {
        { SOLNOTECFritzLibrary.cNormal, SOLNOTECLanguage.FritzSmartModes_Normal() },
        { SOLNOTECFritzLibrary.cBoost, SOLNOTECLanguage.FritzSmartModes_Boost() },
        { SOLNOTECFritzLibrary.cHoliday, SOLNOTECLanguage.FritzSmartModes_Away() }
      };
      // Runs once so the device starts out with the values of the state it was built from.
      update();
      isInitialized = true;
    }

    public override string ToString()
    {
      return string.Format(SOLNOTECLanguage.ByFritzDeviceFormat_Thermostat(), ID, Name, currentMode, currentTemp, heat.value, currentSmart, isAvailable);
    }

    public void update()
    {
      onConsole?.Invoke(SOLNOTECLanguage.ByFritzDeviceSummaryUpdate() + ID);
      // Any error below is reported through onException, and the fields not yet reached keep their
      // previous values.
      try
      {
        FritzDevice.available(this, Owner, State);
        long? hkr = State.getInt(SOLNOTECFritzLibrary.cName_hkr_tsoll);
        if (hkr.HasValue)
        {
          isOn = (hkr.Value != cHkrOff);
          currentMode = isOn ? SOLNOTECFritzLibrary.cCommandOn : SOLNOTECFritzLibrary.cCommandOff;
          acMode = isOn ? SOLNOTECLanguage.CrestronModes_On() : SOLNOTECLanguage.CrestronModes_Off();
          // 254 shows as the top of the range. Other values outside 16..56 leave heat.value
          // unchanged. Example: 43 gives 21.5.
          if (hkr.Value == cHkrOn) heat.value = heat.max;
          else if (hkr.Value >= 16L && hkr.Value <= 56L)
            heat.value = hkr.Value / 2d;
        }
        long? temp = State.getInt(FritzState.cTemperatureValue); // tenths of a degree Celsius
        long? tist = State.getInt(SOLNOTECFritzLibrary.cName_tist);
        // The tenths reading is preferred. tist is in half degrees and is only taken up to 120,
        // which is 60 °C. hasCurrentTemp still becomes true when only an out-of-range tist is
        // present, and currentTemp then keeps its previous value.
        if (temp.HasValue) currentTemp = temp.Value / 10d;
        else if (tist.HasValue && tist.Value <= 120L) currentTemp = tist.Value / 2d;
        if (temp.HasValue || tist.HasValue) hasCurrentTemp = true;
        // Boost wins over an open window. An open window is reported as the holiday smart mode,
        // which is the same key sendSmartCommand uses to request window-open.
        if (State.get(SOLNOTECFritzLibrary.cName_boostactive) == SOLNOTECFritzLibrary.cTrue) currentSmart = SOLNOTECFritzLibrary.cBoost;
        else if (State.get(SOLNOTECFritzLibrary.cName_windowopenactiv) == SOLNOTECFritzLibrary.cTrue) currentSmart = SOLNOTECFritzLibrary.cHoliday;
        else currentSmart = SOLNOTECFritzLibrary.cNormal;
        // A missing error code reads as 0.
        setErrorCode(State.getInt(SOLNOTECFritzLibrary.cErrorCode) ?? 0);
      }
      catch (Exception exception)
      {
        onException?.Invoke(SOLNOTECLanguage.ByFritzDeviceSummaryUpdate() + ID, exception);
      }
    }

    public override void sendModeCommand(string mode)
    {
      onConsole?.Invoke(SOLNOTECLanguage.ByFritzDeviceActionString_SentCommandToDevice() + ID + SOLNOTECLanguage.cText_TextCommand() + mode + SOLNOTECLanguage.cText_StatusReturn());
      // Off sends 253. On resends the setpoint the state last reported if it is a real
      // temperature, and otherwise sends 42 (21 °C), because resending 253 would keep the device
      // off.
      if (mode == SOLNOTECFritzLibrary.cCommandOff) { sendFritzSetPoint(cHkrOff); return; }
      if (mode == SOLNOTECFritzLibrary.cCommandOn)
      {
        long temp = State.getInt(SOLNOTECFritzLibrary.cName_hkr_tsoll) ?? 0;
        sendFritzSetPoint(temp >= 16L && temp <= 56L ? (int)temp : cDefaultHeat);
      }
    }

    public override void setHeatTemp(double temp)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.ByFritzThermostatActionString_SetTemperature(), ID, temp));
      // Doubles the temperature into half-degree units and clamps to 16..56. Example: 21.3 gives
      // round(42.6) = 43, which is 21.5 °C, and 30 clamps to 56. Math.Round rounds halves to even,
      // so 21.25 gives 42.5, which becomes 42.
      sendFritzSetPoint((int)Math.Min(56d, Math.Max(16d, Math.Round(temp * 2d))));
    }

    /// <summary>
    /// The device has a single setpoint, so auto requests, like cool requests below, go through
    /// setHeatTemp.
    /// </summary>
    public override void setAutoTemp(double temp)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.ByFritzThermostatActionString_SetAuto(), ID, temp));
      setHeatTemp(temp);
    }

    public override void setCoolTemp(double temp)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.ByFritzThermostatActionString_SetCool(), ID, temp));
      setHeatTemp(temp);
    }

    /// <summary>
    /// Sends the value and updates local state immediately instead of waiting for the next update.
    /// For 254, heat.value keeps its old value because that code carries no temperature.
    /// </summary>
    private void sendFritzSetPoint(int value)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.ByFritzDeviceActionString_SendSetPointToDevice(), ID, value));
      Owner.command(this, string.Format(SOLNOTECFritzLibrary.cWebFormat_TargetTemperature, value));
      isOn = (value != cHkrOff);
      currentMode = isOn ? SOLNOTECFritzLibrary.cCommandOn : SOLNOTECFritzLibrary.cCommandOff;
      acMode = isOn ? SOLNOTECLanguage.CrestronModes_On() : SOLNOTECLanguage.CrestronModes_Off();
      if (isOn && value != cHkrOn) heat.value = value / 2d;
      Owner.changed(this);
    }


    public override void sendSmartCommand(string command)
    {
      onConsole?.Invoke(SOLNOTECLanguage.ByFritzDeviceActionString_SentCommandToDevice() + ID + SOLNOTECLanguage.cText_TextCommand() + command + SOLNOTECLanguage.cText_StatusReturn());
      // The end time is now plus boostMinutes clamped to 1..1440, in Unix seconds. It is computed
      // even for commands that do not use it.
      long endTimestamp = DateTimeOffset.UtcNow.AddMinutes(Math.Min(1440, Math.Max(1, boostMinutes))).ToUnixTimeSeconds();
      if (command == SOLNOTECFritzLibrary.cBoost) {Owner.command(this, string.Format(SOLNOTECFritzLibrary.cWebFormat_Boost, endTimestamp));}
      else if (command == SOLNOTECFritzLibrary.cHoliday) {Owner.command(this, string.Format(SOLNOTECFritzLibrary.cWebFormat_WindowOpen, endTimestamp));}
      else if (command == SOLNOTECFritzLibrary.cNormal)
      {
        // Normal ends only the mode currently shown. If neither mode is active, no command is
        // sent, but currentSmart still becomes Normal.
        if (currentSmart == SOLNOTECFritzLibrary.cBoost) Owner.command(this, SOLNOTECFritzLibrary.cWebFormat_EndBoost);
        if (currentSmart == SOLNOTECFritzLibrary.cHoliday) Owner.command(this, SOLNOTECFritzLibrary.cWebFormat_EndWindowOpen);
      }
      else return;
      // Unknown commands have already returned without touching currentSmart. For known commands,
      // the new mode is set before the device confirms it.
      currentSmart = command;
      Owner.changed(this);
    }
  }
}
