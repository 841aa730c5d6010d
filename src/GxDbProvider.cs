/*
 * Base for the provider classes: holds a logger, the owning GxDbConnection and its own
 * GxDbCommandText, and leaves opening, closing, table checks and loading to subclasses. The
 * connection properties are read through from the parent. LoadData with a record limit fills a new
 * table through the subclass's FillTable.
 */
using System.Data;
using System.Data.Common;
using System.Reflection;

using log4net;


namespace Drametix.GeODinXtn
{
  internal abstract class GxDbProvider : IGxDbProvider
  {
    protected readonly ILog Log;
    protected readonly GxDbConnection Parent;

    protected GxDbCommandText DbCmdText;

    //--------------------------
    protected GxDbProvider(GxDbConnection parent, string loggerName = null)
    //--------------------------
    {
      // Without a name the logger is named after GxDbProvider itself, not the subclass, so
      // subclasses pass their own type name.
      loggerName = loggerName ?? MethodBase.GetCurrentMethod().DeclaringType.ToString();
      Log = LogManager.GetLogger(loggerName);

      // Each provider builds its own command-text object from the parent's DbRef, separate from
      // the connection's own instance.
      DbCmdText = new GxDbCommandText(parent.DbRef);

      Parent = parent;
    }

    #region oberschreibendes Interface...

    public abstract bool IsOpened { get; }

    public abstract void Open();
    public abstract void Close();
    public abstract void Remove();

    public abstract bool ExistsTbl(string shortTblName);
    public abstract DataTable LoadData(string query);
    public abstract void FillTable(string query, int maxRecords, DataTable table);

    #endregion

    #region pass-through/virtual interface...

    public string DbName { get { return Parent.DbName; } }
    public string DbInfo { get { return Parent.DbInfo; } }
    public string DbSrc { get { return Parent.DbSrc; } }
    public string DbCat { get { return Parent.DbCat; } }
    public enumDbTyp DbTyp { get { return Parent.DbTyp; } }

    /// <summary>
    /// A negative or zero limit is passed through unchanged; its meaning depends on the subclass's
    /// FillTable.
    /// </summary>
    public virtual DataTable LoadData(string query, int maxRecords)
    {
      var table = new DataTable();
      this.FillTable(query, maxRecords, table);

      return table;
    }
    #endregion
  }

}
