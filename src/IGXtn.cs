/*
 * Contracts that a host and the core share: what the host hands over when it binds, how packages
 * and their databases and queries are stored, and what queries, database logins, SQL builders and
 * database providers offer the rest of the core.
 */
using System.Collections.Generic;

using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn
{
  /// <summary>
  /// What a host hands to the core on GXtn.Initialize.
  /// </summary>
  public interface IGXtn
  {
    string AppUID();
    string AppDesc();
    string AppName();
    /// <summary>
    /// GXtn.Dialog and GXtn.State call these methods again on every access instead of keeping a
    /// result.
    /// </summary>
    UI.IGxDialog Dialog();
    IGXtnState State();
    /// <summary>
    /// GXtn.Initialize calls this and passes the result straight to GXtnData.Instance.Initialize.
    /// </summary>
    IGXtnDataProvider DataProvider();
    IGxADF ADF { get; }
    IGxLayerFactory LayerFactory { get; }
  }

  /// <summary>
  /// Storage of packages: package settings, lock and usage, databases and queries.
  /// </summary>
  public interface IGXtnDataProvider
  {
    string PkgPath { get; }
    void Create(DM.GxPkgSettings pkgSettings, out GxResult outResult);
    void Open(string dataPath, string docUID, string docPath = "");
    void Close();
    DM.GxPkgSettings Load_PkgSettings(string pkgPath, out GxResult outResult);
    void Save_PkgSettings(DM.GxPkgSettings pkgSettings, out GxResult outResult);
    void Add_GoDataBase(GoDataBase goDB);
    void Remove_GoDataBase(GoDataBase goDB);
    void Remove(GoQuery goQuery);
    List<GoDataBase> Load_GoDataBases();
    void Load_GoQuery(string pkgUID, GoDataBase.GoQryDefs qryDefs, GoDataBase.GoQryTbls qryReps);
    void Save_GoQuery(GoQuery goQry);
  }

  public interface IGoItem
  {
  }

  public interface IGoQuery : IGoItem
  {
    string UID { get; }
    /// <summary>
    /// GoQueryCollection.Next_QNo hands out the highest QNo plus one, so a list holding 1, 4 and 7
    /// yields 8, and an empty list yields 1.
    /// </summary>
    uint QNo { get; }
    DA.IGxPluginTableInfo TableInfo();
    void FillTable(System.Data.DataTable table);
  }

  public interface IGxDbLogin
  {
    string DbName { get; }
    string DbUsr { get; set; }
    string DbPwd { get; set; }
    bool DbCnnHasUsr { get; }
    bool DbCnnHasPwd { get; }
  }

  public interface IGxDbCommandText
  {
    string Select_TypLOC(string prjID, string desc = null, string tblName = null);
    string Select_TypINV(string prjID, string desc, string tblName);
    string Select_QryGLQ(string prjID, int id);
  }

  internal interface IGxDbProvider
  {
    bool IsOpened { get; }
    void Open();
    void Close();
    void Remove();
    bool ExistsTbl(string shortTblName);
    System.Data.DataTable LoadData(string query);
    System.Data.DataTable LoadData(string query, int maxRecords);
    /// <summary>
    /// GoTable.FillTable calls this with the query's SQL and -1 for maxRecords.
    /// </summary>
    void FillTable(string query, int maxRecords, System.Data.DataTable table);
  }
}
