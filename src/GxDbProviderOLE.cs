using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;

using Microsoft.Win32;

using log4net;

using Drametix.GeODinXtn;
using Drametix.GeODinXtn.FW;
using Drametix.GeODinXtn.Properties;

namespace Drametix.GeODinXtn
{
    /// <summary>
    /// OLE Database Provider class definition
    /// </summary>
    internal class GxDbProviderOLE : GxDbProviderADO
    {
        /// <summary>
        /// The log4net logging type GxDbProviderOLE.
        /// </summary>
        private static ILog scLog = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// OleDbProviders marged ReadFrom Windows Registry or when required ported
        /// from the OleDbEnumerator.
        /// </summary>
        private static System.Data.DataTable scOleDbProviders = GetOleDbProviders();

        #region Class Constructor
        /// <summary>
        /// Internal class constructor.
        /// </summary>
        /// <param name="gxCnn">a class container reference of managing GeODin class library database connections.</param>
        private GxDbProviderOLE(GxDbConnection gxCnn) : base(gxCnn, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString())
        {

        }
        #endregion Class Constructor

        /// <summary>
        /// Factory method.
        /// </summary>
        /// <param name="gxCnn">a class container reference of managing GeODin class library database connections.</param>
        internal static IGxDbProvider TryCreate(GxDbConnection gxCnn)
        {
            #region Logging
            gxCnn.Log.Debug(string.Format("{0}.{1}()@{2}",
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString().Split('.').Last(),
                System.Reflection.MethodBase.GetCurrentMethod().Name,
                gxCnn.DbName));
            #endregion Logging

            // OLE DB takes every provider that is not MSDASQL, so it must not overlap with the
            // ODBC factory, and the provider must be installed.
            if (1 != 0
                && !gxCnn.DbCnnPrv.ToUpper().StartsWith("MSDASQL")
                && TryOleDbProvider(gxCnn.DbCnnPrv))
            {
                return new GxDbProviderOLE(gxCnn);
            }
            return null;
        }

        /// <summary>
        /// Checks the provider again each time, using the cached table.
        /// </summary>
        protected override bool IsDbCnnSupported
        {
            get { return GxDbProviderOLE.TryOleDbProvider(this.Parent.DbCnnPrv); }
        }

        protected override IDbConnection CreateDbCnn(string connectionString)
        {
            return new OleDbConnection(connectionString);
        }

        protected override string UpdateDbCnnLogin()
        {
            OleDbConnectionStringBuilder oleCsb = new OleDbConnectionStringBuilder();
            oleCsb.ConnectionString = ADOCnnStr;

            // when required use project defined credentials
            if (Parent.DbUsr != null)
            {
                oleCsb[ADOCnnUsrKey] = Parent.DbUsr;
            }

            // when required use project defined credentials
            if (Parent.DbPwd != null)
            {
                oleCsb[ADOCnnPwdKey] = Parent.DbPwd;
            }

            return oleCsb.ConnectionString;
        }

        protected override IDbCommand CreateDbCmd(string cmdText)
        {
            if (this.ADOCnn.State == ConnectionState.Closed) { this.ADOCnn.Open(); }
            if (string.IsNullOrEmpty(cmdText)) { cmdText = ""; }
            return new OleDbCommand(cmdText, this.ADOCnn as OleDbConnection);
        }


        #region API

        public override DataTable LoadData(string query)
        {
            return PullData<OleDbDataAdapter>(query);
        }

        public override void FillTable(string query, int maxRecords, DataTable table)
        {
            using (var da = new OleDbDataAdapter())
            {
                var cmd = da.SelectCommand = this.ADOCnn.CreateCommand() as OleDbCommand;
                try
                {
                    GxSQL.LogStart(this.DbName, query, "FillTable");
                    da.SelectCommand.CommandText = query;
                    if (maxRecords < 0)
                        da.Fill(table);
                    else
                        da.Fill(0, maxRecords, table);
                    GxSQL.LogDone("FillTable");
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); }
                }
            }
        }
        #endregion API


        #region Static
        /// <summary>
        /// Internal helper method to enumerate all available OLE database providers.
        /// </summary>
        /// <returns>Class instance reference as DataTable</returns>
        private static DataTable GetOleDbProviders()
        {
            var xMsg = GxEnv.ResxText("GxDbPrv_Lab_OLE_Provider", GxEnv.ResxText32or64Bit);

            var oleDatTab = new OleDbEnumerator().GetElements();
            // Switched on just before the check, so the warning is always logged. It points out
            // that Select filters on ProgId are case sensitive.
            oleDatTab.CaseSensitive = true;
            if (oleDatTab.CaseSensitive)
            {
                scLog.Warn(string.Format("{1}{0} {2}", GxEnv.LogMsgNewLine, xMsg
                    , global::Drametix.GeODinXtn.Properties.Resources.GxDBConnection_Exc_OleDbProviders_CaseSensitive));
            }

            // Both columns are filled from the registry below, because the enumerator does not
            // return ProgIDs.
            oleDatTab.Columns.Add("ProgId");
            oleDatTab.Columns.Add("VersionIndependentProgID");

            var oleSorted = new DataView(oleDatTab);
            // SOURCES_TYPE=1 keeps only data source providers, so enumerator rows of other types
            // keep empty ProgIDs and never match.
            oleSorted.RowFilter = "SOURCES_TYPE=1";
            oleSorted.Sort = "SOURCES_DESCRIPTION";

            object regValue;
            DataRowView oleRow;
            for (var i = 0; i <= (oleSorted.Count - 1); i++)
            {
                oleRow = oleSorted[i];
                // SOURCES_PARSENAME holds the provider CLSID, which is the subkey name under
                // HKEY_CLASSES_ROOT\CLSID.
                string xRegKeyPath = @"HKEY_CLASSES_ROOT\CLSID\" + oleRow["SOURCES_PARSENAME"].ToString();

                regValue = Microsoft.Win32.Registry.GetValue(xRegKeyPath + @"\ProgID", "", "");
                oleRow["ProgId"] = (regValue == null ? "" : regValue.ToString());

                // When there is no version-independent ProgID, the versioned one is used, so a
                // lookup by either name finds the row.
                regValue = Microsoft.Win32.Registry.GetValue(xRegKeyPath + @"\VersionIndependentProgID", "", oleRow["ProgId"]);
                oleRow["VersionIndependentProgID"] = (regValue == null ? oleRow["ProgId"] : regValue.ToString());

                #region Formatted output
                // Each row is added to the message: description padded to 60, ProgId to 30, then
                // the version-independent id.
                xMsg = string.Format("{1}{0}    {2,-60}- {3,-30}| {4}"
                , GxEnv.LogMsgNewLine, xMsg
                , oleRow["SOURCES_DESCRIPTION"]
                , oleRow["ProgId"]
                , oleRow["VersionIndependentProgID"]
                    );
                #endregion Formatted output
            }
            #region trace
            scLog.Debug(xMsg);
            #endregion trace

            return oleDatTab;
        }

        /// <summary>
        /// This is a helper function to report on all available Microsoft Jet OLE Database Provider disregarding
        /// the installed version. The result list will not report about additional registered OLE Database
        /// Providers by third party vendors. Those can be requested directile from the content of the
        /// <see href="OleDbProviders"/>
        /// </summary>
        /// <returns>
        /// Available Microsoft Jet OLE Database Provider as List of string
        /// -or- an empty or null data set.
        /// </returns>
        public static List<string> GetMSJetOleDbProviders()
        {
            // Jet names are listed newest first by descending text, then ACE names are added;
            // Union also drops duplicates.
            return scOleDbProviders.AsEnumerable()
                .Select(row => row.Field<string>("ProgId"))
                .Where(prv => !string.IsNullOrEmpty(prv) && prv.StartsWith("Microsoft.Jet.OLEDB."))
                .OrderByDescending(prv => prv)
                .Union(GetMSAceOleDbProviders()).ToList<string>();
        }

        /// <summary>
        /// This is a helper function to report on all available Microsoft ACE OLE Database Provider.
        /// The result list will not report about additional registered OLE Database Providers by third
        /// party vendors. Those can be requested directile from the content of the
        /// <see href="OleDbProviders"/>
        /// </summary>
        /// <returns>
        /// Available Microsoft ACE OLE Database Provider as List of string
        /// -or- an empty or null data set.
        /// </returns>
        public static List<string> GetMSAceOleDbProviders()
        {
            return scOleDbProviders.AsEnumerable()
                .Select(row => row.Field<string>("ProgId"))
                .Where(prv => !string.IsNullOrEmpty(prv) && prv.StartsWith("Microsoft.ACE.OLEDB."))
                .OrderByDescending(prv => prv)
                .ToList<string>();
        }

        /// <summary>
        /// This is a helper function to resolve an alternative available OLE Database Provider from the specified,
        /// but by older implementations referenced not any more available OLE Database Provider.
        /// </summary>
        /// <param name="dbProvider">The required OLE Database Provider</param>
        /// <returns>
        /// An alternative OLE Database Provider -or-
        ///  zero reference when this OLE Database Provider is not implemented/resolvable.
        /// </returns>
        public static string AltOleDbProvider(string dbProvider)
        {
            // Null is returned when the provider is empty, installed, or neither Jet nor ACE, or
            // when no replacement is installed.
            string altProvider = null;
            var excMsgRows = new List<string>();

            if (!string.IsNullOrEmpty(dbProvider))
            {
                if (dbProvider.ToUpper().StartsWith("Microsoft.Jet.OLEDB.".ToUpper())
                    && !GxDbProviderOLE.TryOleDbProvider(dbProvider, ref excMsgRows))
                {
                    // FirstOrDefault picks the highest sorted Jet name, or an ACE name when no Jet
                    // name is installed.
                    altProvider = GxDbProviderOLE.GetMSJetOleDbProviders().FirstOrDefault();
                }
                else
                {
                    if (dbProvider.ToUpper().StartsWith("Microsoft.ACE.OLEDB.".ToUpper())
                        && !GxDbProviderOLE.TryOleDbProvider(dbProvider, ref excMsgRows))
                    {
                        altProvider = GxDbProviderOLE.GetMSAceOleDbProviders().FirstOrDefault();
                    }
                }
            }
            return altProvider;
        }

        /// <summary>
        /// This is a helper function to check availability of the required OLE DB Database Provider.
        /// </summary>
        /// <param name="ProgID">Reference tpo OLE DB Database Provider</param>
        /// <param name="ExcMsgRows">Formatted verbose error description users might report about</param>
        /// <returns>TRUE in availability condition, or FALSE when not</returns>
        public static bool TryOleDbProvider(string ProgID, ref List<string> ExcMsgRows)
        {
            var found = false;

            // Blank or whitespace ids fail with a message instead of running a RowFilter with an
            // empty value.
            if (string.IsNullOrWhiteSpace(ProgID))
            {
                found = false;
                ExcMsgRows.Add("OleDbProvider is not defined!");
            }
            else
            {
                // Single quotes are doubled, so an id containing a quote cannot break the
                // DataTable filter expression.
                string sExp = string.Format("(ProgId = '{0}') or (VersionIndependentProgID='{0}')", ProgID.Replace("'", "''"));
                found = GxDbProviderOLE.scOleDbProviders.Select(sExp).Count() > 0;
                if (!found)
                {
                    ExcMsgRows.Add(string.Format("{0} OleDbProvider «{1}» is not installed!", GxEnv.ResxText32or64Bit, ProgID));
                }
            }

            return found;
        }

        /// <summary>
        /// This is a helper function to check availability of the required OLE DB Database Provider.
        /// </summary>
        /// <param name="aProgID">Reference tpo OLE DB Database Provider</param>
        /// <remarks>Legacy interface</remarks>
        /// <returns>TRUE in availability condition, or FALSE when not</returns>
        public static bool TryOleDbProvider(string aProgID)
        {
            var xMsgRows = new List<string>();
            return TryOleDbProvider(aProgID, ref xMsgRows);
        }

        /// <summary>
        /// This is a helper function to check availability of the required OLE DB Database Provider.
        /// </summary>
        /// <param name="dbCnn">Reference to OLE DB Database Connection</param>
        /// <returns>TRUE in availability condition, or FALSE when not</returns>
        public static bool TryDbConnection(string dbCnn)
        {
            var active = false;

            var dbCsb = new System.Data.Common.DbConnectionStringBuilder();
            try
            {
                dbCsb.ConnectionString = dbCnn;
                // A missing Provider key or a string that cannot be parsed throws, and is logged
                // as unavailable, not passed on.
                active = GxDbProviderOLE.TryOleDbProvider(dbCsb["Provider"].ToString());
            }
            catch (Exception exc)
            {
                scLog.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, exc.GetType(), exc.Message));
                active = false;
            }

            return active;

        }
        #endregion Static
    }
}
