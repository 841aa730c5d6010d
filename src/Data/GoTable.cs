using System.Data;

using Drametix.GeODinXtn.DA;

namespace Drametix.GeODinXtn.Data
{
  /// <summary>
  /// The table of a query as the plugin datastore serves it.
  /// </summary>
  public class GoTable : GoItem
  {
    public GoTable(GoQuery qry, enumResxImgCode code, string name)
      : base(code, qry.DbRef, qry.PrjID, name, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      Qry = qry;
      lazyLoadChildren = false;
    }

    public GoQuery Qry { get; private set; }

    /// <summary>
    /// Geometry and coordinate columns of the query's SQL (GxDbCommandText names them).
    /// </summary>
    public IGxPluginTableInfo TableInfo()
    {
      int wkid = Qry.Wkid;
      return new GxPluginTableInfo()
      {
        GeometryType = Qry.GeometryType,
        CoordSystem = new GoCoordSystem(wkid),
        Column_EPSG = "SQL_EPSG",
        Column_X1 = "SQL_X1",
        Column_Y1 = "SQL_Y1",
        Column_Z1 = "SQL_Z1",
        Column_Z2 = "SQL_Z2",
        IsCached = GXtn.Data.TableCache.Contains(Qry.ConnectionPath, Name),
      };
    }

    /// <summary>
    /// Runs the query's SQL on its database into the given table.
    /// </summary>
    public void FillTable(DataTable table)
    {
      DbRef.DbCnn.FillTable(Qry.SQL, -1, table);
    }

    /// <summary>
    /// Reloads the cached plugin table of this query.
    /// </summary>
    public void Update()
    {
      GXtn.Data.TableCache.UpdateTable(Qry.ConnectionPath, Name);
    }
  }
}
