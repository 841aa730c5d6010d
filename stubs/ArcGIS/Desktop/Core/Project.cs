// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The current project: the project file the host opened, its home folder and the items it
// lists; opening another project closes the current one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core.Events;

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

  /// <summary>An item a project can list.</summary>
  public interface IProjectItem
  {
  }

  /// <summary>Makes items from paths.</summary>
  public class ItemFactory
  {
    private static readonly ItemFactory _instance = new ItemFactory();

    private ItemFactory()
    {
    }

    public static ItemFactory Instance
    {
      get { return _instance; }
    }

    /// <summary>A geodatabase item for a .gdb folder.</summary>
    public Item Create(string path)
    {
      return new GDBProjectItem(Path.GetFileName(path.TrimEnd('/', '\\')), path, path);
    }
  }

  /// <summary>A geodatabase listed in the project.</summary>
  public class GDBProjectItem : Item, IProjectItem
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

    private Project(string path)
    {
      URI = path;
      HomeFolderPath = Path.GetDirectoryName(path);
    }

    /// <summary>The open project; null until the host has opened one.</summary>
    public static Project Current
    {
      get
      {
        lock (_lock)
          return _current;
      }
    }

    /// <summary>
    /// The host's side: closes the current project (ProjectClosedEvent) and opens the project
    /// file at the path (no file is read or written).
    /// </summary>
    public static Task<Project> OpenAsync(string path)
    {
      Project closed;
      lock (_lock)
      {
        closed = _current;
        _current = new Project(path);
      }
      if (closed != null)
        ProjectClosedEvent.Publish(new ProjectEventArgs());
      return Task.FromResult(Current);
    }

    /// <summary>The project's home folder: the folder of its project file.</summary>
    public string HomeFolderPath { get; private set; }

    /// <summary>The project file's path.</summary>
    public string URI { get; private set; }

    /// <summary>The project's items of this kind.</summary>
    public IEnumerable<T> GetItems<T>() where T : Item
    {
      lock (_lock)
        return _items.OfType<T>().ToList();
    }

    /// <summary>Lists the item in the project.</summary>
    public void AddItem(IProjectItem item)
    {
      lock (_lock)
        _items.Add((Item)item);
    }
  }
}

namespace ArcGIS.Desktop.Core.Events
{
  /// <summary>Tells of a project.</summary>
  public class ProjectEventArgs : EventArgs
  {
    internal ProjectEventArgs()
    {
    }
  }

  /// <summary>Raised after a project has closed.</summary>
  public static class ProjectClosedEvent
  {
    private static readonly object _lock = new object();
    private static readonly List<Action<ProjectEventArgs>> _subscribers = new List<Action<ProjectEventArgs>>();

    /// <summary>Calls the action each time a project has closed.</summary>
    public static void Subscribe(Action<ProjectEventArgs> action)
    {
      lock (_lock)
        _subscribers.Add(action);
    }

    internal static void Publish(ProjectEventArgs args)
    {
      List<Action<ProjectEventArgs>> subscribers;
      lock (_lock)
        subscribers = _subscribers.ToList();
      foreach (Action<ProjectEventArgs> action in subscribers)
        action(args);
    }
  }
}
