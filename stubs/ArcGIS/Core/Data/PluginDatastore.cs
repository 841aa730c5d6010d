// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// A plugin datastore finds the datasource class registered for its id in the add-in's
// Config.daml, opens it and hands out its tables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;

namespace ArcGIS.Core.Data.PluginDatastore
{
  /// <summary>The id a plugin datasource is registered under, and the path it opens.</summary>
  public class PluginDatasourceConnectionPath
  {
    public PluginDatasourceConnectionPath(string pluginIdentifier, Uri datasourcePath)
    {
      if (string.IsNullOrEmpty(pluginIdentifier))
        throw new ArgumentNullException("pluginIdentifier");
      if (datasourcePath == null)
        throw new ArgumentNullException("datasourcePath");
      PluginIdentifier = pluginIdentifier;
      DatasourcePath = datasourcePath;
    }

    public string PluginIdentifier { get; private set; }

    public Uri DatasourcePath { get; private set; }
  }

  /// <summary>
  /// A datastore over a plugin datasource: the class registered in Config.daml under
  /// categories/updateCategory[@refID='esri_customDatasource']/insertComponent[@id].
  /// </summary>
  public class PluginDatastore : Datastore
  {
    private const string CategoryId = "esri_customDatasource";

    private readonly PluginDatasourceConnectionPath _connectionPath;
    private PluginDatasourceTemplate _datasource;

    /// <summary>Creates the registered datasource and opens it on the path.</summary>
    public PluginDatastore(PluginDatasourceConnectionPath connectionPath)
    {
      if (connectionPath == null)
        throw new ArgumentNullException("connectionPath");
      _connectionPath = connectionPath;
      _datasource = CreateDatasource(connectionPath.PluginIdentifier);
      _datasource.Open(connectionPath.DatasourcePath);
    }

    internal PluginDatasourceConnectionPath ConnectionPath { get { return _connectionPath; } }

    /// <summary>True once the datasource has been closed.</summary>
    internal bool IsDisposed { get { return _datasource == null; } }

    /// <summary>
    /// The datasource's table: a FeatureClass when it has a shape type, else a Table.
    /// </summary>
    public Table OpenTable(string name)
    {
      CheckOpen();
      PluginTableTemplate template = _datasource.OpenTable(name);
      if (template == null)
        throw new GeodatabaseException(string.Format("The plugin datasource has no table {0}.", name));
      PluginTableSource source = new PluginTableSource(this, template);
      if (template.GetShapeType() != GeometryType.Unknown)
        return new FeatureClass(source);
      return new Table(source);
    }

    /// <summary>The datasource's table names.</summary>
    public IReadOnlyList<string> GetTableNames()
    {
      CheckOpen();
      return _datasource.GetTableNames();
    }

    /// <summary>The path the datasource was opened on.</summary>
    public override Uri GetPath()
    {
      return _connectionPath.DatasourcePath;
    }

    /// <summary>Closes the datasource.</summary>
    public override void Dispose()
    {
      if (_datasource != null)
      {
        PluginDatasourceTemplate datasource = _datasource;
        _datasource = null;
        datasource.Close();
      }
    }

    private void CheckOpen()
    {
      if (_datasource == null)
        throw new ObjectDisposedException("PluginDatastore");
    }

    private static PluginDatasourceTemplate CreateDatasource(string id)
    {
      DamlConfig config = DamlConfig.Current;
      if (config == null)
        throw new GeodatabaseException(
          string.Format("No {0} was found, so the plugin datasource {1} is unknown.", DamlConfig.FileName, id));
      XElement component = config.Elements("updateCategory")
        .Where(c => (string)c.Attribute("refID") == CategoryId)
        .SelectMany(c => c.Elements().Where(e => e.Name.LocalName == "insertComponent"))
        .FirstOrDefault(e => (string)e.Attribute("id") == id);
      if (component == null)
        throw new GeodatabaseException(
          string.Format("No plugin datasource is registered under {0} in {1}.", id, config.FilePath));
      string className = (string)component.Attribute("className");
      object created;
      try
      {
        created = config.CreateInstance(className);
      }
      catch (Exception ex)
      {
        Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
        throw new GeodatabaseException(
          string.Format("The plugin datasource {0} ({1}) could not be created: {2}", id, className, inner.Message), inner);
      }
      PluginDatasourceTemplate datasource = created as PluginDatasourceTemplate;
      if (datasource == null)
        throw new GeodatabaseException(
          string.Format("The class {0} registered as {1} is not a PluginDatasourceTemplate.", className, id));
      return datasource;
    }
  }

  /// <summary>What an add-in's plugin datasource provides.</summary>
  public abstract class PluginDatasourceTemplate
  {
    public abstract void Open(Uri connectionPath);

    public abstract void Close();

    public abstract PluginTableTemplate OpenTable(string name);

    public abstract IReadOnlyList<string> GetTableNames();
  }

  /// <summary>What an add-in's plugin table provides.</summary>
  public abstract class PluginTableTemplate : IDisposable
  {
    public abstract IReadOnlyList<PluginField> GetFields();

    public abstract string GetName();

    public abstract PluginCursorTemplate Search(QueryFilter queryFilter);

    /// <summary>Unknown for a table without shapes.</summary>
    public abstract GeometryType GetShapeType();

    public virtual void Dispose()
    {
    }
  }

  /// <summary>What an add-in's plugin cursor provides.</summary>
  public abstract class PluginCursorTemplate
  {
    public abstract PluginRow GetCurrentRow();

    public abstract bool MoveNext();
  }

  /// <summary>One row's values, in the order of the table's fields.</summary>
  public class PluginRow
  {
    public PluginRow(IEnumerable<object> values)
    {
      Values = values == null ? new List<object>() : values.ToList();
    }

    public IReadOnlyList<object> Values { get; private set; }
  }

  /// <summary>A field of a plugin table.</summary>
  public class PluginField
  {
    public PluginField(string name, string aliasName, FieldType fieldType)
    {
      Name = name;
      FieldType = fieldType;
    }

    public string Name { get; private set; }

    public FieldType FieldType { get; private set; }
  }

  /// <summary>A plugin table behind a Table: rows are read through the table's cursor.</summary>
  internal class PluginTableSource : TableSource
  {
    private readonly PluginDatastore _datastore;
    private readonly PluginTableTemplate _template;
    private readonly string _name;

    internal PluginTableSource(PluginDatastore datastore, PluginTableTemplate template)
    {
      _datastore = datastore;
      _template = template;
      _name = template.GetName();
    }

    internal override string Name { get { return _name; } }

    internal override Datastore Datastore { get { return _datastore; } }

    internal override IEnumerable<Row> Search(QueryFilter queryFilter)
    {
      List<string> names = _template.GetFields().Select(f => f.Name).ToList();
      PluginCursorTemplate cursor = _template.Search(queryFilter ?? new QueryFilter());
      return ReadRows(names, cursor);
    }

    private IEnumerable<Row> ReadRows(List<string> names, PluginCursorTemplate cursor)
    {
      if (cursor == null)
        yield break;
      while (cursor.MoveNext())
      {
        PluginRow pluginRow = cursor.GetCurrentRow();
        IReadOnlyList<object> values = pluginRow == null ? new List<object>() : pluginRow.Values;
        if (values.Count != names.Count)
          throw new GeodatabaseException(
            string.Format("A row of {0} has {1} values for {2} fields.", _name, values.Count, names.Count));
        Dictionary<string, object> byName = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < names.Count; i++)
          byName[names[i]] = values[i];
        yield return new Row(new FixedRowValues(byName));
      }
    }

    internal override RowBuffer CreateRowBuffer()
    {
      throw new GeodatabaseException("Tables of a plugin datasource are read-only.");
    }

    internal override Row CreateRow(RowBuffer rowBuffer)
    {
      throw new GeodatabaseException("Tables of a plugin datasource are read-only.");
    }

    internal override void Dispose()
    {
      _template.Dispose();
    }
  }
}
