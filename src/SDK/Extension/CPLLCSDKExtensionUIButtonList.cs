/*
 * A button list in the host's UI: up to number labelled buttons, and an interlocked variant whose
 * pressed button becomes the current one.
 */
namespace SOLNOTEC.SDK.Extension
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public class CPLLCSDKExtensionUIButtonList
  {
    public Action<int> onPress;

    public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int join, string item, int number)
    {
      Owner = owner;
      CoverType = coverType;
      Join = join;
      Item = item;
      Number = number;
    }

    public ICPLLCOwner Owner { get; private set; }

    public string CoverType { get; private set; }

    /// <summary>First join of the list on the host's panel</summary>
    public int Join { get; private set; }

    public string Item { get; private set; }

    /// <summary>Most buttons shown</summary>
    public int Number { get; private set; }

    public List<string> Labels { get; private set; } = new List<string>();

    /// <summary>Labels the first Number buttons</summary>
    public void setLabels(IEnumerable<string> labels)
    {
      Labels = labels.Take(Number).ToList();
    }

    /// <summary>Presses the button; false when there is no such button</summary>
    public virtual bool press(int index)
    {
      if (index < 0 || index >= Labels.Count) return false;
      onPress?.Invoke(index);
      return true;
    }
  }

  public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
  {
    public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int join, string item, int number)
      : base(owner, coverType, join, item, number)
    {
    }

    /// <summary>Label of the selected button, "" before any</summary>
    public string Current { get; private set; } = string.Empty;

    public override bool press(int index)
    {
      if (index < 0 || index >= Labels.Count) return false;
      Current = Labels[index];
      return base.press(index);
    }

    /// <summary>Selects the button of that label without pressing it</summary>
    public void setMode(string name)
    {
      if (Labels.Contains(name)) Current = name;
    }
  }
}
