/*
 * Tests the package file geodatabase through the data provider and GXtn.Data: creating it, saving
 * and loading its settings, locking it on open and releasing it on close, refusing folders that
 * are no package, and saving, reloading and removing databases and queries. Rows reads package
 * tables straight through the Geodatabase API after draining the queued worker, so assertions see
 * the state the add-in wrote. Each test binds the core in the constructor and closes the shared
 * package in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class PackageTests : IDisposable
  {
    /// <summary>
    /// A fixed document UID, so lock and usage rows can be found by DOC_UID.
    /// </summary>
    private const string DocUID = "0a1b2c3d-0000-4000-8000-000000000001";

    public PackageTests()
    {
      TestHost.Bind();
    }

    public void Dispose()
    {
      GXtn.Data.Close();
    }

    /// <summary>
    /// The rows of a package table that match the where clause, once the queued writes are done.
    /// </summary>
    internal static List<Dictionary<string, object>> Rows(string pkgPath, string table, string whereClause, params string[] fields)
    {
      // Waits until every write queued earlier has run, so the table read below holds them.
      QueuedTask.Run(() => { }).Wait();
      var rows = new List<Dictionary<string, object>>();
      using (var gdb = new Geodatabase(new FileGeodatabaseConnectionPath(GxPath.ToUri(pkgPath))))
      using (var tab = gdb.OpenDataset<Table>(table))
      using (var cursor = tab.Search(new QueryFilter() { WhereClause = whereClause }, false))
      {
        while (cursor.MoveNext())
        {
          using (var row = cursor.Current)
          {
            // Each row becomes a dictionary keyed by the requested field names.
            rows.Add(fields.ToDictionary(fld => fld, fld => row[fld]));
          }
        }
      }
      return rows;
    }

    [Fact]
    public void CreateBuildsThePackageAndKeepsItsSettings()
    {
      string conf = TestHost.Fixture("config", "geodin.ini");
      string pkgPath = TestHost.CreatePackage(conf);

      GxResult result;
      GxPkgSettings settings = GXtn.Data.DataProvider.Load_PkgSettings(pkgPath, out result);

      Assert.False(result.IsFailed, result.ErrorMessage);
      Assert.Equal(pkgPath, settings.PkgPath);
      Assert.Equal(conf, settings.PkgConf);
    }

    [Fact]
    public void CreateRefusesAMissingPathAndAnExistingTarget()
    {
      string pkgPath = TestHost.CreatePackage();
      GxResult result;

      // A blank path counts as missing and fails with a fixed message.
      GXtn.Data.DataProvider.Create(new GxPkgSettings() { PkgPath = " " }, out result);
      Assert.Equal("Missing PkgPath on Create GeODinXtn Package!", result.ErrorMessage);

      // Creating on the path of an existing package fails with an "already exists" message.
      GXtn.Data.DataProvider.Create(new GxPkgSettings() { PkgPath = pkgPath }, out result);
      Assert.True(result.IsFailed);
      Assert.Contains("already exists", result.ErrorMessage);
    }

    [Fact]
    public void OpenLocksThePackageAndCloseReleasesIt()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));

      GXtn.Data.Open(pkgPath, DocUID, "/maps/site.aprx");

      Assert.True(GXtn.Data.IsOpened);
      Assert.Equal(pkgPath, GXtn.Settings.PkgPath);
      // The enabled state is awaited for up to 5000 ms rather than checked at once.
      Assert.True(SpinWait.SpinUntil(() => FrameworkApplication.State.Contains("Drametix_GeODinXtn_AGP_PkgEnabledState"), 5000));
      var lockRow = Rows(pkgPath, "geodin_xtn_pkglock", string.Format("DOC_UID = '{0}'", DocUID), "APP_OPT", "APP_DESC").Single();
      // While open, the lock row has APP_OPT 1 and the host's AppDesc as APP_DESC.
      Assert.Equal(1, lockRow["APP_OPT"]);
      Assert.Equal("GeODin ArcPro Extension test", lockRow["APP_DESC"]);
      var usedRow = Rows(pkgPath, "geodin_xtn_pkgused", string.Format("DOC_UID = '{0}'", DocUID), "DOC_NAME", "DOC_DESC").Single();
      // The usage row keeps the document's file name and its extension.
      Assert.Equal("site.aprx", usedRow["DOC_NAME"]);
      Assert.Equal(".aprx", usedRow["DOC_DESC"]);
      // Opening loads the configured databases by name, in any order.
      Assert.Equal(GAppConfig.Instance.DataBases.Select(db => db.Name).OrderBy(n => n),
                   GXtn.Data.DataBases.Select(db => db.Name).OrderBy(n => n));

      GXtn.Data.Close();

      Assert.False(GXtn.Data.IsOpened);
      Assert.False(FrameworkApplication.State.Contains("Drametix_GeODinXtn_AGP_PkgEnabledState"));
      // Closing keeps the lock row but sets its APP_OPT to -1, and clears the database list.
      Assert.Equal(-1, Rows(pkgPath, "geodin_xtn_pkglock", string.Format("DOC_UID = '{0}'", DocUID), "APP_OPT").Single()["APP_OPT"]);
      Assert.Empty(GXtn.Data.DataBases);
    }

    [Fact]
    public void AFolderThatIsNoPackageIsRefused()
    {
      // A plain folder named like a geodatabase does not load as a package.
      string notPkg = TestHost.TempPath("plain.gdb");
      Directory.CreateDirectory(notPkg);
      GxResult result;

      GXtn.Data.DataProvider.Load_PkgSettings(notPkg, out result);
      Assert.True(result.IsFailed);

      // Opening it fails without throwing: nothing is opened and no databases load.
      GXtn.Data.Open(notPkg, DocUID, "");
      Assert.False(GXtn.Data.IsOpened);
      Assert.Empty(GXtn.Data.DataBases);

      string folder = Path.GetDirectoryName(notPkg);
      GXtn.Data.DataProvider.Load_PkgSettings(folder, out result);
      // The parent folder, no geodatabase at all, gives its own message.
      Assert.Equal("gXtn-Package/Directory is not a Filegeodatabase!", result.ErrorMessage);
    }

    [Fact]
    public void ChangedSettingsAreSavedAndLoadedAgain()
    {
      string pkgPath = TestHost.CreatePackage();
      GxResult result;

      GXtn.Data.DataProvider.Save_PkgSettings(new GxPkgSettings() { PkgPath = pkgPath, PkgConf = "/other/geodin.ini", PkgData = "/data" }, out result);
      GxPkgSettings settings = GXtn.Data.DataProvider.Load_PkgSettings(pkgPath, out result);

      Assert.Equal("/other/geodin.ini", settings.PkgConf);
      Assert.Equal("/data", settings.PkgData);
      // Saving the settings again updates the GxPkgConf row rather than adding a second.
      Assert.Single(Rows(pkgPath, "geodin_xtn_pkginfo", "PKG_DESC = 'GxPkgConf'", "PKG_UID"));

      // A folder in the way of the stand-in's temporary file: the package cannot be written.
      Directory.CreateDirectory(Path.Combine(pkgPath, "geodatabase.xml.tmp"));
      // A directory named geodatabase.xml.tmp inside the package makes this save fail, reported
      // through result.
      GXtn.Data.DataProvider.Save_PkgSettings(new GxPkgSettings() { PkgPath = pkgPath, PkgConf = "/third/geodin.ini" }, out result);
      Assert.True(result.IsFailed);
    }

    [Fact]
    public void DatabasesAreSavedRestoredAndRemoved()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, DocUID, "");
      // Saves each database without a DbUID, in name order.
      foreach (GoDataBase db in GXtn.Data.DataBases.Where(db => string.IsNullOrEmpty(db.DbUID)).OrderBy(db => db.Name))
      {
        db.Save();
      }

      var saved = GXtn.Data.DataProvider.Load_GoDataBases();
      Assert.Equal(GXtn.Data.DataBases.Select(db => db.Name).OrderBy(n => n), saved.Select(db => db.Name).OrderBy(n => n));
      // The saved UIDs are "db" and the index as four hex digits: three databases give db0001,
      // db0002 and db0003, and a tenth would be db000A.
      Assert.Equal(Enumerable.Range(1, saved.Count).Select(i => string.Format("db{0:X4}", i)), saved.Select(db => db.DbUID).OrderBy(u => u));
      // Each saved database is placed in the configuration's package group.
      Assert.All(saved, db => Assert.Equal(GAppConfig.Instance.XtnDBGroupPackage, db.GOMGroup));

      GoDataBase removed = GXtn.Data.DataBases.First(db => db.DbUID == "db0001");
      // Removing db0001 deletes it from the package, leaving one fewer database on reload.
      removed.Remove();

      var left = GXtn.Data.DataProvider.Load_GoDataBases();
      Assert.Equal(saved.Count - 1, left.Count);
      Assert.DoesNotContain(left, db => db.Name == removed.Name);
    }

    [Fact]
    public void QueriesAreSavedRestoredAndRemoved()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, DocUID, "");
      GoDataBase db = GXtn.Data.DataBases.First();
      db.Save();
      // The database is saved first so that it has a DbUID for the query to be stored under.
      var qry = new GoQuery(db, "P01", enumResxImgCode.GxQryXTN, "My wells") { QNo = 3, Wkid = 25832, SQL = "SELECT 1 AS X" };
      qry.Save();

      var defs = new GoDataBase.GoQryDefs(db);
      // Load_Query fills the given definitions from the package for that DbUID.
      GXtn.Data.Load_Query(db.DbUID, defs, new GoDataBase.GoQryTbls(db));

      GoQuery restored = defs.Single();
      Assert.Equal(qry.UID, restored.UID);
      Assert.Equal(enumResxImgCode.GxQryXTN, restored.ImgCode);
      Assert.Equal("My wells", restored.Name);
      Assert.Equal("SELECT 1 AS X", restored.SQL);
      Assert.Equal(25832, restored.Wkid);
      // The restored query refers to the same database object that was passed in.
      Assert.Same(db, restored.DbRef);

      qry.Remove();
      // After Remove a reload finds no query, and the database's own definition list is empty too.
      GXtn.Data.Load_Query(db.DbUID, defs, new GoDataBase.GoQryTbls(db));
      Assert.Empty(defs);
      Assert.Empty(db.PL_QRYDEFS);
    }
  }
}
