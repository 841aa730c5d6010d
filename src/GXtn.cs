using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn
{
  /// <summary>
  /// Entry point of the core: the host binds its IGXtn once, and the core reaches the host's
  /// dialogs, states and data provider through it.
  /// </summary>
  public static class GXtn
  {
    private static IGXtn _Xtn;

    /// <summary>
    /// Binds the host; the data provider is handed on to GXtnData, which accepts it only once.
    /// </summary>
    public static void Initialize(IGXtn xtn)
    {
      _Xtn = xtn;
      GXtnData.Instance.Initialize(xtn.DataProvider());
    }

    public static GXtnData Data { get { return GXtnData.Instance; } }

    /// <summary>
    /// Read on demand, so nothing else depends on the program's registry and COM lookups.
    /// </summary>
    public static GApplication GApp { get { return GApplication.Instance; } }

    public static GXtnSettings Settings { get; } = new GXtnSettings();

    public static FW.IGXtnState State { get { return _Xtn.State(); } }

    public static UI.IGxDialog Dialog { get { return _Xtn.Dialog(); } }

    public static FW.IGxLayerFactory LayerFactory { get { return _Xtn.LayerFactory; } }

    public static string AppDesc { get { return _Xtn.AppDesc(); } }

    public static string AppLocation()
    {
      return GxEnv.AppLocation;
    }

    public static string ResxText(string name, params object[] args)
    {
      return GxEnv.ResxText(name, args);
    }

    /// <summary>
    /// Prefixes the message with the names of the calling methods, up to depth frames above the
    /// caller of this method, e.g. "UpdateProgLicence > RequestSysInfo: text".
    /// </summary>
    public static string LogMsgWithCaller(int depth, string method, string msg)
    {
      var callers = new StackTrace(1, false).GetFrames()
        .Take(depth)
        .Select(frame => frame.GetMethod().Name)
        .Where(name => name != method)
        .Reverse()
        .ToList();
      callers.Add(method);
      return string.Format("{0}: {1}", string.Join(" > ", callers), msg);
    }

    /// <summary>
    /// The core's rows of the settings information: configuration file and package path.
    /// </summary>
    public static List<string> InfoRows()
    {
      List<string> rows = new List<string>();

      rows.Add("GeODin configuration");
      rows.Add(string.Format("    {0}", GAppConfig.Instance.IniFile));
      rows.Add("GeODinXtn package");
      rows.Add(string.Format("    {0}", Data.PkgPath));
      rows.Add("");

      return rows;
    }

    public static string DebugFolder
    {
      get { return Path.Combine(GxEnv.LocalAppData, "Debug"); }
    }
  }

  /// <summary>
  /// The current document header and package settings, as the host and GXtnData hand them on.
  /// </summary>
  public class GXtnSettings
  {
    private DM.GxPkgSettings _PkgSettings = DM.GxPkgSettings.Empty;

    /// <summary>
    /// The settings of the open package; none while no package is open.
    /// </summary>
    private DM.GxPkgSettings PkgSettings
    {
      get { return GXtn.Data.IsOpened ? _PkgSettings : DM.GxPkgSettings.Empty; }
    }

    /// <summary>
    /// Header of the current document, set by the host when a document is read or created.
    /// </summary>
    public DM.GxDocSettings DocSettings { get; set; } = new DM.GxDocSettings();

    public string DocGUID { get { return DocSettings.DocGUID; } }
    public string DocPath { get { return DocSettings.DocPath; } }

    public string PkgPath { get { return PkgSettings.PkgPath; } }
    public string PkgData { get { return PkgSettings.PkgData; } }
    public string PkgConf { get { return PkgSettings.PkgConf; } }

    /// <summary>
    /// True while a package is open.
    /// </summary>
    public bool HasPkgSettings { get { return !string.IsNullOrEmpty(PkgSettings.PkgPath); } }

    public void PkgSettings_Update(DM.GxPkgSettings pkgSettings)
    {
      _PkgSettings = pkgSettings ?? DM.GxPkgSettings.Empty;
    }
  }
}
