// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// Tables, cursors, rows and row buffers over either a file geodatabase's DataTable or a
// plugin datasource's table.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace ArcGIS.Core.Data
{
  /// <summary>Selects rows; WhereClause is an SQL-like condition (DataTable.Select syntax here).</summary>
  public class QueryFilter
  {
    public string WhereClause { get; set; }
  }

  /// <summary>A table of a datastore.</summary>
  public class Table : IDisposable
  {
    private readonly TableSource _source;

    internal Table(TableSource source)
    {
      _source = source;
    }

    internal TableSource Source { get { return _source; } }

    internal bool IsDisposed { get; private set; }

    /// <summary>
    /// Rows matching the filter (all rows for a null filter or an empty WhereClause). The
    /// recycling flag is accepted but every row is a separate object.
    /// </summary>
    public RowCursor Search(QueryFilter queryFilter, bool useRecyclingCursor)
    {
      CheckOpen();
      return new RowCursor(_source.Search(queryFilter));
    }

    /// <summary>An empty row of this table, to be filled and passed to CreateRow.</summary>
    public RowBuffer CreateRowBuffer()
    {
      CheckOpen();
      return _source.CreateRowBuffer();
    }

    /// <summary>Adds a row with the buffer's values and saves it.</summary>
    public Row CreateRow(RowBuffer rowBuffer)
    {
      CheckOpen();
      if (rowBuffer == null)
        throw new ArgumentNullException("rowBuffer");
      return _source.CreateRow(rowBuffer);
    }

    public string GetName()
    {
      return _source.Name;
    }

    /// <summary>The datastore the table was opened from.</summary>
    public Datastore GetDatastore()
    {
      return _source.Datastore;
    }

    public void Dispose()
    {
      if (!IsDisposed)
      {
        IsDisposed = true;
        _source.Dispose();
      }
    }

    private void CheckOpen()
    {
      if (IsDisposed)
        throw new ObjectDisposedException("Table " + GetName());
    }
  }

  /// <summary>A table whose rows carry a shape.</summary>
  public class FeatureClass : Table
  {
    internal FeatureClass(TableSource source) : base(source)
    {
    }
  }

  /// <summary>Steps through the rows of a search.</summary>
  public class RowCursor : IDisposable
  {
    private IEnumerator<Row> _rows;

    internal RowCursor(IEnumerable<Row> rows)
    {
      _rows = rows.GetEnumerator();
    }

    /// <summary>The row MoveNext moved to.</summary>
    public Row Current { get; private set; }

    /// <summary>Moves to the next row; false after the last one.</summary>
    public bool MoveNext()
    {
      if (_rows == null)
        throw new ObjectDisposedException("RowCursor");
      if (_rows.MoveNext())
      {
        Current = _rows.Current;
        return true;
      }
      Current = null;
      return false;
    }

    public void Dispose()
    {
      if (_rows != null)
      {
        _rows.Dispose();
        _rows = null;
      }
    }
  }

  /// <summary>
  /// One row. Reading gives null for DBNull and a MemoryStream for a blob; writing null stores
  /// DBNull and a MemoryStream or byte[] stores the bytes.
  /// </summary>
  public class Row : IDisposable
  {
    private readonly RowValues _values;

    internal Row(RowValues values)
    {
      _values = values;
    }

    public object this[string fieldName]
    {
      get { return ValueConvert.Out(_values.Get(fieldName)); }
      set { _values.Set(fieldName, ValueConvert.In(value)); }
    }

    /// <summary>Saves the row's changed values.</summary>
    public void Store()
    {
      _values.Store();
    }

    /// <summary>Removes the row from its table.</summary>
    public void Delete()
    {
      _values.Delete();
    }

    public void Dispose()
    {
    }
  }

  /// <summary>Values for a new row, see Table.CreateRow.</summary>
  public class RowBuffer : IDisposable
  {
    internal RowBuffer(DataRow row)
    {
      DataRow = row;
    }

    internal DataRow DataRow { get; private set; }

    public object this[string fieldName]
    {
      get { return ValueConvert.Out(DataRow[GdbRowValues.Column(DataRow.Table, fieldName)]); }
      set { GdbRowValues.SetValue(DataRow, fieldName, ValueConvert.In(value)); }
    }

    public void Dispose()
    {
    }
  }

  /// <summary>The value conversions between callers and storage.</summary>
  internal static class ValueConvert
  {
    internal static object Out(object value)
    {
      if (value == null || value is DBNull)
        return null;
      byte[] bytes = value as byte[];
      if (bytes != null)
        return new MemoryStream(bytes);
      return value;
    }

    internal static object In(object value)
    {
      if (value == null)
        return DBNull.Value;
      MemoryStream stream = value as MemoryStream;
      if (stream != null)
        return stream.ToArray();
      return value;
    }
  }

  /// <summary>What a Table works on.</summary>
  internal abstract class TableSource
  {
    internal abstract string Name { get; }
    internal abstract Datastore Datastore { get; }
    internal abstract IEnumerable<Row> Search(QueryFilter queryFilter);
    internal abstract RowBuffer CreateRowBuffer();
    internal abstract Row CreateRow(RowBuffer rowBuffer);
    internal virtual void Dispose() { }
  }

  /// <summary>What a Row works on.</summary>
  internal abstract class RowValues
  {
    internal abstract object Get(string fieldName);
    internal abstract void Set(string fieldName, object value);
    internal abstract void Store();
    internal abstract void Delete();
  }

  /// <summary>A table of a file geodatabase's DataSet.</summary>
  internal class GdbTableSource : TableSource
  {
    private readonly Geodatabase _gdb;
    private readonly DataTable _table;

    internal GdbTableSource(Geodatabase gdb, DataTable table)
    {
      _gdb = gdb;
      _table = table;
    }

    internal override string Name { get { return _table.TableName; } }

    internal override Datastore Datastore { get { return _gdb; } }

    internal override IEnumerable<Row> Search(QueryFilter queryFilter)
    {
      string where = queryFilter == null ? null : queryFilter.WhereClause;
      DataRow[] found;
      try
      {
        found = string.IsNullOrWhiteSpace(where) ? _table.Select() : _table.Select(where);
      }
      catch (Exception ex) when (ex is EvaluateException || ex is SyntaxErrorException)
      {
        throw new GeodatabaseException(
          string.Format("The where clause \"{0}\" is not valid for {1}: {2}", where, Name, ex.Message), ex);
      }
      return found.Select(r => new Row(new GdbRowValues(_gdb, r))).ToList();
    }

    internal override RowBuffer CreateRowBuffer()
    {
      return new RowBuffer(_table.NewRow());
    }

    internal override Row CreateRow(RowBuffer rowBuffer)
    {
      if (rowBuffer.DataRow.Table != _table)
        throw new GeodatabaseException("The row buffer belongs to another table.");
      DataRow row = _table.NewRow();
      row.ItemArray = rowBuffer.DataRow.ItemArray;
      _table.Rows.Add(row);
      _gdb.Save();
      return new Row(new GdbRowValues(_gdb, row));
    }
  }

  /// <summary>A row of a file geodatabase's DataTable.</summary>
  internal class GdbRowValues : RowValues
  {
    private readonly Geodatabase _gdb;
    private readonly DataRow _row;

    internal GdbRowValues(Geodatabase gdb, DataRow row)
    {
      _gdb = gdb;
      _row = row;
    }

    internal static DataColumn Column(DataTable table, string fieldName)
    {
      DataColumn column = fieldName == null ? null : table.Columns[fieldName];
      if (column == null)
        throw new ArgumentException(
          string.Format("The table {0} has no field {1}.", table.TableName, fieldName), "fieldName");
      return column;
    }

    internal static void SetValue(DataRow row, string fieldName, object value)
    {
      DataColumn column = Column(row.Table, fieldName);
      try
      {
        row[column] = value;
      }
      catch (ArgumentException ex)
      {
        throw new GeodatabaseException(
          string.Format("The value {0} does not fit the field {1}: {2}", value, fieldName, ex.Message), ex);
      }
    }

    internal override object Get(string fieldName)
    {
      CheckNotDeleted();
      return _row[Column(_row.Table, fieldName)];
    }

    internal override void Set(string fieldName, object value)
    {
      CheckNotDeleted();
      SetValue(_row, fieldName, value);
    }

    internal override void Store()
    {
      CheckNotDeleted();
      _gdb.Save();
    }

    internal override void Delete()
    {
      CheckNotDeleted();
      _row.Delete();
      _gdb.Save();
    }

    private void CheckNotDeleted()
    {
      if (_row.RowState == DataRowState.Deleted || _row.RowState == DataRowState.Detached)
        throw new GeodatabaseException("The row has been deleted.");
    }
  }

  /// <summary>A row read from a plugin datasource: values by field name, read-only.</summary>
  internal class FixedRowValues : RowValues
  {
    private readonly Dictionary<string, object> _values;

    internal FixedRowValues(Dictionary<string, object> values)
    {
      _values = values;
    }

    internal override object Get(string fieldName)
    {
      object value;
      if (fieldName == null || !_values.TryGetValue(fieldName, out value))
        throw new ArgumentException(string.Format("The row has no field {0}.", fieldName), "fieldName");
      return value;
    }

    internal override void Set(string fieldName, object value)
    {
      throw new GeodatabaseException("Rows of a plugin datasource are read-only.");
    }

    internal override void Store()
    {
      throw new GeodatabaseException("Rows of a plugin datasource are read-only.");
    }

    internal override void Delete()
    {
      throw new GeodatabaseException("Rows of a plugin datasource are read-only.");
    }
  }
}
