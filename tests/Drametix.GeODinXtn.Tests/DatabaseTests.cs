/*
 * Covers reading the application configuration, registry lookups, and opening database
 * connections. ConfigurationTests write temporary registry keys, run the code under test, and
 * delete the keys in finally so no registry state stays behind. ConnectionTests build a database
 * from TestHost, sometimes over a configuration built from the fixture with pairs of old and new
 * text. They check that Open either loads the system tables, or throws a specific exception and
 * leaves the database closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Drametix.GeODinXtn.FW;
using Microsoft.Win32;
using Xunit;

namespace Drametix.GeODinXtn.Tests
{
  public class ConfigurationTests
  {
    /// <summary>
    /// The user database is registered under GxTestUser, the name expected later as the fourth
    /// database.
    /// </summary>
    private const string UserKey = @"Software\GeODin-System\Database\GxTestUser";

    public ConfigurationTests()
    {
      TestHost.Bind();
    }

    /// <summary>
    /// Reads the configuration while the registry holds one user database (Mono keeps HKCU in a
    /// file; the key is removed again).
    /// </summary>
    private static void UpdateConfigWithUserDatabase(string conf, string cnnType, string cnn)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UserKey))
      {
        // The value name is the connection type, so the reader sees the entry as that kind of
        // connection.
        key.SetValue(cnnType, cnn);
      }
      try
      {
        GAppConfig.Instance.UpdateConfig(conf);
      }
      finally
      {
        // Runs in finally, so the key is removed even when UpdateConfig throws.
        Registry.CurrentUser.DeleteSubKeyTree(UserKey);
      }
    }

    [Fact]
    public void UpdateConfigReadsGroupsSystemAndUserDatabases()
    {
      string conf = TestHost.Fixture("config", "geodin.ini");
      UpdateConfigWithUserDatabase(conf, "FireDACConnection", "DriverID=PG;Server=localhost;Database=geodin_test;User_Name=gxtest;Password=x");
      GAppConfig config = GAppConfig.Instance;

      // Groups come in file order, followed by the hidden group and the package group.
      Assert.Equal(new[] { "GxTest Servers", "GxTest Archive", config.XtnDBGroupHidden, config.XtnDBGroupPackage },
                   config.DataBaseGroups.Select(grp => grp.Name));
      Assert.Equal(new[] { "GxTestPG", "GxTestMySQL", "GxTestHidden" }, config.DataBases.Take(3).Select(db => db.Name));
      // The user database's name comes from the registry key and is compared ignoring case.
      Assert.Equal("GxTestUser", config.DataBases[3].Name, ignoreCase: true);

      GoDBConfig pg = config.DataBases[0];
      // The system database keeps the FireDAC string from the ini file; it differs from the user
      // entry written above in its password.
      Assert.Equal("DriverID=PG;Server=localhost;Database=geodin_test;User_Name=gxtest;Password=gxtest-pw", pg.FireDACConnection);
      Assert.Null(pg.ADOConnection);
      Assert.True(pg.AutoOpen);
      Assert.Equal("GxTest Servers", pg.GOMGroup);

      // ExtractConfigStrParameter takes one named parameter out of a database's Config text.
      Assert.Equal("GxTestMySQL.ini", GAppConfig.ExtractConfigStrParameter(config.DataBases[1].Config, "XtnTestOrigin"));

      GoDBConfig hidden = config.DataBases[2];
      Assert.True(hidden.XtnHide);
      Assert.Equal(config.XtnDBGroupHidden, hidden.GOMGroup);
      // The hidden database's relative Data Source is resolved against the configuration file's
      // folder; the expected text keeps the ini's backslash after the inserted separator.
      Assert.Contains("Data Source=" + Path.GetDirectoryName(conf) + Path.DirectorySeparatorChar + @"\data;", hidden.ADOConnection);

      Assert.Equal(enumDBSrc.UserDataBase, config.DataBases[3].Source);
    }

    [Fact]
    public void MissingSectionsAndUserDatabasesSwitchedOffAreHonoured()
    {
      // Turns user ADO databases off, renames the system section and hides the package group; the
      // ADO entry in the registry is then ignored, no database remains, and the hidden group comes
      // last.
      string conf = TestHost.Config("UserADODataBases=1", "UserADODataBases=0", "[SystemDataBases]", "[Other]", "XtnShowDBGroupPackage=1", "XtnShowDBGroupPackage=0");
      UpdateConfigWithUserDatabase(conf, "ADOConnection", "Provider=SQLOLEDB.1;Data Source=srv;Initial Catalog=x");

      Assert.False(GAppConfig.Instance.Database_UserADODataBases);
      Assert.Empty(GAppConfig.Instance.DataBases);
      Assert.Equal(GAppConfig.Instance.XtnDBGroupHidden, GAppConfig.Instance.DataBaseGroups.Last().Name);
    }

    [Fact]
    public void TheProgramsHandleRootAndServerAreReadFromTheRegistry()
    {
      const string clsid = "{0A1B2C3D-0000-4000-8000-0000000000CC}";
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GRegistry.Key.System))
      {
        // Handle is written as a QWord and is expected back from GetHandle as 5.
        key.SetValue("Handle", 5L, RegistryValueKind.QWord);
        key.SetValue("RootDir", "/opt/geodin");
      }
      // GetLocalServer32 resolves in two steps: from the ProgID to its CLSID value, then to that
      // CLSID's LocalServer32 default value.
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"GeODin.Application.9.9\CLSID"))
      {
        key.SetValue("", clsid);
      }
      using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + clsid + @"\LocalServer32"))
      {
        key.SetValue("", "/opt/geodin/geodin.exe");
      }
      try
      {
        Assert.Equal(5, GRegistry.GetHandle());
        Assert.Equal("/opt/geodin", GRegistry.GetRootDir());
        Assert.Equal("/opt/geodin/geodin.exe", GRegistry.GetLocalServer32("GeODin.Application.9.9"));
      }
      finally
      {
        // Removes all three keys created above; the ProgID and CLSID trees are deleted whole.
        Registry.CurrentUser.DeleteSubKeyTree(GRegistry.Key.System);
        Registry.ClassesRoot.DeleteSubKeyTree("GeODin.Application.9.9");
        Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + clsid);
      }
    }
  }

  public class ConnectionTests
  {
    [Theory]
    [InlineData("GxTestPG")]
    [InlineData("GxTestMySQL")]
    public void OpenLoadsTheSystemTablesAndCloseReleasesThem(string name)
    {
      GoDataBase db = TestHost.DataBase(name);

      // The row counts match the fixture's system tables.
      db.Open();
      try
      {
        Assert.True(db.IsOpened);
        Assert.Equal(enumGoItemState.Opened, db.State);
        // Info starts with the connecting user name followed by @.
        Assert.StartsWith("gxtest@", db.Info);
        Assert.Equal(2, db.GT_LOCTYPES.Rows.Count);
        Assert.Equal(4, db.GT_PRJDEFS.Rows.Count);
        Assert.Equal(2, db.GT_LOCPRMGR.Rows.Count);
      }
      finally
      {
        db.Close();
      }
      Assert.False(db.IsOpened);
      // Close releases the loaded tables and leaves them null.
      Assert.Null(db.GT_LOCTYPES);
    }

    [Fact]
    public void AWrongPasswordFailsToOpen()
    {
      // Swaps in a wrong password; Open must throw GxDbCnnOpenFailed with the database name in its
      // message and leave the database closed.
      GoDataBase db = TestHost.DataBase("GxTestMySQL", TestHost.Config("User_Name=gxtest;Password=gxtest-pw", "User_Name=gxtest;Password=wrong"));

      var ex = Assert.Throws<GxDbCnnOpenFailed>(() => db.Open());
      Assert.Contains("GxTestMySQL", ex.Message);
      Assert.False(db.IsOpened);
    }

    [Fact]
    public void ADatabaseWithoutTheSchemaIsRefused()
    {
      // Points the connection at a database without the schema; the message is the resource text
      // filled with a line break and the database name.
      GoDataBase db = TestHost.DataBase("GxTestPG", TestHost.Config("Database=geodin_test", "Database=geodin_noschema"));

      var ex = Assert.Throws<GxDbCnnException>(() => db.Open());
      Assert.Equal(GxEnv.ResxText("GxDbCnn_Exc_SchemaError", "\n", "GxTestPG"), ex.Message);
      Assert.False(db.IsOpened);
    }

    [Fact]
    public void ACryptPwdPasswordIsDecrypted()
    {
      // Reflection reaches the non-public static Encrypt to build a password in the form the
      // configuration accepts, marked by the CryptPwd prefix.
      var encrypt = typeof(GxDbConnection).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Static);
      string crypt = "CryptPwd:" + encrypt.Invoke(null, new object[] { "gxtest-pw", 666 });
      GoDataBase db = TestHost.DataBase("GxTestPG", TestHost.Config("Password=gxtest-pw", "Password=" + crypt));

      // DbPwd is already plain text before Open, so decryption happens when the connection
      // settings are read.
      Assert.Equal("gxtest-pw", db.DbCnn.DbPwd);
      db.Open();
      Assert.True(db.IsOpened);
      db.Close();
    }
  }
}
