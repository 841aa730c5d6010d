/*
 * Stores and reads a package's settings, GeODin database entries, query definitions and open/lock
 * records in an ArcGIS Pro file geodatabase. Each public operation opens a fresh Geodatabase on
 * the package path inside QueuedTask.Run, works on one or two tables, and disposes everything
 * before returning. Open_Pkg sets PkgPath, which DataURI and PkgCnnPath read, and Close_Pkg clears
 * it again, so the database and query methods only act between those two calls. Most writes are
 * upserts: search with a where clause, update the first matching row, or insert a new row when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;

//++
namespace Drametix.GeODinXtn
{
  //---------------------------------------------------------------------------
  //++
  public class GXtnDataProviderArcPro : GXtnDataProvider, IGXtnDataProvider
  {

    //--
    public GXtnDataProviderArcPro() : base(MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {

    }//GXtnDataProviderArcPro

    /// <summary>
    /// Turns PkgPath into its absolute URI form for FileGeodatabaseConnectionPath; the Uri
    /// constructor throws if PkgPath is empty or not a valid path, so this is only read after
    /// Open_Pkg has set it.
    /// </summary>
    private Uri DataURI
    {
      get { return new Uri(new Uri(PkgPath).AbsoluteUri); }
    }//DataURI

    //--
    private Uri PkgURI(string pkgPath)
    {
      // Rejects an empty or blank path up front with a clear message; otherwise this does the same
      // conversion as DataURI, but for the given path instead of PkgPath.
      if (string.IsNullOrWhiteSpace(pkgPath))
      {
        throw new ArgumentException("Argument pkgPath is null or white Space!", "pkPath");
      }
      return new Uri(new Uri(pkgPath).AbsoluteUri);
    }//PkgURI

    /// <summary>
    /// Uses the currently opened package, so callers must first check PkgPath, as Load_GoDataBases,
    /// Load_GoQuery and Save_GoQuery do.
    /// </summary>
    private FileGeodatabaseConnectionPath PkgCnnPath()
    {
      return PkgCnnPath(PkgPath);
    }
    /// <summary>
    /// Unlike PkgURI, this converts the path through GxPath.ToUri.
    /// </summary>
    private FileGeodatabaseConnectionPath PkgCnnPath(string pkgPath)
    {
      return new FileGeodatabaseConnectionPath(GxPath.ToUri(pkgPath));
    }

    //--
    private static string SqlText(object value)
    {
      // Doubles every single quote so the value can sit inside a quoted SQL literal; for example
      // O'Neil becomes O''Neil, and the clause then reads DOC_DESC = 'O''Neil'.
      return Convert.ToString(value).Replace("'", "''");
    }//SqlText

    //--
    public override GxPkgSettings Load_PkgSettings(string pkgPath, out GxResult outResult)
    {
      // The base class loads first, and the geodatabase is read only if that succeeds. The queued
      // work runs on the ArcGIS Pro worker thread, and this method blocks until it ends. When the
      // base load fails, its settings and result are returned unchanged, after verification.
      outResult = new GxResult();
      GxPkgSettings outPkgSettings = base.Load_PkgSettings(pkgPath, out outResult);
      if (!outResult.IsFailed)
      {
        // Geodatabase calls must run on the worker thread. The lambda catches its own exceptions
        // and returns them as a failed result, so the Wait below normally does not throw.
        Task<GxResult> tsk = QueuedTask.Run<GxResult>(() =>
        {
          GxResult outInnResult = new GxResult(){Tag=GxPkgSettings.Empty};

          try
          {
            using (Geodatabase dataGDB = new Geodatabase(new FileGeodatabaseConnectionPath(PkgURI(pkgPath))))
            {
              // Exists_Tab returns null when the table list cannot be read, so the comparison with
              // true treats both "a table is missing" and "the check failed" as not being a
              // package.
              if (Exists_Tab(dataGDB, "geodin_xtn_pkginfo", "geodin_xtn_pkglock", "geodin_xtn_pkgused") != true)
              {
                outInnResult.ErrorMessage = "Geodatabase is not a gXtn-Package!";
                outInnResult.Tag = GxPkgSettings.Empty;
              }
              // The settings row is read only when the table check above recorded no error, so a
              // non-package geodatabase is never queried for its settings.
              if (!outInnResult.IsFailed)
              {
                outInnResult.Tag = select_PkgSettings(dataGDB);
              }
            }
          }
          catch (GeodatabaseNotFoundOrOpenedException ex)
          {
            // Raised when the path does not point to a geodatabase that can be opened. It is
            // logged as a warning instead of fatal, and its message becomes the caller's error.
            Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
            Log.Warn(string.Format("{0}{1}", "\t", ex.Message));
            outInnResult.ErrorMessage = ex.Message;
          }
          catch (Exception ex)
          {
            // Any other exception leaves the result with Tag set to Empty and fails it.
            Log.Fatal(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
            outInnResult.ErrorMessage = ex.Message;
          }
                            
          return outInnResult;
        });

        // Blocks the calling thread until the worker has finished, so outResult and the settings
        // are final when the method returns.
        tsk.Wait();
        outResult = tsk.Result;
        // The tag is never null after a normal return: it starts as Empty and is replaced only by
        // select_PkgSettings, which rethrows a GeodatabaseException.
        outPkgSettings = (GxPkgSettings)outResult.Tag;
      }
      // Runs on every path, including failed ones, so the settings object handed back has always
      // been through Verify_PkgSettings.
      Verify_PkgSettings(ref outPkgSettings, pkgPath);
      return outPkgSettings;
    } //Load_PkgSettings

    //--
    public override void Save_PkgSettings(GxPkgSettings pkgSettings, out GxResult outResult)
    {
      // Failed when the settings row could not be written; other exceptions from the queued work
      // surface as an AggregateException from Wait.
      GxResult result = outResult = new GxResult();
      // An out parameter cannot be captured by a lambda, so the local alias is what lets
      // update_PkgSettings write its error into the same GxResult the caller receives. The package
      // path is taken from the settings rather than PkgPath, which allows Create to save before
      // any package is opened.
      Task task = QueuedTask.Run(() =>
      {
          using (Geodatabase dataGDB = new Geodatabase(new FileGeodatabaseConnectionPath(GxPath.ToUri(pkgSettings.PkgPath))))
          {
            update_PkgSettings(dataGDB, pkgSettings, result);
          }
      });
      task.Wait();
    } //Save_PkgSettings

    //--
    protected override async void Open_Pkg(string path)
    {
      // Because this is async void, the caller resumes as soon as the queued work starts. The
      // enabled state is only activated after both rows have been written.
      Log.Debug(MethodBase.GetCurrentMethod().Name);

      // Must be set before the queued work, since DataURI reads PkgPath inside the lambda.
      PkgPath = path;
      await QueuedTask.Run(() =>
      {
        using (Geodatabase dataGDB = new Geodatabase(new FileGeodatabaseConnectionPath(DataURI)))
        {
          // The lock row is written first and then the usage row, on the same open geodatabase.
          Open_Tab_pkglock(dataGDB);
          Open_Tab_pkgused(dataGDB);
        }
      });

      GXtn.State.Activate("Drametix_GeODinXtn_AGP_PkgEnabledState");
    }//Open_Pkg

    //--
    protected override void Close_Pkg()
    {
      // The UI states and the shared settings are reset before the geodatabase is touched, so the
      // package counts as closed even if releasing the lock fails below.
      GXtn.State.Deactivate("Drametix_GeODinXtn_AGP_PkgEnabledState");
      GXtn.State.Deactivate("Drametix_GeODinXtn_AGP_PkgCorruptState");

      GXtn.Data.Update(GxPkgSettings.Empty);

      // The lock row is released only when a package path is set. The release blocks until done,
      // and any failure is only logged at Debug level, so closing always goes on.
      if (!string.IsNullOrEmpty(PkgPath))
      {
        try
        {
          bool IsOnWorker = QueuedTask.OnWorker;
          bool IsOnGui = QueuedTask.OnGUI;
          var task = QueuedTask.Run(() =>
          {
            using (Geodatabase dataGDB = new Geodatabase(new FileGeodatabaseConnectionPath(DataURI)))
            {
              Close_Tab_pkglock(dataGDB);
            }
          });

          task.Wait();
        }
        catch (Exception ex)
        {
          Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }

        // Cleared only after the lock release, because DataURI reads PkgPath inside the queued
        // work.
        PkgPath = string.Empty;
      }
    }//Close_Pkg

    //--
    public override async void Add_GoDataBase(GoDataBase goDB)
    {
      // Returns to the caller before the write has finished. The row is inserted or refreshed by
      // Update_GoDataBase in the package that PkgPath currently names.
      await QueuedTask.Run(() => 
      {
        using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
        {
          Update_GoDataBase(dataGDB, goDB);
        }
      });
    } //Add_GoDataBase

    //--
    public override async void Remove_GoDataBase(GoDataBase goDB)
    {
      // Like Add_GoDataBase, this is fire-and-forget: the deletion by name finishes after the
      // caller has moved on.
      await QueuedTask.Run(() => 
      {
        using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
        {
          Delete_GoDataBase(dataGDB, goDB);
        }
      });
    } //Remove_GoDataBase

    //--
    public override async void Remove(GoQuery goQry)
    {
      // Fire-and-forget removal of the query row matched by package and query UID through
      // Delete_GoQuery.
      await QueuedTask.Run(() => 
      {
        using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
        {
          Delete_GoQuery(dataGDB, goQry);
        }
      });
    } //Remove_GoQuery

    //--
    public override List<GoDataBase> Load_GoDataBases()
    {
      GxResult res = new GxResult();

      // Stays empty when no package is open. Otherwise it is replaced by the list built on the
      // worker, and the Wait makes sure that has happened before it is returned.
      List<GoDataBase> outDBList = new List<GoDataBase>();
      if (!string.IsNullOrEmpty(PkgPath))
      {
        QueuedTask.Run(() =>
        {
          using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
          {
            outDBList = Select_GoDataBases(dataGDB);
          }
        }).Wait();
      }
      return outDBList;
    } //Load_GoDataBases

    //--
    public override void Load_GoQuery(string pkgUID, GoDataBase.GoQryDefs qryDefs, GoDataBase.GoQryTbls qryReps)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, pkgUID));

      // Fills the caller's collections in place and does nothing while no package is open; the
      // Wait keeps them from being read before the worker is done.
      if (!string.IsNullOrEmpty(PkgPath))
      {
        QueuedTask.Run(() =>
        {
          using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
          {
            Select_QryDefs(dataGDB, pkgUID, qryDefs);
            Select_QryReps(dataGDB, pkgUID, qryReps);
          }
        }).Wait();
      }
    } //Load_GoQuery

    //--
    public override void Save_GoQuery(GoQuery goQry)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, goQry.PkgID));

      // A blocking upsert of the query definition that is skipped silently when no package is
      // open.
      if (!string.IsNullOrEmpty(PkgPath))
      {
        QueuedTask.Run(() =>
        {
          using (Geodatabase dataGDB = new Geodatabase(PkgCnnPath()))
          {
            Update_GoQuery(dataGDB, goQry);
          }
        }).Wait();
      }
    } //Save_GoQuery

    //--
    private bool? Exists_Tab(Geodatabase pkgGDB, params string[] args)
    {
      // Gives three answers: true when every name exists, false when at least one is missing, and
      // null when the definitions cannot be read or no names are given. The ArgumentException is
      // caught by this method's own catch and also turns into null. For example, with tables a and
      // b requested and only a present, b is logged as missing and false is returned.
      bool? result = true;
      try
      {
        if (args == null || args.Length == 0) 
        {
          throw new ArgumentException("At least one table name is required!", "args");
        }

        // All table definitions are read once. The loop does not stop at the first missing table,
        // so every missing name gets its own warning, and names are compared with exact,
        // case-sensitive equality.
        IReadOnlyList<TableDefinition> geodinXtnDefinitions = pkgGDB.GetDefinitions<TableDefinition>();
        foreach (string tabName in args)
        {
          if (geodinXtnDefinitions.Any(def => def.GetName() == tabName))
          {
            Log.Debug(string.Format("{0}Table {1} exists.", "\t", tabName));
          }  
          else
          {
            Log.Warn(string.Format("{0}Table {1} not found.", "\t", tabName));
            result = false;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Fatal(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        result = null;
      }
      return result;
    }//Exists_Tab

    //--
    private void Open_Tab_pkgused(Geodatabase dataGDB)
    {
      // Keeps one usage row per document identity, keyed by DOC_UID and DOC_DESC. A match gets its
      // name, host, path and update stamp refreshed, and otherwise a row is inserted with DOC_OPT
      // 0 and insert stamps. A GeodatabaseException is only logged, so Open_Pkg goes on
      // regardless.
      using (Table dataTab = dataGDB.OpenDataset<Table>("geodin_xtn_pkgused"))
      {
        string whereClause = string.Format("({0} = '{1}') AND ({2} = '{3}')", "DOC_UID", SqlText(Val_DOC_UID), "DOC_DESC", SqlText(Val_DOC_DESC));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          // With recycling on, the cursor reuses one Row object across MoveNext calls; that is
          // harmless here because only the first match is used.
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["DOC_NAME"] = Val_DOC_NAME;
            row["DOC_HOST"] = Val_DOC_HOST;
            row["DOC_PATH"] = Val_DOC_PATH;
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = DateTime.Now;
            row.Store();
          }
          else
          {
            rowBuffer = dataTab.CreateRowBuffer();
            rowBuffer["DOC_UID"] = Val_DOC_UID;
            rowBuffer["DOC_OPT"] = 0; //-1 = close, 0 = open, 1 = edit
            rowBuffer["DOC_DESC"] = Val_DOC_DESC;  // name-space, client-name, ... 
            rowBuffer["DOC_NAME"] = Val_DOC_NAME;
            rowBuffer["DOC_HOST"] = Val_DOC_HOST;
            rowBuffer["DOC_PATH"] = Val_DOC_PATH;
            rowBuffer["INS_USER"] = Val_USER;
            rowBuffer["INS_DATE"] = DateTime.Now;
            rowBuffer["UPD_USER"] = Val_USER;
            rowBuffer["UPD_DATE"] = DateTime.Now;
            row = dataTab.CreateRow(rowBuffer);
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }  //Open_Tab_pkgused

    //--
    private void Open_Tab_pkglock(Geodatabase dataGDB)
    {
      // Looks for a closed lock row (APP_OPT -1) with the same document, application description
      // and host, and reuses it by marking it 1 with the current process id and name. If none
      // exists, a new row is inserted already marked 1. Either way, the open package ends up with
      // a lock row in state 1 that Close_Tab_pkglock can find again.
      using (Table dataTab = dataGDB.OpenDataset<Table>("geodin_xtn_pkglock"))
      {
        // With document X, description D and host H the clause reads (DOC_UID = 'X') AND (APP_OPT
        // = -1) AND (APP_DESC = 'D') AND (APP_HOST = 'H'). APP_OPT is compared as a number, so it
        // is not quoted.
        string whereClause = string.Format("({0} = '{1}') AND ({2} = {3}) AND ({4} = '{5}') AND ({6} = '{7}')", 
                             "DOC_UID", SqlText(Val_DOC_UID), "APP_OPT", -1, "APP_DESC", SqlText(Val_APP_DESC), "APP_HOST", SqlText(Val_APP_HOST));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter {WhereClause = whereClause};
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["APP_OPT"] = 1;
            row["APP_PID"] = Val_APP_PID;
            row["APP_NAME"] = Val_APP_NAME;
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = Val_DATE;
            row.Store();
          }
          else
          {
            rowBuffer = dataTab.CreateRowBuffer();
            rowBuffer["DOC_UID"] = Val_DOC_UID;
            rowBuffer["APP_DESC"] = Val_APP_DESC;
            rowBuffer["APP_HOST"] = Val_APP_HOST;
            rowBuffer["INS_USER"] = Val_USER;
            rowBuffer["INS_DATE"] = DateTime.Now;
            rowBuffer["APP_OPT"] = 1; //-1 = close, 0 = open, 1 = edit
            rowBuffer["APP_PID"] = Val_APP_PID;
            rowBuffer["APP_NAME"] = Val_APP_NAME;
            rowBuffer["UPD_USER"] = Val_USER;
            rowBuffer["UPD_DATE"] = DateTime.Now;
            row = dataTab.CreateRow(rowBuffer);
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
           if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }  //Open_Tab_pkglock

    //--
    private void Close_Tab_pkglock(Geodatabase dataGDB)
    {
      // Counterpart of Open_Tab_pkglock: it finds this process's row in state 1 by document, host
      // and process id and sets it back to -1, so a later open can reuse that row. APP_PID is
      // compared unquoted as a number.
      using (Table dataTab = dataGDB.OpenDataset<Table>("geodin_xtn_pkglock"))
      {
        string whereClause = string.Format("({0} = '{1}') AND ({2} = {3}) AND ({4} = '{5}') AND ({6} = {7})",
                             "DOC_UID", SqlText(Val_DOC_UID), "APP_OPT", 1, "APP_HOST", SqlText(Val_APP_HOST), "APP_PID", Val_APP_PID);
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["APP_OPT"] = -1; //-1 = close, 0 = open, 1 = edit
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = Val_DATE;
            row.Store();
          }
          else
          {
            // Nothing is changed when no matching lock row exists; the where clause is logged so
            // the mismatch can be traced.
            Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, "PkgLockRowNotFound", "WhereClause: " + whereClause));
          }
        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }//Close_Tab_Pkglock

    //--
    public override void Create(GxPkgSettings pkgSettings, out GxResult outResult)
    {
      outResult = new GxResult();

      // The settings are saved only after the base creation succeeds. Save_PkgSettings then
      // replaces outResult with its own result.
      base.Create(pkgSettings, out outResult);
      if (!outResult.IsFailed)
      {
        Save_PkgSettings(pkgSettings, out outResult);
      }//if
    } //Create


    //--
    private void update_PkgSettings(Geodatabase dataGDB, GxPkgSettings pkgSettings, GxResult outResult)
    {
      // The package keeps exactly one settings row, found by PKG_OPT 0 and PKG_DESC equal to
      // GxPkgSettings.Desc. An update rewrites only PKG_TEXT, PKG_DATA and the update stamp, while
      // UID, name and option are written only when the row is first inserted.
      using (Table dataTab = dataGDB.OpenDataset<Table>("geodin_xtn_pkginfo"))
      {
        string whereClause = string.Format("({0} = {1}) AND ({2} = '{3}')", "PKG_OPT", 0, "PKG_DESC", GxPkgSettings.Desc);
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["PKG_TEXT"] = pkgSettings.PKG_TEXT();
            row["PKG_DATA"] = pkgSettings.PKG_DATA();
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = DateTime.Now;
            row.Store();
          }
          else
          {
            rowBuffer = dataTab.CreateRowBuffer();
            rowBuffer["PKG_DESC"] = GxPkgSettings.Desc;
            rowBuffer["PKG_UID"] = pkgSettings.PKG_UID;
            rowBuffer["PKG_NAME"] = pkgSettings.PKG_NAME;
            rowBuffer["PKG_OPT"] = pkgSettings.PKG_OPT();
            rowBuffer["PKG_TEXT"] = pkgSettings.PKG_TEXT();
            rowBuffer["PKG_DATA"] = pkgSettings.PKG_DATA();
            rowBuffer["INS_USER"] = Val_USER;
            rowBuffer["INS_DATE"] = DateTime.Now;
            rowBuffer["UPD_USER"] = Val_USER;
            rowBuffer["UPD_DATE"] = DateTime.Now;
            row = dataTab.CreateRow(rowBuffer);                    
          }
          
        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
          // Writes into the result object that Save_PkgSettings handed to its caller, which is how
          // a failed write becomes visible outside the worker.
          outResult.ErrorMessage = ex.Message;
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }//update_PkgSettings

    //--
    private GxPkgSettings select_PkgSettings(Geodatabase dataGDB)
    {
      // Returns the settings decompressed from PKG_DATA of the single settings row. If the row is
      // missing or PKG_DATA is null, it logs an error and returns GxPkgSettings.Empty instead of
      // null.
      GxPkgSettings sqlPkgSettings = null;
      using (Table dataTab = dataGDB.OpenDataset<Table>("geodin_xtn_pkginfo"))
      {
        string whereClause = string.Format("({0} = {1}) AND ({2} = '{3}')", "PKG_OPT", 0, "PKG_DESC", GxPkgSettings.Desc);
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            if (row["PKG_DATA"] != null)
            {
              sqlPkgSettings = GxPkgSettings.Decompress(row["PKG_DATA"]);
            }
            else
            {
              Log.Error(string.Format("{1}{0}{2} not saved!", GxEnv.LogMsgNewLine, MethodBase.GetCurrentMethod().Name, GxPkgSettings.Desc));
              sqlPkgSettings = GxPkgSettings.Empty;
            }//else
          }
          else
          {
            Log.Error(string.Format("{1}{0}{2} not found!", GxEnv.LogMsgNewLine, MethodBase.GetCurrentMethod().Name, GxPkgSettings.Desc));
            sqlPkgSettings = GxPkgSettings.Empty;
          }//else

        }
        catch (GeodatabaseException ex)
        {
          Log.Fatal(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
          // Rethrown after logging so that Load_PkgSettings' general catch fails the result; the
          // finally block still disposes the cursor and row.
          throw;
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
      return sqlPkgSettings;
    }//select_PkgSettings


    //--
    private void Update_GoDataBase(Geodatabase pkgGDB, GoDataBase goDB)
    {
      // GeODin database entries share the pkginfo table with the settings row, told apart by
      // PKG_DESC equal to GoDataBase.Desc and keyed by name. A match gets new text and compressed
      // data, and otherwise a row is inserted with PKG_OPT 0 so Select_GoDataBases will list it.
      // Because the key is the name, an entry with a changed name does not match its old row and
      // is stored as a new one.
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, goDB.Name));

      using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_pkginfo"))
      {
        string whereClause = string.Format("({0} = {1}) AND ({2} = '{3}') AND ({4} = '{5}')", "PKG_OPT", 0, "PKG_DESC", GoDataBase.Desc, "PKG_NAME", SqlText(goDB.Name));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["PKG_TEXT"] = goDB.Info;
            row["PKG_DATA"] = Compress(goDB);
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = DateTime.Now;
            row.Store();
          }
          else
          {
            rowBuffer = dataTab.CreateRowBuffer();
            rowBuffer["PKG_DESC"] = GoDataBase.Desc;
            rowBuffer["PKG_UID"] = goDB.PkgID;
            rowBuffer["PKG_NAME"] = goDB.Name;
            rowBuffer["PKG_OPT"] = 0;
            rowBuffer["INS_USER"] = Val_USER;
            rowBuffer["INS_DATE"] = DateTime.Now;
            rowBuffer["PKG_TEXT"] = goDB.Info;
            rowBuffer["PKG_DATA"] = Compress(goDB);
            rowBuffer["UPD_USER"] = Val_USER;
            rowBuffer["UPD_DATE"] = DateTime.Now;
            row = dataTab.CreateRow(rowBuffer);
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    } //Update_GoDataBase

    //--
    private void Delete_GoDataBase(Geodatabase pkgGDB, GoDataBase goDB)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, goDB.Name));

      using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_pkginfo"))
      {
        // Only the first row with this name and kind is deleted; when nothing matches, the table
        // is left untouched and no error is logged.
        string whereClause = string.Format("({0} = {1}) AND ({2} = '{3}') AND ({4} = '{5}')", "PKG_OPT", 0, "PKG_DESC", GoDataBase.Desc, "PKG_NAME", SqlText(goDB.Name));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row.Delete();
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    } //Delete_GoDataBase

    //--
    private List<GoDataBase> Select_GoDataBases(Geodatabase pkgGDB)
    {
      // Restores every open (PKG_OPT 0) GoDataBase row in cursor order. If a GeodatabaseException
      // occurs partway through, the entries read before it are still returned.
      GoDataBase goDB = null;
      List<GoDataBase> _goDBs = new List<GoDataBase>();
      string whereClause = string.Format("({0} = {1}) AND ({2} = '{3}')", "PKG_OPT", 0, "PKG_DESC", GoDataBase.Desc);

      try
      {
        using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_pkginfo"))
        {
          QueryFilter queryFilter = new QueryFilter { WhereClause = whereClause };
          using (RowCursor rowCursor = dataTab.Search(queryFilter, true))
          {
            while (rowCursor.MoveNext())
            {
              // Each row is disposed at the end of its iteration, after all four field values have
              // been read from it.
              using (Row row = rowCursor.Current)
              {
                goDB = GoDataBase.Restore(row["PKG_UID"], row["PKG_NAME"], row["PKG_TEXT"], row["PKG_DATA"]);
                _goDBs.Add(goDB);
              }
            }//while
          }
        }//using Table

      }
      catch (GeodatabaseException ex)
      {
        Log.Fatal(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
      }
      return _goDBs;
    } //Select_GoDataBases

    //--
    private void Update_GoQuery(Geodatabase pkgGDB, GoQuery goQry)
    {
      // Query definitions are keyed by PKG_UID and QRY_UID. An update refreshes name, data and
      // stamp and resets notes to "none", while project, description, option and owner are written
      // only on insert. The log line reads goQry.DbRef.Name, so DbRef must be set before this is
      // called.
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, goQry.DbRef.Name));

      using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_qrydefs"))
      {
        string whereClause = string.Format("({0} = '{1}') AND ({2} = '{3}')", "PKG_UID", SqlText(goQry.PkgID), "QRY_UID", SqlText(goQry.UID));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        RowBuffer rowBuffer = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row["QRY_NAME"] = goQry.Name;
            row["QRY_NOTES"] = "none";
            row["QRY_DATA"] = Compress(goQry);
            row["UPD_USER"] = Val_USER;
            row["UPD_DATE"] = DateTime.Now;
            row.Store();
          }
          else
          {
            rowBuffer = dataTab.CreateRowBuffer();
            rowBuffer["PKG_UID"] = goQry.PkgID;
            rowBuffer["PRJ_ID"] = goQry.PrjID;
            rowBuffer["QRY_UID"] = goQry.UID;
            rowBuffer["QRY_DESC"] = goQry.PkgDesc;
            rowBuffer["QRY_OPT"] = 0; //-1 = close, 0 = open, 1 = edit
            rowBuffer["QRY_OWNER"] = goQry.Owner;
            rowBuffer["INS_USER"] = Val_USER;
            rowBuffer["INS_DATE"] = DateTime.Now;
            rowBuffer["QRY_NAME"] = goQry.Name;
            rowBuffer["QRY_NOTES"] = "none";
            rowBuffer["QRY_DATA"] = Compress(goQry);
            rowBuffer["UPD_USER"] = Val_USER;
            rowBuffer["UPD_DATE"] = DateTime.Now;
            row = dataTab.CreateRow(rowBuffer);
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (rowBuffer != null) { rowBuffer.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }//Update_GoQuery

    //--
    private void Delete_GoQuery(Geodatabase pkgGDB, GoQuery goQry)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, goQry.DbRef.Name));

      using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_qrydefs"))
      {
        // Uses the same package-and-query key as Update_GoQuery and deletes only the first
        // matching row.
        string whereClause = string.Format("({0} = '{1}') AND ({2} = '{3}')", "PKG_UID", SqlText(goQry.PkgID), "QRY_UID", SqlText(goQry.UID));
        QueryFilter queryFilter = null;
        RowCursor rowCursor = null;
        Row row = null;
        try
        {
          queryFilter = new QueryFilter { WhereClause = whereClause };
          rowCursor = dataTab.Search(queryFilter, true);
          if (rowCursor.MoveNext())
          {
            row = rowCursor.Current;
            row.Delete();
          }

        }
        catch (GeodatabaseException ex)
        {
          Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
        }
        finally
        {
          if (rowCursor != null) { rowCursor.Dispose(); }
          if (row != null) { row.Dispose(); }
        }
      }
    }//Delete_GoQuery

    //--
    private void Select_QryDefs(Geodatabase pkgGDB, string pkgUID, GoDataBase.GoQryDefs qryDefs)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, pkgUID));

      // Appends every query row of the package to qryDefs without clearing it first, so calling
      // this twice on the same collection adds the definitions twice. A GeodatabaseException is
      // logged and leaves whatever was added before it.
      string whereClause = string.Format("({0} = '{1}')", "PKG_UID", SqlText(pkgUID));
      try
      {
        using (Table dataTab = pkgGDB.OpenDataset<Table>("geodin_xtn_qrydefs"))
        {
          GoQuery goQry = null;
          QueryFilter queryFilter = new QueryFilter { WhereClause = whereClause };
          using (RowCursor rowCursor = dataTab.Search(queryFilter, true))
          {
            while (rowCursor.MoveNext())
            {
              using (Row row = rowCursor.Current)
              {
                goQry = GoQuery.Restore(row["PRJ_ID"], row["QRY_UID"], row["QRY_DESC"], row["QRY_NAME"], row["QRY_OPT"], row["QRY_OWNER"], row["QRY_NOTES"], row["QRY_DATA"]);
                qryDefs.Add(goQry);
              }
            }//while
          }
        }//using Table

      }
      catch (GeodatabaseException ex)
      {
        Log.Fatal(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
      }

    } //Select_QryDefs

    //--
    private void Select_QryReps(Geodatabase pkgGDB, string pkgUID, GoDataBase.GoQryTbls qryReps)
    {
      Log.Debug(string.Format("{0} {1}", MethodBase.GetCurrentMethod().Name, pkgUID));
    } //Select_QryReps

  }//class GXtnDataProviderArcPro
  //++
}//namespace Drametix.GeODinXtn
//--

//---------------------------------------------------------------------------~
//ENDOFFILE
