using System;
using Drametix.GeODinXtn.FW;
using Drametix.GeODinXtn.AGP.UI;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;


namespace Drametix.GeODinXtn.DM
{
  #region GxPkgSettings -- .Xml Options in GeODin
  [Serializable]
  public class GxPkgSettings
  {
    public const string Desc = "GxPkgConf";    ///< subType for holding '.xml' data
    public string PkgPath;
    public string PkgGUID;
    public string PkgData;
    public string PkgConf;

    public GxPkgSettings()    ///< default constructor
    {
      PkgPath="";
      PkgGUID="";
      PkgConf="";
      PkgData="";
    }
    #region Implementing IGoPackageContent. Helps saving/restoring this object in Package document (File Contents part only!)
    public string PKG_UID
    {
      get { return "none"; }
    }
    public string PKG_NAME
    {
      // Last segment of the full type name, e.g. "Drametix.GeODinXtn.DM.GxPkgSettings" gives
      // "GxPkgSettings".
      get { return this.GetType().ToString().Split(new char[] { '.' }).Last(); }
    }
    public string PKG_DESC
    {
      get { return Desc; }
    }
    public int PKG_OPT()
    {
      return 0;
    }
    public string PKG_TEXT()
    {
      return "";
    }
    public byte[] PKG_DATA()
    {
      return GXtnDataProvider.Compress(this);
    }
    #endregion


    ///<summary>"Default" options for new GoDocument as empty package. Used by GoDocument.FromPath(), GoDocument.NewDocument()</summary> 
    static public GxPkgSettings Empty
    {
      get { return new GxPkgSettings();}
    }
    static public void ShowDialog()
    {
      IGxResult _res = GXtn.Dialog.ShowPkgProperties(new GxPkgSettings()
      {
        PkgPath = GXtn.Settings.PkgPath,
        PkgData = GXtn.Settings.PkgData,
        PkgConf = GXtn.Settings.PkgConf,
      });

      // Only a confirmed dialog reopens the data at the new path and refreshes the explorer.
      if (!_res.IsFailed)
      {
        var _newSetting = (GxPkgSettings)_res.Value;

        // Reset the Explorer Panel, a new package lookup can take place
        GXtn.Data.Open(_newSetting.PkgPath);

        GoExplorerViewModel.Refresh();
      }
    }
    public static string DebugPath(string extension)
    {
      return Path.Combine(GXtn.DebugFolder, "GxPkgSettings_" + extension);
    }
    /// <summary> Decode binary data into a 'GxPkgSettings' object </summary>
    public static GxPkgSettings Decompress(object dataStream)
    {
      GxPkgSettings _setting = null;
      // The argument must be a MemoryStream or the cast throws; the using disposes the caller's
      // stream too.
      using (MemoryStream dataSource = (MemoryStream)dataStream)
      {
        // Position is reset to 0 so the serializer reads from the start of the decompressed data.
        using (MemoryStream mem = GXtnDataProvider.Decompress(dataSource)) { mem.Position = 0; _setting = Deserialize(mem); }
      }
      // Reached only if deserializing yields null; the message carries the method name
      // "Decompress".
      if (_setting == null) throw new System.Exception(string.Format("{0}() failed!", System.Reflection.MethodBase.GetCurrentMethod().Name));
      return _setting;
    }
    /// <summary> De-serializing from "\*.Xml" stream. Used by <see cref="Decompress"/> stream after restoring part of a 'xml' stream binary memory only </summary>
    public static GxPkgSettings Deserialize(System.IO.Stream dataStream)
    {
      XmlSerializer serializer = new XmlSerializer(typeof(GxPkgSettings));     
      return (GxPkgSettings)serializer.Deserialize(dataStream);
    }

  } // GxPkgSettings

  #endregion


  #region GxDocSettings -- Document Options in GeODin
  public class GxDocSettings
  {
    public GxDocSettings()
    {
      // Known header keys; Items is not restricted to these.
      Names = new string[] {
        "XtnData", "XtnConf", "PkgPath", "PkgData", "PkgConf", 
        "LastPath", "LastGUID", "LastProg", "LastUser", "LastDate", 
        "DropPath", "DropGUID", "DropProg", "DropUser", "DropDate"};

      Items = new Dictionary<string, string>();
    }
    /// <summary>
    /// Fields in a Package header
    /// </summary>
    public string[] Names { get; private set; }
    /// <summary>
    /// Fields and their values in a Package header or in a parsed comment
    /// </summary>
    public Dictionary<string,string> Items { get; private set; }
    /// <summary>
    /// Flag for header is a PKG file 
    /// </summary>
    public bool HasPkgPath
    {
      get { return Items.ContainsKey("PkgPath"); }
    }
    /// <summary>
    /// Clears the items and the document and saving paths and GUIDs
    /// </summary>
    public void Clear()
    {
      Items.Clear();
      _DocPath      = "";
      _DocGUID      = "";
      _SavingDocPath= "";
      _SavingDocGUID= "";
    }
    /// <summary>
    /// Number of header items
    /// </summary>
    public int Count
    {
      get { return Items.Count; }
    }

    public string GetItem(string name, string defaultValue = "")
    {
      string _value = defaultValue;
      // Missing keys give defaultValue, never an exception.
      if (Items.ContainsKey(name)) _value = Items[name];
      return _value;
    }
    public void SetItem(string name, object value)
    {
      // Null values are skipped silently; a duplicate name makes Dictionary.Add throw.
      if (value != null)
      {
        // Legacy "Xtn" keys are renamed, e.g. "XtnData" becomes "PkgPath" and "XtnConf" becomes
        // "PkgConf".
        if (name.StartsWith("Xtn"))name=name.Replace("Xtn","Pkg").Replace("Data","Path");
        Items.Add(name, value.ToString());
      }
    }
    /// <summary>
    /// Document's FullPath Name, GUID and Program key for creation of 'Doc Header Settings' (<see cref="GxDocSettings" />)
    /// </summary>
    private string _DocPath="";
    public  string DocPath
    {
      get { return _DocPath; }
      set
      {
        // Comparison ignores case, so a path differing only in case keeps the current GUID; value
        // must not be null.
        if (value.ToLower() != _DocPath.ToLower())
        {
          _DocPath = value;
          // Reopening the path last saved in the header reuses its GUID, otherwise the document
          // gets a new identity.
          if (Items.ContainsKey("LastGUID")
            && Items.ContainsKey("LastPath")
            && !string.IsNullOrEmpty(Items["LastPath"])
            && _DocPath.ToLower() == Items["LastPath"].ToLower())
          {
            _DocGUID = Items["LastGUID"];
          }//just resaving
          else
          {
            _DocGUID = Guid.NewGuid().ToString();
          }//new Doc
        }
      }
    }
    /// <summary>
    /// 'LastGuid' (from Header, just resave) or 'NEW' Guid
    /// Only 'set' by "LastPath" or "NEW" Guid
    /// </summary>
    private string _DocGUID="";
    public string DocGUID
    {
      get { return _DocGUID; }
    }
    public string DocProg
    {
      get { return GXtn.AppDesc; }
    }

    /// <summary> Package path stored in the document header </summary>
    public string PkgPath
    {
      get { return GetItem("PkgPath", ""); }
    }

    private string _SavingDocPath= "";
    public  string SavingDocPath
    {
      get { return _SavingDocPath; }
      set
      {
        // Same case-insensitive rule as DocPath; set DocPath first, since saving to the same path
        // copies DocGUID.
        if (value.ToLower() != _SavingDocPath.ToLower())
        {
          _SavingDocPath = value;
          if (_SavingDocPath.ToLower() == DocPath.ToLower())
          {
            _SavingDocGUID = DocGUID;
          }//just resaving
          else
          {
            // Saving back to the header's last path keeps that GUID; any other target gets a new
            // GUID.
            if (Items.ContainsKey("LastGUID")
              && Items.ContainsKey("LastPath")
              && ( _SavingDocPath.ToLower() == Items["LastPath"].ToLower()))
            {
              _SavingDocGUID = Items["LastGUID"];
            }//just resaving
            else
            {
              _SavingDocGUID = Guid.NewGuid().ToString();
            }
          }//new Doc
        }
      }
    }
    private string _SavingDocGUID= "";

    #region Implementing IGoPackageContent. Helps saving/restoring this object in Package document (File Contents part only!)
    public void Update_OnWrite()
    {
      // With package settings active the header is rebuilt from scratch, so Drop entries from
      // earlier saves are removed.
      if (GXtn.Settings.HasPkgSettings)
      {
        Items.Clear();
        Items["PkgPath"] = GXtn.Settings.PkgPath;
        Items["PkgData"] = GXtn.Settings.PkgData;
        Items["PkgConf"] = GXtn.Settings.PkgConf;
        Items["LastPath"] = _SavingDocPath;
        Items["LastGUID"] = _SavingDocGUID;
        Items["LastProg"] = DocProg;
        Items["LastUser"] = Environment.UserName;
        // Uses the local culture format, so the stored date text depends on the machine saving it.
        Items["LastDate"] = DateTime.Now.ToString();
      }
      else
      {
        // An empty header stays empty when no package is set, so unlinked documents gain no
        // entries.
        if (Items.Count != 0)
        {
          if (HasPkgPath)
          {
            // The link is being dropped: its path is kept as DropPath and all other entries are
            // cleared.
            var _path = Items["PkgPath"];
            Items.Clear();
            Items["DropPath"] = _path;
            Items["DropUser"] = Environment.UserName;
            Items["DropDate"] = DateTime.Now.ToString();
            Items["LastUser"] = Environment.UserName;
            Items["LastDate"] = DateTime.Now.ToString();
          }
          else
          {
            // Header without a package link keeps its items and only gets user and date refreshed.
            Items["LastUser"] = Environment.UserName;
            Items["LastDate"] = DateTime.Now.ToString();
          }
        }
      }
    }
    public List<string> TextRows()
    {
      List<string> _text = new List<string>();
      foreach(KeyValuePair<string,string> _entry in Items)
      {
        // Key padded to 15 characters, e.g. "PkgPath        : value", aligning the colons.
        _text.Add(string.Format("{0,-15}: {1}", _entry.Key, _entry.Value));
      }
      return _text;
    }
    #endregion
  }
  #endregion
}
