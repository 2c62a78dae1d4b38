/*
 * Shows a list-buttons device as a button list in the host's UI: the device's button names are
 * the labels, and a press on button i goes to the device's setPress(i, names).
 */
namespace SOLNOTEC.SDK.Device
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using SOLNOTEC.BaseClass;
  using SOLNOTEC.SDK.Extension;

  public class CPLLCSDKDeviceButtonList
  {
    /// <summary>How the host draws the list</summary>
    public class Parameter
    {
      public string coverType = string.Empty;
    }

    public Action<string> onConsole;

    public readonly Parameter parameter = new Parameter();

    protected readonly ICPLLCOwner _owner;

    protected readonly SOLNOTECListButtonsDevice _device;

    protected readonly CPLLCSDKExtensionUIButtonList _list;

    private string[] names = new string[0];

    public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
    {
      _owner = owner;
      _device = device;
      Key = device.ID;
      _list = newList(item, number);
      _list.onPress = press;
    }

    /// <summary>The device's id</summary>
    public string Key { get; private set; }

    /// <summary>The buttons the host shows</summary>
    public CPLLCSDKExtensionUIButtonList List
    {
      get { return _list; }
    }

    protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number)
    {
      return new CPLLCSDKExtensionUIButtonList(_owner, parameter.coverType, 100, item, number);
    }

    /// <summary>Puts the device's button names on the list</summary>
    public void setNames(IEnumerable<string> values)
    {
      onConsole?.Invoke($"{Key}.setNames");
      names = values.ToArray();
      _list.setLabels(names);
    }

    private void press(int index)
    {
      onConsole?.Invoke($"{Key}.press: {index}");
      _device.setPress(index, names);
    }
  }
}
