// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// Reads the add-in's Config.daml the way the host finds the add-in's parts in it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace ArcGIS.Desktop.Framework
{
  /// <summary>The add-in's Config.daml and the classes it names.</summary>
  internal sealed class DamlConfig
  {
    internal const string FileName = "Config.daml";

    private static readonly object _lock = new object();
    private static DamlConfig _current;

    private DamlConfig(string filePath, XElement root)
    {
      FilePath = filePath;
      Root = root;
    }

    /// <summary>Where the file was found.</summary>
    internal string FilePath { get; private set; }

    internal XElement Root { get; private set; }

    /// <summary>
    /// The Config.daml in the application's base folder, else the first one beside a loaded
    /// assembly; null when there is none (not remembered, so a later call looks again).
    /// </summary>
    internal static DamlConfig Current
    {
      get
      {
        lock (_lock)
        {
          if (_current == null)
          {
            string path = FindFile();
            if (path != null)
              _current = new DamlConfig(path, XDocument.Load(path).Root);
          }
          return _current;
        }
      }
    }

    private static string FindFile()
    {
      List<string> folders = new List<string>();
      folders.Add(AppDomain.CurrentDomain.BaseDirectory);
      foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
      {
        string location = AssemblyLocation(asm);
        if (!string.IsNullOrEmpty(location))
          folders.Add(Path.GetDirectoryName(location));
      }
      foreach (string folder in folders)
      {
        if (string.IsNullOrEmpty(folder))
          continue;
        string path = Path.Combine(folder, FileName);
        if (File.Exists(path))
          return path;
      }
      return null;
    }

    private static string AssemblyLocation(Assembly asm)
    {
      try
      {
        return asm.IsDynamic ? null : asm.Location;
      }
      catch (NotSupportedException)
      {
        return null;
      }
    }

    /// <summary>Elements with this local name anywhere in the file (the DAML namespace is ignored).</summary>
    internal IEnumerable<XElement> Elements(string localName)
    {
      return Root.Descendants().Where(e => e.Name.LocalName == localName);
    }

    /// <summary>The element with this local name and id attribute, or null.</summary>
    internal XElement FindById(string localName, string id)
    {
      return Elements(localName).FirstOrDefault(e => (string)e.Attribute("id") == id);
    }

    /// <summary>
    /// The type a className attribute names: a full name, or a name relative to the root's
    /// defaultNamespace, looked up in the root's defaultAssembly first, then in the loaded
    /// assemblies. Null when none matches.
    /// </summary>
    internal Type ResolveClass(string className)
    {
      if (string.IsNullOrWhiteSpace(className))
        return null;
      List<string> names = new List<string>();
      string defaultNamespace = (string)Root.Attribute("defaultNamespace");
      names.Add(className);
      if (!string.IsNullOrEmpty(defaultNamespace))
        names.Add(defaultNamespace + "." + className);

      List<Assembly> assemblies = new List<Assembly>();
      Assembly defaultAssembly = DefaultAssembly();
      if (defaultAssembly != null)
        assemblies.Add(defaultAssembly);
      assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != defaultAssembly));

      foreach (string name in names)
      {
        foreach (Assembly asm in assemblies)
        {
          Type type = null;
          try
          {
            type = asm.GetType(name, false);
          }
          catch (Exception)
          {
            type = null;
          }
          if (type != null)
            return type;
        }
      }
      return null;
    }

    /// <summary>Creates the class an element's className names (non-public constructors too).</summary>
    internal object CreateInstance(string className)
    {
      Type type = ResolveClass(className);
      if (type == null)
        throw new TypeLoadException(
          string.Format("The class {0} named in {1} was not found.", className, FilePath));
      return Activator.CreateInstance(type, true);
    }

    private Assembly DefaultAssembly()
    {
      string file = (string)Root.Attribute("defaultAssembly");
      if (string.IsNullOrEmpty(file))
        return null;
      string simpleName = Path.GetFileNameWithoutExtension(file);
      Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
        .FirstOrDefault(a => string.Equals(a.GetName().Name, simpleName, StringComparison.OrdinalIgnoreCase));
      if (loaded != null)
        return loaded;
      string path = Path.Combine(Path.GetDirectoryName(FilePath), file);
      return File.Exists(path) ? Assembly.LoadFrom(path) : null;
    }
  }
}
