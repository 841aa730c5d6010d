using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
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
      TestHost.Bind();
    }

    public void Dispose()
    {
      GXtn.Data.Close();
    }

    [Fact]
    public void ProjectSettingsReopenTheLinkedPackageAndAreWrittenBack()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      var module = new GXtnModule();
      var read = new Dictionary<string, string>()
      {
        { "XtnData", pkgPath },
        { "LastPath", Project.Current.URI },
        { "LastGUID", "0a1b2c3d-0000-4000-8000-0000000000aa" },
      };

      module.ReadSettingsAsync(read).Wait();

      Assert.True(GXtn.Data.IsOpened);
      Assert.Equal(pkgPath, GXtn.Settings.PkgPath);
      Assert.Equal("0a1b2c3d-0000-4000-8000-0000000000aa", GXtn.Settings.DocGUID);

      var written = new Dictionary<string, string>();
      module.WriteSettingsAsync(written).Wait();

      Assert.Equal(pkgPath, written["PkgPath"]);
      Assert.Equal(TestHost.Fixture("config", "geodin.ini"), written["PkgConf"]);
      Assert.Equal("0a1b2c3d-0000-4000-8000-0000000000aa", written["LastGUID"]);
    }

    [Fact]
    public void SettingsButtonShowsTheSettingsPane()
    {
      var button = FrameworkApplication.GetPlugInWrapper("Drametix_GeODinXtn_AGP_PxSettingsDockpane_ShowButton") as ICommand;

      button.Execute(null);

      var pane = FrameworkApplication.DockPaneManager.Find("Drametix_GeODinXtn_AGP_Dockpane_GxSettings");
      Assert.IsType<PxSettingsDockpaneViewModel>(pane);
      Assert.True(pane.IsActive);
      Assert.Null(FrameworkApplication.GetPlugInWrapper("no_such_button"));
    }

    [Fact]
    public void PropertyPaneIsFoundAndShown()
    {
      GoPropertyDockpaneViewModel.Show();

      Assert.True(FrameworkApplication.DockPaneManager.Find(GoPropertyDockpaneViewModel.DockPaneID).IsActive);
    }

    [Fact]
    public void ExplorerShowsTheGroupsWithTheirPackageDatabases()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000cc", "");

      GoExplorerViewModel.Refresh();

      var pane = (GoExplorerViewModel)FrameworkApplication.DockPaneManager.Find(GoExplorerViewModel.DockPaneID);
      Assert.Equal(GXtn.Data.DataBaseGroups.Select(grp => grp.Name), pane.Nodes.Select(node => node.Text));
      GoNode servers = pane.Nodes.First();
      GoDataBase pg = GXtn.Data.DataBases.Single(db => db.Name == "GxTestPG");
      Assert.Same(pg.Node, servers.Children.Single());
      Assert.Null(GXtn.Data.DataBases.Single(db => db.Name == "GxTestMySQL").Node);
    }

    [Fact]
    public void QueryBuilderWritesTheEditedSqlIntoTheQueryAndSavesIt()
    {
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000dd", "");
      GoDataBase db = GXtn.Data.DataBases.Single(d => d.Name == "GxTestPG");
      var qry = new GoQuery(db, "P01", enumResxImgCode.GxQryXTN, "Edited") { QNo = 1, Wkid = 25832, SQL = "SELECT 1 AS X" };
      var builder = new GoQryBuilderVM(new GoNodeQry(qry));
      Assert.Equal("SELECT 1 AS X", builder.SQL);

      builder.SQL = "SELECT 2 AS X";
      builder.Update();

      Assert.Equal("SELECT 2 AS X", qry.SQL);
      var defs = new GoDataBase.GoQryDefs(db);
      GXtn.Data.Load_Query(db.DbUID, defs, new GoDataBase.GoQryTbls(db));
      Assert.Equal("SELECT 2 AS X", defs.Single().SQL);
    }

    [Fact]
    public void SpatialReferenceFollowsItsChange()
    {
      var sr = (PxSpatialReference)new PxADF().Create_SpatialReference();
      Assert.Equal(0, sr.Wkid);
      Assert.Equal("<unknown>", sr.Name);
      Assert.True(sr.CS.IsUnknown);

      SpatialReference utm = SpatialReferenceBuilder.CreateSpatialReference(25832);
      sr.SR = utm;

      Assert.Equal(25832, sr.Wkid);
      Assert.Equal(utm.Wkt, sr.Wkt);
      Assert.Equal(utm.Wkt, sr.CS.Wkt);
      Assert.Equal(utm.Name, sr.CS.Name);

      sr.SR = null;
      Assert.Equal("", sr.Wkt);
      Assert.True(sr.CS.IsUnknown);
    }
  }
}
