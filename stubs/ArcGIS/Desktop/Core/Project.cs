// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The current project: a home folder, a project file path and the items it lists (none are
// added here).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ArcGIS.Desktop.Core
{
  /// <summary>An item of a project or of a browse dialog.</summary>
  public class Item
  {
    internal Item(string path)
    {
      Path = path;
    }

    /// <summary>The item's path.</summary>
    public string Path { get; private set; }
  }

  /// <summary>A geodatabase listed in the project.</summary>
  public class GDBProjectItem : Item
  {
    internal GDBProjectItem(string name, string path, string physicalPath) : base(path)
    {
      Name = name;
      PhysicalPath = physicalPath;
    }

    /// <summary>The item's name, e.g. "Wells.gdb".</summary>
    public string Name { get; private set; }

    /// <summary>Where the geodatabase lies on disk.</summary>
    public string PhysicalPath { get; private set; }
  }

  /// <summary>The open project.</summary>
  public class Project
  {
    private static readonly object _lock = new object();
    private static Project _current;

    private readonly List<Item> _items = new List<Item>();

    private Project(string homeFolderPath)
    {
      HomeFolderPath = homeFolderPath;
    }

    /// <summary>The open project; made on first read with the current directory as its home folder.</summary>
    public static Project Current
    {
      get
      {
        lock (_lock)
        {
          if (_current == null)
            _current = new Project(Directory.GetCurrentDirectory());
          return _current;
        }
      }
    }

    /// <summary>The project's home folder.</summary>
    public string HomeFolderPath { get; private set; }

    /// <summary>The project file's path: Untitled.aprx in the home folder (no file is written).</summary>
    public string URI
    {
      get { return Path.Combine(HomeFolderPath, "Untitled.aprx"); }
    }

    /// <summary>The project's items of this kind.</summary>
    public IEnumerable<T> GetItems<T>() where T : Item
    {
      lock (_lock)
        return _items.OfType<T>().ToList();
    }
  }
}
