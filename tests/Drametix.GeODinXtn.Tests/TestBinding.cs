using System;
using System.IO;
using System.Linq;
using Drametix.GeODinXtn;
using Drametix.GeODinXtn.FW;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drametix.GeODinXtn.Tests
{
  /// <summary>
  /// The host side of the tests: binds the core as the add-in's start does, with the add-in's
  /// own state, data provider, ADF and layer factory (GXtnArcPro itself needs WPF).
  /// </summary>
  internal class TestXtn : IGXtn
  {
    private readonly GXtnDataProviderArcPro Provider = new GXtnDataProviderArcPro();
    private readonly PxState AppState = new PxState();

    public string AppUID() { return "Drametix.GeODinXtn.AGP test"; }
    public string AppDesc() { return "GeODin ArcPro Extension test"; }
    public string AppName() { return AppDesc(); }
    public UI.IGxDialog Dialog() { return null; }
    public IGXtnState State() { return AppState; }
    public IGXtnDataProvider DataProvider() { return Provider; }
    public IGxADF ADF { get; } = new PxADF();
    public IGxLayerFactory LayerFactory { get; } = new PxLayerFactory();
  }

  internal static class TestHost
  {
    public const string AppSubDir = "pgtn";

    static TestHost()
    {
      GxEnv.AppSubDir = AppSubDir;
      GXtn.Initialize(new TestXtn());
    }

    /// <summary>
    /// Binds the core once per test run.
    /// </summary>
    public static void Bind() { }

    public static string Fixture(params string[] parts)
    {
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "fixtures", Path.Combine(parts));
    }

    /// <summary>
    /// A new, not yet existing path below a fresh temporary folder.
    /// </summary>
    public static string TempPath(string name)
    {
      string dir = Path.Combine(Path.GetTempPath(), "gxtn-tests", Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      return Path.Combine(dir, name);
    }

    /// <summary>
    /// A copy of the fixture configuration with the given text replacements, in a new folder.
    /// </summary>
    public static string Config(params string[] replacements)
    {
      string dir = Path.GetDirectoryName(TempPath("geodin.ini"));
      foreach (string file in Directory.GetFiles(Fixture("config")))
      {
        string text = File.ReadAllText(file);
        for (int i = 0; i + 1 < replacements.Length; i += 2)
        {
          text = text.Replace(replacements[i], replacements[i + 1]);
        }
        File.WriteAllText(Path.Combine(dir, Path.GetFileName(file)), text);
      }
      return Path.Combine(dir, "geodin.ini");
    }

    /// <summary>
    /// A database of the configuration, as the package's database list makes it.
    /// </summary>
    public static GoDataBase DataBase(string name, string conf = null)
    {
      Bind();
      GAppConfig.Instance.UpdateConfig(conf ?? Fixture("config", "geodin.ini"));
      return new GoDataBase(GAppConfig.Instance.DataBases.Single(db => db.Name == name));
    }

    /// <summary>
    /// A new package whose settings point at the given geodin.ini.
    /// </summary>
    public static string CreatePackage(string pkgConf = "")
    {
      Bind();
      string pkgPath = TempPath("test.gdb");
      GxResult result;
      GXtn.Data.DataProvider.Create(new DM.GxPkgSettings() { PkgPath = pkgPath, PkgConf = pkgConf }, out result);
      Assert.False(result.IsFailed, result.ErrorMessage);
      return pkgPath;
    }
  }
}
