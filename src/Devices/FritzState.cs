/*
 * Wraps one device or group XML element. The constructor copies the identity attributes and the
 * function bitmask once, while the other accessors query the element by XPath on every call. get
 * underlies getInt, isPresent and UnitType, so all of them see trimmed text and treat empty text
 * as absent.
 */
namespace SOLNOTEC.Devices
{
  using System;
  using System.Globalization;
  using System.Xml;

  /// <summary>
  /// One device or group element of the discovery result: identity attributes, function bits and
  /// accessors for its child nodes.
  /// </summary>
  public partial class FritzState
  {
    private const string cUnitType = "etsiunitinfo/unittype";
    private const string cPresent = "present";
    private const string cName = "name";

    /// <summary>Reads the identity of a device or group element; an empty name falls back to the AIN</summary>
    public FritzState(XmlElement element)
    {
      Element = element;
      // The AIN is trimmed; establish makes it the shadow id.
      Ain = (element.GetAttribute("identifier") ?? string.Empty).Trim();
      Id = element.GetAttribute("id") ?? string.Empty;
      Product = element.GetAttribute("productname") ?? string.Empty;
      Firmware = element.GetAttribute("fwversion") ?? string.Empty;
      Maker = element.GetAttribute(FritzState.cManufacturer) ?? string.Empty;
      isGroup = element.Name == FritzState.cGroup;
      // The name comes from a child node rather than an attribute, and a blank name falls back to
      // the AIN below.
      Name = (get(FritzState.cName) ?? string.Empty).Trim();
      if (Name == string.Empty)
      {
        Name = Ain;
      }
      long bits;
      // An unparseable bitmask leaves Bits at 0, so every has() test fails.
      if (long.TryParse(element.GetAttribute(FritzState.cBitmask) ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out bits))
      {
        Bits = bits;
      }
    }

    /// <summary>The source node this record adapts</summary>
    public XmlElement Element { get; private set; }

    /// <summary>The AIN, the device's identity in every command</summary>
    public string Ain { get; private set; }

    /// <summary>The gateway's id of the device</summary>
    public string Id { get; private set; }

    /// <summary>Function bitmask; tested with has()</summary>
    public long Bits { get; private set; }

    /// <summary>Product name</summary>
    public string Product { get; private set; }

    /// <summary>Firmware version</summary>
    public string Firmware { get; private set; }

    /// <summary>Manufacturer reported by the device</summary>
    public string Maker { get; private set; }

    /// <summary>Device name, or the AIN when it has none</summary>
    public string Name { get; private set; }

    /// <summary>True for a group element</summary>
    public bool isGroup { get; private set; }

    /// <summary>True only when the device reports itself present</summary>
    public bool isPresent
    {
      // Any text other than exactly 1, or a missing node, means not present.
      get { return get(FritzState.cPresent) == "1"; }
    }

    /// <summary>The unit type, 0 when absent</summary>
    public int UnitType
    {
      // The path selects the HAN-FUN unit type node; a missing or non-integer value gives 0, which
      // matches none of the unit types tested in FritzMeasure or FritzSwitch.
      get { return (int)getInt(FritzState.cUnitType).GetValueOrDefault(); }
    }

    /// <summary>The element's XML as it is</summary>
    public string Signature
    {
      get { return Element?.OuterXml ?? string.Empty; }
    }

    public override string ToString()
    {
      return string.Format("State:\n{{ Ain={0}, Name={1}, Product={2}, Bits={3}, UnitType={4}, isPresent={5} }}", Ain, Name, Product, Bits, UnitType, isPresent);
    }

    /// <summary>True when the function bit is set</summary>
    /// <param name="bit">The function bit</param>
    public bool has(int bit)
    {
      // Shift binds tighter than &, so this tests the bit at position bit. Example: Bits 65536
      // gives has(16) true and has(17) false.
      return (Bits & 1L << bit) != 0L;
    }

    /// <summary>Trimmed text of the node at the path, null when absent or empty</summary>
    public string get(string path)
    {
      XmlNode e = Element?.SelectSingleNode(path);
      string value = e == null ? null : e.InnerText?.Trim();
      // Text that is only whitespace trims to empty and is reported as null.
      return string.IsNullOrEmpty(value) ? null : value;
    }

    /// <summary>True when a node exists at the path</summary>
    public bool hasNode(string path)
    {
      return Element?.SelectSingleNode(path) != null;
    }

    /// <summary>The attribute of the element at the path, "" when the element or attribute is absent</summary>
    public string attribute(string path, string name)
    {
      // The result is empty rather than null, so callers compare it with == and need no null
      // check.
      return (Element?.SelectSingleNode(path) as XmlElement)?.GetAttribute(name) ?? string.Empty;
    }

    /// <summary>The integer value of the node at the path, null when absent or not an integer</summary>
    public long? getInt(string path)
    {
      long v;
      string value = get(path);
      // Example: " 42 " gives 42 after trimming, while "4.2" or "abc" gives null.
      return value != null && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long?)null;
    }
  }
}
