/*
 * Tests document settings, environment helpers and small value types. GxDocSettings is checked for
 * renaming older keys, for reusing the document GUID, and for Update_OnWrite, which rebuilds the
 * header from the package open in GXtn.Data or, with none open, drops the package link.
 * EnvironmentTests rely on TestHost.Bind having set the application subfolder and the PGTN prefix
 * for environment variables. RuleTests cover when a GxResult counts as failed, coordinate system
 * updates, and a table cache that ignores case.
 */
using System;
using System.IO;
using System.Linq;
using Drametix.GeODinXtn.DA;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class DocumentHeaderTests
  {
    [Fact]
    public void LegacyKeysAreRenamedAndNullsSkipped()
    {
      // SetItem stores the older keys XtnData and XtnConf under PkgPath and PkgConf, and stores no
      // key for a null value.
      var header = new GxDocSettings();
      header.SetItem("XtnData", "/data/old.gdb");
      header.SetItem("XtnConf", "/data/geodin.ini");
      header.SetItem("LastUser", null);

      Assert.Equal("/data/old.gdb", header.PkgPath);
      Assert.Equal("/data/geodin.ini", header.GetItem("PkgConf"));
      Assert.False(header.Items.ContainsKey("LastUser"));
      // TextRows pads each key to a fixed width before the colon.
      Assert.Equal("PkgPath        : /data/old.gdb", header.TextRows()[0]);
    }

    [Fact]
    public void DocPathReusesTheLastGuidOnlyForTheLastPath()
    {
      var header = new GxDocSettings();
      header.SetItem("LastPath", "/maps/Site.aprx");
      header.SetItem("LastGUID", "11111111-2222-3333-4444-555555555555");

      // This path differs from LastPath only in case and still reuses LastGUID, so the comparison
      // ignores case.
      header.DocPath = "/MAPS/site.aprx";
      Assert.Equal("11111111-2222-3333-4444-555555555555", header.DocGUID);

      // Any other path gets a new GUID, 36 characters in its hyphenated text form.
      header.DocPath = "/maps/other.aprx";
      Assert.NotEqual("11111111-2222-3333-4444-555555555555", header.DocGUID);
      Assert.Equal(36, header.DocGUID.Length);
    }

    [Fact]
    public void UpdateOnWriteRebuildsTheHeaderFromTheOpenPackage()
    {
      string conf = TestHost.Fixture("config", "geodin.ini");
      string pkgPath = TestHost.CreatePackage(conf);
      GxResult result;
      // Package settings are saved first, so Update_OnWrite has PkgData and PkgConf to copy.
      GXtn.Data.DataProvider.Save_PkgSettings(new GxPkgSettings() { PkgPath = pkgPath, PkgConf = conf, PkgData = "/data" }, out result);
      var header = new GxDocSettings();
      header.SetItem("DropPath", "/old/drop.gdb");
      header.DocPath = "/maps/a.aprx";
      header.SavingDocPath = "/maps/a.aprx";
      GXtn.Data.Open(pkgPath, header.DocGUID, header.DocPath);
      try
      {
        // Must run while the package is open; the finally block closes it whether or not this
        // throws.
        header.Update_OnWrite();
      }
      finally
      {
        GXtn.Data.Close();
      }

      // The old DropPath is gone and the package and last-document keys are rebuilt; LastProg
      // names the test host's program.
      Assert.False(header.Items.ContainsKey("DropPath"));
      Assert.Equal(pkgPath, header.Items["PkgPath"]);
      Assert.Equal("/data", header.Items["PkgData"]);
      Assert.Equal(conf, header.Items["PkgConf"]);
      Assert.Equal("/maps/a.aprx", header.Items["LastPath"]);
      Assert.Equal(header.DocGUID, header.Items["LastGUID"]);
      Assert.Equal("GeODin ArcPro Extension test", header.Items["LastProg"]);
    }

    [Fact]
    public void UpdateOnWriteWithoutPackageDropsTheLink()
    {
      TestHost.Bind();
      var header = new GxDocSettings();
      header.SetItem("PkgPath", "/data/pkg.gdb");
      header.SetItem("PkgConf", "/data/geodin.ini");

      // No package is open after Bind, so the old PkgPath moves to DropPath and PkgConf is
      // removed.
      header.Update_OnWrite();

      Assert.Equal("/data/pkg.gdb", header.Items["DropPath"]);
      Assert.False(header.HasPkgPath);
      Assert.False(header.Items.ContainsKey("PkgConf"));

      var empty = new GxDocSettings();
      // An empty header stays empty.
      empty.Update_OnWrite();
      Assert.Equal(0, empty.Count);
    }
  }

  public class EnvironmentTests
  {
    [Fact]
    public void AppSubDirIsSetOnce()
    {
      TestHost.Bind();
      // Bind has already set AppSubDir, and a second set throws even with the same value.
      Assert.Throws<GxException>(() => GxEnv.AppSubDir = TestHost.AppSubDir);
      Assert.Equal("PGTN", GxEnv.EnvPrefix);
      // Combining with an empty first part leaves the subfolder unchanged, so LocalAppData ends
      // with it.
      Assert.EndsWith(Path.Combine("", TestHost.AppSubDir), GxEnv.LocalAppData);
    }

    [Fact]
    public void DirVariableOverridesAndLeadsTheAppFolders()
    {
      TestHost.Bind();
      string dir = Path.GetDirectoryName(TestHost.TempPath("x"));
      // PGTN_DIR is the prefix plus DIR; while it is set it becomes OptionalAppData and comes
      // first in AppFolders, and AppLocation stays last.
      Environment.SetEnvironmentVariable("PGTN_DIR", dir);
      try
      {
        Assert.Equal(dir, GxEnv.OptionalAppData);
        Assert.Equal(dir, GxEnv.AppFolders().First());
        Assert.Equal(GxEnv.AppLocation, GxEnv.AppFolders().Last());
      }
      finally
      {
        // Cleared in finally; afterwards GetEnvVariable returns the given default.
        Environment.SetEnvironmentVariable("PGTN_DIR", null);
      }
      Assert.Equal("fallback", GxEnv.GetEnvVariable("DIR", "fallback"));
    }

    [Fact]
    public void ResxTextFillsSlotsAndMissingNamesGiveNull()
    {
      // The arguments fill the resource text's slots in order; here the database name ends up at
      // the end.
      string text = GXtn.ResxText("GxDbCnn_Exc_OpenFailed", "\n", "GxTestPG");
      Assert.Contains("\n", text);
      Assert.EndsWith("GxTestPG", text);
      Assert.Null(GxEnv.ResxText("No_Such_Resource"));
      // A missing name with no arguments gives null, but with arguments it throws
      // ArgumentNullException.
      Assert.Throws<ArgumentNullException>(() => GxEnv.ResxText("No_Such_Resource", "x"));
    }
  }

  public class RuleTests
  {
    [Fact]
    public void ResultFailsOnMessageCodeOrCancel()
    {
      var result = new GxResult() { Value = 5 };
      Assert.False(result.IsFailed);
      Assert.Equal(5, result.Value);

      // Setting ErrorMessage sets ErrorCode to 1 and clears Value.
      result.ErrorMessage = "broken";
      Assert.Equal(1, result.ErrorCode);
      Assert.Null(result.Value);

      // Resetting ErrorCode to 0 empties the message; IsCanceled alone still makes the result
      // failed.
      result.ErrorCode = 0;
      Assert.Equal("", result.ErrorMessage);
      result.IsCanceled = true;
      Assert.True(result.IsFailed);
    }

    [Fact]
    public void CoordSystemUnknownClearsAllAndVerticalNeedsWkid()
    {
      var cs = new GoCoordSystem();
      // A first argument of 0 makes the system unknown and clears the other parts, whatever else
      // is passed.
      cs.Update(0, "wkt", 4258, "gcs", 5783, "vcs", "name");
      Assert.True(cs.IsUnknown);
      Assert.Equal("unknown", cs.Name);
      Assert.Equal(0, cs.GcsWkid);
      Assert.Null(cs.VcsWkt);

      // With 0 in the vertical wkid position the vertical wkt is dropped; ToString shows the first
      // wkid and, once a vertical one is set, appends it.
      cs.Update(25832, "wkt", 0, "vcs");
      Assert.False(cs.HasVcs);
      Assert.Null(cs.VcsWkt);
      Assert.Equal("25832", cs.ToString());

      cs.Update(25832, "wkt", 5783, "vcs");
      Assert.Equal("25832 /Vcs: 5783", cs.ToString());
      Assert.Equal("vcs", cs.VcsWkt);
    }

    [Fact]
    public void TableCacheIgnoresCase()
    {
      var cache = new GxPluginTableCache();
      cache.Add("/pkg.gdb/db0001", "Query_A", "table");

      // Folder and name both compare ignoring case; Find returns the two joined as a path.
      Assert.Equal(Path.Combine("/pkg.gdb/db0001", "Query_A"), cache.Find("/PKG.gdb/db0001", "query_a"));
      Assert.Equal("table", cache.Table("/pkg.gdb/DB0001", "QUERY_A"));
      // A name that differs from an existing entry only in case cannot be added again.
      Assert.Throws<ArgumentException>(() => cache.Add("/pkg.gdb/db0001", "QUERY_a", "other"));

      cache.Remove("/pkg.gdb/db0001", "query_A");
      Assert.False(cache.Contains("/pkg.gdb/db0001", "Query_A"));
      // Removing an entry that is already gone does not throw.
      cache.Remove("/pkg.gdb/db0001", "Query_A");
    }
  }
}
