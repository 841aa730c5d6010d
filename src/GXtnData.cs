/*
 * Keeps one process-wide datastore object that tracks the open package and its list of GoDataBase
 * entries, and answers plugin table requests against that list. Initialize must be called once
 * with a provider before Open, because Open, Close and the database loading all go through
 * DataProvider. Open closes any current package, loads package settings, opens the provider on
 * success, pushes the package configuration into GAppConfig, rebuilds DataBases by merging
 * packaged databases with configured templates, and hands the settings back to GXtn.Settings. The
 * datastore methods take a connection path built by DSConnectionPath and split it back into the
 * package directory and a DbUID to find the matching GoDataBase.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Drametix.GeODinXtn.DA;
using Drametix.GeODinXtn.FW;

using log4net;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace Drametix.GeODinXtn
{
  /// <summary>
  /// The only instance is created when the type is first used, through the private constructor, and
  /// is reached through Instance.
  /// </summary>
  public class GXtnData : IGxPluginDatastore
  {
    #region Internals
    private readonly ILog Log;
    private readonly GAppConfig Conf;

    /// <summary>
    /// Created eagerly at type initialisation; after Dispose, Instance returns null.
    /// </summary>
    private static GXtnData _instance = new GXtnData();
    /// <summary>
    /// Starts as DM.GxPkgSettings.Empty and goes back to it on every Reset, so PkgPath, PkgGUID and
    /// PkgData read from the empty settings while nothing is open.
    /// </summary>
    private DM.GxPkgSettings PkgSettings;
    /// <summary>
    /// Backs PkgConf, which is set from outside and is not cleared by Reset or Open.
    /// </summary>
    private string _PkgConf;
    private GXtnData()
    {
      Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
      Conf = GAppConfig.Instance;

      DataProvider = null;
      TableCache = new GxPluginTableCache();
      DataBases = new GXtnDataBases();
      PkgSettings = DM.GxPkgSettings.Empty;
    }

    #region GXtnData Settings
    public static GXtnData Instance
    {
      get { return _instance; }
    }
    
    /// <summary>
    /// A second call throws even with the same provider, because DataProvider has no public way to
    /// be cleared.
    /// </summary>
    internal void Initialize(IGXtnDataProvider dataProvider)
    {
      if (DataProvider != null)
      {
        throw new Exception("GXtnDataProvider is already initialized!");
      }

      DataProvider = dataProvider;
    }
    #endregion
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      _instance = null;
    }
    #endregion

    public string PkgPath { get { return PkgSettings.PkgPath; } }
    public string PkgGUID { get { return PkgSettings.PkgGUID; } }
    public string PkgData { get { return PkgSettings.PkgData; } }
    public string PkgConf { get { return _PkgConf; } set { _PkgConf = value; } }
    public bool IsOpened { get; private set; }

    #region GXtnData --(IGxPluginDatastore)--  Plugin view of ADO-database
    public List<GoDBGroup> DataBaseGroups
    {
      get
      {
        return GAppConfig.Instance.DataBaseGroups;
      }
    }


    public GXtnDataBases DataBases { get; private set; }
    public IGXtnDataProvider DataProvider { get; private set; }

    /// <summary>
    /// Open() resets and reloads the databases.
    /// </summary>
    /// <param name="docSettings"></param>

    #region Open/Close documents
    public void Open(DM.GxDocSettings docSettings)
    {
      Open(docSettings.PkgPath, docSettings.DocGUID, docSettings.DocPath);
    }
    public void Open(string pkgPath)
    {
      Open(pkgPath, GXtn.Settings.DocGUID, GXtn.Settings.DocPath);
    }
    /// <summary>
    /// The order matters: Close resets state first, the package settings must be loaded before the
    /// provider is opened, and IsOpened must be set before Load_DataBases, which only fills the
    /// list when it is true.
    /// </summary>
    public void Open(string pkgPath, string docUID, string docPath)
    {
      Log.Debug(MethodBase.GetCurrentMethod().Name);
      Close();

      GxResult result = null;
      // The package settings are read through GXtn.Data's provider, and result reports whether the
      // load failed.
      PkgSettings = GXtn.Data.DataProvider.Load_PkgSettings(pkgPath, out result);
      if (result.IsFailed)
      {
        // On failure the method still goes on to update the configuration and settings, but
        // Load_DataBases then leaves DataBases empty because IsOpened is false.
        IsOpened = false;
      }
      else
      {
        DataProvider.Open(PkgSettings.PkgPath, docUID, docPath);
        IsOpened = true;
      }

      GAppConfig.Instance.UpdateConfig(PkgSettings.PkgConf);
      Load_DataBases();
      GXtn.Settings.PkgSettings_Update(PkgSettings);
    }

    /// <summary>
    /// The provider is closed only when a package is open, but Reset runs every time, so calling
    /// Close twice is harmless.
    /// </summary>
    public void Close()
    {
      if (IsOpened)
      {
        Log.Info(string.Format("{0} «{1}» ", MethodBase.GetCurrentMethod().Name, PkgPath));
        DataProvider.Close();
      }

      Reset();
    }

    private void Reset()
    {
      IsOpened = false;
      DataBases.Clear();
      PkgSettings = DM.GxPkgSettings.Empty;
    }

    #endregion

    #region Update settings

    /// <summary>
    /// Delegate model change from upper layer
    /// </summary>
    /// <param name="pkgSettings"></param>
    public void Update(DM.GxPkgSettings pkgSettings)
    {
      Log.Debug(MethodBase.GetCurrentMethod().Name);

      // A null argument is replaced with the empty settings so that PkgConf can still be read; the
      // stored PkgSettings field itself is never replaced here.
      if (pkgSettings == null)
      {
        pkgSettings = DM.GxPkgSettings.Empty;
      }

      GAppConfig.Instance.UpdateConfig(pkgSettings.PkgConf);
      Load_DataBases();
    }
    #endregion

    /// <summary>
    /// Merges two sources by Name. For example, if the package holds A and B and the templates are
    /// B and C, then A is overloaded with null, B with template B, and C is created from its
    /// template, giving A, B, C.
    /// </summary>
    private void Load_DataBases()
    {
      DataBases.Clear();

      if (IsOpened)
      {
        // Load DataBase list from packaged database
        foreach (GoDataBase db in DataProvider.Load_GoDataBases())
        {
          DataBases.Add(db);
        }

        // Copy list of template databases
        var tplDBs = Conf.DataBases.ToList();

        // match GoDataBase and reset; remove template if equal; otherwise keep the extra template db
        GoDBConfig tplDB = null;
        // Only the template copy is changed inside this loop, so DataBases itself is safe to
        // enumerate.
        foreach (var curDB in DataBases)
        {
          tplDB = tplDBs.Find(db => { return db.Name == curDB.Name; });

          curDB.Overload(tplDB);

          if (tplDB != null) { tplDBs.Remove(tplDB); }
        }

        // Create GoDataBase from remaining template databases
        foreach (var newDB in tplDBs.Select(dbConf => { return new GoDataBase(dbConf); }))
        {
          // Only template databases flagged AutoOpen are saved when they are created; the others
          // stay unsaved.
          if (newDB.AutoOpen) { newDB.Save(); }
          DataBases.Add(newDB);
        }
      }
    }

    #region DataBase/QueryDef access
    /// <summary>
    /// Both collections are cleared first, so an empty or null pkgUID leaves them empty instead of
    /// holding stale entries.
    /// </summary>
    public void Load_Query(string pkgUID, GoDataBase.GoQryDefs qryDefs, GoDataBase.GoQryTbls qryTbls)
    {
      qryDefs.Clear();
      qryTbls.Clear();

      if (!string.IsNullOrEmpty(pkgUID))
      {
        DataProvider.Load_GoQuery(pkgUID, qryDefs, qryTbls);
      }
    }
    public void Save_Query(GoQuery goQry)
    {
      DataProvider.Save_GoQuery(goQry);
    }
    #endregion
    #endregion

    #region IGxPluginDatastore
    /// <summary>
    /// The result is the package directory joined with the DbUID, which TryGoDataBase splits back
    /// apart; for example, "pkg" and "db1" give "pkg\db1".
    /// </summary>
    internal string DSConnectionPath(GoDataBase dbRef)
    {
      if (dbRef == null) { throw new ArgumentNullException("dbRef", "Argument GoDataBase dbRef must not be null!"); }

      return Path.Combine(PkgPath, dbRef.DbUID);
    }

    /// <summary>
    /// Fails and logs an error when GxPath.Compare does not match the directory part to PkgPath, or
    /// when no database in DataBases has the file-name part as its DbUID. If several match, the
    /// first one is taken.
    /// </summary>
    private bool TryGoDataBase(string dsConnectionPath, out GoDataBase dbRef)
    {
      string msg = "";
      dbRef = null;

      string dbPath = Path.GetDirectoryName(dsConnectionPath);
      string dbUID = Path.GetFileName(dsConnectionPath);

      if (!GxPath.Compare(PkgPath, dbPath))
      {
        msg = "Datastore ConnectionPath unkown!";
        Log.Error(string.Format("{0}\n\tConnectionPath: {1}\n\t   PackagePath: {2}", msg, dbPath, PkgPath));
      }
      else
      {
        dbRef = DataBases.FirstOrDefault(db => { return db.DbUID == dbUID; });
        if (dbRef == null)
        {
          msg = string.Format("GoDataBase (DbUID = {0}) unkown!", dbUID);
          Log.Error(msg);
        }
      }

      return dbRef != null;
    }

    /// <summary>
    /// Opens the matched database as a side effect, then reports whether it ended up open.
    /// </summary>
    public bool CanOpen(string dsConnectionPath)
    {
      GoDataBase dbRef = null;

      if (TryGoDataBase(dsConnectionPath, out dbRef))
      {
        dbRef.Open();
      }

      return (dbRef != null && dbRef.IsOpened);
    }

    /// <summary>
    /// Does not call Open: an unopened database only gets InitializeTables, and the result depends
    /// on whether that leaves IsOpened true.
    /// </summary>
    public bool TryOpen(string connectionPath)
    {
      GoDataBase dbRef = null;
      if (TryGoDataBase(connectionPath, out dbRef))
      {
        if (!dbRef.IsOpened)
        {
          dbRef.InitializeTables();
        }
      }

      return (dbRef != null && dbRef.IsOpened);
    }

    /// <summary>
    /// Returns null, not an empty list, when the connection path does not resolve.
    /// </summary>
    public List<string> TableNames(string dsConnectionPath)
    {
      GoDataBase dbRef = null;
      List<string> tblNames = null;

      if (TryGoDataBase(dsConnectionPath, out dbRef))
      {
        tblNames = dbRef.TableNames();
      }

      return tblNames;
    }

    public IGxPluginTableCache TableCache { get; private set; }
    public IGxPluginTableInfo TableInfo(string dsConnectionPath, string name)
    {
      GoDataBase dbRef = null;
      IGxPluginTableInfo tblInfo = null;

      if (TryGoDataBase(dsConnectionPath, out dbRef))
      {
        tblInfo = dbRef.TableInfo(name);
      }

      return tblInfo;
    }

    /// <summary>
    /// Does nothing to the table when the connection path does not resolve.
    /// </summary>
    public void FillTable(string dsConnectionPath, string name, DataTable table)
    {
      GoDataBase dbRef = null;

      if (TryGoDataBase(dsConnectionPath, out dbRef))
      {
        dbRef.FillTable(name, table);
      }
    }
    #endregion IGxPluginDatastore
  }

  public class GXtnDataBases : List<GoDataBase>
  {
    public GXtnDataBases()
      : base()
    {
    }
    /// <summary>
    /// Runs the same name merge as GXtnData.Load_DataBases, but uses GXtn.Data state instead of
    /// IsOpened. Packaged databases are loaded only when a package path is set, templates are
    /// merged in every case, and new template databases are added without being saved.
    /// </summary>
    internal void Load()
    {
      this.Clear();

      if (!string.IsNullOrEmpty(GXtn.Data.PkgPath))
      {
        // Load DataBase list from packaged database
        foreach (var db in GXtn.Data.DataProvider.Load_GoDataBases())
        {
          Add(db);
        }
      }

      // Copy list of template databases
      var tplDBs = GAppConfig.Instance.DataBases.ToList(); 

      // match GoDataBase and reset; remove template if equal; otherwise not (keep the extra template created db)
      GoDBConfig tplDB = null;
      foreach (var curDB in this)
      {
        tplDB = tplDBs.Find(db => { return db.Name == curDB.Name; });

        curDB.Overload(tplDB);

        if (tplDB != null) { tplDBs.Remove(tplDB); }
      }

      // Create GoDataBase from remaining template databases
      foreach (var curDBConf in tplDBs)
      {
        Add(new GoDataBase(curDBConf));
      }
    }
  }
}
