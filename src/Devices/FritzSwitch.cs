/*
 * Mirrors a switchable device as a relay shadow. The constructor decides whether the device is an
 * outlet, and that choice sets both the node update reads and the command InvokeSetOn sends. A
 * command sets isOn and state at once and notifies the owner a single time; the next record from
 * the gateway overwrites them.
 */
namespace SOLNOTEC.Devices
{
  using System;

  using SOLNOTEC.BaseClass;

  /// <summary>
  /// Shadow of a switchable FRITZ!DECT device: an outlet with its own switch node, or a device switched
  /// through the simple on/off command. An absent state keeps the prior isOn.
  /// </summary>
  public partial class FritzSwitch : SOLNOTECRelayDevice, IFritzDevice
  {
    /// <summary>Binds to its project driver; a switch node marks an outlet</summary>
    public FritzSwitch(SOLNOTECFritz owner, FritzState state)
    {
      Owner = owner;
      State = state;
      hasTransition = false;
      FritzDevice.establish(this, owner, state);
      // Only the switch node makes an outlet; unit types 262 and 263 below change the category but
      // not the command path.
      isOutlet = state.hasNode(FritzState.cSwitch);
      // Example: a device with unit type 262 but no switch node gets category outlet and still
      // uses the simple on/off command.
      Category = isOutlet || state.UnitType == 262 || state.UnitType == 263 ? SOLNOTECSwitchCat.outlet : SOLNOTECSwitchCat.generic;
      update();
      isInitialized = true;
    }

    /// <summary>The AIN</summary>
    public string Ain => ID;

    /// <summary>Parent project driver, receiver of commands</summary>
    public SOLNOTECFritz Owner { get; private set; }

    /// <summary>Current discovery state</summary>
    public FritzState State { get; set; }

    /// <summary>This device's presence flags</summary>
    public SOLNOTECBaseDevice Device => this;

    /// <summary>Pending-read marker kept for the owner</summary>
    public bool pendingRead { get; set; }

    /// <summary>Outlet for outlets and unit types 262/263, generic otherwise</summary>
    public SOLNOTECSwitchCat Category { get; private set; }

    /// <summary>True for an outlet, which reports and switches through its own switch node</summary>
    public bool isOutlet { get; private set; }

    public override string ToString()
    {
      return string.Format("Switch:\n{{ ID={0}, Name={1}, Category={2}, isOn={3}, isAvailable={4} }}",
        ID, Name, Category, isOn, isAvailable);
    }

    /// <summary>Apply the current state record: an outlet reads its switch state, any other device the common state</summary>
    public void update()
    {
      onConsole?.Invoke(cLog + ID);
      try
      {
        FritzDevice.available(this, Owner, State);
        // A missing node returns early after availability is set, keeping the previous isOn and
        // state.
        string value = State.get(isOutlet ? FritzState.cPlugState : FritzState.cState);
        if (value == null)
        {
          return;
        }
        // Active means on, shown as opened; commands use the same mapping.
        isOn = value == FritzState.cActive;
        state = isOn ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
      }
      catch (Exception e)
      {
        onException?.Invoke(cLog + ID, e);
      }
    }

    /// <summary>setClose switches the device on</summary>
    public override void setClose()
    {
      onConsole?.Invoke(cLogSetClose + ID);
      // After setClose the shadow shows isOn true with state opened.
      this.InvokeSetOn(true);
    }

    /// <summary>setOpen switches the device off</summary>
    public override void setOpen()
    {
      onConsole?.Invoke(cLogSetOpen + ID);
      this.InvokeSetOn(false);
    }

    /// <summary>Sends the switch command and mirrors it in the shadow</summary>
    private void InvokeSetOn(bool on)
    {
      onConsole?.Invoke(string.Format(cLogOnTrace, ID, on));
      // An outlet gets the fixed on or off command; any other device gets the on/off template
      // filled with 1 or 0.
      Owner.command(this, isOutlet ? on ? FritzState.cOutletOn : FritzState.cOutletOff : string.Format(FritzState.cOnOffSet, on ? 1 : 0));
      this.isOn = on;
      this.state = on ? SOLNOTECMoveState.opened : SOLNOTECMoveState.closed;
      Owner.changed(this);
    }
  }
}
