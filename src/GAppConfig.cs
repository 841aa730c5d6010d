/*
 * Loads a GeODin INI configuration and turns it into settings, database groups and database
 * entries that the rest of the extension reads through one shared instance. Setting IniFile reads
 * the file text into memory and marks it altered. UpdateConfig then parses that text, reads system
 * databases from the INI and, when allowed, user databases from the current user's registry, and
 * clears the flag. Static helpers cut [sections] and key=value lines out of INI text with regular
 * expressions, assemble per-database configuration text and resolve connection strings, with a
 * fallback that converts a FireDAC string into an OLE DB one. Some static helpers read
 * Instance.IniText, IniFolder and System_ProgramData, so they depend on IniFile being set and, for
 * the program-data path, on UpdateConfig having run.
 */
using System;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.XPath;

using log4net;
using Microsoft.Win32;

namespace Drametix.GeODinXtn
{
    /// <summary>
    /// Holds one parsed configuration. The private constructor and the static _instance field make
    /// Instance the only object, and it is created when the type is first used.
    /// </summary>
    public class GAppConfig
    {
        #region private -----------------------------------------------------------------------------
        /// <summary>
        /// Instance logger. The static helpers write through Instance.Log, so every message from
        /// this type goes to one logger named after GAppConfig.
        /// </summary>
        private readonly ILog Log;

        /// <summary>
        /// _iniFile and _iniText are always replaced together by the IniFile setter: either both
        /// are empty, or they hold the full geodin.ini path and its text.
        /// </summary>
        private string _iniFile;
        private string _iniText;
        /// <summary>
        /// Set when IniFile changes the path or the text, and cleared only at the end of
        /// UpdateConfig. While it is set, the parsed values and lists are stale.
        /// </summary>
        private bool _iniAltered;

        private string _System_ProgramData;
        private bool _Database_UserADODataBases;

        /// <summary>
        /// Both lists stay null until the first UpdateConfig and are replaced by new lists on each
        /// call, so a caller holding an old list does not see a later reload.
        /// </summary>
        private System.Collections.Generic.List<GoDBGroup> _SystemDataBasesGroups;
        private System.Collections.Generic.List<GoDBConfig> _DataBases;

        private GAppConfig()
        {
            // Starting empty makes IniFolder and IniText return empty strings before the first
            // assignment.
            _iniFile = "";
            _iniText = "";

            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        #endregion
        #region public ------------------------------------------------------------------------------
        /// <summary>
        /// The single instance created by the static field initializer. Static helpers also use it
        /// to reach the loaded INI text and the logger.
        /// </summary>
        public static GAppConfig Instance
        {
            get { return _instance; }
        }


        public bool IniAltered
        {
            get { return _iniAltered; }
            private set { _iniAltered = value; }
        }

        public bool IniBlocked
        {
            get { return false; }
        }

        public string IniFile
        {
            get { return _iniFile; }
            set
            {
                if (IniBlocked)
                {
                    throw new System.Exception("Set IniFile is blocked!");
                }

                string sIniFile;
                string sIniText;

                // A blank or whitespace value clears the configuration, so IniFolder and IniText
                // become empty.
                if (string.IsNullOrWhiteSpace(value))
                {
                    sIniFile = "";
                    sIniText = "";
                }
                else
                {
                    try
                    {
                        // Only the folder of the given path is kept, and the file name is always
                        // geodin.ini. "C:\GeODin\other.ini" and "C:\GeODin\" both give
                        // "C:\GeODin\geodin.ini", while "C:\GeODin" without a trailing separator
                        // gives "C:\geodin.ini".
                        sIniFile = Path.GetFullPath(value);
                        sIniFile = Path.Combine(Path.GetDirectoryName(sIniFile), "geodin.ini");
                        sIniText = ReadAllText(sIniFile);
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a missing file or a bad path, surfaces as this one
                        // exception with the cause as its inner exception. The previous path and
                        // text are then kept.
                        throw new System.Exception("INI-File konnte nicht gelesen werden!", ex);
                    }
                }

                // Because the text is compared as well as the path, assigning the same path again
                // flags a change when the file content changed on disk. An identical reassignment
                // leaves IniAltered as it was.
                if (!Equals(_iniFile, sIniFile) || _iniText != sIniText)
                {
                    _iniFile = sIniFile;
                    _iniText = sIniText;

                    IniAltered = true;
                }
            }
        }
        
        /// <summary>
        /// Empty when no file is set, otherwise the folder holding geodin.ini. LoadDBConfig looks
        /// for &lt;name&gt;.ini files here, and UpdateConfig uses it as the ProgramData default.
        /// </summary>
        public string IniFolder
        {
            get 
            { 
                return string.IsNullOrEmpty(IniFile) ? 
                                            "" : 
                                            Path.GetDirectoryName(IniFile); 
            }
        }
        public string IniText
        {
            get
            {
                return string.IsNullOrEmpty(IniFile) ? "" : _iniText;
            }
        }

        /// <summary>
        /// Group name read by UpdateConfig from the XtnDB section, falling back to a resource
        /// default. LoadSystemDataBasesGroups uses it and XtnDBGroupPackage in the same way.
        /// </summary>
        public string XtnDBGroupHidden
        {
            get;
            private set;
        }

        public string XtnDBGroupPackage
        {
            get;
            private set;
        }

        /// <summary>
        /// Parsed from _iniText on every read rather than cached. A missing key or section gives
        /// false, as does any value other than 1 or true.
        /// </summary>
        private bool XtnShowDBGroupHidden
        {
            get
            {
                return ExtractConfigBlnParameter(_iniText,
                                                    Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBSection,
                                                    "XtnShowDBGroupHidden");
            }
        }

        private bool XtnShowDBGroupPackage
        {
            get
            {
                return ExtractConfigBlnParameter(_iniText,
                                                    Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBSection,
                                                    "XtnShowDBGroupPackage");
            }
        }

        /// <summary>
        /// Setting IniFile may throw before anything is parsed. If it succeeds, the configuration
        /// is reparsed even when the file did not change.
        /// </summary>
        public void UpdateConfig(string confPath)
        {
            IniFile = confPath;
            UpdateConfig();
        }

        /// <summary>
        /// The order of steps matters. The group names and the UserADODataBases flag must be set
        /// before LoadSystemDataBasesGroups and LoadDataBases read them. System_ProgramData must be
        /// set before LoadDBConnection resolves a system connection string containing
        /// $%GEODINROOT$.
        /// </summary>
        public void UpdateConfig()
        {
            Log.Info("Update GeODin Configuration...");

            XtnDBGroupHidden  = ExtractConfigStrParameter(_iniText, 
                                                            Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBSection, 
                                                            "XtnDBGroupHidden", 
                                                            Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBGroupHidden);

            XtnDBGroupPackage = ExtractConfigStrParameter(_iniText,
                                                            Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBSection,
                                                            "XtnDBGroupPackage",
                                                            Drametix.GeODinXtn.Properties.Resources.Conf_XtnDBGroupPackage);


            // Without a ProgramData key in [System], the folder of geodin.ini is used.
            System_ProgramData = ExtractConfigStrParameter(_iniText, "System", "ProgramData", IniFolder);
            Log.Info($"{ "\t"} System::ProgarmData = {System_ProgramData}");


            // A missing key counts as true, because UserADODataBases is listed in
            // BlnParameterDefaultTrue.
            Database_UserADODataBases = ExtractConfigBlnParameter(_iniText, 
                                                                    "Database", 
                                                                    "UserADODataBases");
            Log.Info($"{ "\t"} Database::UserADODataBases = {Database_UserADODataBases.ToString()}");


            _SystemDataBasesGroups = LoadSystemDataBasesGroups();
            _DataBases = LoadDataBases();

            // Cleared last, so an exception in any step above leaves IniAltered set if it was set
            // before.
            IniAltered = false;
        }

        public string System_ProgramData
        {
            get { return _System_ProgramData; }
            private set { _System_ProgramData = value; }
        }
        public bool Database_UserADODataBases
        {
            get { return _Database_UserADODataBases; }
            private set { _Database_UserADODataBases = value; }
        }

        public System.Collections.Generic.List<GoDBGroup> DataBaseGroups
        {
            get { return _SystemDataBasesGroups; }
        }

        public System.Collections.Generic.List<GoDBConfig> DataBases
        {
            get { return _DataBases; } 
        }

        #endregion
        #region private & internal ------------------------------------------------------------------
        /// <summary>
        /// Reads the whole file with the encoding chosen from its first bytes.
        /// </summary>
        private static string ReadAllText(string fileName)
        {
            return File.ReadAllText(fileName, DetectFileEncoding(fileName));
        }

        /// <devdoc>checks the byte fo the file to determine the encoding</devdoc>
        private static Encoding DetectFileEncoding(string fileName)
        {
            // Any file whose first bytes match none of the four checks below is read with
            // Encoding.Default. This includes an empty file, whose buffer stays all zero.
            Encoding enc = Encoding.Default;
            byte[] bom = new byte[4];

            var file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            // Only four bytes are needed. A shorter file leaves the remaining array entries at
            // zero.
            file.Read(bom, 0, 4);
            file.Close();
            file.Dispose();

            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf)
            {
                enc = Encoding.UTF8;
            }
            else if (bom[0] == 0xfe && bom[1] == 0xff)
            {
                enc = Encoding.Unicode;
            }
            else if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff)
            {
                enc = Encoding.UTF32;
            }
            else if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76)
            {
                enc = Encoding.UTF7;
            }

            return enc;
        }

        /// <summary>
        /// Returns the body of [aSecName] and sets outSecError to 1 when the text is empty or the
        /// section is absent, and to 0 otherwise. A section that is present but empty gives "" with
        /// 0.
        /// </summary>
        internal static string ExtractConfigSection(string aText, string aSecName, ref int outSecError)
        {
            bool blnErr = true;

            string Pattern;
            string val;

            if (string.IsNullOrEmpty(aSecName))
            {
                throw new ApplicationException("Parameter aSecName nicht definiert");
            }

            if (string.IsNullOrEmpty(aText))
            {
                blnErr = true;
                val = "";
            }
            else
            {
                // The header must start the text or follow a CRLF, case is ignored, and
                // Regex.Escape keeps the name literal. The body runs lazily up to the next CRLF
                // followed by '[' or to the end. For "[A]\r\nx=1\r\n[B]\r\ny=2", section A yields
                // "\r\nx=1" and section b yields "\r\ny=2". Headers after bare line feeds are not
                // found.
                Pattern = @"(^|\r\n)\[" + Regex.Escape(aSecName) + @"\](?<sec>[\s\S]*?)(\r\n\[|$)"; // Match [section1]

                Match mx;

                mx = Regex.Match(aText, Pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

                if (mx.Success)
                {
                    blnErr = false;
                    val = mx.Groups["sec"].Value;
                }
                else
                {
                    blnErr = true;
                    val = "";
                }
            }


            if (blnErr)
            {
                outSecError = 1;
            }
            else
            {
                outSecError = 0;
            }

            return val;
        }

        /// <summary>
        /// Looks up aParamName inside section aSecName. A missing section gives empty text and thus
        /// aDefaultValue, so the section error is discarded.
        /// </summary>
        internal static string ExtractConfigStrParameter(
                                                string aText,
                                                string aSecName,
                                                string aParamName,
                                                string aDefaultValue = null)
        {
            int iSecError = 0;

            return ExtractConfigStrParameter(ExtractConfigSection(aText, aSecName, ref iSecError), 
                                                aParamName, 
                                                aDefaultValue);
        }

        internal static string ExtractConfigStrParameter(
                                                string aText,
                                                string aParamName, 
                                                string aDefaultValue = null)
        {
            if (string.IsNullOrEmpty(aParamName))
            {
                throw new ArgumentException("Parameter aParamName nicht definiert", "aParamName");
            }

            string val;

            if (string.IsNullOrEmpty(aText))
            {
                val = aDefaultValue;
            }
            else
            {
                string Pattern;
                Match mx;

                // The key must start the text or directly follow a line feed, so indented or
                // commented-out keys are skipped, and case is ignored. The value runs from its
                // first non-blank character to the next carriage return or the end, keeping
                // trailing blanks. The first matching line wins, and an empty value counts as
                // missing. "\r\nProgramData = C:\Data\r\n" yields "C:\Data".
                Pattern = @"(^|\n)" + Regex.Escape(aParamName) + @"[ \t]*?=[ \t]*?(?<val>\S[ \S]*?)(\r|$)";

                mx = Regex.Match(aText, Pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);

                if (mx.Success)
                {
                    val = mx.Groups["val"].Value;
                }
                else
                {
                    val = aDefaultValue;
                }
            }

            return val;
        }

        /// <summary>
        /// A missing key yields aDefaultValue through its string form. Text that Convert.ToInt32
        /// rejects, such as "1.5" or "12abc", or that overflows Int32, also gives aDefaultValue.
        /// </summary>
        internal static int ExtractConfigIntParameter(string aText, string aParamName, int aDefaultValue = 0)
        {
            int val = 0;
            try
            {
                val = Convert.ToInt32(ExtractConfigStrParameter(aText, 
                                                aParamName,
                                                aDefaultValue.ToString()));
            }
            catch // float/decimal-Wert oder was auch immer
            {
                val = aDefaultValue;
            }

            return val;
        }

        /// <summary>
        /// Section-scoped overload. Like the string version, it ignores whether the section exists.
        /// </summary>
        internal static bool ExtractConfigBlnParameter(string aText, 
                                                string aSecName,
                                                string aParamName)
        {
            int iSecError = 0;
            return ExtractConfigBlnParameter(ExtractConfigSection(aText, aSecName, ref iSecError), 
                                                    aParamName);
        }

        internal static bool ExtractConfigBlnParameter(string aText, 
                                                string aParamName)
        {
            if (string.IsNullOrEmpty(aParamName))
            {
                throw new ArgumentException("Parameter aParamName nicht definiert", "aParamName");
            }

            string value = ExtractConfigStrParameter(aText, aParamName, null); ;
            bool val;

            if (string.IsNullOrEmpty(value))
            {
                val = BlnParameterDefaultValue(aParamName);
            }
            else
            {
                 // Only "1" and "true" in any case count as true, so "yes", "on" or "-1" give
                 // false. A missing or empty value falls back to BlnParameterDefaultValue.
                 val = new string[] { "1", "true", }.Contains(value.ToLower());
            }

            return val;
        }

        /// <summary>
        /// Returns true only for names listed in BlnParameterDefaultTrue, compared ignoring case.
        /// The list is built on the first call.
        /// </summary>
        private static bool BlnParameterDefaultValue(string aParamName)
        {
            if (string.IsNullOrEmpty(aParamName))
            {
                throw new ArgumentException("Parameter aParamName nicht definiert", "aParamName");
            }

            if (BlnParameterDefaultTrue == null)
            {
                BlnParameterDefaultTrue 
                        = new System.Collections.Generic.List<string>() { "UserADODataBases",};
                    }

            return (BlnParameterDefaultTrue.FindIndex(item => aParamName.Equals(item, StringComparison.OrdinalIgnoreCase)) != -1);
        }

        /// <summary>
        /// Each key=value line of [SystemDataBasesGroups] adds a group named by its value, with
        /// blanks before the line end trimmed. The key is ignored, and repeated values give
        /// repeated groups.
        /// </summary>
        internal System.Collections.Generic.List<GoDBGroup> LoadSystemDataBasesGroups()
        {
            var grps = new System.Collections.Generic.List<GoDBGroup>();

            string Key, GrpName;

            int iSecError = 0;
            var SrcText = ExtractConfigSection(_iniText, "SystemDataBasesGroups", ref iSecError);

            if (iSecError != 0)
            {
                Log.Info($"{"\t"} SystemDataBasesGroups not found");
            }
            else
            {
                Log.Info($"{"\t"} SystemDataBasesGroups...");
                string Pattern = @"(^|\n)(?<key>\S*?)[ \t]*?=[ \t]*?(?<val>\S[ \S]*?)[ \t]*?(\r|$)";

                for (Match mx = Regex.Match(SrcText, 
                                            Pattern, 
                                            RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        mx.Success;
                        mx = mx.NextMatch())
                {
                    Key = mx.Groups["key"].Value;
                    GrpName = mx.Groups["val"].Value;

                    Log.Info($"{"\t\t"} «{GrpName}»");

                    grps.Add(new GoDBGroup(GrpName));
                }
            }

            // The hidden and package groups are appended only when their XtnShow flag is true and
            // no group of exactly that name, compared case-sensitively, is listed yet. They rely
            // on UpdateConfig having set XtnDBGroupHidden and XtnDBGroupPackage first.
            if(XtnShowDBGroupHidden 
                    && grps.FindIndex(grp => grp.Name == XtnDBGroupHidden) == -1)
            {
                grps.Add(new GoDBGroup(XtnDBGroupHidden));
            }
            if (XtnShowDBGroupPackage 
                    && grps.FindIndex(grp => grp.Name == XtnDBGroupPackage) == -1)
            {
                grps.Add(new GoDBGroup(XtnDBGroupPackage));
            }

            return grps;
        }

        internal System.Collections.Generic.List<GoDBConfig> LoadDataBases()
        {
            var dbs = LoadSystemDataBases();

            if (Database_UserADODataBases)
            {
                foreach(GoDBConfig UsrDB in LoadUserDataBases())
                {
                    // System databases come first. A user database is added only when no entry
                    // with the same name, ignoring case, is already present, so the system entry
                    // wins on a clash. For a system "Demo" and a user "DEMO", only the system
                    // entry is kept.
                    if(dbs.FindIndex(db => db.Name.ToUpper() == UsrDB.Name.ToUpper()) == -1)
                    {
                        dbs.Add(UsrDB);
                    }
                }
            }

            return dbs;
        }

        private System.Collections.Generic.List<GoDBConfig> LoadSystemDataBases()
        {
            var dbs = new System.Collections.Generic.List<GoDBConfig>();

            string Key, DbName;

            int iSecError = 0;
            var SrcText = ExtractConfigSection(_iniText, "SystemDataBases", ref iSecError);

            if (iSecError != 0)
            {
                Log.Info($"{"\t"} SystemDataBases not found");
            }
            else
            {
                Log.Info($"{"\t"} Systemdatabases...");
                // The same line pattern as for groups: the value of each key=value line is the
                // database name, and the key is ignored.
                string Pattern = @"(^|\n)(?<key>\S*?)[ \t]*?=[ \t]*?(?<val>\S[ \S]*?)[ \t]*?(\r|$)";

                for (Match mx = Regex.Match(SrcText, 
                                            Pattern, 
                                            RegexOptions.IgnoreCase | RegexOptions.Compiled);
                            mx.Success;
                            mx = mx.NextMatch())
                {
                    Key = mx.Groups["key"].Value;
                    DbName = mx.Groups["val"].Value;

                    var db = new GoDBConfig(enumDBSrc.SystemDataBase, DbName);
                    // Entries flagged XtnHide are still added to the list; the flag only changes
                    // the log message.
                    if (db.XtnHide)
                    {
                        Log.Info($"{"\t\t"} «{DbName}» is hidden");
                        dbs.Add(db);
                    }
                    else
                    {
                        Log.Info($"{"\t\t"} «{DbName}»");
                        dbs.Add(db);
                    }
                }
            }

            return dbs;
        }

        /// <summary>
        /// Reads one database per subkey of the current user's Database key. It keeps only those
        /// whose FireDACConnection or ADOConnection is non-empty. The flag check repeats the one in
        /// LoadDataBases, so direct calls respect it too.
        /// </summary>
        private System.Collections.Generic.List<GoDBConfig> LoadUserDataBases()
        {
            var dbs = new System.Collections.Generic.List<GoDBConfig>();

            if (!Database_UserADODataBases)
            {
                Log.Info($"{"\t"} UserDataBases blocked!");
            }
            else
            {
                GoDBConfig db;

                //HKEY_CURRENT_USER\Software\GeODin-System\Database
                string RegPath = GRegistry.Key.Databases.Replace("HKEY_CURRENT_USER\\", "");
                // Opens the key under HKEY_CURRENT_USER. A missing key only logs and returns an
                // empty list.
                RegistryKey RegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegPath);
                if (RegKey == null)
                {
                    Log.Info($"{"\t"} UserDataBases not found!");
                }
                else
                {
                    Log.Info($"{"\t"} UserDataBases...");

                    foreach(string SubKeyName in RegKey.GetSubKeyNames())
                    {
                        db = new GoDBConfig(enumDBSrc.UserDataBase, SubKeyName);

                        if(!string.IsNullOrEmpty(db.FireDACConnection) 
                                || !string.IsNullOrEmpty(db.ADOConnection))
                        {
                            Log.Info($"{"\t\t"} «{SubKeyName}»");
                            dbs.Add(db);
                        }
                    }

                    RegKey.Close();
                }
            }

            return dbs;
        }

        /// <summary>
        /// Builds the configuration text of one database. For a user database it is the [Database]
        /// section of the file named by the DBConfigFile registry value, or "" if that value or
        /// file is missing. For a system database it is the geodin.ini section named after the
        /// database. Other sources give null.
        /// </summary>
        internal static string LoadDBConfig(string name, enumDBSrc source)
        {
            string val;
            string configFile;
            int iSecError = 0;


            switch (source)
            {
                case enumDBSrc.UserDataBase:

                    configFile = GRegistry.GetValue(GRegistry.Key.Database(name),
                                                    "DBConfigFile", "").ToString();

                    if (configFile == "")
                    {
                        val = "";
                    }
                    else
                    {
                        if (File.Exists(configFile))
                        {
                            val = ExtractConfigSection(ReadAllText(configFile), "Database", ref iSecError);
                        }
                        else
                        {
                            val = "";
                        }
                    }
                    break;

                case enumDBSrc.SystemDataBase:

                    val = ExtractConfigSection(GAppConfig.Instance.IniText, name, ref iSecError);

                    string dbIniFile = Path.Combine(GAppConfig.Instance.IniFolder,
                                                name + ".ini");

                    if (File.Exists(dbIniFile))
                    {
                        // The [Database] section of <IniFolder>\<name>.ini is placed in front.
                        // Since ExtractConfigStrParameter takes the first match, its keys override
                        // those in geodin.ini. The CRLF ends its last value with a carriage return
                        // and starts the geodin.ini part on a new line, so both stay findable.
                        val = ExtractConfigSection(ReadAllText(dbIniFile), "Database", ref iSecError)
                                + "\r\n" + val;
                    }
                    break;

                default:
                    val = null;
                    break;
            }

            return val;
        }

        internal static string LoadDBDACConnection(string dbName, enumDBSrc dbSource, string dbConfig)
        {
            return LoadDBConnection(enumDBCnn.FireDACConnection, dbName, dbSource, dbConfig);
        }
        /// <summary>
        /// With no FireDAC string, the plain ADOConnection entry is used. Otherwise ADOConnection
        /// is not read at all: XtnADOConnection is preferred, with a fallback that converts the
        /// FireDAC string.
        /// </summary>
        internal static string LoadDBADOConnection(string dbName, enumDBSrc dbSource, string dbConfig, string dbDACCnn)
        {
            string val = null;

            if(string.IsNullOrEmpty(dbDACCnn))
            {
                val = LoadDBConnection(enumDBCnn.ADOConnection, dbName, dbSource, dbConfig);
            }
            else
            {
                val = LoadDBConnection(enumDBCnn.XtnADOConnection, dbName, dbSource, dbConfig);
            
                if (string.IsNullOrEmpty(val))
                {
                    val = TryConvertDACCnn(dbDACCnn);
                }
            }

            return val;
        }

        /// <summary>
        /// The enum member name, for example FireDACConnection, is used as the registry value name
        /// or the INI key. User databases read it from the database's registry key and get "" when
        /// it is absent. System databases read it from dbConfig, getting null when dbConfig is null
        /// and "" when the key is missing.
        /// </summary>
        private static string LoadDBConnection(enumDBCnn cnnType, string dbName, enumDBSrc dbSource, string dbConfig = null)
        {
            string val;
            string dbCnnType = cnnType.ToString();

            switch (dbSource)
            {
                case enumDBSrc.UserDataBase:

                    val = GRegistry.GetValue(GRegistry.Key.Database(dbName), 
                                                        dbCnnType, "").ToString();
                    break;

                case enumDBSrc.SystemDataBase:

                    if (dbConfig == null)
                    {
                        val = null;
                    }
                    else
                    {
                        val = ExtractConfigStrParameter(dbConfig, dbCnnType, "");

                        if(!string.IsNullOrEmpty(val))
                        {
                            // Looks for a Data Source or Database value that is a $% token of
                            // exactly ten letters with an optional closing $. Only the exact
                            // upper-case $%GEODINROOT$ is then replaced; other tokens and other
                            // spellings stay unchanged.
                            string Pattern = @"(Data Source|Database)=[ ]*(?<val>\$%[A-Z]{10,10}\$?)";
                            Match mx;

                            mx = Regex.Match(val, Pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                            if(mx.Success)
                            {
                                if(mx.Groups["val"].Value == "$%GEODINROOT$")
                                {
                                    var FolderSeparators = new char[] {
                                                                        Path.DirectorySeparatorChar,
                                                                        Path.AltDirectorySeparatorChar,
                                                                        };
                                    var matchText = val.Substring(mx.Index, mx.Length);

                                    // The token becomes System_ProgramData with trailing
                                    // separators trimmed and exactly one separator added. With
                                    // ProgramData "C:\GeODin" or "C:\GeODin\", "Data
                                    // Source=$%GEODINROOT$data\x.mdb" becomes "Data
                                    // Source=C:\GeODin\data\x.mdb".
                                    var resolvedText = matchText.Replace("$%GEODINROOT$",
                                                GAppConfig.Instance.System_ProgramData.TrimEnd(FolderSeparators) 
                                                        + Path.DirectorySeparatorChar);

                                    // Every occurrence of the whole matched key=token text is
                                    // replaced, while the same token under any other key stays as
                                    // it is.
                                    val = val.Replace(matchText, resolvedText);
                                }
                            }

                        }
                    }

                    break;

                default:
                    val = null;
                    break;
            }

            return val;
        }

        /// <summary>
        /// Parses the FireDAC string into upper-cased keys and dispatches on DRIVERID. Empty input,
        /// a missing DRIVERID or an unsupported driver yields null with a warning that lists the
        /// parsed pairs, with the password masked.
        /// </summary>
        private static string TryConvertDACCnn(string aDACCnn)
        {
            var KeyVals = new System.Collections.Generic.Dictionary<string,string>();

            string FuncName = MethodBase.GetCurrentMethod().Name;
            string val = null;

            if (string.IsNullOrEmpty(aDACCnn))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDACConnection is null or empty!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"{"FireDACConnection",-24}= {MaskPassword(aDACCnn)}";

                // \G ties each match to the end of the previous one, so pairs must follow each
                // other directly after ';'. The first segment that does not fit key=value ends the
                // scan, and blanks before ';' are trimmed. "DriverID=MSSQL;Server=srv;Database=db"
                // gives DRIVERID=MSSQL, SERVER=srv and DATABASE=db.
                string Pattern = @"(^|\G)(?<key>\S*?)[ \t]*?=[ \t]*?(?<val>\S[ \S]*?)[ \t]*?(;|$)";

                for (Match mx = Regex.Match(aDACCnn,
                                            Pattern, 
                                            RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        mx.Success;
                        mx = mx.NextMatch())
                {
                    string Key = mx.Groups["key"].Value.ToUpper();
                    string Val = mx.Groups["val"].Value;

                    // Keys are upper-cased before Add, so a key repeated in any spelling makes Add
                    // throw an ArgumentException that is not caught here.
                    KeyVals.Add(Key, Val);

                    FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}"
                            + $"    {Key,-20}= {(Key == "PASSWORD" ? "***" : Val)}";
                }

                if(!KeyVals.ContainsKey("DRIVERID"))
                {
                    FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter DRIVERID was not found!";

                    GAppConfig.Instance.Log.Warn(FuncName);
                }
                else
                {
                    GAppConfig.Instance.Log.Debug(FuncName);

                    // The driver value is compared case-sensitively, so "mssql" is reported as
                    // unsupported.
                    switch(KeyVals["DRIVERID"])
                    {
                        case "MSAcc":
                            val = TryConvertDACCnn_MSAcc(KeyVals);
                            break;
                        case "MSSQL":
                            val = TryConvertDACCnn_MSSQL(KeyVals);
                            break;
                        case "Ora":
                            val = TryConvertDACCnn_Ora(KeyVals);
                            break;
                        default:
                            FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                                        + $"FireDAC parameter {"DRIVERID"} «{KeyVals["DRIVERID"]}» is not supported!";

                            GAppConfig.Instance.Log.Warn(FuncName);
                            break;
                    }
                }
            }


            return val;
        }

        /// <summary>
        /// Builds an OLE DB connection string for an Access file. The checks repeat those of
        /// TryConvertDACCnn, so the method also works when called on its own.
        /// </summary>
        private static string TryConvertDACCnn_MSAcc(System.Collections.Generic.Dictionary<string,string> DACParams)
        {
            string FuncName = MethodBase.GetCurrentMethod().Name;
            string val = null;

            OleDbConnectionStringBuilder CnnBldr = null;

            if(DACParams == null || !DACParams.ContainsKey("DRIVERID"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(DACParams["DRIVERID"] != "MSAcc")
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} «{DACParams["DRIVERID"]}» is not supported!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(!DACParams.ContainsKey("DATABASE"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DATABASE"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else
            {
                // The lower-cased extension picks the provider: .mdb takes the first Jet provider
                // returned by GxDbProviderOLE, and .accdb the first ACE one. Any other extension,
                // or an empty provider list, leaves the builder null, so the result is null.
                string AccDbType = Path.GetExtension(DACParams["DATABASE"]).ToLower();
                string Provider = null;

                switch(AccDbType)
                {
                    case ".mdb":
                        Provider = GxDbProviderOLE.GetMSJetOleDbProviders().FirstOrDefault();
                        break;
                    case ".accdb":
                        Provider = GxDbProviderOLE.GetMSAceOleDbProviders().FirstOrDefault(); 
                        break;
                    default:
                        Provider = null;
                        break;
                }

                if(string.IsNullOrEmpty(Provider))
                {
                    FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                                + $"Database typ «{AccDbType}» is not supported!";

                    GAppConfig.Instance.Log.Warn(FuncName);
                }
                else
                {
                    CnnBldr = new OleDbConnectionStringBuilder();
                    CnnBldr["Provider"] = Provider;
                }

                if(CnnBldr != null)
                {
                    // USER_NAME and PASSWORD are optional and become User ID and Password.
                    CnnBldr["Data Source"] = DACParams["DATABASE"];
                    if(DACParams.ContainsKey("USER_NAME"))
                    {
                        CnnBldr["User ID"] = DACParams["USER_NAME"];
                    }
                    if(DACParams.ContainsKey("PASSWORD"))
                    {
                        CnnBldr["Password"] = DACParams["PASSWORD"];
                    }
                }

                val = CnnBldr?.ConnectionString;

                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}"
                            + $"{"ADOConnection",-24}= {MaskPassword(val)}";

                GAppConfig.Instance.Log.Debug(FuncName);
            }

            return val;
        }

        /// <summary>
        /// Maps SERVER to Data Source under the fixed provider SQLOLEDB.1. The optional DATABASE,
        /// USER_NAME and PASSWORD become Initial Catalog, User ID and Password. A missing SERVER
        /// yields null.
        /// </summary>
        private static string TryConvertDACCnn_MSSQL(System.Collections.Generic.Dictionary<string,string> DACParams)
        {
            string FuncName = MethodBase.GetCurrentMethod().Name;
            string val = null;

            OleDbConnectionStringBuilder CnnBldr = null;

            if(DACParams == null || !DACParams.ContainsKey("DRIVERID"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(DACParams["DRIVERID"] != "MSSQL")
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} «{DACParams["DRIVERID"]}» is not supported!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(!DACParams.ContainsKey("SERVER"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"SERVER"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else
            {
                CnnBldr = new OleDbConnectionStringBuilder();
                CnnBldr["Provider"] = "SQLOLEDB.1";
                
                CnnBldr["Data Source"] = DACParams["SERVER"];

                if(DACParams.ContainsKey("DATABASE"))
                {
                    CnnBldr["Initial Catalog"] = DACParams["DATABASE"];
                }
                if(DACParams.ContainsKey("USER_NAME"))
                {
                    CnnBldr["User ID"] = DACParams["USER_NAME"];
                }
                if(DACParams.ContainsKey("PASSWORD"))
                {
                    CnnBldr["Password"] = DACParams["PASSWORD"];
                }

                val = CnnBldr.ConnectionString;

                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}"
                            + $"{"ADOConnection",-24}= {MaskPassword(val)}";

                GAppConfig.Instance.Log.Debug(FuncName);
            }

            return val;
        }

        /// <summary>
        /// Oracle counterpart under provider MSDAORA.1. DATABASE is required and becomes Data
        /// Source; user and password are optional, and there is no separate server key.
        /// </summary>
        private static string TryConvertDACCnn_Ora(System.Collections.Generic.Dictionary<string,string> DACParams)
        {
            string FuncName = MethodBase.GetCurrentMethod().Name;
            string val = null;

            OleDbConnectionStringBuilder CnnBldr = null;

            if(DACParams == null || !DACParams.ContainsKey("DRIVERID"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(DACParams["DRIVERID"] != "Ora")
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DRIVERID"} «{DACParams["DRIVERID"]}» is not supported!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else if(!DACParams.ContainsKey("DATABASE"))
            {
                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}" 
                            + $"FireDAC parameter {"DATABASE"} was not found!";

                GAppConfig.Instance.Log.Warn(FuncName);
            }
            else
            {
                CnnBldr = new OleDbConnectionStringBuilder();
                CnnBldr["Provider"] = "MSDAORA.1";
                
                CnnBldr["Data Source"] = DACParams["DATABASE"];

                if(DACParams.ContainsKey("USER_NAME"))
                {
                    CnnBldr["User ID"] = DACParams["USER_NAME"];
                }
                if(DACParams.ContainsKey("PASSWORD"))
                {
                    CnnBldr["Password"] = DACParams["PASSWORD"];
                }

                val = CnnBldr.ConnectionString;

                FuncName = $"{FuncName}{FW.GxEnv.LogMsgNewLine}"
                            + $"{"ADOConnection",-24}= {MaskPassword(val)}";

                GAppConfig.Instance.Log.Debug(FuncName);
            }

            return val;
        }

        private static string MaskPassword(string aCnn)
        {
            if (string.IsNullOrEmpty(aCnn))
            {
                return aCnn;
            }

            // Replaces everything after password= up to the next ';' with ***, ignoring case.
            // "User ID=u;Password=p;x=1" becomes "User ID=u;Password=***;x=1". Null or empty input
            // is returned unchanged.
            return Regex.Replace(aCnn, @"(?<key>password[ \t]*=[ \t]*)[^;]*", "${key}***", RegexOptions.IgnoreCase);
        }

        #endregion
        #region private & internal static -----------------------------------------------------------
        //local Static Vars
        private static GAppConfig _instance = new GAppConfig();

        /// <summary>
        /// Names of boolean INI parameters whose missing value counts as true.
        /// BlnParameterDefaultValue builds it on first use.
        /// </summary>
        private static System.Collections.Generic.List<string> BlnParameterDefaultTrue;

        #endregion
    }
}
