/*
 * Tests the add-in inside the running host: project settings link a project to a package, dockpane
 * buttons show their panes, the explorer tree lists database groups and opens databases, the query
 * builder saves its SQL, layers come from queries and catalogue items, and the spatial reference
 * wrapper follows its value. The constructor binds the core and Dispose closes the shared
 * GXtn.Data, so each test starts without an opened package. ExplorerWithOpenedDataBase and
 * ProjectNode build the common start: a new package from the fixture geodin.ini, the GxTestPG
 * database opened through the explorer's command, and the project nodes below it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Drametix.GeODinXtn.AGP;
using Drametix.GeODinXtn.AGP.UI;
using Drametix.GeODinXtn.FW;
using Drametix.GeODinXtn.UI;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class HostTests : IDisposable
  {
    public HostTests()
    {
      // Bind has an empty body, but calling it runs TestHost's static constructor, so GXtn is
      // initialized once per run before any test touches it.
      TestHost.Bind();
    }

    public void Dispose()
    {
      // GXtn.Data is static and shared, so a package left open here would carry over into the next
      // test.
      GXtn.Data.Close();
    }

    [Fact]
    public void ProjectSettingsReopenTheLinkedPackage()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      var module = new GXtnModule();
      Project.OpenAsync(TestHost.TempPath("site.aprx")).Wait();
      // A header as a saved project hands it over: the package path, the current project's URI and
      // a document GUID.
      var read = new Dictionary<string, string>()
      {
        { "XtnData", pkgPath },
        { "LastPath", Project.Current.URI },
        { "LastGUID", "0a1b2c3d-0000-4000-8000-0000000000aa" },
      };

      // Reading these settings is expected to reopen the package, take its path as PkgPath and
      // take LastGUID as the document GUID.
      module.ReadSettingsAsync(read).Wait();

      Assert.True(GXtn.Data.IsOpened);
      Assert.Equal(pkgPath, GXtn.Settings.PkgPath);
      Assert.Equal("0a1b2c3d-0000-4000-8000-0000000000aa", GXtn.Settings.DocGUID);
    }

    [Fact]
    public void AClosedPackageOrProjectLeavesNoLinkInTheNextHeader()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      var module = new GXtnModule();
      Project.OpenAsync(TestHost.TempPath("linked.aprx")).Wait();
      // Reading only a PkgPath key is enough to open the package, and the next header written
      // repeats that path.
      module.ReadSettingsAsync(new Dictionary<string, string>() { { "PkgPath", pkgPath } }).Wait();
      var written = new Dictionary<string, string>();
      module.WriteSettingsAsync(written).Wait();
      Assert.Equal(pkgPath, written["PkgPath"]);
      // Closing the package turns the next header's entry into DropPath, with the same path.
      GXtn.Data.Close();

      written.Clear();
      module.WriteSettingsAsync(written).Wait();
      Assert.Equal(pkgPath, written["DropPath"]);

      // Opening the package's parent folder after the package leaves no package linked, so the
      // next header has no PkgPath.
      GXtn.Data.Open(pkgPath);
      GXtn.Data.Open(Path.GetDirectoryName(pkgPath));
      written.Clear();
      module.WriteSettingsAsync(written).Wait();
      Assert.False(written.ContainsKey("PkgPath"));

      GXtn.Data.Open(pkgPath);
      // Opening another project closes the package, and the header written afterwards is left
      // empty.
      Project.OpenAsync(TestHost.TempPath("other.aprx")).Wait();
      Assert.False(GXtn.Data.IsOpened);
      written.Clear();
      module.WriteSettingsAsync(written).Wait();
      Assert.Empty(written);
    }

    [Fact]
    public void SettingsButtonShowsTheSettingsPane()
    {
      // The ID is the button's plug-in ID; as ICommand gives null if the wrapper is no command.
      var button = FrameworkApplication.GetPlugInWrapper("Drametix_GeODinXtn_AGP_PxSettingsDockpane_ShowButton") as ICommand;

      button.Execute(null);

      var pane = FrameworkApplication.DockPaneManager.Find("Drametix_GeODinXtn_AGP_Dockpane_GxSettings");
      Assert.IsType<PxSettingsDockpaneViewModel>(pane);
      Assert.True(pane.IsActive);
    }

    [Fact]
    public void ExplorerShowsTheGroupsWithTheirPackageDatabases()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000cc", "");

      var button = FrameworkApplication.GetPlugInWrapper("Drametix_GeODinXtn_AGP_GoExplorerDockpane_ShowButton") as ICommand;
      button.Execute(null);
      GoExplorerViewModel.Refresh();

      var pane = (GoExplorerViewModel)FrameworkApplication.DockPaneManager.Find(GoExplorerViewModel.DockPaneID);
      Assert.True(pane.IsActive);
      // There is one top-level node per database group, with the group's name as its text and in
      // the group's order.
      Assert.Equal(GXtn.Data.DataBaseGroups.Select(grp => grp.Name), pane.Nodes.Select(node => node.Text));
      // In the first group only GxTestPG has a node; GxTestMySQL has none until it is added.
      GoNode servers = pane.Nodes.First();
      GoDataBase pg = GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG");
      Assert.Same(pg.Node, servers.Children.Single());
      GoDataBase mysql = GXtn.Data.DataBases.Single(db => db.Name == "GxTestMySQL");
      Assert.Null(mysql.Node);

      pane.SelectedNode = servers;
      // With the group selected, the add command offers one entry per database that has no node
      // yet, keyed by its name; here that is only GxTestMySQL.
      KeyValuePair<string, ICommand> add = pane.CmdDataBaseAdd.Single();
      Assert.Equal("GxTestMySQL", add.Key);
      bool reread = false;
      // Any PropertyChanged counts as proof that the pane reread its tree.
      pane.PropertyChanged += (sender, e) => reread = true;
      add.Value.Execute(null);
      Assert.True(reread);
      // The added database's node goes to the end of the group's children.
      Assert.Same(mysql.Node, servers.Children.Last());
      pane.SelectedNode = mysql.Node;
      // Saving the selected database writes it into the package; after Refresh the group lists
      // GxTestMySQL before GxTestPG, and the package's stored databases include it.
      pane.CmdDataBaseSave.Execute(null);
      GoExplorerViewModel.Refresh();

      Assert.Equal(new[] { "GxTestMySQL", "GxTestPG" }, pane.Nodes.First().Children.Select(node => node.Text));
      Assert.Contains(GXtn.Data.DataProvider.Load_GoDataBases(), db => db.Name == "GxTestMySQL");
    }

    /// <summary>
    /// The explorer with the PostgreSQL database of a new package opened through its command.
    /// </summary>
    private static GoExplorerViewModel ExplorerWithOpenedDataBase()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      // Opens the package under a fixed document GUID with an empty document path.
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000dd", "");
      var pane = (GoExplorerViewModel)FrameworkApplication.DockPaneManager.Find(GoExplorerViewModel.DockPaneID);
      // Refresh rebuilds the tree, so each database has a node before one is selected.
      GoExplorerViewModel.Refresh();

      pane.SelectedNode = GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG").Node;
      // Opening the selected database adds its project nodes below its node.
      pane.CmdDataBaseOpen.Execute(null);
      return pane;
    }

    private static GoNode ProjectNode(string prjID)
    {
      // Single throws unless GxTestPG has exactly one child whose item carries this project ID.
      return GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG").Node.Children.Single(node => node.Item.PrjID == prjID);
    }

    [Fact]
    public void OpeningADatabaseInTheExplorerListsItsProjectsQueriesAndCatalogue()
    {
      ExplorerWithOpenedDataBase();
      GoDataBase pg = GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG");

      Assert.True(pg.IsOpened);
      Assert.Equal(new[] { "P01", "P02" }, pg.Node.Children.Select(node => node.Item.PrjID));
      List<GoNode> p01 = ProjectNode("P01").Children.ToList();
      // The query nodes below P01 follow the database's P01 queries in the same order.
      Assert.Equal(pg.Queries.OfType<GoQuery>().Where(qry => qry.PrjID == "P01"), p01.OfType<GoNodeQry>().Select(node => node.Query));
      // Catalogue links are the GoLnkADC items; their texts come in this order.
      Assert.Equal(new[] { "Quarry outline", "Orthophoto" }, p01.Where(node => node.Item is GoLnkADC).Select(node => node.Text));
    }

    [Fact]
    public void PropertyPaneShowsTheExplorersSelectedItem()
    {
      GoExplorerViewModel explorer = ExplorerWithOpenedDataBase();
      explorer.SelectedNode = ProjectNode("P02");

      // Show activates the property pane, which shows the very item of the explorer's selected
      // node.
      GoPropertyDockpaneViewModel.Show();

      var pane = (GoPropertyDockpaneViewModel)FrameworkApplication.DockPaneManager.Find(GoPropertyDockpaneViewModel.DockPaneID);
      Assert.True(pane.IsActive);
      Assert.Same(ProjectNode("P02").Item, pane.Item);
    }

    [Fact]
    public void QueryBuilderOkKeepsTheEditedSqlInThePackage()
    {
      GoExplorerViewModel pane = ExplorerWithOpenedDataBase();
      pane.SelectedNode = ProjectNode("P01");
      // The create command adds a query below the selected project; it is the only one below P01
      // with ImgCode GxQryXTN, so Single finds it.
      pane.CmdQueryCreate.Execute(null);
      GoNodeQry node = ProjectNode("P01").Children.OfType<GoNodeQry>().Single(n => n.Query.ImgCode == enumResxImgCode.GxQryXTN);
      var builder = new GoQryBuilderVM(node);
      builder.SQL = "SELECT LOC.* FROM GEODIN_LOC_LOCREG LOC WHERE LOC.LOCID = 1";

      // Update writes the builder's SQL to the query.
      builder.Update();
      string pkgPath = GXtn.Data.PkgPath;
      // Closing and reopening the package, then opening the database, reloads the queries from the
      // package, so the assertion checks what was stored, not what is in memory.
      GXtn.Data.Close();
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000ee", "");
      GoDataBase pg = GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG");
      pg.Open();

      Assert.Equal(builder.SQL, pg.Queries.OfType<GoQuery>().Single(qry => qry.UID == node.Query.UID).SQL);
    }

    [Fact]
    public void AddLayerOnAQueryPutsItsRowsOnTheMap()
    {
      GoExplorerViewModel pane = ExplorerWithOpenedDataBase();
      GoNodeQry node = ProjectNode("P01").Children.OfType<GoNodeQry>().Single(n => n.Query.ImgCode == enumResxImgCode.GxTypALL);
      pane.SelectedNode = node;

      pane.CmdLayerAdd.Execute(null);
      // QueuedTask runs its work one task after another, so an empty task that has finished means
      // the queued layer creation has finished too.
      QueuedTask.Run(() => { }).Wait();

      // Last picks one layer when several share the query's name, where Single would throw.
      FeatureLayer layer = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Last(lyr => lyr.Name == node.Query.Name);
      // The layer's table is named after the query's UID; the P01 query returns 4 rows.
      Assert.Equal(node.Query.UID, layer.GetTable().GetName());
      int rows = 0;
      using (RowCursor cursor = layer.Search())
      {
        while (cursor.MoveNext()) { rows++; }
      }
      Assert.Equal(4, rows);
    }

    [Fact]
    public void AddLayerOnACatalogueItemAddsItsFile()
    {
      string dataDir = Path.GetDirectoryName(TestHost.TempPath("x"));
      Directory.CreateDirectory(Path.Combine(dataDir, "shp"));
      // An empty file is enough for the catalogue item's path to exist.
      File.WriteAllText(Path.Combine(dataDir, "shp", "quarry_outline.shp"), "");
      // Points the DATA alias in the test database at the temporary folder so the catalogue item
      // resolves there; the finally block sets it back.
      LayerTests.Execute("UPDATE GEODIN_ADC_ADCALIAS SET ALIAS_TEXT = @p0 WHERE ALIAS_NAME = 'DATA'", dataDir);
      try
      {
        GoExplorerViewModel pane = ExplorerWithOpenedDataBase();
        pane.SelectedNode = ProjectNode("P01").Children.Single(node => node.Text == "Quarry outline");

        pane.CmdLayerAdd.Execute(null);
        QueuedTask.Run(() => { }).Wait();

        // The layer takes the file name without its extension.
        Assert.Equal("quarry_outline", MapView.Active.Map.GetLayersAsFlattenedList().First().Name);
      }
      finally
      {
        LayerTests.Execute("UPDATE GEODIN_ADC_ADCALIAS SET ALIAS_TEXT = @p0 WHERE ALIAS_NAME = 'DATA'", "D:/GeODin/Data");
      }
    }

    [Fact]
    public void SpatialReferenceFollowsItsChange()
    {
      // A new spatial reference starts as unknown: WKID 0 and the name "<unknown>".
      var sr = (PxSpatialReference)new PxADF().Create_SpatialReference();
      Assert.Equal(0, sr.Wkid);
      Assert.Equal("<unknown>", sr.Name);
      Assert.True(sr.CS.IsUnknown);

      SpatialReference utm = SpatialReferenceBuilder.CreateSpatialReference(25832);
      // Setting SR updates the WKID, the WKT and the coordinate system's WKT and name together.
      sr.SR = utm;

      Assert.Equal(25832, sr.Wkid);
      Assert.Equal(utm.Wkt, sr.Wkt);
      Assert.Equal(utm.Wkt, sr.CS.Wkt);
      Assert.Equal(utm.Name, sr.CS.Name);

      // Clearing SR returns the WKT to "" and the coordinate system to unknown.
      sr.SR = null;
      Assert.Equal("", sr.Wkt);
      Assert.True(sr.CS.IsUnknown);
    }
  }
}
