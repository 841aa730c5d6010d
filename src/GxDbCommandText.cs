/*
 * Builds SQL command text as plain strings for one GoDataBase, using the table owner and prefix
 * read from its configuration when the object is created. GxTables turns owner and prefix into
 * qualified names such as "owner.PREFIX_LOC_LOCREG", with "GEODIN" used when no prefix is set. The
 * Load methods read system, type, project and ADC tables. The Select methods join the location
 * register with inventory, layer or result tables and add computed coordinate and depth columns
 * named SQL_X1, SQL_Y1, SQL_Z1, SQL_Z2 and SQL_EPSG. String arguments placed inside quoted
 * literals pass through SqlValue first; table names and numbers are inserted directly.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

using Drametix.GeODinXtn;

using log4net;

namespace Drametix.GeODinXtn
{
  internal class GxDbCommandText : IGxDbCommandText
  {
    protected readonly ILog Log;
    protected readonly GoDataBase DbRef;
    protected readonly GxTables Tbl;
    #region GxDbCommandText
	/// <summary>
    /// Initializes a new instance of the <see cref="GxDbCommandText"/> class.
    /// </summary>
    /// <param name="dbRef">The database.</param>
    public GxDbCommandText(GoDataBase dbRef)
    {
      string sLogger = MethodBase.GetCurrentMethod().DeclaringType.ToString();;
      Log = LogManager.GetLogger(sLogger);;
      DbRef = dbRef;
      // Prefix and owners are read once here, so later configuration changes do not reach an
      // existing instance.
      TblPrefix = dbRef.ConfigTblPrefix();
      TblOwner = dbRef.ConfigTblOwner();
      IdxOwner = dbRef.ConfigIdxOwner();
      ObjOwner = dbRef.ConfigObjOwner();
      Tbl = new GxTables(TblOwner, TblPrefix);
    }

    #endregion
    #region GxDatabaseAdo Tables/Index prefix and owners
    public string DbName { get { return DbRef.Name; } }
    public enumDbTyp DbTyp { get { return DbRef.DbCnn.DbTyp; } }
    public string TblPrefix { get; private set; }
    public string TblOwner { get; private set; }
    public string IdxOwner { get; private set; }
    private string _ObjOwner;
    /// <summary>
    /// If no object owner is configured, the connection's user name is used instead.
    /// </summary>
    public string ObjOwner
    {
      get
      {
        if (!string.IsNullOrEmpty(_ObjOwner)) return _ObjOwner;
        return DbRef.DbCnn.DbUsr;
      }
      set { _ObjOwner = value; }
    }
    public string FullTableName(string shortTblName)
    {
      // Uses the prefix without the owner; with no prefix configured, "LOC_LOCREG" becomes
      // "GEODIN_LOC_LOCREG".
      return string.Format(@"{0}_{1}", Tbl.Prefix, shortTblName);
    }
    public string APP_ExistsTable(string shortTblName)
    {
      // The condition 0=9 is always false, so the query returns no rows and only succeeds or fails
      // depending on whether the table can be queried.
      return string.Format("SELECT * FROM {0}_{1} WHERE 0=9", Tbl.OwnerPrefix, shortTblName);
    }
    #endregion

    /// <summary>
    /// Escapes a value for use inside a quoted SQL string literal.
    /// </summary>
    private static string SqlValue(string value)
    {
      // Doubles each single quote so the value stays inside its literal, for example "a'b" becomes
      // "a''b"; null stays null, which string.Format renders as empty text.
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Command Select * from the given table
    /// </summary>
    public string Load_LOCPRMGR(string name)
    {
      // Uses the untrimmed TblOwner and adds no prefix, so name must already be the full table
      // name.
      string OWNER = string.IsNullOrEmpty(TblOwner) ? "" : string.Format("{0}.", TblOwner);
      string query = string.Format("SELECT * FROM {0}{1}", OWNER, name);
      return query;
    }

    /// <summary>
    /// Command Select * from GLQ_EXECUTE
    /// </summary>
    public string Load_GLQEXEC()
    {
      string query = string.Format("SELECT * FROM {0}", Tbl.GLQ_EXECUTE);
      return query;
    }

    public string Load_ExistingLOCTYPES(string prjID = "")
    {
      string WHERE_PRJID = string.IsNullOrEmpty(prjID) ? "" : string.Format(" WHERE PRJ_ID = '{0}'", SqlValue(prjID));

      string query = string.Format("SELECT DISTINCT LOCTYPE FROM {0} {1}", Tbl.LOC_LOCREG, WHERE_PRJID);
      return query;
    }

    public string Load_ExistingINVIDS(string shortTblName, string prjID = "")
    {
      string WHERE_PRJID = string.IsNullOrEmpty(prjID) ? "" : string.Format(" WHERE PRJ_ID = '{0}'", SqlValue(prjID));
      string query = string.Format("SELECT INVID FROM {0}_{1} {2}", Tbl.OwnerPrefix, shortTblName, WHERE_PRJID);
      return query;
    }

    public string Load_LOCTYPES()
    {
      // Leaves out every location type whose GEN_OPT equals 129.
      string query = string.Format("SELECT * FROM {0} WHERE GEN_OPT <> {1}", Tbl.SYS_LOCTYPES, 129);
      return query;
    }

    public string Load_LOCTABTY()
    {
      // Pairs each location table entry with its table type rows by TAB_DESC, using the inner
      // join; entries with no matching type row are dropped.
      string query = "SELECT LOCTABS.GEN_DESC AS GEN_DESC, TY.TAB_DESC AS TAB_DESC, TY.TAB_NAME AS TAB_NAME, " +
        "TY.TAB_TYPE AS TAB_TYPE, TY.TAB_OPT AS TAB_OPT, TY.TAB_TRC AS TAB_TRC, TY.INV_TYPE AS INV_TYPE " +
        string.Format("FROM {0}_SYS_LOCTABS LOCTABS ", Tbl.OwnerPrefix) +
        string.Format("INNER JOIN {0}_SYS_LOCTABTY TY ON LOCTABS.TAB_DESC = TY.TAB_DESC ", Tbl.OwnerPrefix);
      return query;
    }

    public string Load_INVTYPES()
    {
      string query = string.Format("SELECT * FROM {0}", Tbl.SYS_INVTYPES);
      return query;
    }

    public string Load_PRJDEFS(string owner)
    {
      // An empty owner matches rows whose OBJ_OWNER is either the empty string or NULL, because in
      // SQL NULL never equals ''.
      string OBJ_OWNER = string.IsNullOrEmpty(owner) ? "OBJ_OWNER = '' OR OBJ_OWNER IS Null" : string.Format("OBJ_OWNER = '{0}'", SqlValue(owner));
      string query = string.Format("SELECT PRJ_ID, OBJ_ID, OBJ_DESC, OBJ_NAME, OBJ_OPT, OBJ_OWNER FROM {0} WHERE {1}", Tbl.SYS_PRJDEFS, OBJ_OWNER);

      return query; ;
    }

    public string Load_ADCALIAS()
    {
      string query = string.Format("SELECT * FROM {0}", Tbl.ADC_ADCALIAS);
      return query;
    }

    public string Load_ADCDATA()
    {
      // The left join keeps ADC data rows that have no link, and gives them a NULL PRJ_ID.
      string query = "SELECT LINK.PRJ_ID, DATA.* " +
              string.Format("FROM {0} DATA ", Tbl.ADC_ADCDATA) +
              string.Format("LEFT JOIN {0} LINK ON DATA.ADC_ID = LINK.ADC_ID", Tbl.ADC_ADCLINK);

      return query;
    }

    #region GLOBALMapper Select
    /// <summary>
    /// VIEW_LOC_LOC 
    /// </summary>
    /// <param name="desc"></param>
    /// <returns></returns>
    public string Select_TypLOC(string prjID, string desc, string tblName)
    {
      string request1 = string.Format("SELECT * FROM {0}", Tbl.LOC_LOCREG);
      string request2;
      string SQLS_EXTRA = "LOC.XCOORD AS SQL_X1,  LOC.YCOORD AS SQL_Y1, LOC.ZCOORDB AS SQL_Z1, (LOC.ZCOORDB - LOC.ZCOORDE) AS SQL_Z2, LOC.EPSG as SQL_EPSG ";
      // With no project, request2 is a bare qualified table name; with a project, it becomes a
      // parenthesised subquery filtered by PRJ_ID. Either form fits the "INNER JOIN {0} TAB"
      // below.
      if (string.IsNullOrEmpty(prjID))
      {
        request1 = string.IsNullOrEmpty(desc) ? request1 : string.Format("{0} WHERE (LOCTYPE = '{1}')", request1, SqlValue(desc));
        request2 = string.IsNullOrEmpty(tblName) ? "" : string.Format("{0}_{1}", Tbl.OwnerPrefix, tblName);
      }
      else
      {
        request1 = string.IsNullOrEmpty(desc) ? string.Format("{0} WHERE (PRJ_ID = '{1}')", request1, SqlValue(prjID))
          : string.Format("{0} WHERE (PRJ_ID = '{1}') AND (LOCTYPE = '{2}')", request1, SqlValue(prjID), SqlValue(desc));
        request2 = string.IsNullOrEmpty(tblName) ? "" :
          string.Format("(SELECT * FROM {0}_{1} WHERE PRJ_ID = '{2}')", Tbl.OwnerPrefix, tblName, SqlValue(prjID));
      }

      string query;
      // Without a table name only the filtered register is selected; otherwise register rows are
      // kept only where the table has the same PRJ_ID and LOCID.
      if (string.IsNullOrEmpty(request2))
      {
        query = string.Format("SELECT LOC.*, {0}", SQLS_EXTRA) +
          string.Format("FROM ({0}) LOC ", request1);
      }
      else
      {
        query = string.Format("SELECT LOC.*, TAB.*, {0}", SQLS_EXTRA) +
          string.Format("FROM ({0}) LOC ", request1) +
          string.Format("INNER JOIN {0} TAB ON LOC.PRJ_ID = TAB.PRJ_ID AND LOC.LOCID = TAB.LOCID ", request2);
      }

      return query;
    }

    /// <summary>
    /// VIEW_INV_LOC
    /// </summary>
    /// <param name="desc"></param>
    /// <returns></returns>
    public string Select_TypINV(string prjID, string desc, string tblName)
    {
      string request1 = string.Format("SELECT * FROM {0}", Tbl.LOC_LOCREG);
      // The LIKE pattern has ten single-character wildcards, then desc, then three more wildcards.
      // So desc "AB" matches only 15-character INVIDs that have "AB" as characters 11 and 12.
      string request2 = string.Format("SELECT * FROM {0}_{1}", Tbl.OwnerPrefix, tblName);
      if (!string.IsNullOrEmpty(prjID))
      {
        request1 = string.Format("{0} WHERE (PRJ_ID = '{1}')", request1, SqlValue(prjID));
        request2 = string.Format("{0} WHERE (PRJ_ID = '{1}') AND (INVID LIKE '__________{2}___')", request2, SqlValue(prjID), SqlValue(desc));
      }
      else
      { request2 = string.Format("{0} WHERE (INVID LIKE '__________{1}___')", request2, SqlValue(desc)); }
      string SQLS_EXTRA;
      string query;
      // When the register itself is the target, depths come from the register's ZCOORDB and
      // ZCOORDE. Otherwise they are ZCOORDB minus the inventory's INVZBEG and INVZEND.
      if (tblName == "LOC_LOCREG")
      {
        SQLS_EXTRA = "LOC.XCOORD AS SQL_X1,  LOC.YCOORD AS SQL_Y1, LOC.ZCOORDB AS SQL_Z1, (LOC.ZCOORDB - LOC.ZCOORDE) AS SQL_Z2, LOC.EPSG AS SQL_EPSG ";
        query = string.Format("SELECT LOC.*, {0}", SQLS_EXTRA) +
          string.Format("FROM ({0}) LOC ", request1) +
          string.Format("WHERE (LOC.INVID LIKE '__________{0}___')", SqlValue(desc));
      }
      else
      {
        SQLS_EXTRA = "LOC.XCOORD AS SQL_X1,  LOC.YCOORD AS SQL_Y1, (LOC.ZCOORDB - TAB.INVZBEG) AS SQL_Z1, (LOC.ZCOORDB - TAB.INVZEND) AS SQL_Z2, LOC.EPSG AS SQL_EPSG ";
        query = string.Format("SELECT LOC.*, TAB.*, {0}", SQLS_EXTRA) +
          string.Format("FROM ({0}) LOC ", request1) +
          string.Format("INNER JOIN ({0}) TAB ON LOC.PRJ_ID = TAB.PRJ_ID AND LOC.LOCID = TAB.LOCID ", request2) +
          string.Format("WHERE (TAB.INVID LIKE '__________{0}___')", SqlValue(desc));
      }

      return query;
    }

    /// <summary>
    /// glq query
    /// </summary>
    /// <param name="prjID"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public string Select_QryGLQ(string prjID, int id)
    {
      // The result description table is named from the prefix without the owner, unlike the layer
      // and register tables.
      string tblPrefix = Tbl.Prefix;

      string request1 = string.Format("SELECT * FROM {0}", Tbl.LOC_LOCREG);
      // The id is an int, so it goes in without quoting or escaping.
      string request2 = string.Format("SELECT * FROM {0}_GLQ_LAYER WHERE GLQ_ID = {1}", Tbl.OwnerPrefix, id);
      string request3 = string.Format("{0}_GLQ_RESDESC", tblPrefix);
      string sqlsXtra = "LOC.XCOORD AS SQL_X1,  LOC.YCOORD AS SQL_Y1, (LOC.ZCOORDB - GLQ.DEPTHFROM) AS SQL_Z1, (LOC.ZCOORDB - GLQ.DEPTHTO) AS SQL_Z2, LOC.EPSG AS SQL_EPSG ";

      if (!string.IsNullOrEmpty(prjID))
      {
        request1 = string.Format("{0} WHERE (PRJ_ID = '{1}')", request1, SqlValue(prjID));
      }

      // Layer rows drive the query: both joins are left joins, so a layer keeps its row even
      // without a result description or a matching location. Depths are ZCOORDB minus DEPTHFROM
      // and DEPTHTO.
      string query = string.Format("SELECT LOC.*, GLQ.*, RES.RES_NAME, RES.RES_EXPRTAB, {0}", sqlsXtra) +
              string.Format("FROM (({0}) GLQ  LEFT JOIN {1} RES ON (GLQ.GLQ_ID = RES.GLQ_ID AND GLQ.RES_ID = RES.RES_ID))", request2, request3) +
              string.Format("LEFT JOIN ({0}) LOC ON (GLQ.PRJ_ID = LOC.PRJ_ID AND GLQ.LOCID = LOC.LOCID)", request1);
      return query;
    }
    #endregion GLOBALMapper Select

    /// <summary>
    /// Trims owner and prefix and joins them with a dot only when an owner is given. For example,
    /// owner "dbo" and no prefix give "dbo.GEODIN".
    /// </summary>
    protected class GxTables
    {
      public GxTables(string tblOwner, string tblPrefix)
      {
        Owner = string.IsNullOrEmpty(tblOwner) ? "" : tblOwner.Trim();
        Prefix = string.IsNullOrEmpty(tblPrefix) ? "GEODIN" : tblPrefix.Trim();
        OwnerPrefix = string.IsNullOrEmpty(Owner) ? Prefix : string.Format(@"{0}.{1}", Owner, Prefix);
      }
      public string Owner { get; private set; }
      public string Prefix { get; private set; }
      public string OwnerPrefix { get; private set; }
      public string ADC_ADCALIAS
      {
        get { return string.Format(@"{0}_ADC_ADCALIAS", OwnerPrefix); }
      }
      public string ADC_ADCDATA
      {
        get { return string.Format(@"{0}_ADC_ADCDATA", OwnerPrefix); }
      }
      public string ADC_ADCLINK
      {
        get { return string.Format(@"{0}_ADC_ADCLINK", OwnerPrefix); }
      }
      public string GLQ_EXECUTE
      {
        get { return string.Format(@"{0}_GLQ_EXECUTE", OwnerPrefix); }
      }
      public string LOC_FILREG
      {
        get { return string.Format(@"{0}_LOC_FILREG", OwnerPrefix); }
      }
      public string LOC_LOCREG
      {
        get { return string.Format(@"{0}_LOC_LOCREG", OwnerPrefix); }
      }
      public string LOC_PRBREG
      {
        get { return string.Format(@"{0}_LOC_PRBREG", OwnerPrefix); }
      }
      public string SYS_INVTYPES
      {
        get { return string.Format(@"{0}_SYS_INVTYPES", OwnerPrefix); }
      }
      public string SYS_LOCTYPES
      {
        get { return string.Format(@"{0}_SYS_LOCTYPES", OwnerPrefix); }
      }
      public string SYS_PRJDEFS
      {
        get { return string.Format(@"{0}_SYS_PRJDEFS", OwnerPrefix); }
      }
    }
  } // GxDbCommandText
}  // Namespace
