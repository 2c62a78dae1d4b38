/*
 * The light shadow base: level, hue and saturation are fractions 0..1, mapped to and from the
 * device's ranges by the scales.
 */
namespace SOLNOTEC.BaseClass
{
  using System;

  /// <summary>Maps a fraction 0..1 to and from a device range</summary>
  public class SOLNOTECScale
  {
    public long deviceMin;
    public long deviceMax = 1;

    public double fromDevice(long value)
    {
      return deviceMax == deviceMin ? 0 : (double)(value - deviceMin) / (deviceMax - deviceMin);
    }

    public long toDevice(double value)
    {
      return (long)Math.Round(deviceMin + value * (deviceMax - deviceMin));
    }
  }

  public abstract class SOLNOTECLightDevice : SOLNOTECBaseDevice
  {
    public bool isOn;
    public double I;
    public double H;
    public double S;
    public int T;
    public int R;
    public int G;
    public int B;
    public SOLNOTECLightMode Mode;
    public SOLNOTECRange cct = new SOLNOTECRange();
    public bool isDimmable;
    public bool isColor;
    public bool isCCT;
    public bool hasIntRamp;
    public bool hasCCTRamp;
    public SOLNOTECScale IScale = new SOLNOTECScale();
    public SOLNOTECScale HScale = new SOLNOTECScale();
    public SOLNOTECScale SScale = new SOLNOTECScale();

    public virtual void setOn() { }
    public virtual void setOff() { }
    public virtual void setI() { }
    public virtual void setT() { }
    public virtual void setTV() { }
    public virtual void setH() { }
    public virtual void setS() { }
    public virtual void setHSV() { }
    public virtual void setRGB() { }

    /// <summary>Sets H, S and I (the value) of the light from its R, G and B (0..255)</summary>
    public static void RGBtoHSV(SOLNOTECLightDevice light)
    {
      double r = Math.Min(255, Math.Max(0, light.R)) / 255d;
      double g = Math.Min(255, Math.Max(0, light.G)) / 255d;
      double b = Math.Min(255, Math.Max(0, light.B)) / 255d;
      double max = Math.Max(r, Math.Max(g, b));
      double delta = max - Math.Min(r, Math.Min(g, b));
      double hue = 0;
      if (delta > 0)
      {
        if (max == r) hue = ((g - b) / delta + 6) % 6;
        else if (max == g) hue = (b - r) / delta + 2;
        else hue = (r - g) / delta + 4;
      }
      light.H = hue / 6;
      light.S = max == 0 ? 0 : delta / max;
      light.I = max;
    }
  }
}
