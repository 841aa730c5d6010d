/*
 * Holds the one extension object through which this ArcGIS Pro add-in describes itself to the
 * GeODin extension framework. The constructor builds identity strings from the executing
 * assembly's name, version and file write time, checks their lengths, and creates the dialog,
 * state, data provider, ADF and layer factory objects that the IGXtn members hand out.
 * CurrentGXtnTheme maps the Pro application theme onto enumGXtnTheme, and InfoRows and InfoText
 * gather host, assembly and framework details into text lines.
 */
using ArcGIS.Core.Hosting;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Drametix.GeODinXtn.AGP
{
    /// Do not clone this GXtnArcPro !!!
    public class GXtnArcPro : Drametix.GeODinXtn.IGXtn
    {
        private readonly log4net.ILog Log;
        private readonly String AsmUID;
        private readonly String AsmDesc;
        private readonly String AsmName;
        private readonly Drametix.GeODinXtn.FW.PxDialog AsmDialog;
        private readonly Drametix.GeODinXtn.FW.PxState AsmState;
        private readonly GXtnDataProviderArcPro AsmDataProvider;

        /// <summary>
        /// Use GXtnArcPro.Instance.
        /// </summary>
        private GXtnArcPro()
        {
            // The logger is named after the declaring type, so its entries carry this class's full
            // name.
            this.Log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

            AssemblyName AsmIdentity = System.Reflection.Assembly.GetExecutingAssembly().GetName();
            // Only Major.Minor.Build is used and the revision is dropped, so version 2.3.1950.4
            // becomes "2.3.1950".
            String AsmVersion = String.Format("{0}.{1}.{2}",
                                    AsmIdentity.Version.Major,
                                    AsmIdentity.Version.Minor,
                                    AsmIdentity.Version.Build);
            // The assembly file's last write time, formatted as day.month.year, appears in
            // parentheses in the description.
            String AsmEdited = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)
                                    .LastWriteTime.ToString("dd.MM.yyyy");

            this.AsmUID = String.Format("{0} {1}",
                                    AsmIdentity.Name, AsmVersion);
            this.AsmDesc = String.Format("{0} {1} ({2})", // {Name} {Version} ({File Modification Date})
                                    "GeODin ArcPro Extension", AsmVersion, AsmEdited);
            // Name is the same string as Desc, so the two length checks below test one value.
            this.AsmName = this.AsmDesc;
            // These checks run inside the static field initializer, so a failing length surfaces
            // as a TypeInitializationException on first use of the class.
            if ((this.AsmUID.Length < 8) || (this.AsmUID.Length > 38))
                throw new Exception("Public string ASM_UID: String with 8..38 characters is required!");
            if ((this.AsmDesc.Length < 8) || (this.AsmDesc.Length > 64))
                throw new Exception("Public string ASM_Desc: String with 8..64 characters is required!");
            if ((this.AsmName.Length < 8) || (this.AsmName.Length > 128))
                throw new Exception("Public string ASM_Name: String with 8..64 characters is required!");

            this.AsmDialog = new Drametix.GeODinXtn.FW.PxDialog();
            this.AsmState = new Drametix.GeODinXtn.FW.PxState();
            this.AsmDataProvider = new GXtnDataProviderArcPro();

            this.ADF = new Drametix.GeODinXtn.FW.PxADF();
            this.LayerFactory = new Drametix.GeODinXtn.FW.PxLayerFactory();
        }

        /// <summary>
        /// Created eagerly by the static initializer, and because the constructor is private this
        /// is the only instance.
        /// </summary>
        private static volatile GXtnArcPro instance = new GXtnArcPro();

        public static GXtnArcPro Instance { get { return instance; } }

        internal static enumGXtnTheme CurrentGXtnTheme
        {
            get
            {
                ApplicationTheme appTheme = FrameworkApplication.ApplicationTheme;
                enumGXtnTheme gxtnTheme;
                // The enum member name is the theme name with "Pro" in front, so a theme named
                // Dark is parsed as "ProDark". Enum.TryParse here is case-sensitive, and a name
                // with no match falls back to ProLight with an error log.
                if (!Enum.TryParse(String.Format("Pro{0}", appTheme.ToString()), out gxtnTheme))
                {
                    gxtnTheme = enumGXtnTheme.ProLight;
                    Instance.Log.Error(String.Format(@"{1}{0}Unknown ArcGIS.Desktop.Framework.ApplicationTheme.{2} was converted to enumGXtnTheme.{3}", FW.GxEnv.LogMsgNewLine, MethodInfo.GetCurrentMethod().Name, appTheme, gxtnTheme));
                }
                return gxtnTheme;
            }
        }

        internal static List<String> InfoRows()
        {
            List<String> info = new List<String>();

            System.Reflection.AssemblyName info_ArcGIS =
                        System.Reflection.Assembly.GetEntryAssembly().GetName();
            // The entry assembly is the host process, and Replace puts a space before each "Pro",
            // so "ArcGISPro" becomes "ArcGIS Pro".
            info.Add(String.Format("{0} {1}", info_ArcGIS.Name.Replace("Pro", " Pro"), info_ArcGIS.Version.ToString()));
            info.Add(String.Format("    {0}",
                System.Reflection.Assembly.GetEntryAssembly().Location));
            // The blank row separates the host block from the extension block.
            info.Add("");

            info.Add(GXtnArcPro.Instance.AsmUID);    // "Drametix.GeODinXtn.AGP 2.3.1950"
            info.Add(String.Format("    {0}",
                System.Reflection.Assembly.GetExecutingAssembly().Location));

            info.AddRange(GXtn.InfoRows());
            info.AddRange(GXtn.GApp.InfoRows());
            // ToList returns a new list, not the one built here.
            return info.ToList();
        }

        internal static String InfoText(string separator = "\n")
        {
            // Rows are joined with the separator, which defaults to a newline.
            return String.Join(separator, GXtnArcPro.InfoRows());
        }

        /// =========================================
        #region IGXtn Members

        public String AppUID() { return this.AsmUID; }

        public String AppDesc() { return this.AsmDesc; }

        public String AppName() { return this.AsmName; }

        /// <summary>
        /// Dialog, State and DataProvider return the objects created once in the constructor, so
        /// every caller shares them.
        /// </summary>
        public Drametix.GeODinXtn.UI.IGxDialog Dialog() { return this.AsmDialog; }

        public Drametix.GeODinXtn.FW.IGXtnState State() { return this.AsmState; }

        public Drametix.GeODinXtn.IGXtnDataProvider DataProvider() { return this.AsmDataProvider; }

        /// <summary>
        /// ADF and LayerFactory are set only in the constructor.
        /// </summary>
        public Drametix.GeODinXtn.FW.IGxADF ADF { get; private set; }

        public Drametix.GeODinXtn.FW.IGxLayerFactory LayerFactory { get; private set; }

        #endregion IGXtn Members
    }
}
