using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// tools to deal with path and environment variables
/// </summary>
namespace Drametix.GeODinXtn.FW
{
    public class GxEnv
    {
        /// <summary>
        /// Stays null or empty until the first non-empty value is assigned; after that it can't
        /// change.
        /// </summary>
        private static string _AppSubDir;

        public const string LogMsgNewLine = "\n    ";

        /// <summary>
        /// returns True if called from 64 Bit Process or returns False if the process is not 64 Bit, ie 32 Bit Proccess
        /// </summary>
        public static bool Is64BitProcess { get { return Environment.Is64BitProcess; } }
        /// <summary>
        /// application sub directory name to build MCF context path, log folder, application folder...
        /// 
        /// must be [x,y]tn, i.e. "pgtn" must be initialized before any other process or configuration access is done
        /// i.e. by loading a derilved GeODin XTN in the Worker Settings: Extensions Plugins
        /// </summary>
        public static string AppSubDir
        {
            get
            {
                // Every path property and EnvPrefix goes through this getter, so each of them
                // throws until AppSubDir has been set.
                if (string.IsNullOrEmpty(_AppSubDir))
                {
                    throw new GxException("FW.GxEnv.AppSubDir has not yet been initialized!");
                }
                return _AppSubDir;
            }
            set
            {
                // Assigning null or empty while still unset leaves it unset, so a later real value
                // is still accepted. Any second assignment throws, even with the same value.
                if (string.IsNullOrEmpty(_AppSubDir))
                {
                    _AppSubDir = value;
                }
                else
                {
                    throw new GxException("FW.GxEnv.AppSubDir has already been initialized!");
                }
            }
        }
        /// <summary>
        /// the environment variable prefix is derived from AppSubDir
        /// </summary>
        public static string EnvPrefix 
        { 
            get 
            { 
                // Only the last path segment is used, e.g. "x\pgtn" and "pgtn" both give "PGTN".
                return Path.GetFileName(GxEnv.AppSubDir).ToUpper(); 
            } 
        }
        /// <summary>
        /// get environment variabel for variabel {AppSupDir}_{desc}, i.e. PGTN_DIR
        /// </summary>
        /// <param name="desc">prefix is generated from AppSupDir, i.e. "PGTN"</param>
        /// <param name="defaultValue">if enviromment variable has not been set</param>
        public static string GetEnvVariable(string desc, string defaultValue = null)
        {
            if (string.IsNullOrEmpty(desc))
            {
                throw new ArgumentException("Argument «desc» is null or empty!", nameof(desc));
            }
            // For example, desc "dir" with AppSubDir "pgtn" reads the variable PGTN_DIR.
            string value = Environment.GetEnvironmentVariable(string.Format("{0}_{1}", EnvPrefix, desc.ToUpper()));
            // The default applies only when the variable is not set at all.
            if (value == null) value = defaultValue;
            return value;
        }
        /// <summary>
        /// value of AppSubDir environmental variable {AppSupDir}_{desc}, i.e. PGTN_DIR
        ///
        /// May point to an arbitary directory and is not evaluated by the CoreLib itself.
        /// I.e. GxAddIn tests if a subdirecotry "bin" is present which will be evelauted by "AppInit()".
        /// </summary>
        public static string OptionalAppData { get { return GetEnvVariable("DIR"); } }
        /// <summary>
        /// WPF Sample: 'C:/Users/{user}/AppData/Local/pgtn' 
        /// <para>
        /// It's value must not / cannot be overriden since it might be "LocalApplicationData"!
        /// </para>
        /// </summary>
        public static string LocalAppData { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppSubDir); } }
        /// <summary>
        /// WPF Sample: 'C:/Users/{user}/AppData/Roaming/pgtn' 
        /// </summary>
        public static string AppData { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSubDir); } }
        /// <summary>
        /// WPF Sample: 'C:/ProgramData/pgtn' 
        /// <para>
        /// It's value must not / cannot be overriden since it might be "CommonApplicationData"!
        /// </para>
        /// </summary>
        public static string CommonAppData
        {
            get
            {
                if (string.IsNullOrEmpty(GxEnv.AppSubDir))
                {
                    throw new GxException("FW.GxPath.AppSubDir has not yet been initialized!");
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppSubDir);
            }
        }
        /// <summary>
        /// location of loaded CoreLib assembly
        /// </summary>
        public static string AppLocation
        {
            get
            {
                string CodeBase = Assembly.GetExecutingAssembly().CodeBase;
                // CodeBase is a file URI rather than a plain path, so it is turned into a local
                // path, and escapes such as %20 become spaces, before the folder is taken.
                string path = Uri.UnescapeDataString(new Uri(CodeBase).LocalPath);
                return Path.GetDirectoryName(path);
            }
        }
        /// <summary>
        /// lookup ordered list of teh different directories that should contain the geodin extension package config/data directory structure. Use this 
        /// function to read configuration data and resource strings.
        /// </summary>
        public static List<string> AppFolders()
        {
            string folder;
            List<string> ret = new List<string>();

            // The first allowed location is $(PGTN_DIR) override
            folder = GxEnv.OptionalAppData;
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) ret.Add(folder);

            // The next allowed location is ${LocalAppData}
            folder = GxEnv.LocalAppData;
            // Callers search this list in order, so an earlier folder overrides a later one. Only
            // existing folders are added, and the same folder can appear twice when PGTN_DIR
            // points at one of the standard locations.
            if (Directory.Exists(folder)) ret.Add(folder);

            // The next allowed location is ${ApplicationData}
            folder = GxEnv.AppData;
            if (Directory.Exists(folder)) ret.Add(folder);

            // The next allowed location is $(ProgramData)
            folder = GxEnv.CommonAppData;
            if (Directory.Exists(folder)) ret.Add(folder);

            // The last allowed location is ${AppLocation}
            ret.Add(GxEnv.AppLocation);

            return ret;
        }
        /// <summary>
        /// resource code constructed from format string, argument list and resource code
        /// </summary>
        /// <param name="format">format string, i.e. "XtnILC_DlgErrPrg_{0}"</param>
        /// <param name="code">enumResxImgCode, i.e. "InitErrPrg"</param>
        /// <param name="args">order is relevant. 1st argmument is "$nextParamRef[0]"...</param>
        /// <returns>formatted resource image</returns>
        public static string ResxText(string format, enumResxImgCode code, params object[] args)
        {
            // For example, format "XtnILC_DlgErrPrg_{0}" with code InitErrPrg looks up
            // "XtnILC_DlgErrPrg_InitErrPrg", and args then fill that resource's text.
            return ResxText(String.Format(format, code.ToString()), args);
        }

        /// <summary>
        /// resource code constructed from resource code and argument list
        /// </summary>
        /// <param name="code">enumXtnResText, i.e. "XtnILC_DlgErrPrg"</param>
        /// <param name="args">order is relevant. 1st argmument is "$nextParamRef[0]"...</param>
        /// <returns>formatted resource image</returns>
        public static string ResxText(enumResxTextCode code, params object[] args)
        {
            return ResxText(code.ToString(), args);
        }

        /// <summary>
        /// resource code and argment list
        /// </summary>
        /// <param name="name">resource name</param>
        /// <param name="args">order is relevant. 1st argmument is "$nextParamRef[0]"...</param>
        /// <returns>formatted resource text</returns>
        public static string ResxText(string name, params object[] args)
        {
            string format = ResxText(name);

            // Without args the text is returned as is, so braces in it need no escaping. If the
            // name has no resource, format is null: string.Format then throws
            // ArgumentNullException, while the no-args path returns null.
            if ((args != null) && (args.Length > 0)) return string.Format(format, args);

            return format;
        }

        /// <summary>
        /// resource code (src: Properties.Resources)
        /// </summary>
        /// <param name="code">enum represenation of resource code</param>
        /// <returns>resource string from Properties.Resources</returns>
        public static string ResxText(enumResxTextCode code)
        {
            string name = code.ToString();

            // No culture is passed, so the current UI culture is used and
            // Properties.Resources.Culture has no effect here.
            return Properties.Resources.ResourceManager.GetString(name);
        }

        /// <summary>
        /// resource code (src: Properties.Resources)
        /// </summary>
        /// <param name="name">resource name</param>
        /// <returns>resource string from Properties.Resources</returns>
        public static string ResxText(string name)
        {
            return Properties.Resources.ResourceManager.GetString(name);
        }

        public static string ResxText32or64Bit { get { if (Is64BitProcess) { return "64 Bit"; } else { return "32 Bit"; } } }
    }
}
