/*
 * Gathers resource bundles from loaded assemblies that carry the AceAssembly attribute and hold a
 * type named Heb, then looks strings up across them. The static constructor scans the assemblies
 * already loaded and subscribes to AssemblyLoad, so assemblies loaded later are added to the same
 * locked list. GetString returns the first non-empty match in list order. At design time the list
 * stays empty, so every lookup returns its key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Reflection;
using System.Collections.ObjectModel;

namespace Solvelin.Ace.Util {
  public class Locale {
    private static List<ResourceManager> m_HebResourceManagers;
    static Locale() {
      m_HebResourceManagers = new List<ResourceManager>();

      if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) {
        return;
      }
      ReadOnlyCollection<Assembly> assemblies;
      if (AceEnvironment.Instance == null) {
        assemblies = new ReadOnlyCollection<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
      } else {
        assemblies = AceEnvironment.Instance.LoadedAssemblies;
      }
      AppDomain.CurrentDomain.AssemblyLoad += HandleAssemblyLoaded;
      foreach (Assembly ass in assemblies) {
        ResourceManager r = GetHebResourceManager(ass);
        if (r != null) {
          m_HebResourceManagers.Add(r);
        }
      }
    }
    /// <summary>
    /// Returns null when the assembly lacks the AceAssembly attribute or has no Heb type; otherwise
    /// the Heb type's full name becomes the resource base name.
    /// </summary>
    private static ResourceManager GetHebResourceManager(Assembly assembly) {
      if (Reflection.GetAttribute(typeof(AceAssembly), assembly) == null) {
        //No need to search in assemblies without the attribute
        return null;
      }
      string baseName = GetHebResourceBaseName(assembly);
      if (String.IsNullOrEmpty(baseName)) {
        return null;
      }
      return new ResourceManager(baseName, assembly);
    }
    private static void HandleAssemblyLoaded(object sender, AssemblyLoadEventArgs args) {
      ResourceManager r = GetHebResourceManager(args.LoadedAssembly);
      if (r == null) {
        return;
      }
      lock (m_HebResourceManagers) {
        m_HebResourceManagers.Add(r);
      }
    }
    private static string GetHebResourceBaseName(Assembly assembly) {
      try {
        Type[] types = assembly.GetTypes();
        foreach (Type t in types) {
          // The first type named Heb wins; if the assembly's types cannot be loaded, the catch
          // logs it and the assembly contributes no bundle.
          if (t.Name == "Heb") {

            return t.FullName;
          }
        }
        return null;
      }
      catch (Exception ex) {
        Lanralin.Logger.WriteInfo("Failed to load types for {0}. {1}", assembly.GetName().FullName, ex.Message);
        return null;
      }
    }
    public static string GetString(string str) {
      ResourceManager[] managers;
      // A copy is read, so a bundle added by an assembly loading meanwhile does not break the loop.
      lock (m_HebResourceManagers) {
        managers = m_HebResourceManagers.ToArray();
      }
      foreach (ResourceManager r in managers) {
        try {
          string o = r.GetString(str);
          if (!String.IsNullOrEmpty(o)) {
            return o;
          }
        }
        catch (MissingManifestResourceException ex) {
          // A bundle whose resources are missing is logged, and the search continues with the next
          // bundle.
          Lanralin.Logger.WriteException(ex, string.Format("Couldn't load resource '{0}'.", r.BaseName));
        }
      }
      // With no match the key comes back unchanged, e.g. GetString("Save") gives "Save".
      return str;
    }
  }
}
