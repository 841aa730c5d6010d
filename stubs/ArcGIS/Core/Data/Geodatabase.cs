// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// A file geodatabase here is a folder holding one DataSet XML file, geodatabase.xml,
// with its schema inline and its rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ArcGIS.Core.Data
{
  /// <summary>Where a file geodatabase folder lies.</summary>
  public class FileGeodatabaseConnectionPath
  {
    public FileGeodatabaseConnectionPath(Uri path)
    {
      if (path == null)
        throw new ArgumentNullException("path");
      Path = path;
    }

    /// <summary>The folder's Uri.</summary>
    public Uri Path { get; private set; }
  }

  /// <summary>A source of tables that knows where it lies.</summary>
  public abstract class Datastore : IDisposable
  {
    /// <summary>The datastore's location.</summary>
    public abstract Uri GetPath();

    public virtual void Dispose()
    {
    }
  }

  /// <summary>Base of the definitions a geodatabase lists.</summary>
  public abstract class Definition
  {
    /// <summary>The dataset's name.</summary>
    public abstract string GetName();
  }

  /// <summary>Definition of one table.</summary>
  public class TableDefinition : Definition
  {
    private readonly string _name;

    internal TableDefinition(string name)
    {
      _name = name;
    }

    public override string GetName()
    {
      return _name;
    }
  }

  /// <summary>
  /// A file geodatabase: the folder's geodatabase.xml is read when it is opened, and written
  /// back after every change.
  /// </summary>
  public class Geodatabase : Datastore
  {
    /// <summary>The one file a .gdb folder holds.</summary>
    internal const string FileName = "geodatabase.xml";

    private readonly Uri _uri;
    private readonly string _file;
    private DataSet _data;

    /// <summary>
    /// Opens the folder's data; throws GeodatabaseNotFoundOrOpenedException when the folder or its
    /// file is missing or cannot be read.
    /// </summary>
    public Geodatabase(FileGeodatabaseConnectionPath connectionPath)
    {
      if (connectionPath == null)
        throw new ArgumentNullException("connectionPath");
      _uri = connectionPath.Path;
      string folder = _uri.IsAbsoluteUri ? _uri.LocalPath : _uri.OriginalString;
      if (!Directory.Exists(folder))
        throw new GeodatabaseNotFoundOrOpenedException(
          string.Format("The geodatabase {0} was not found.", folder));
      _file = Path.Combine(folder, FileName);
      if (!File.Exists(_file))
        throw new GeodatabaseNotFoundOrOpenedException(
          string.Format("The folder {0} holds no {1}.", folder, FileName));
      try
      {
        DataSet data = new DataSet();
        data.ReadXml(_file, XmlReadMode.ReadSchema);
        _data = data;
      }
      catch (Exception ex)
      {
        throw new GeodatabaseNotFoundOrOpenedException(
          string.Format("The geodatabase {0} could not be read: {1}", folder, ex.Message), ex);
      }
    }

    /// <summary>Definitions of the requested kind; each table gives a TableDefinition.</summary>
    public IReadOnlyList<T> GetDefinitions<T>() where T : Definition
    {
      CheckOpen();
      return _data.Tables.Cast<DataTable>()
        .Select(t => (Definition)new TableDefinition(t.TableName))
        .OfType<T>()
        .ToList();
    }

    /// <summary>Opens the table with this name (case-insensitive).</summary>
    public T OpenDataset<T>(string name) where T : Table
    {
      CheckOpen();
      if (typeof(T) != typeof(Table))
        throw new GeodatabaseException(
          string.Format("A file geodatabase here holds only plain tables, not {0}.", typeof(T).Name));
      DataTable table = FindTable(name);
      if (table == null)
        throw new GeodatabaseException(string.Format("The table {0} does not exist.", name));
      return (T)new Table(new GdbTableSource(this, table));
    }

    public override Uri GetPath()
    {
      return _uri;
    }

    public override void Dispose()
    {
      _data = null;
    }

    private DataTable FindTable(string name)
    {
      if (string.IsNullOrEmpty(name))
        return null;
      return _data.Tables.Cast<DataTable>()
        .FirstOrDefault(t => string.Equals(t.TableName, name, StringComparison.OrdinalIgnoreCase));
    }

    private void CheckOpen()
    {
      if (_data == null)
        throw new ObjectDisposedException("Geodatabase");
    }

    /// <summary>Writes the whole DataSet back to the folder's file.</summary>
    internal void Save()
    {
      CheckOpen();
      _data.AcceptChanges();
      string temp = _file + ".tmp";
      try
      {
        _data.WriteXml(temp, XmlWriteMode.WriteSchema);
        File.Copy(temp, _file, true);
      }
      catch (Exception ex)
      {
        throw new GeodatabaseException(
          string.Format("The geodatabase file {0} could not be written: {1}", _file, ex.Message), ex);
      }
      finally
      {
        if (File.Exists(temp))
          File.Delete(temp);
      }
    }
  }

  /// <summary>Raised for failures in geodatabase work.</summary>
  public class GeodatabaseException : Exception
  {
    public GeodatabaseException(string message) : base(message)
    {
    }

    public GeodatabaseException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  /// <summary>Raised when a geodatabase is missing or cannot be opened.</summary>
  public class GeodatabaseNotFoundOrOpenedException : GeodatabaseException
  {
    public GeodatabaseNotFoundOrOpenedException(string message) : base(message)
    {
    }

    public GeodatabaseNotFoundOrOpenedException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }

  /// <summary>Kinds of field.</summary>
  public enum FieldType
  {
    SmallInteger,
    Integer,
    Single,
    Double,
    String,
    Date,
    OID,
    Geometry,
    Blob,
    GUID
  }
}
