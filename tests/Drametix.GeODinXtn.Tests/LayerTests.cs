/*
 * Tests the plugin datastore and the layer factory against the PostgreSQL test database. The
 * constructor takes the GxTestPG database from QueryTests.PackageDataBase, its datastore
 * connection path and its P01 query of type GxTypALL, and Dispose closes the shared package. Each
 * test makes plugin layers through the factory, waits for the queued worker, then reads the layer
 * rows back as points. Execute changes rows of the test database directly; tests that change a row
 * put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Drametix.GeODinXtn.DA;
using Drametix.GeODinXtn.FW;
using Npgsql;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class LayerTests : IDisposable
  {
    /// <summary>
    /// The database, its connection path and its P01 query are shared by every test of the class.
    /// </summary>
    private readonly GoDataBase Db;
    private readonly string CnnPath;
    private readonly GoQuery Qry;
    private readonly PxLayerFactory Factory = new PxLayerFactory();

    public LayerTests()
    {
      Db = QueryTests.PackageDataBase("GxTestPG");
      // The datastore and the factory take this path as their connection, together with a query
      // UID as the table name.
      CnnPath = GXtn.Data.DSConnectionPath(Db);
      // Single requires exactly one P01 query of type GxTypALL in the fixture.
      Qry = Db.Queries.OfType<GoQuery>().Single(qry => qry.PrjID == "P01" && qry.ImgCode == enumResxImgCode.GxTypALL);
    }

    public void Dispose()
    {
      GXtn.Data.Close();
    }

    private static void WaitForWorker()
    {
      // Layer creation runs on the queued worker; an empty task finishes only after the work
      // queued before it.
      QueuedTask.Run(() => { }).Wait();
    }

    private FeatureLayer Layer(string name)
    {
      WaitForWorker();
      // Single throws if a name is used twice, so each test gives its layers their own names.
      return MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Single(lyr => lyr.Name == name);
    }

    private static List<MapPoint> Points(FeatureLayer layer)
    {
      var points = new List<MapPoint>();
      using (RowCursor cursor = layer.Search())
      {
        while (cursor.MoveNext())
        {
          using (Row row = cursor.Current)
          {
            // Casting a null shape yields null, so a row without a point adds a null entry, which
            // OnlyRowsInTheTablesEpsgGetAPoint relies on.
            points.Add((MapPoint)row["SHAPE"]);
          }
        }
      }
      return points;
    }

    [Fact]
    public void TheDatastoreServesTheQueriesOfItsDatabase()
    {
      IGxPluginDatastore store = GXtn.Data;

      Assert.True(store.TryOpen(CnnPath));
      Assert.True(store.CanOpen(CnnPath));
      // The datastore's table names are the database's query UIDs, in the same order.
      Assert.Equal(Db.Queries.Select(qry => qry.UID), store.TableNames(CnnPath));

      // A lowercased UID still finds the table, so table names match regardless of case.
      IGxPluginTableInfo info = store.TableInfo(CnnPath, Qry.UID.ToLower());
      Assert.Equal("Point", info.GeometryType);
      Assert.Equal(25832, info.CoordSystem.Wkid);
      Assert.Equal("SQL_X1", info.Column_X1);
      Assert.False(info.IsCached);

      DataTable table = new DataTable();
      store.FillTable(CnnPath, Qry.UID, table);
      Assert.Equal(4, table.Rows.Count);

      // A path outside the package is refused, even if it ends with the database's UID, and gives
      // no table names.
      string elsewhere = Path.Combine(Path.GetTempPath(), Db.DbUID);
      Assert.False(store.TryOpen(elsewhere));
      Assert.Null(store.TableNames(elsewhere));
      Assert.False(store.CanOpen(Path.Combine(GXtn.Data.PkgPath, "db0FFF")));
    }

    [Fact]
    public void APluginLayerShowsTheQueryRowsAsPoints()
    {
      Factory.CreatePluginLayer(CnnPath, Qry.UID, "Quarry North");

      FeatureLayer layer = Layer("Quarry North");
      List<MapPoint> points = Points(layer);

      Assert.Equal(Qry.UID, layer.GetTable().GetName());
      // The plugin layer keeps no display cache, though the datastore's table cache holds its
      // table.
      Assert.Equal(DisplayCacheType.None, layer.GetDisplayCacheType());
      Assert.Equal(4, points.Count);
      Assert.Contains(points, pt => pt.X == 565100.0 && pt.Y == 5933100.0 && pt.Z == 112.5);
      Assert.All(points, pt => Assert.Equal(25832, pt.SpatialReference.Wkid));
      Assert.True(GXtn.Data.TableCache.Contains(CnnPath, Qry.UID));
    }

    [Fact]
    public void OnlyRowsInTheTablesEpsgGetAPoint()
    {
      GoQuery p02 = Db.Queries.OfType<GoQuery>().Single(qry => qry.PrjID == "P02" && qry.ImgCode == enumResxImgCode.GxTypALL);
      Factory.CreatePluginLayer(CnnPath, p02.UID, "Harbour");

      List<MapPoint> points = Points(Layer("Harbour"));

      Assert.Equal(2, points.Count);
      // Only one of the two P02 rows gets a point; its X depends on the query's WKID, 3566950.0
      // for 31467 and 566900.0 otherwise.
      Assert.Equal(p02.Wkid == 31467 ? 3566950.0 : 566900.0, points.Single(pt => pt != null).X);
    }

    [Fact]
    public void ALayerComesFromADatabaseOpenedBefore()
    {
      GoDataBase db = GXtn.Data.DataBases.Single(d => d.Name == "GxTestMySQL");
      // The GxTestMySQL database is saved and opened before its layer is made.
      db.Save();
      db.Open();
      GoQuery qry = db.Queries.OfType<GoQuery>().Single(q => q.PrjID == "P01" && q.ImgCode == enumResxImgCode.GxTypALL);

      Factory.CreatePluginLayer(GXtn.Data.DSConnectionPath(db), qry.UID, "opened");

      Assert.Equal(4, Points(Layer("opened")).Count);
    }

    [Fact]
    public void RefreshShowsAChangedRow()
    {
      Factory.CreatePluginLayer(CnnPath, Qry.UID, "refreshed");
      FeatureLayer layer = Layer("refreshed");
      Assert.Contains(Points(layer), pt => pt.X == 565100.0);

      // Moves location 1 from X 565100.0 to 565111.0; after the refresh the layer shows only the
      // new value.
      Execute("UPDATE GEODIN_LOC_LOCREG SET XCOORD = @p0 WHERE LOCID = @p1", 565111.0, 1);
      try
      {
        Factory.RefreshLayers(Qry, CnnPath, Qry.UID);
        WaitForWorker();

        Assert.Contains(Points(layer), pt => pt.X == 565111.0);
        Assert.DoesNotContain(Points(layer), pt => pt.X == 565100.0);
      }
      finally
      {
        Execute("UPDATE GEODIN_LOC_LOCREG SET XCOORD = @p0 WHERE LOCID = @p1", 565100.0, 1);
      }
    }

    [Fact]
    public void MatchingLayersAreSelected()
    {
      Factory.CreatePluginLayer(CnnPath, Qry.UID, "first");
      Factory.CreatePluginLayer(CnnPath, Qry.UID, "second");
      WaitForWorker();

      // The uppercased UID still selects both layers made from the query.
      Factory.SelectLayers(CnnPath, Qry.UID.ToUpper());
      WaitForWorker();

      Assert.Equal(new[] { "first", "second" }, MapView.Active.GetSelectedLayers().Select(lyr => lyr.Name).OrderBy(n => n));
    }

    /// <summary>
    /// Runs the statement on the PostgreSQL test database with the values as @p0, @p1, ...
    /// </summary>
    internal static void Execute(string sql, params object[] values)
    {
      // The connection is fixed to the test database.
      using (var cnn = new NpgsqlConnection("Host=localhost;Database=geodin_test;Username=gxtest;Password=gxtest-pw"))
      using (var cmd = new NpgsqlCommand(sql, cnn))
      {
        for (int i = 0; i < values.Length; i++)
        {
          // Values are bound by position: Execute(sql, 565111.0, 1) binds p0 to 565111.0 and p1 to
          // 1.
          cmd.Parameters.AddWithValue("p" + i, values[i]);
        }
        cnn.Open();
        cmd.ExecuteNonQuery();
      }
    }
  }
}
