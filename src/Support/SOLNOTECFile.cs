/*
 * File calls of the licence helpers, each on a folder and a file name, and the patterns that read
 * the embedded licence resource.
 */
namespace SOLNOTEC.Support
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  public static class SOLNOTECFile
  {
    /// <summary>Group 1 is the driver version of the licence resource</summary>
    public const string cVersion = "<version>\\s*([^<]*?)\\s*</version>";

    public static void EnsureDirectory(string folder)
    {
      Directory.CreateDirectory(folder);
    }

    /// <summary>Names of the files in the folder that fit the pattern</summary>
    public static List<string> List(string folder, string pattern)
    {
      return Directory.GetFiles(folder, pattern).Select(Path.GetFileName).ToList();
    }

    public static bool Exists(string folder, string name)
    {
      return File.Exists(Path.Combine(folder, name));
    }

    /// <summary>Writes beside the file, then moves it in place</summary>
    public static void WriteAtomic(string folder, string name, string text)
    {
      string path = Path.Combine(folder, name);
      File.WriteAllText(path + ".tmp", text);
      File.Move(path + ".tmp", path, true);
    }

    public static void Delete(string folder, string name)
    {
      File.Delete(Path.Combine(folder, name));
    }
  }

  public static class SOLNOTECFileKeys
  {
    /// <summary>Group 1 says whether the licence is required</summary>
    public const string cRequired = "<required>\\s*([^<]*?)\\s*</required>";
  }

  public static class SOLNOTECProjectLibrary
  {
    /// <summary>Suffix of the licence resource after the assembly name</summary>
    public const string cLicense = ".license.xml";
  }

  /// <summary>The parts of a licence file name</summary>
  public class SkuKey
  {
    public string sku;
    public string key;
    public string id;
    public string version;
    public string bundle;
    public bool isEntry;
  }
}
