/*
 * Exposes the templates configured on the owning Fritz device as a list of pressable buttons. take
 * rebuilds the uid and name list from a template XML element, and update copies the owner's online
 * state into availability. setPress asks the owner to apply the template at the pressed index. The
 * entries list is shared by these paths and is only read or replaced under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SOLNOTEC.Devices
{
  public class FritzTemplates : SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice, IFritzDevice
  {
    public const string cId = "templates";

    private SOLNOTECFritz parent;

    public string Ain { get { return CPLLCDDVC01ItemKeys.cTemplates; } }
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

    /// <summary>
    /// Pairs of template uid (Key) and display name (Value), kept in the order the XML listed them.
    /// Button indexes in setPress refer to this order.
    /// </summary>
    private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

    public int Count { get { lock (entries) return entries.Count; } }

    public FritzTemplates(SOLNOTECFritz owner)
    {
      setOwner(owner);
      usePress = true;
      ID = CPLLCDDVC01ItemKeys.cTemplates;
      Name = CPLLCDDVC01ItemKeys.cTemplates;
      Address = owner.Address;
      Manufacturer = CPLLCDDVC01ItemKeys.cTemplates;
      Model = SOLNOTECLanguage.FritzDeviceTypeNames_Templates();
      isInitialized = true;
    }

    public override string ToString()
    {
      return string.Format(SOLNOTECLanguage.ByDeviceDebugString_Templates(), string.Join(SOLNOTECConstants.cSPC, Names()), isAvailable);
    }

    public List<string> Names()
    {
      lock (entries)
        return entries.Select(i => i.Value).ToList();
    }

    /// <summary>
    /// Returns true only when the ordered list of names changed, so callers know to refresh
    /// buttons. A uid change under the same names returns false. A null element returns false and
    /// leaves the current entries untouched.
    /// </summary>
    public bool take(XmlElement list)
    {
      onConsole?.Invoke(SOLNOTECLanguage.ByDeviceActionString_Templates());
      if (list == null) return false;
      var templates = new List<KeyValuePair<string, string>>();
      foreach (var node in list.SelectNodes(SOLNOTECFritzLibrary.cEPath_Template))
      {
        var template = node as XmlElement;
        if (template == null) continue;
        var key = template.GetAttribute(SOLNOTECFritzLibrary.cUID) ?? string.Empty;
        var name = (template.SelectSingleNode(SOLNOTECFritzLibrary.cName)?.InnerText ?? string.Empty).Trim();
        var helper = template.GetAttribute(SOLNOTECFritzLibrary.cTemplateType) == SOLNOTECFritzLibrary.cHelper;
        var apply = template.SelectSingleNode(SOLNOTECFritzLibrary.cEPath_ApplyMask) != null;
        // Templates without a uid or with a blank trimmed name are skipped. Helper templates are
        // also skipped unless they carry an apply mask node.
        if (key == string.Empty || name == string.Empty) continue;
        if (helper && !apply) continue;
        templates.Add(new KeyValuePair<string, string>(key, name));
      }
      var diff = false;
      lock (entries)
      {
        // The comparison is by name sequence only, so reordering, adding or removing a template
        // all count as a change.
        diff = !templates.Select(i => i.Value).SequenceEqual(entries.Select(i => i.Value));
        entries.Clear();
        entries.AddRange(templates);
      }
      return diff;
    }

    public void update()
    {
      onConsole?.Invoke(SOLNOTECLanguage.ByDeviceActionString_Updating());
      isAvailable = Owner.isOnline;
    }

    public override void setPress(int index, string[] values)
    {
      onConsole?.Invoke(string.Format(SOLNOTECLanguage.ByFritzActionString_PressTemplate(), index));
      KeyValuePair<string, string> template;
      lock (entries)
      {
        // Out-of-range presses are ignored. The pair is copied while the lock is held, and
        // applyTemplate runs after the lock is released.
        if (index < 0 || index >= entries.Count) return;
        template = entries[index];
      }
      Owner.applyTemplate(template.Key);
    }
  }
}
