// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// One active map view with one map; layers are kept in a flat list (no group layers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.PluginDatastore;

namespace ArcGIS.Desktop.Mapping
{
  /// <summary>Where a new layer goes in the map's list.</summary>
  public enum LayerPosition
  {
    AutoArrange,
    AddToTop,
    AddToBottom
  }

  /// <summary>How a feature layer keeps what it has read.</summary>
  public enum DisplayCacheType
  {
    None,
    MaxAge,
    Permanent
  }

  /// <summary>A view showing a map.</summary>
  public class MapView
  {
    private static readonly object _activeLock = new object();
    private static MapView _active;

    private readonly object _lock = new object();
    private List<Layer> _selected = new List<Layer>();

    internal MapView(Map map)
    {
      Map = map;
    }

    /// <summary>The active view; a view with an empty map is made on first read.</summary>
    public static MapView Active
    {
      get
      {
        lock (_activeLock)
        {
          if (_active == null)
            _active = new MapView(new Map());
          return _active;
        }
      }
    }

    public Map Map { get; private set; }

    /// <summary>Draws the map again; with clearCache every feature layer drops its display cache first.</summary>
    public void Redraw(bool clearCache)
    {
      if (clearCache)
      {
        foreach (FeatureLayer layer in Map.GetLayersAsFlattenedList().OfType<FeatureLayer>())
          layer.ClearDisplayCache();
      }
    }

    /// <summary>Makes these layers (each once) the selected ones in the contents.</summary>
    public void SelectLayers(IReadOnlyCollection<Layer> layers)
    {
      if (layers == null)
        throw new ArgumentNullException("layers");
      lock (_lock)
        _selected = layers.Where(l => l != null).Distinct().ToList();
    }

    /// <summary>The layers selected in the contents.</summary>
    public IReadOnlyList<Layer> GetSelectedLayers()
    {
      lock (_lock)
        return _selected.ToList();
    }
  }

  /// <summary>A map and its layers.</summary>
  public class Map
  {
    private readonly object _lock = new object();
    private readonly List<Layer> _layers = new List<Layer>();

    internal Map()
    {
    }

    /// <summary>All layers of the map, top first.</summary>
    public IReadOnlyList<Layer> GetLayersAsFlattenedList()
    {
      lock (_lock)
        return _layers.ToList();
    }

    internal void AddLayer(Layer layer, LayerPosition position)
    {
      lock (_lock)
      {
        if (position == LayerPosition.AddToBottom)
          _layers.Add(layer);
        else
          _layers.Insert(0, layer);
      }
    }
  }

  /// <summary>A layer of a map.</summary>
  public class Layer
  {
    internal Layer(Map map, string name)
    {
      Map = map;
      Name = name;
    }

    public string Name { get; private set; }

    public Map Map { get; private set; }

    public void SetName(string name)
    {
      Name = name;
    }
  }

  /// <summary>
  /// A layer drawing a feature class. What it draws is read with Search, through its display
  /// cache unless the cache type is None.
  /// </summary>
  public class FeatureLayer : Layer
  {
    private readonly object _lock = new object();
    private readonly FeatureClass _featureClass;
    private readonly Dictionary<string, List<Row>> _cache = new Dictionary<string, List<Row>>();
    private DisplayCacheType _cacheType = DisplayCacheType.MaxAge;

    internal FeatureLayer(Map map, string name, FeatureClass featureClass) : base(map, name)
    {
      _featureClass = featureClass;
    }

    /// <summary>The feature class the layer was made over.</summary>
    public FeatureClass GetTable()
    {
      return _featureClass;
    }

    /// <summary>Clears the layer's selection (nothing in the stand-in selects features).</summary>
    public void ClearSelection()
    {
    }

    /// <summary>Drops the rows the layer has cached.</summary>
    public void ClearDisplayCache()
    {
      lock (_lock)
        _cache.Clear();
    }

    /// <summary>Sets how the layer caches; None drops the cache and reads afresh each time.</summary>
    public void SetDisplayCacheType(DisplayCacheType cacheType)
    {
      lock (_lock)
      {
        _cacheType = cacheType;
        if (cacheType == DisplayCacheType.None)
          _cache.Clear();
      }
    }

    public DisplayCacheType GetDisplayCacheType()
    {
      lock (_lock)
        return _cacheType;
    }

    /// <summary>
    /// The rows the layer draws for the filter: from the cache when it holds them, else read
    /// from the data (reopened through its plugin datastore when the table has been closed).
    /// </summary>
    public RowCursor Search(QueryFilter queryFilter = null)
    {
      string key = queryFilter == null || queryFilter.WhereClause == null ? "" : queryFilter.WhereClause;
      List<Row> rows;
      lock (_lock)
      {
        if (_cacheType != DisplayCacheType.None && _cache.TryGetValue(key, out rows))
          return new RowCursor(rows);
      }
      rows = ReadRows(queryFilter);
      lock (_lock)
      {
        if (_cacheType != DisplayCacheType.None)
          _cache[key] = rows;
      }
      return new RowCursor(rows);
    }

    private List<Row> ReadRows(QueryFilter queryFilter)
    {
      PluginDatastore datastore = _featureClass.GetDatastore() as PluginDatastore;
      bool closed = _featureClass.IsDisposed || (datastore != null && datastore.IsDisposed);
      if (!closed)
        return Collect(_featureClass, queryFilter);
      if (datastore == null)
        throw new ObjectDisposedException("FeatureClass " + _featureClass.GetName());
      using (PluginDatastore reopened = new PluginDatastore(datastore.ConnectionPath))
      using (Table table = reopened.OpenTable(_featureClass.GetName()))
        return Collect(table, queryFilter);
    }

    private static List<Row> Collect(Table table, QueryFilter queryFilter)
    {
      List<Row> rows = new List<Row>();
      using (RowCursor cursor = table.Search(queryFilter, false))
      {
        while (cursor.MoveNext())
          rows.Add(cursor.Current);
      }
      return rows;
    }
  }

  /// <summary>Makes layers and adds them to maps.</summary>
  public class LayerFactory
  {
    private static readonly LayerFactory _instance = new LayerFactory();

    private LayerFactory()
    {
    }

    public static LayerFactory Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Adds a layer for the data at the Uri (a local file or folder must exist), named layerName
    /// or, when that is empty, after the file name without extension.
    /// </summary>
    public Layer CreateLayer(Uri dataUri, Map map, LayerPosition position = LayerPosition.AutoArrange, string layerName = "")
    {
      if (dataUri == null)
        throw new ArgumentNullException("dataUri");
      if (map == null)
        throw new ArgumentNullException("map");
      string path = dataUri.IsAbsoluteUri ? (dataUri.IsFile ? dataUri.LocalPath : dataUri.AbsolutePath) : dataUri.OriginalString;
      if ((!dataUri.IsAbsoluteUri || dataUri.IsFile) && !File.Exists(path) && !Directory.Exists(path))
        throw new ArgumentException(string.Format("No data at {0}.", path), "dataUri");
      string name = string.IsNullOrEmpty(layerName)
        ? Path.GetFileNameWithoutExtension(path.TrimEnd('/', '\\'))
        : layerName;
      Layer layer = new Layer(map, name);
      map.AddLayer(layer, position);
      return layer;
    }

    /// <summary>Adds a feature layer over the feature class, named after its table.</summary>
    public FeatureLayer CreateFeatureLayer(FeatureClass featureClass, Map map)
    {
      if (featureClass == null)
        throw new ArgumentNullException("featureClass");
      if (map == null)
        throw new ArgumentNullException("map");
      FeatureLayer layer = new FeatureLayer(map, featureClass.GetName(), featureClass);
      map.AddLayer(layer, LayerPosition.AutoArrange);
      return layer;
    }
  }
}
