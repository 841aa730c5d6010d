// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The browse dialogs show no window here: there is no user to pick, so they report a cancel.
using System.Collections.Generic;
using ArcGIS.Desktop.Core;

namespace ArcGIS.Desktop.Catalog
{
  /// <summary>Names of the browse filters.</summary>
  public static class ItemFilters
  {
    public const string folders = "folders";
    public const string geodatabases = "geodatabases";
    public const string databases = "databases";
  }

  /// <summary>A dialog to pick existing items.</summary>
  public class OpenItemDialog
  {
    private readonly List<Item> _items = new List<Item>();

    public string Title { get; set; }

    public bool MultiSelect { get; set; }

    /// <summary>One of the ItemFilters names.</summary>
    public string Filter { get; set; }

    /// <summary>The picked items (none, as nothing is picked here).</summary>
    public IEnumerable<Item> Items
    {
      get { return _items; }
    }

    /// <summary>Shows nothing and returns false (cancelled).</summary>
    public bool? ShowDialog()
    {
      return false;
    }
  }

  /// <summary>A dialog to name a new item.</summary>
  public class SaveItemDialog
  {
    public string Title { get; set; }

    public string DefaultExt { get; set; }

    /// <summary>One of the ItemFilters names.</summary>
    public string Filter { get; set; }

    public bool OverwritePrompt { get; set; }

    /// <summary>The path entered (unchanged, as nothing is entered here).</summary>
    public string FilePath { get; set; }

    /// <summary>Shows nothing and returns false (cancelled).</summary>
    public bool? ShowDialog()
    {
      return false;
    }
  }
}
