/*
 * Provides the abstract base for packages that store queries and reports. It creates a package by
 * unpacking a bundled schema ZIP into a new directory, and it opens and closes packages through
 * abstract hooks that a subclass implements. It also holds the document, application and user
 * values that subclasses can read. The constructor fixes the logger and the process and user
 * values once. Open sets the document values before it hands the path to Open_Pkg, so anything
 * that reads those values must run after Open. Compress and Decompress turn objects into gzipped
 * XML bytes and back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Principal;
using System.Xml.Serialization;
using log4net;

using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn
{
  public abstract class GXtnDataProvider : IGXtnDataProvider
  {
    #region Fld/Tab Class
    /// <summary>
    /// Table names for the package records.
    /// </summary>
    public class Tab
    {
      public const string
        PkgInfo = "geodin_xtn_pkginfo",
        PkgUsed = "geodin_xtn_pkgused",
        PkgLock = "geodin_xtn_pkglock",
        QryDefs = "geodin_xtn_qrydefs",
        QryReps = "geodin_xtn_qryreps";
    }

    /// <summary>
    /// Column name constants, grouped by record kind as the inline headings show.
    /// </summary>
    public class Fld
    {
      // GeODinXtn_Pkg
      public const string
      PKG_UID = "PKG_UID",
      PKG_OPT = "PKG_OPT",
      PKG_NAME = "PKG_NAME",
      PKG_DESC = "PKG_DESC",
      PKG_TEXT = "PKG_TEXT",
      PKG_DATA = "PKG_DATA",
      PRJ_ID = "PRJ_ID";

      // GeODinXtn_Doc
      public const string
        DOC_UID = "DOC_UID",
        DOC_OPT = "DOC_OPT",
        DOC_NAME = "DOC_NAME",
        DOC_DESC = "DOC_DESC",
        DOC_HOST = "DOC_HOST",
        DOC_PATH = "DOC_PATH";

      public const string
      APP_OPT = "APP_OPT",
      APP_NAME = "APP_NAME",
      APP_DESC = "APP_DESC",
      APP_HOST = "APP_HOST",
      APP_PID = "APP_PID";

      // GeODinXtn_Query
      public const string
      QRY_UID = "QRY_UID",
      QRY_DESC = "QRY_DESC",
      QRY_NAME = "QRY_NAME",
      QRY_OPT = "QRY_OPT",
      QRY_OWNER = "QRY_OWNER",
      QRY_NOTES = "QRY_NOTES",
      QRY_DATA = "QRY_DATA";

      // GeODinXtn_Report
      public const string
      REP_UID = "REP_UID",
      REP_DESC = "REP_DESC",
      REP_NAME = "REP_NAME",
      REP_OPT = "REP_OPT",
      REP_OWNER = "REP_OWNER",
      REP_NOTES = "REP_NOTES",
      REP_DATA = "REP_DATA";

      // GeODinXtn_Lock
      public const string
      INS_USER = "INS_USER",
      INS_DATE = "INS_DATE",
      UPD_USER = "UPD_USER",
      UPD_DATE = "UPD_DATE";
    }
    #endregion

    /// <summary>
    /// Logger chosen once in the constructor and shared with subclasses.
    /// </summary>
    protected readonly ILog Log;

    public GXtnDataProvider(string loggerName = null)
    {
      // GetCurrentMethod here is this base constructor, so the default logger name is
      // GXtnDataProvider's full type name even when a subclass is constructed; pass loggerName to
      // get a logger named for the subclass.
      loggerName = (loggerName == null)
        ? System.Reflection.MethodBase
        .GetCurrentMethod().DeclaringType.ToString()
        : loggerName;

      Log = LogManager.GetLogger(loggerName);

      // Process and user values are filled at construction, so they exist before Open is ever
      // called.
      this.Initialize_Values_PKGLOCK();
    }

    public string PkgPath { get; protected set; }

    /// <summary>
    /// construct an empty GeODinXtn_Package (File database)
    /// </summary>
    /// <param name="pkgSettings">gXtn Package settings (wkid, vcs_wkid, subsurface crs, etc.)</param>
    /// <exception cref="ArgumentException">
    ///     pkgSettings -> Given pkgSettings is null.
    /// </exception>
    public virtual void Create(GeODinXtn.DM.GxPkgSettings pkgSettings,
                               out FW.GxResult outResult)
    {
      // outResult is created first so that every return path, the early ones included, hands back
      // a non-null result; callers check ErrorMessage instead of catching exceptions, except for a
      // null pkgSettings.
      outResult = new FW.GxResult();

      Log.Debug(System.Reflection.MethodBase
        .GetCurrentMethod().Name);

      if (pkgSettings == null)
      {
        throw new ArgumentException("pkgSettings");
      }
      if (string.IsNullOrWhiteSpace(pkgSettings.PkgPath))
      {
        outResult.ErrorMessage = "Missing PkgPath"
          + " on Create GeODinXtn Package!";
        return;
      }

      // test if gXtn_Package already exists
      if (Directory.Exists(pkgSettings.PkgPath) ||
          File.Exists(pkgSettings.PkgPath))
      {
        // An existing file or directory at the path is reported, not overwritten; Create_Pkg
        // repeats this check for callers that reach it directly.
        outResult.ErrorMessage = string.Format(
          "{0} already exists!",
          pkgSettings.PkgPath);
        return;
      }

      try
      {
        // Failures inside Create_Pkg arrive as GxException; only the message text is kept in
        // outResult and the exception goes no further.
        Create_Pkg(pkgSettings.PkgPath);
      }
      catch (Exception ex)
      {
        outResult.ErrorMessage = ex.Message;
      }
    }

    /// <summary>
    /// open GeODinXtn Package 
    /// and set the document information (docUID, docName/Path)
    /// </summary>
    /// <param name="dataPath">path to gXtn_Package</param>
    /// <param name="docUID">optional identifier (GUID format) of open document, otherwise a new GUID will be generated</param>
    /// <param name="docPath">optional name/path of open document</param>
    /// <exception cref="ArgumentException">docUID must contain between 8 and 38 characters</exception>
    public void Open(string dataPath, string docUID, string docPath = "")
    {
      Log.Debug(string.Format("{0} «{1}»",
        System.Reflection.MethodBase.GetCurrentMethod().Name,
        dataPath));

      // Document values are set before Open_Pkg so the subclass can use them while opening; a
      // docUID of the wrong length throws here, and then the package is never opened.
      this.Initialize_Values_PKGUSED(docUID, docPath);
      this.Open_Pkg(dataPath);
    }

    /// <summary>
    /// close connection to gXtn-Package
    /// </summary>
    public void Close()
    {
      Log.Debug(string.Format("{0} «{1}»",
        System.Reflection.MethodBase.GetCurrentMethod().Name,
        PkgPath));

      // Close_Pkg is the subclass hook; the document values set by Open are left as they are.
      this.Close_Pkg();
    }

    public virtual Drametix.GeODinXtn
      .DM.GxPkgSettings Load_PkgSettings(string pkgPath, out FW.GxResult outResult)
    {
      outResult = new FW.GxResult();
      // Every return path hands back this Empty instance; problems are reported only through
      // outResult.ErrorMessage.
      var pkgSettings = Drametix.GeODinXtn
        .DM.GxPkgSettings.Empty;

      if (string.IsNullOrWhiteSpace(pkgPath))
      {
        outResult.ErrorMessage = "gXtn-Package is required!";
        return pkgSettings;
      }

      // verify if given path/directory exists
      if (Directory.Exists(pkgPath) == false)
      {
        outResult.ErrorMessage = "gXtn-Package/Directory does not exist!";
        return pkgSettings;
      }

      // verify if given path is File database
      if (Path.GetExtension(pkgPath).ToLower() != ".gdb")
      {
        // The extension is lower-cased first, so 'Data.GDB' passes; a wrong extension records a
        // message but still falls through to the same return.
        outResult.ErrorMessage = "gXtn-Package/Directory is not a Filegeodatabase!";
      }

      return pkgSettings;
    }

    protected void Verify_PkgSettings(ref GeODinXtn.DM.GxPkgSettings pkgSettings, string pkgPath)
    {
      // Object.Equals compares the strings ordinally and case-sensitively, so 'Pkg.gdb' against
      // 'pkg.gdb' counts as a move and logs a warning; an empty stored path logs nothing.
      if (string.IsNullOrWhiteSpace(pkgSettings.PkgPath) == false &&
          Object.Equals(pkgSettings.PkgPath, pkgPath) == false)
      {
        Log.Warn(string.Format(
          "GeODinXtn Package was moved/renamed{0}" +
          "old Path: {1}{0}new Path: {2}",
          GxEnv.LogMsgNewLine,
          pkgSettings.PkgPath,
          pkgPath));
      }

      // always sync pkgPath
      pkgSettings.PkgPath = pkgPath;
    }

    /// <summary>
    /// Subclass hooks called by Open and Close after the base has logged and, for Open, set the
    /// document values.
    /// </summary>
    protected abstract void Open_Pkg(string dataPath);
    protected abstract void Close_Pkg();

    public abstract void Save_PkgSettings(GeODinXtn.DM.GxPkgSettings pkgSettings, out FW.GxResult outResult);

    public abstract void Add_GoDataBase(GoDataBase goDB);
    public abstract void Remove_GoDataBase(GoDataBase goDB);
    public abstract void Remove(GoQuery goQuery);
    public abstract System.Collections.Generic.List<GoDataBase> Load_GoDataBases();
    public abstract void Load_GoQuery(string pkgUID, GoDataBase.GoQryDefs qryDefs, GoDataBase.GoQryTbls qryReps);
    public abstract void Save_GoQuery(GoQuery goQry);

    #region Embedded Queries/Properties
    protected string Val_DOC_UID { get; private set; }
    protected string Val_DOC_NAME { get; private set; }
    protected string Val_DOC_DESC { get; private set; }
    protected string Val_DOC_HOST { get; private set; }
    protected string Val_DOC_PATH { get; private set; }
    protected string Val_APP_NAME { get; private set; }
    protected string Val_APP_DESC {  get; private set; }
    protected string Val_APP_HOST { get; private set; }
    protected int Val_APP_PID { get; private set; }
    protected string Val_USER { get; private set; }
    /// <summary>
    /// Evaluated on every read, so each use gets the current local time rather than a time fixed at
    /// Open.
    /// </summary>
    protected DateTime Val_DATE { get { return DateTime.Now; } }

    /// <summary>
    /// initialize application/user values of the package lock
    /// </summary>
    private void Initialize_Values_PKGLOCK()
    {
      // Name and PID come from the current process.
      Val_APP_NAME = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
      // The Environment-based assignments run last, so Val_APP_HOST and Val_USER end up holding
      // Environment.MachineName and Environment.UserName.
      Val_APP_HOST = Process.GetCurrentProcess().MachineName;
      Val_APP_HOST = Environment.MachineName;                                     // use environment var (Linux support)
      Val_APP_PID = System.Diagnostics.Process.GetCurrentProcess().Id;
      Val_USER = WindowsIdentity.GetCurrent().Name;
      Val_USER = Environment.UserName;                                            // use environment var (Linux support)
    }

    /// <summary>
    /// initialize document values of the package usage
    /// </summary>
    /// <param name="docUID">optional identifier of open document using package</param>
    /// <param name="docPath">optional document name/path of open document using package</param>
    private void Initialize_Values_PKGUSED(string docUID, string docPath = "")
    {
      // doc unique ID
      docUID = (String.IsNullOrEmpty(docUID))
        ? Guid.NewGuid().ToString() : docUID;

      // length doc unique ID
      if (String.IsNullOrEmpty(docUID) || docUID.Length < 8 || docUID.Length > 38)
      {
        // Example: a null or empty docUID becomes a 36-character GUID string and passes; 'abc' (3
        // characters) or a 40-character value throws before any value is stored.
        throw new ArgumentException(
          string.Format(
            "String with 8..38 characters is required!"),
          "docUID");
      }
      Val_DOC_UID = docUID;

      Val_APP_DESC = GXtn.AppDesc;

      // Without a document path the description falls back to the application description; with
      // one, the name and description come from the path.
      if (String.IsNullOrEmpty(docPath))
      {
        Val_DOC_PATH = String.Empty;
        Val_DOC_NAME = String.Empty;

        Val_DOC_DESC = Val_APP_DESC;
      }
      else
      {
        Val_DOC_PATH = docPath;
        // The second assignment to Val_DOC_NAME is the one kept: for 'maps/plan.GDW' it ends as
        // 'plan.GDW', and Val_DOC_DESC becomes the lower-cased extension '.gdw'.
        Val_DOC_NAME = Path.GetFileNameWithoutExtension(docPath);

        Val_DOC_NAME = Path.GetFileName(docPath);

        Val_DOC_DESC = Path.GetExtension(docPath).ToLower();
      }
    }
    #endregion

    /// <summary>
    /// Builds a new package directory by extracting the bundled schema ZIP into it; failures
    /// surface as GxException.
    /// </summary>
    protected void Create_Pkg(string pkgPath)
    {
      Log.Debug(string.Format("{0}...",
        System.Reflection.MethodBase
        .GetCurrentMethod().Name));

      // use ZIP archive with GDB schema
      var gdbSchemaPath = Path.Combine(GXtn.AppLocation(),
                                       "Config", "GeODinXtn_PkgSchema.zip");

      // A missing schema archive is raised as Fatal before any directory is created.
      if (File.Exists(gdbSchemaPath) == false)
      {
        Log.Fatal(String.Format("{1}{0}{2} nout found!",
            GxEnv.LogMsgNewLine, System.Reflection.MethodBase
            .GetCurrentMethod().Name, gdbSchemaPath));

        throw new GxException(
          enumExcLevel.Fatal,
          String.Format("{0} not found!", gdbSchemaPath),
          null);
      }

      // create gXtn-Package (Filegeodatabase) from ZIP archive
      try
      {
        // The existence check is repeated here for callers other than Create; its
        // ArgumentException is caught below and rewrapped.
        if (!String.IsNullOrEmpty(pkgPath))
        {
          if (Directory.Exists(pkgPath) || File.Exists(pkgPath))
          {
            throw new ArgumentException(
              string.Format("Path {0} already exists!", pkgPath), pkgPath);
          }
        }
        // Extraction goes into this freshly created, empty directory; a null or empty pkgPath
        // fails here and is wrapped like any other error.
        Directory.CreateDirectory(pkgPath);

        ZipFile.ExtractToDirectory(gdbSchemaPath, pkgPath);
      }
      catch (Exception ex)
      {
        // Every error in the try block, the existence check included, becomes an Error-level
        // GxException with the original as its inner exception.
        Log.Error(String.Format("{1}{0}Create {2} failed!",
          GxEnv.LogMsgNewLine, System.Reflection.MethodBase
          .GetCurrentMethod().Name, pkgPath), ex);

        throw new GxException(
          enumExcLevel.Error,
          String.Format("Create {0} failed!", pkgPath), ex);
      }
    }

    #region Utilities
    /// <summary>
    /// Serializes obj to XML with an XmlSerializer for its runtime type and gzips the result; obj
    /// must not be null, since GetType is called on it.
    /// </summary>
    public static byte[] Compress(object obj)
    {
      byte[] compressedData = null;

      XmlSerializer xmlser =
        new XmlSerializer(obj.GetType());

      using (MemoryStream ms = new MemoryStream())
      {
        using (var gzs = new GZipStream(ms,
                                        CompressionMode.Compress))
        {
          using (MemoryStream writerMemoryStream = new MemoryStream())
          {
            // serialize data to memory stream
            xmlser.Serialize(writerMemoryStream, obj);

            // transfer memory to compressed byte array
            writerMemoryStream.WriteTo(gzs); // copy streams
          }
        }
        // ToArray runs after the GZipStream is disposed, which writes the gzip trailer;
        // MemoryStream.ToArray still works once the stream is closed.
        compressedData = ms.ToArray();
      }
      return compressedData;
    }

    public static MemoryStream Decompress(MemoryStream dataStream)
    {
      MemoryStream retStream = new MemoryStream();

        // Reading from a copy of dataStream's bytes decompresses the whole buffer regardless of
        // its current position and leaves the caller's stream untouched.
        using (MemoryStream readerStream =
          new MemoryStream(dataStream.ToArray()))
        {
          using (var gzs = new GZipStream(readerStream,
                                          CompressionMode.Decompress))
          {
            gzs.CopyTo(retStream);
          }
        }

        // Rewound so the caller can read the XML from the start; the caller owns and disposes the
        // returned stream.
        retStream.Position = 0;
        return retStream;
    }
    #endregion
  }
}
