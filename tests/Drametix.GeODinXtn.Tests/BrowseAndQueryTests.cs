/*
 * Checks how projects, queries and catalogue items are browsed, and how queries are run, against
 * the fixture databases GxTestPG and GxTestMySQL. BrowseTests open a GoDataBase straight from
 * TestHost and close it in a finally block. QueryTests instead open a package through GXtn.Data,
 * so each database has its tables initialized before a query fills a DataTable. QueryTests binds
 * the host in its constructor and closes GXtn.Data in Dispose, so each of its tests starts and
 * ends with no package open. One test inserts a query definition and deletes it again in finally,
 * so later tests see the fixture unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class BrowseTests
  {
    [Fact]
    public void ProjectsAreListedAndNamed()
    {
      // The database must be opened before names can be read; the finally block closes it even
      // when an assertion fails.
      GoDataBase db = TestHost.DataBase("GxTestPG");
      db.Open();
      try
      {
        // Projects come back in fixture order, compared as id and name joined by a colon.
        Assert.Equal(new[] { "P01:Quarry North", "P02:Harbour" }, db.PRJList().Select(prj => prj.PrjID + ":" + prj.Name));
        Assert.Equal("Quarry North", db.Find_PrjName("P01"));
        // Find_PrjName gives different placeholder text for the database pseudo-project DbPrjID,
        // an unknown id and an empty id.
        Assert.Equal("<Datenbank>", db.Find_PrjName(GoDataBase.DbPrjID));
        Assert.Equal("<unbekannt>", db.Find_PrjName("P99"));
        Assert.Equal("???", db.Find_PrjName(""));
      }
      finally
      {
        db.Close();
      }
      // After Close even P01 is reported as unknown, so project names can only be looked up while
      // the database is open.
      Assert.Equal("<unbekannt>", db.Find_PrjName("P01"));
    }

    [Fact]
    public void QueriesOfAProjectAndOfTheDatabase()
    {
      GoDataBase db = TestHost.DataBase("GxTestPG");
      db.Open();
      try
      {
        // Read_Queries returns untyped items; Cast throws if any item is not a GoQuery.
        List<GoQuery> qrys = db.Read_Queries("P01").Cast<GoQuery>().ToList();

        // The all-locations entry is compared by its code alone, because its name is not checked
        // here; the other entries are compared as code and name, in fixture order.
        Assert.Equal(new[] { "GxTypALL", "GxTypLOC:Borehole", "GxTypLOC:Outcrop", "GxQryLOC:Deep boreholes", "GxQryLOC:All outcrops", "GxQryGLQ:Sand layers [7]", "GxTypINV:Samples" },
                     qrys.Select(qry => qry.ImgCode == enumResxImgCode.GxTypALL ? "GxTypALL" : qry.ImgCode + ":" + qry.Name));
        // The investigation-type query keeps this pattern in Desc, apart from its Name.
        Assert.Equal("SMP@FIL", qrys.Last().Desc);
        Assert.False(qrys.Single(qry => qry.Name == "All outcrops").HasException);
        // Two stored queries of the same kind differ in HasException, so the flag follows each
        // query's own definition.
        Assert.True(qrys.Single(qry => qry.Name == "Deep boreholes").HasException);

        GoQuery outcrops = qrys.Single(qry => qry.Name == "All outcrops");
        // This query object has the same project, kind and name but different numbers, and is not
        // Equal to the read one, so equality looks at more than those three values.
        Assert.False(((GoQuery)GoQuery.QryOBJ(db, "P01", enumResxImgCode.GxQryLOC, "All outcrops", 3, 0, "someone", 1)).Equals(outcrops));
        // A GoLayer built over a query reaches the query's database through DbRef.
        Assert.Same(db, new GoLayer(outcrops).DbRef);

        // The database pseudo-project has no queries of its own.
        Assert.Empty(db.Read_Queries(GoDataBase.DbPrjID));

        // Adds a sixth definition of kind LOCQUERY to P01; Reload_Queries is called before reading
        // so that the new row is included.
        LayerTests.Execute("INSERT INTO GEODIN_SYS_PRJDEFS (PRJ_ID, OBJ_ID, OBJ_DESC, OBJ_NAME, OBJ_OPT, OBJ_OWNER) VALUES ('P01', 6, 'LOCQUERY', @p0, 0, 'gxtest')", "Shallow boreholes");
        try
        {
          db.Reload_Queries();
          Assert.Contains(db.Read_Queries("P01").Cast<GoQuery>(), qry => qry.Name == "Shallow boreholes");
        }
        finally
        {
          // The delete matches OBJ_ID 6, the id inserted above, so the fixture's own definitions
          // stay.
          LayerTests.Execute("DELETE FROM GEODIN_SYS_PRJDEFS WHERE OBJ_ID = 6");
        }
      }
      finally
      {
        db.Close();
      }
    }

    [Theory]
    [InlineData("GxTestPG")]
    [InlineData("GxTestMySQL")]
    public void CatalogueItemsOfAProject(string name)
    {
      GoDataBase db = TestHost.DataBase(name);
      db.Open();
      try
      {
        // Both database kinds must list the same catalogue items in fixture order; the first
        // item's File is the stored path unchanged.
        List<GoLnkADC> items = db.List_ADCItems("P01").ToList();

        Assert.Equal(new[] { "Quarry outline", "Orthophoto" }, items.Select(adc => adc.Name));
        Assert.Equal("D:/GeODin/Data/shp/quarry_outline.shp", items[0].File);
        // As with queries, the pseudo-project yields no catalogue items.
        Assert.Empty(db.List_ADCItems(GoDataBase.DbPrjID));
      }
      finally
      {
        db.Close();
      }
    }
  }

  public class QueryTests : IDisposable
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so Bind runs before every test, and Dispose
    /// closes the package after it.
    /// </summary>
    public QueryTests()
    {
      TestHost.Bind();
    }

    public void Dispose()
    {
      GXtn.Data.Close();
    }

    /// <summary>
    /// The database of an open package, with its tables initialized.
    /// </summary>
    internal static GoDataBase PackageDataBase(string name)
    {
      // Each call creates a fresh package from the shared configuration and opens it under a fixed
      // document GUID.
      string pkgPath = TestHost.CreatePackage(TestHost.Fixture("config", "geodin.ini"));
      GXtn.Data.Open(pkgPath, "0a1b2c3d-0000-4000-8000-0000000000bb", "");
      GoDataBase db = GXtn.Data.DataBases.Single(d => d.Name == name);
      // A database without a DbUID is saved first, so it has one before its tables are
      // initialized.
      if (string.IsNullOrEmpty(db.DbUID)) { db.Save(); }
      db.InitializeTables();
      return db;
    }

    /// <summary>
    /// Fills a new DataTable on each call, so every count runs the query again.
    /// </summary>
    private static int Count(IGoQuery qry)
    {
      DataTable table = new DataTable();
      qry.FillTable(table);
      return table.Rows.Count;
    }

    [Theory]
    [InlineData("GxTestPG")]
    [InlineData("GxTestMySQL")]
    public void EachQueryKindReturnsTheFixtureRows(string name)
    {
      GoDataBase db = PackageDataBase(name);
      List<GoQuery> qrys = db.Queries.OfType<GoQuery>().Where(qry => qry.PrjID == "P01").ToList();

      // Fixture counts for P01: four locations in all, one outcrop and three investigations.
      Assert.Equal(4, Count(qrys.Single(qry => qry.ImgCode == enumResxImgCode.GxTypALL)));
      Assert.Equal(1, Count(qrys.Single(qry => qry.Name == "Outcrop")));
      Assert.Equal(3, Count(qrys.Single(qry => qry.ImgCode == enumResxImgCode.GxTypINV)));

      IGoQuery created = GoQuery.Create(db, "P02");
      // A query created for P02 with no further setup returns two rows.
      Assert.Equal(2, Count(created));

      DataTable glq = new DataTable();
      qrys.Single(qry => qry.ImgCode == enumResxImgCode.GxQryGLQ).FillTable(glq);
      // The names are sorted before comparing, so the query's row order does not matter.
      Assert.Equal(new[] { "QN-B1", "QN-B2" }, glq.AsEnumerable().Select(row => row.Field<string>("SHORTNAME")).OrderBy(n => n));
    }

    [Theory]
    [InlineData("GxTestPG")]
    [InlineData("GxTestMySQL")]
    public void ALocationTypeWithADetailTableJoinsIt(string name)
    {
      GoDataBase db = PackageDataBase(name);

      DataTable table = new DataTable();
      // Borehole is a location type with a detail table; its three rows come back joined, which
      // adds the DRILLER column.
      db.Queries.OfType<GoQuery>().Single(qry => qry.PrjID == "P01" && qry.Name == "Borehole").FillTable(table);

      Assert.Equal(3, table.Rows.Count);
      Assert.True(table.Columns.Contains("DRILLER"));
    }

    [Fact]
    public void WkidsComeFromTheEpsgColumn()
    {
      GoDataBase db = PackageDataBase("GxTestPG");
      GoQuery p01 = db.Queries.OfType<GoQuery>().Single(qry => qry.PrjID == "P01" && qry.ImgCode == enumResxImgCode.GxTypALL);
      GoQuery p02 = db.Queries.OfType<GoQuery>().Single(qry => qry.PrjID == "P02" && qry.ImgCode == enumResxImgCode.GxTypALL);

      // P01 yields a single wkid, which is also its Wkid; P02 yields two, compared sorted because
      // their order is not asserted.
      Assert.Equal(new[] { 25832 }, p01.Wkids());
      Assert.Equal(25832, p01.Wkid);
      Assert.Equal(new[] { 25832, 31467 }, p02.Wkids().OrderBy(w => w));
      // A stored location query yields a single 0.
      Assert.Equal(new[] { 0 }, db.Queries.OfType<GoQuery>().First(qry => qry.ImgCode == enumResxImgCode.GxQryLOC).Wkids());
    }

    [Fact]
    public void CreateAndCloneNumberExtensionQueries()
    {
      GoDataBase db = PackageDataBase("GxTestPG");

      // In a fresh package Create makes an extension query numbered 1; Clone takes the next
      // number, 2, appends it to the name and keeps the SQL.
      GoQuery created = (GoQuery)GoQuery.Create(db, "P01");
      GoQuery cloned = (GoQuery)created.Clone();

      Assert.Equal(enumResxImgCode.GxQryXTN, created.ImgCode);
      Assert.Equal(1u, created.QNo);
      Assert.Equal(2u, cloned.QNo);
      Assert.EndsWith(" 2", cloned.Name);
      Assert.Equal(created.SQL, cloned.SQL);
      Assert.Contains(created, db.Queries);

      // Loading the definitions again through Load_Query with the database's DbUID shows both
      // queries were stored; the UIDs are sorted because storage order is not asserted.
      var defs = new GoDataBase.GoQryDefs(db);
      GXtn.Data.Load_Query(db.DbUID, defs, new GoDataBase.GoQryTbls(db));
      Assert.Equal(new[] { created.UID, cloned.UID }, defs.Select(qry => qry.UID).OrderBy(uid => uid));
    }
  }
}
