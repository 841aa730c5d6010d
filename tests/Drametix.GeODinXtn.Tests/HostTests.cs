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
