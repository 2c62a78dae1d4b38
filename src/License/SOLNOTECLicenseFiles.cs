/*
 * Builds, parses and manages license-related files whose names carry the license data. A name is a
 * key and a SKU, optionally followed by id, version and bundle, joined with the separator from
 * SOLNOTECLicensePaths. entryName and freeName build names after sanitizing each part, and parse
 * splits them back into a SkuKey. Other members create the folders, write empty flag files, list,
 * delete and test for files, and read version and license-required settings from a resource
 * embedded in the driver assembly. File errors go to onException and produce an empty or false
 * result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using SOLNOTEC.Support;

namespace SOLNOTEC.License
{
  public static class SOLNOTECLicenseFiles
  {
    public static Action<string> onConsole;
    public static Action<string, Exception> onException;

    public static void ensureDirs()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_EnsureDirs());
      try
      {
        SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cRoot);
        SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cExtensions);
        SOLNOTECFile.EnsureDirectory(SOLNOTECLicensePaths.cDebug);
      }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_EnsureDirs(), exception); }
    }

    public static void clearFolder(string folder)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_ClearFolder() + folder);
      // Each file is removed through delete, which reports its own errors, so one failing file
      // does not stop the rest. Only a listing failure reaches this catch.
      try { foreach (var name in SOLNOTECFile.List(folder, SOLNOTECConstants.cAllFiles)) delete(folder, name); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_ClearFolderSubject(), exception); }
    }

    public static string entryName(string sku, string key, string id = "", string version = "", string bundle = "")
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_EntryName() + sku + SOLNOTECConstants.cSPC + id + SOLNOTECConstants.cSPC + version + SOLNOTECConstants.cSPC + bundle);
      // The key is normalized by fileKey first, so an empty key becomes NO-KEY and a malformed one
      // becomes INVALID-KEY in the name.
      return entry(fileKey(key), sku, id, version, bundle);
    }

    private static string entry(string key, string sku, string entryId, string entryVersion, string entryBundle)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_Entry() + sku + SOLNOTECConstants.cSPC + entryId + SOLNOTECConstants.cSPC + entryVersion + SOLNOTECConstants.cSPC + entryBundle);
      var head = string.Format(SOLNOTECConstants.cTextPair, key, SOLNOTECLicensePaths.cSep, sku);
      var id = fileId(entryId);
      var version = fileVersion(entryVersion);
      // Unknown bundles are dropped. A bundle forces the id and version slots to be written even
      // when they are empty, and a version without an id still keeps an empty id slot. This keeps
      // the part positions that parse relies on.
      var bundle = isBundle(entryBundle) ? entryBundle : string.Empty;
      if (bundle != string.Empty) return string.Format(SOLNOTECConstants.cText4, head, SOLNOTECLicensePaths.cSep, id, SOLNOTECLicensePaths.cSep, version, SOLNOTECLicensePaths.cSep, bundle);
      if (version != string.Empty) return string.Format(SOLNOTECConstants.cText3, head, SOLNOTECLicensePaths.cSep, id, SOLNOTECLicensePaths.cSep, version);
      return id != string.Empty ? string.Format(SOLNOTECConstants.cTextPair, head, SOLNOTECLicensePaths.cSep, id) : head;
    }

    /// <summary>
    /// Keeps only digits and dots, up to 16 characters. Example: " v1.2.3-beta " gives "1.2.3".
    /// </summary>
    public static string fileVersion(string version)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_FileVersion());
      var result = string.Empty;
      var clean = (version ?? string.Empty).Trim();
      for (var i = 0; i < clean.Length; i++)
      {
        var c = clean[i];
        if (result.Length == 16) break;
        if (c == '.' || (c >= '0' && c <= '9')) result += c;
      }
      return result;
    }

    /// <summary>
    /// Keeps only ASCII letters and digits, up to 32 characters, so the separator can never appear
    /// in an id. Example: "ab-12_cd" gives "ab12cd".
    /// </summary>
    public static string fileId(string id)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_FileId());
      var result = string.Empty;
      var clean = (id ?? string.Empty).Trim();
      for (var i = 0; i < clean.Length; i++)
      {
        var c = clean[i];
        if (result.Length == 32) break;
        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')) result += c;
      }
      return result;
    }

    /// <summary>
    /// After trimming and upper-casing, accepts only hex digits and dashes, at most 64 characters.
    /// Examples: "ab12-cd" gives "AB12-CD", an empty key gives NO-KEY, and "xyz" gives INVALID-KEY.
    /// </summary>
    public static string fileKey(string key)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_FileKey());
      var clean = (key ?? string.Empty).Trim().ToUpper();
      if (clean == string.Empty) return SOLNOTECLicensePaths.cNoKey;
      if (clean.Length > 64) return SOLNOTECLicensePaths.cBadKey;
      foreach (var c in clean)
      {
        if (c == '-') continue;
        if (c < '0' || c > '9')
        {
          if (c < 'A' || c > 'F') return SOLNOTECLicensePaths.cBadKey;
        }
      }
      return clean;
    }

    public static string freeName(string sku, string id = "", string version = "")
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_FreeName() + sku + SOLNOTECConstants.cSPC + id + SOLNOTECConstants.cSPC + version);
      // FREE is passed straight to entry because fileKey would turn it into INVALID-KEY, since R
      // is not a hex digit.
      return entry(SOLNOTECLicensePaths.cFreeKey, sku, id, version, string.Empty);
    }

    public static bool isFree(SkuKey sk)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_IsFree() + sk.sku);
      // Plain file names that did not parse as entries never count as free.
      return sk.isEntry && string.Equals(sk.key, SOLNOTECLicensePaths.cFreeKey, StringComparison.Ordinal);
    }

    public static string siteName(string key)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_SiteName());
      return entryName(SOLNOTECLicensePaths.cSiteSku, key);
    }

    public static bool isBundle(string bundle)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_IsBundle() + bundle);
      // Only names listed in cBundles count, and null or empty is never a bundle.
      return !string.IsNullOrEmpty(bundle) && Array.IndexOf(SOLNOTECLicensePaths.cBundles, bundle) >= 0;
    }

    public static string bundleSku(string bundle)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_BundleSku() + bundle);
      return isBundle(bundle) ? SOLNOTECLicensePaths.cBundlePrefix + bundle : string.Empty;
    }

    /// <summary>
    /// Compares exactly and case-sensitively against the prefix plus each listed bundle. No match
    /// returns an empty string.
    /// </summary>
    public static string bundleOfSku(string sku)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_BundleOfSku() + sku);
      foreach (var bundle in SOLNOTECLicensePaths.cBundles)
      {
        if (string.Equals(sku, SOLNOTECLicensePaths.cBundlePrefix + bundle, StringComparison.Ordinal)) return bundle;
      }
      return string.Empty;
    }

    public static string bundleName(string bundle, string key)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_BundleName() + bundle);
      return entryName(bundleSku(bundle), key);
    }

    public static void writeFlag(string folder, string name)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_WriteFlag() + folder + SOLNOTECConstants.cSPC + name);
      writeFlagFile(folder, name);
    }

    private static void writeFlagFile(string folder, string name)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_WriteFlag() + folder + SOLNOTECConstants.cSPC + name);
      // An existing flag is left as it is. New flags are written empty, so only the file's
      // presence matters.
      try { if (!SOLNOTECFile.Exists(folder, name)) SOLNOTECFile.WriteAtomic(folder, name, string.Empty); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_WriteFlag(), exception); }
    }

    public static void delete(string folder, string name)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_Delete() + folder + SOLNOTECConstants.cSPC + name);
      try { SOLNOTECFile.Delete(folder, name); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_Delete(), exception); }
    }

    public static SkuKey parse(string name)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_Parse() + name);
      // Names with 2 to 5 parts are entries: part 0 is the key (NO-KEY reads as empty), followed
      // by SKU, id, version and bundle by position, so "A~B~C" gives key A, SKU B and id C. Any
      // other name is returned whole as the SKU with isEntry false.
      var parts = (name ?? string.Empty).Split(SOLNOTECLicensePaths.cSep);
      var structured = parts.Length >= 2 && parts.Length <= 5;
      return new SkuKey
      {
        sku = structured ? parts[1] : (name ?? string.Empty),
        key = structured && parts[0] != SOLNOTECLicensePaths.cNoKey ? parts[0] : string.Empty,
        id = structured && parts.Length >= 3 ? parts[2] : string.Empty,
        version = structured && parts.Length >= 4 ? parts[3] : string.Empty,
        bundle = structured && parts.Length == 5 ? parts[4] : string.Empty,
        isEntry = structured
      };
    }

    public static List<SkuKey> list(string folder)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_List() + folder);
      var entries = new List<SkuKey>();
      // Every file is returned, including names that are not entries. A listing error returns
      // whatever was collected so far.
      try { foreach (var name in SOLNOTECFile.List(folder, SOLNOTECConstants.cAllFiles)) entries.Add(parse(name)); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_List(), exception); }
      return entries;
    }

    public static string driverVersion(Assembly assembly)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_DriverVersion());
      // Returns group 1 of the version pattern. A missing resource or no match gives an empty
      // string.
      var match = Regex.Match(resource(assembly), SOLNOTECFile.cVersion);
      return match.Success ? match.Groups[1].Value : string.Empty;
    }

    public static bool? licenseRequired(Assembly assembly)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_LicenseRequired());
      var match = Regex.Match(resource(assembly), SOLNOTECFileKeys.cRequired, RegexOptions.IgnoreCase);
      // Null when the setting is absent. Otherwise true only when its value equals the XML
      // constant, ignoring case.
      return match.Success ? string.Equals(match.Groups[1].Value, SOLNOTECConstants.cXml, StringComparison.OrdinalIgnoreCase) : new Nullable<bool>();
    }

    private static string resource(Assembly assembly)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_Resource());
      try
      {
        // Uses the first manifest resource whose name ends with the assembly name plus the license
        // suffix, compared case-insensitively. If none is found, the result is an empty string.
        var wanted = assembly.GetName().Name + SOLNOTECProjectLibrary.cLicense;
        foreach (var name in assembly.GetManifestResourceNames())
        {
          if (!name.EndsWith(wanted, StringComparison.OrdinalIgnoreCase)) continue;
          using (var stream = assembly.GetManifestResourceStream(name))
          using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
        }
      }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_Resource(), exception); }
      return string.Empty;
    }

    public static bool isDevelopment()
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_IsDevelopment());
      try { return SOLNOTECFile.Exists(SOLNOTECLicensePaths.cRoot, SOLNOTECLicensePaths.cDevelopment); }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_IsDevelopment(), exception); }
      return false;
    }

    public static bool flagExists(string folder, string sku)
    {
      onConsole?.Invoke(SOLNOTECLanguage.CLicenseFiles_FlagExists() + folder + SOLNOTECConstants.cSPC + sku);
      try
      {
        // A file named after the SKU or a file named ALL both count. File errors count as absent.
        if (SOLNOTECFile.Exists(folder, sku)) return true;
        if (SOLNOTECFile.Exists(folder, SOLNOTECLicensePaths.cAll)) return true;
      }
      catch (Exception exception) { onException?.Invoke(SOLNOTECLanguage.CLicenseFiles_Flag(), exception); }
      return false;
    }
  }
}
