/*
 * Wraps one GoDataBase entry. The constructor reads its ADO connection string, or the FireDAC
 * string when ADO yields no provider, into server, catalog, provider, login and an upper-case
 * parameter dictionary, and decrypts a prefixed password. It then offers the connection to each
 * provider class in turn. The first provider that accepts becomes DbPrv, and every open, close,
 * table check and load is passed to it; when none accepts, IsSupported stays false.
 * Open_GoDatabase must succeed before IsOpened is true, and the Load_ methods build their SQL
 * through the shared GxDbCommandText before handing it to DbPrv.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using log4net;

using Drametix.GeODinXtn.Properties;
using Drametix.GeODinXtn.FW;


namespace Drametix.GeODinXtn
{
  #region CLASS GxDbConnection

  public class GxDbConnection : IGxDbLogin
  //=======================================
  {
    #region interface

    internal readonly ILog Log;
    internal readonly GoDataBase DbRef;
    /// <summary>
    /// Rebuilt by each parse with upper-case keys; provider classes read entries such as SERVER,
    /// DATABASE, USER_NAME and PASSWORD from it.
    /// </summary>
    internal Dictionary<string, string> DbCnnParams;

    private GxDbCommandText DbCmdText;
    private IGxDbProvider DbPrv;


    public IGxDbCommandText DbSQL { get { return DbCmdText; } }

    #endregion

    #region constructor(s)

    //----------------------
    public GxDbConnection(GoDataBase dbRef)
    //----------------------
    {
      Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      DbRef = dbRef;

      Initialize();
    }

    //----------------------
    private void Initialize()
    //----------------------
    {
      Log.Debug(string.Format("{0} «{1}»", MethodBase.GetCurrentMethod().Name, DbName));

      // The order is required: provider selection reads DbCnnPrv and the login that the parse
      // fills in, and GxDbCommandText is built last.
      InitializeGxCnnProperties(DbRef.ADOConnection);

      InitializeDbProvider();

      DbCmdText = new GxDbCommandText(DbRef);
    }

    //--------------------------------------------
    private void InitializeGxCnnProperties(string connectionString)
    //--------------------------------------------
    {
      // Resets every parsed value so nothing from an earlier parse survives; the login key names
      // fall back to "user id" and "password" unless the ADO string spells its own.
      DbSrc = null;
      DbCat = null;

      DbCnnPrv = null;

      DbCnnUsrKey = "user id";
      DbCnnPwdKey = "password";

      DbCnnHasUsr = false;
      DbCnnHasPwd = false;

      DbCnnUsr = null;
      DbCnnPwd = null;

      ParseADOConnection(connectionString);
      // The FireDAC string is consulted only when the ADO parse found no provider, including when
      // that parse threw part way.
      if (string.IsNullOrEmpty(DbCnnPrv)) { ParseFireDACConnection(DbRef.FireDACConnection); }

      // Runs after both parses, so a CryptPwd: value from either source is handled.
      DbCnnPwd = DecryptPwd(DbCnnPwd);

      // Seeds the login backing fields; while DbCnnHasUsr or DbCnnHasPwd is true, the getters
      // return the connection-string values instead.
      DbUsr = DbCnnUsr;
      DbPwd = DbCnnPwd;
    }

    //--------------------------------------------
    private void ParseFireDACConnection(string connectionString)
    //--------------------------------------------
    {
      //+ rudimentaere Zerlegung der FireDAC-Verbindungszeichenkette
      if (!string.IsNullOrWhiteSpace(connectionString))
      {
        // Clearing here drops whatever the ADO parse stored, but only when a non-blank FireDAC
        // string exists.
        DbCnnParams = DbCnnParams ?? new Dictionary<string, string>();
        DbCnnParams.Clear();

        // Matches key=value pairs separated by ';', each match anchored where the previous one
        // ended, so the loop stops at the first part that does not fit. Keys hold no whitespace,
        // and values start with a non-space but may contain spaces. For example,
        // "DriverID=MySQL;Server=h;User_Name=u" gives DRIVERID=MySQL, SERVER=h and USER_NAME=u.
        const string pattern = "(^|\\G)(?<key>\\S*?)[ \\t]*?=[ \\t]*?(?<val>\\S[ \\S]*?)[ \\t]*?(;|$)";
        const RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled;
        Match match = Regex.Match(connectionString, pattern, regexOptions);
        while (match.Success)
        {
          string key = match.Groups["key"].Value.ToUpper();
          string val = match.Groups["val"].Value;
          // Keys are upper-cased first, so a key repeated in any casing makes Add throw
          // ArgumentException, which this method does not catch.
          DbCnnParams.Add(key, val);

          match = match.NextMatch();
        }

        // Without DRIVERID the provider stays null and no user or password is taken, although the
        // parsed parameters remain in DbCnnParams.
        if (DbCnnParams.ContainsKey("DRIVERID"))
        {
          DbCnnPrv = DbCnnParams["DRIVERID"];

          if (DbCnnParams.ContainsKey("USER_NAME")) { DbCnnHasUsr = true; DbCnnUsr = DbCnnParams["USER_NAME"]; }
          if (DbCnnParams.ContainsKey("PASSWORD")) { DbCnnHasPwd = true; DbCnnPwd = DbCnnParams["PASSWORD"]; }
        }
        else
        {
          DbCnnPrv = null;
        }
      }
    }

    //--------------------------------------------
    private void ParseADOConnection(string connectionString)
    //--------------------------------------------
    {
      DbCnnParams = DbCnnParams ?? new Dictionary<string, string>();
      DbCnnParams.Clear();

      var connStrBuilder = new DbConnectionStringBuilder();
      // Used as the provider key when rewriting the string, even if the string had no provider
      // entry.
      var provKey = "Provider";
      //
      //  LET'S FIGURE, what the ADO-Connection-Property has!
      //
      try
      {
        // A malformed string makes this assignment throw; the catch below logs it and keeps
        // whatever was parsed up to that point.
        connStrBuilder.ConnectionString = connectionString;
        foreach (string key in connStrBuilder.Keys)
        {
          // Keys are matched case-insensitively. For example, "Data Source=h;Initial
          // Catalog=c;Port=5" sets DbSrc to h, SERVER to h, DbCat to c, DATABASE to c, and stores
          // PORT=5 through the default branch.
          switch (key.ToLower())
          {
            case "provider": provKey = key; DbCnnPrv = (string)connStrBuilder[key]; break;
            case "data source": case "server": case "address": case "addr": case "network address":
              DbSrc = (string)connStrBuilder[key];
              DbCnnParams["SERVER"] = (string)connStrBuilder[key];
              break;
            case "database": case "initial catalog": DbCat = (string)connStrBuilder[key]; DbCnnParams["DATABASE"] = (string)connStrBuilder[key]; break;
            case "user id": case "user": case "uid":
              DbCnnHasUsr = true; 
              // Remembers the key exactly as spelled in the string, for example "uid", so the
              // login can be written back under the same name.
              DbCnnUsrKey = key; 
              DbCnnUsr = (string)connStrBuilder[key];
              break;
            case "password": case "pwd":
              DbCnnHasPwd = true; 
              DbCnnPwdKey = key; 
              DbCnnPwd = (string)connStrBuilder[key];
              break;
            case "persist security info": case "persistsecurityinfo": 
              DbCnnParams["PERSISTSECURITYINFO"] = (string)connStrBuilder[key]; 
              break;
            default: DbCnnParams[key.ToUpper()] = (string)connStrBuilder[key]; break;
          }
        }
        //
        //  LET'S SEE, whether the provider has to change in ODBC-Case: 
        //    only for GeODin's 'Microsoft.Jet.OLEDB' 
        //    - the OLEDB provider doesn't exist as Visual C#-Reference!
        //    - the ODBC provider must "simulate" OLEDB access!
        //
        var sProvider = GxDbProviderOLE.AltOleDbProvider(DbCnnPrv);
        // Only when AltOleDbProvider returns a replacement is the provider entry rewritten, and
        // DbRef.ADOConnection is overwritten with the rebuilt string.
        if (!string.IsNullOrEmpty(sProvider))
        {
          connStrBuilder[provKey] = sProvider;
          DbCnnPrv = (string)connStrBuilder[provKey];
          DbRef.ADOConnection = connStrBuilder.ConnectionString;
        }
      }
      catch (Exception e)
      {
        // The exception is swallowed at debug level; an empty DbCnnPrv afterwards leads to the
        // FireDAC fallback.
        Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, e.GetType(), e.Message));
      }
    }
    //------------------------------
    private void InitializeDbProvider()
    //------------------------------
    {
      // The chain stops at the first TryCreate that returns a provider, because ?? skips the later
      // calls. The guard also keeps a null or empty DbCnnPrv away from TryCreate, where
      // GxDbProviderMySQL would call ToUpper on it.
      if (!string.IsNullOrEmpty(DbCnnPrv))
      {
        DbPrv = DbPrv ?? GxDbProviderNpgsql.TryCreate(this);
        DbPrv = DbPrv ?? GxDbProviderMySQL.TryCreate(this);
        DbPrv = DbPrv ?? GxDbProviderMSSQL.TryCreate(this);
        DbPrv = DbPrv ?? GxDbProviderOLE.TryCreate(this);
        DbPrv = DbPrv ?? GxDbProviderODBC.TryCreate(this);
      }
      // Only a warning here; the exception for an unsupported provider is thrown later by
      // Open_GoDatabase.
      if (DbPrv == null)
      {
        string s_dbPrv = (string.IsNullOrEmpty(DbCnnPrv) ? "<NullOrEmpty>" : DbCnnPrv);
        string sMsg = GxEnv.ResxText("GxDbCnn_Log_ProviderNotSupported", s_dbPrv);

        Log.Warn(string.Format("{1}()@{2}{0}{3}", GxEnv.LogMsgNewLine, MethodBase.GetCurrentMethod().Name, DbName, sMsg));
      }
    }

    #endregion

    #region internal properties - overall

    public string DbName { get { return DbRef.Name; } }

    public string DbInfo
    {
      get
      {
        char[] trimChars = { '/', ' ' };
        // Joins source and catalog with '/' and trims slashes and spaces from both ends. For
        // example, a source of h with a null catalog gives "h/", then "h"; a null source with
        // catalog c gives "c"; both null give "". Slashes at the outer ends of the values
        // themselves are trimmed too.
        return string.Format("{0}{1}{2}", DbSrc ?? "", trimChars[0], DbCat ?? "").Trim(trimChars);
      }
    }

    public string DbRoot
    {
      get
      {
        string oRoot = null;
        // Yields a directory only when DbSrc names an existing file, as a file-based source does;
        // server names and null give null.
        if (File.Exists(DbSrc))
        {
          oRoot = Path.GetDirectoryName(DbSrc);
        }
        return oRoot;
      }
    }

    public string DbSrc { get; private set; }
    public string DbCat { get; private set; }

    public enumDbTyp DbTyp
    {
      get
      {
        // Prefixes are checked in this order. A null provider gives NoValue, while an empty string
        // or, for example, "MySQL" matches no prefix and gives Unknown.
        return (DbCnnPrv == null) ? enumDbTyp.NoValue 
          : (DbCnnPrv.StartsWith("Microsoft.Jet.OLEDB") || DbCnnPrv.StartsWith("Microsoft.ACE.OLEDB")) ? enumDbTyp.MsAccess 
          : (DbCnnPrv.StartsWith("Microsoft.SQLSERVER.CE.OLEDB")) ? enumDbTyp.MsSdf 
          : (DbCnnPrv.StartsWith("MSDAORA") || DbCnnPrv.StartsWith("OraOLEDB.Oracle")) ? enumDbTyp.Oracle 
          : (DbCnnPrv.StartsWith("SQLOLEDB")) ? enumDbTyp.SQLOLEDB 
          : (DbCnnPrv.StartsWith("MSDASQL")) ? enumDbTyp.ODBC 
          : enumDbTyp.Unknown;
      }
    }

    #endregion

    #region internal properties - data-login

    //------------------------
    //  OVERRIDE INTERFACE METHODs FROM IGxDbLogin...
    //------------------------

    private string _DbUsr, _DbPwd;

    /// <summary>
    /// A user or password from the connection string wins over anything set later through the
    /// setter, which only changes the backing field.
    /// </summary>
    public string DbUsr { get { return !DbCnnHasUsr ? _DbUsr : DbCnnUsr; } set { _DbUsr = value; } }
    public string DbPwd { get { return !DbCnnHasPwd ? _DbPwd : DbCnnPwd; } set { _DbPwd = value; } }

    //------------------------
    //  INTERFACE OF DbCnnStr...
    //------------------------

    internal string DbCnnStr { get { return DbRef.ADOConnection; } }

    //------------------------
    //  PUBLIC METHODS FOR GxDbLoginDlgControl...
    //------------------------
    //
    internal string DbCnnUsrKey, DbCnnPwdKey;
    private string DbCnnUsr, DbCnnPwd;
    internal string DbCnnPrv;

    public bool DbCnnHasUsr { get; private set; }
    public bool DbCnnHasPwd { get; private set; }

    /// <summary>
    /// Starting key for Decrypt; the running key changes after every byte from here.
    /// </summary>
    const int PwdKey = 666;
    #endregion

    #region EnSure methods

    //------------------------------
    private string DecryptPwd(string pwd)
    //------------------------------
    {
      string sPwd;
      // On a decrypt failure, for example a remainder such as "abc" that is not valid Base64, the
      // error is logged, recorded in DbRef.ExceptionText, and the remainder after the prefix is
      // returned undecrypted.
      if (!string.IsNullOrEmpty(pwd) && pwd.StartsWith("CryptPwd:"))
      {
        try { sPwd = Decrypt(pwd.Substring("CryptPwd:".Length), PwdKey); }
        catch
        {
          string sMsg = Resources.GoDataBase_Exc_DecryptPwd;
          
          Log.Error(string.Format("{0}\n\t{1}", MethodBase.GetCurrentMethod().Name, sMsg));
          DbRef.ExceptionText = sMsg;
          
          sPwd = pwd.Substring("CryptPwd:".Length);
        }
      }
      else { sPwd = pwd; }
      return sPwd;
    }

    //-------------------------------
    private static string Encrypt(string pwd, int key)
    //-------------------------------
    {
      var tmpPwd = new byte[pwd.Length];
      for (var i = 0; i < pwd.Length; i++)
      {
        // Each byte is XORed with bits 8 to 15 of the running key, and the cipher byte is then
        // added to the key. For example, with key 512, DelphiShr gives 2, byte 65 becomes 67, and
        // the next key is 579.
        tmpPwd[i] = (byte) (Encoding.UTF8.GetBytes(pwd)[i] ^ DelphiShr(key, 8));
        key = tmpPwd[i] + key;
      }
      return Convert.ToBase64String(tmpPwd);
    }

    //-------------------------------
    private static string Decrypt(string pwd, int key)
    //-------------------------------
    {
      var tmpPwd = Convert.FromBase64String(pwd);
      var retPwd = new byte[tmpPwd.Length];
      for (var i = 0; i < tmpPwd.Length; i++ )
      {
        retPwd[i] = (byte) (tmpPwd[i] ^ DelphiShr(key, 8));
        // Adds the cipher byte, as Encrypt does, so both sides step through the same key sequence:
        // with key 512, byte 67 decodes to 65 and the key becomes 579.
        key = tmpPwd[i] + key;
      }
      return Encoding.UTF8.GetString(retPwd);
    }

    //-----------------------------------------
    internal static int DelphiShr(int value, int offset)
    //-----------------------------------------
    {
      // für eine 32-bit Zahl
      var bits = new BitArray(new[] {value});
      // Performs a zero-filling right shift of a 32-bit value, with the offset taken modulo 32.
      // For example, 0x1234 shifted by 8 gives 0x12, and -1 shifted by 8 gives 16777215, where
      // C#'s >> on int would keep -1.
      offset = offset%bits.Count;
      for (var i = 0; i < bits.Count; i++)
        bits[i] = i < bits.Count - offset ? bits[i + offset] : false;
      var result = new int[1];
      bits.CopyTo(result, 0);
      return result[0];
    }

    #endregion

    #region METHODS - Db-Connection/-Login...

    //---------------------
    public bool IsSupported { get { return DbPrv != null; } }
    //---------------------
    //
    //+ Bedingungen NICHT ausreichend, um DbCnn verfuegbar zu haben: 
    //      ==> DbCnn-Properties|HandShake!
    public bool IsOpened { get; private set; }
    //
    //---------------------
    public void Open_GoDatabase()
    ///--------------------
    {
      Log.Debug(string.Format("{0}()@{1}", MethodBase.GetCurrentMethod().Name, DbName));

      string sMsg = string.Empty;

      // Reset first, so any failed step below leaves the connection marked as not opened.
      IsOpened = false;
      //
      // CHECK Provider-AUSWAHL...
      //
      if (DbPrv == null)
      {
        //  Exception-Vorbereitung...
        sMsg = GxEnv.ResxText("GxDbCnn_Exc_ProviderError", "\n", DbName);
        throw new GxDbCnnException(enumExcLevel.Primary, sMsg);
      }
      //
      // Provider-DATA-ACCESS:
      //
      DbPrv.Open();
      if (!DbPrv.IsOpened)
      {
        //  Exception-Vorbereitung...
        sMsg = GxEnv.ResxText("GxDbCnn_Exc_OpenFailed", "\n", DbName);
        throw new GxDbCnnOpenFailed(enumExcLevel.Primary, sMsg);
      }
      //
      // CHECK SchemaTables...
      //
      if (!DbPrv.ExistsTbl("SYS_LOCTYPES") || !DbPrv.ExistsTbl("SYS_INVTYPES"))
      {
        //  Exception-Vorbereitung...
        DbPrv.Remove();  // Already established connection must not be kept!
        // Reached when SYS_LOCTYPES or SYS_INVTYPES is missing. The provider connection was
        // removed just before, so nothing stays open behind the exception.
        sMsg = GxEnv.ResxText("GxDbCnn_Exc_SchemaError", "\n", DbName);
        throw new GxDbCnnException(enumExcLevel.Primary, sMsg);
      }
      //
      IsOpened = true;
    }
    //---------------------
    public void Close_GoDataBase()
    //---------------------
    {
      Log.Debug(string.Format("{0}()@{1}", MethodBase.GetCurrentMethod().Name, DbName));

      // Acts only after a successful Open_GoDatabase. Clearing DbUsr and DbPwd resets only the
      // backing fields; values from the connection string are still returned.
      if (IsOpened)
      {
        IsOpened = false;
        DbPrv.Close();
        DbUsr = null;
        DbPwd = null;
      }
    }
    //---------------------
    internal bool Open()
    //---------------------
    {
      if (DbPrv == null) { throw new Exception("Open() - DB-Provider nicht intialisiert"); }

      // The state is captured before Open so the result is true only when this call did the
      // opening: closed before and open after gives true, and already open gives false.
      var open = DbPrv.IsOpened;

      DbPrv.Open();

      return (!open & DbPrv.IsOpened);
    }
    //---------------------
    internal void Close(bool closeDbCnn = true)
    //---------------------
    {
      // Unlike Open, a missing provider is only logged here, and the method returns without
      // throwing.
      if (DbPrv == null) { Log.Fatal("Close() - DB-Provider nicht intialisiert!"); return; }

      if (closeDbCnn) DbPrv.Close();
    }
    //---------------------
    public void Remove()
    //---------------------
    {
      Log.Debug(string.Format("{0}()@{1}", MethodBase.GetCurrentMethod().Name, DbName));
      if (DbPrv != null)
        DbPrv.Remove();
    }

    //---------------------
    internal DataTable Load(string cmdText)
    //---------------------
    {
      // Like the other load methods, this expects DbPrv to be set, which IsSupported reports.
      return DbPrv.LoadData(cmdText);
    }

    //---------------------
    internal DataTable Load(string cmdText, int maxRecords)
    //---------------------
    {
      return DbPrv.LoadData(cmdText, maxRecords);
    }
    //---------------------
    internal void FillTable(string cmdText, int maxRecords, DataTable table)
    //---------------------
    {
      DbPrv.FillTable(cmdText, maxRecords, table);
    }

    //---------------------
    internal DataTable Load_LOCPRMGR(string tblName)
    //---------------------
    {
      var sCmdText = DbCmdText.Load_LOCPRMGR(tblName);

      Log.Debug(string.Format("GeODin-Table {0} is loaded...", tblName));

      return DbPrv.LoadData(sCmdText);
    }
    //---------------------
    internal DataTable Load_PRJDEFS(string owner)
    //---------------------
    {
      const string tblName = "SYS_PRJDEFS";
      var sCmdText = DbCmdText.Load_PRJDEFS(owner);

      DataTable table = null;
      // Returns null rather than an empty table when SYS_PRJDEFS does not exist.
      if (!DbPrv.ExistsTbl(tblName)) { Log.Warn(string.Format("GeODin-Table {0} does not exist!", tblName)); }
      else
      {
        Log.Debug(string.Format("GeODin-Table {0} is loaded...", tblName));
        table = DbPrv.LoadData(sCmdText);
      }
      return table;
    }

    //---------------------
    internal DataTable Load_GLQEXEC()
    //---------------------
    {
      const string tblName = "GLQ_EXECUTE";
      var sCmdText = DbCmdText.Load_GLQEXEC();

      DataTable table = null;
      if (!DbPrv.ExistsTbl(tblName)) { Log.Warn(string.Format("GeODin-Table {0} does not exist!", tblName)); }
      else
      {
        Log.Debug(string.Format("GeODin-Table {0} is loaded...", tblName));
        table = DbPrv.LoadData(sCmdText);
      }
      return table;
    }

    //-------------------------------------
    internal IList<string> Load_ExistingLOCTYPES(string prjID)
    //-------------------------------------
    {
      // An empty project id is passed when the requested project is the database's current one;
      // otherwise the id is passed through.
      var loadPrjID = (DbRef.PrjID != prjID ? prjID : "");

      var sCmdText = DbCmdText.Load_ExistingLOCTYPES(loadPrjID);

      return DbPrv.LoadData(sCmdText).AsEnumerable().Select(row => row.Field<string>("LOCTYPE")).ToList();
    }

    //-------------------------------------
    internal IList<string> Load_ExistingINVTYPES(string prjID)
    //-------------------------------------
    {
      var loadPrjID = (DbRef.PrjID != prjID ? prjID : "");

      var sCmdText = DbCmdText.Load_ExistingINVIDS("LOC_LOCREG", loadPrjID);
      // The type is the three characters at index 10 of each INVID. An INVID shorter than 13
      // characters throws, and for characters XYZ the entry becomes "XYZ@LOC".
      var ldLoc = DbPrv.LoadData(sCmdText).AsEnumerable().Select(row => row.Field<string>("INVID").Substring(10, 3)).Distinct().Select(typ => string.Format("{0}@LOC", typ)).ToList();

      sCmdText = DbCmdText.Load_ExistingINVIDS("LOC_FILREG", loadPrjID);
      var ldFil = DbPrv.LoadData(sCmdText).AsEnumerable().Select(row => row.Field<string>("INVID").Substring(10, 3)).Distinct().Select(typ => string.Format("{0}@FIL", typ)).ToList();

      sCmdText = DbCmdText.Load_ExistingINVIDS("LOC_PRBREG", loadPrjID);
      var ldPrb = DbPrv.LoadData(sCmdText).AsEnumerable().Select(row => row.Field<string>("INVID").Substring(10, 3)).Distinct().Select(typ => string.Format("{0}@PRB", typ)).ToList();

      // The suffixes keep entries from the three registers apart, so the same type code can appear
      // once per register.
      return ldLoc.Union(ldFil).Union(ldPrb).ToList();
    }

    //-------------------------------------
    internal DataTable Load_LOCTYPES()
    //-------------------------------------
    {
      var sCmdText = DbCmdText.Load_LOCTYPES();

      return DbPrv.LoadData(sCmdText);
    }

    //-------------------------------------
    internal DataTable Load_LOCTABTY()
    //-------------------------------------
    {
      var sCmdText = DbCmdText.Load_LOCTABTY();

      return DbPrv.LoadData(sCmdText);
    }

    //-------------------------------------
    internal DataTable Load_INVTYPES()
    //-------------------------------------
    {
      var sCmdText = DbCmdText.Load_INVTYPES();

      return DbPrv.LoadData(sCmdText);
    }

    //-------------------------------------
    internal DataTable Load_ADCDATA()
    //-------------------------------------
    {
      const string tAdc = "ADC_ADCDATA";
      const string tAlias = "ADC_ADCALIAS";

      var sCmdText = DbCmdText.Load_ADCDATA();

      DataTable tab = null;
      if (!DbPrv.ExistsTbl(tAdc)) { Log.Warn(string.Format("GeODin-Table {0} does not exist!", tAdc)); }
      else
      {
        Log.Debug(string.Format("GeODin-Table {0} is loaded...", tAdc));

        tab = DbPrv.LoadData(sCmdText);

        // Aliases are loaded only when ADC_ADCDATA returned rows and ADC_ADCALIAS exists;
        // otherwise ADC_FILE values are returned unchanged.
        if (tab != null && tab.Rows.Count > 0)
        {
          if (!DbPrv.ExistsTbl(tAlias)) { Log.Warn(string.Format("GeODin-Table {0} does not exist!", tAlias)); }
          else
          {
            Log.Debug(string.Format("GeODin-Table {0} is loaded...", tAlias));

            sCmdText = DbCmdText.Load_ADCALIAS();
            var aDcAlias = DbPrv.LoadData(sCmdText);
            var colName = aDcAlias.Columns["ALIAS_NAME"];
            var colText = aDcAlias.Columns["ALIAS_TEXT"];
            var colFile = tab.Columns["ADC_FILE"];

            foreach (var oAlias in aDcAlias.AsEnumerable().
              Where(row => (!row.IsNull(colName) && !row.IsNull(colText))).
              Select(row => new { Name = string.Format("${0}$", row.Field<string>(colName)), Text = row.Field<string>(colText) }))
            {
              Log.Debug(string.Format("\\t{0} => {1}", oAlias.Name, oAlias.Text));

              // Replaces every $NAME$ token in ADC_FILE with the alias text, for example
              // "$ROOT$\f.txt" with ROOT=D:\d becomes "D:\d\f.txt". Aliases are applied in load
              // order, so a replacement containing another alias token can be expanded by a later
              // alias.
              foreach (var row in tab.AsEnumerable().Where(row => (!row.IsNull(colFile)) && row.Field<string>(colFile).Contains(oAlias.Name)))
                row.SetField<string>(colFile, row.Field<string>(colFile).Replace(oAlias.Name, oAlias.Text));
            }
          }
        }
      }
      return tab;
    }

    internal class Params
    {
      public Params()
      {
      }
    }

    #endregion
  }

  #endregion
}
