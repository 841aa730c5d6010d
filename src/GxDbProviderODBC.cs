using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;

using Microsoft.Win32;

using log4net;

using Drametix.GeODinXtn.FW;
namespace Drametix.GeODinXtn
{
    internal class GxDbProviderODBC : GxDbProviderADO
    {
        /// <summary>
        /// The log4net logging type GxDbProviderODBC.
        /// </summary>
        private static ILog scLog = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ODBC Data Source Names manage as a shared resource.
        /// </summary>
        private static List<string> scOdbcDsn = EnumDsn();

        /// <summary>
        /// Internal class constructor.
        /// </summary>
        /// <param name="gxCnn">a class container reference of managing GeODin class library database connections.</param>
        private GxDbProviderODBC(GxDbConnection gxCnn) : base(gxCnn, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString())
        {
        }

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

            // The leading "1 != 0 &&" term is always true and has no effect. An ODBC provider is
            // only made when the provider name starts with MSDASQL and DbSrc names a known data
            // source.
            if (1 != 0
                && gxCnn.DbCnnPrv.ToUpper().StartsWith("MSDASQL")
                && TryOdbcDsn(gxCnn.DbSrc))
            {
                return new GxDbProviderODBC(gxCnn);
            }
            return null;
        }

        /// <summary>
        /// Returning false means the base class does no provider check of its own for ODBC.
        /// </summary>
        protected override bool IsDbCnnSupported
        {
            get { return false; }
        }

        protected override IDbConnection CreateDbCnn(string connectionString)
        {
            return new OdbcConnection(connectionString);
        }

        /// <summary>
        /// ODBC uses the key names from the parent connection, because this class does not override
        /// ADOCnnUsrKey or ADOCnnPwdKey.
        /// </summary>
        protected override string UpdateDbCnnLogin()
        {
            var builder = new OdbcConnectionStringBuilder();
            builder.ConnectionString = ADOCnnStr;

            // when required use project defined credentials
            if (Parent.DbUsr != null)
            {
                builder[ADOCnnUsrKey] = Parent.DbUsr;
            }

            // when required use project defined credentials
            if (Parent.DbPwd != null)
            {
                builder[ADOCnnPwdKey] = Parent.DbPwd;
            }
            return builder.ConnectionString;
        }

        protected override IDbCommand CreateDbCmd(string cmdText)
        {
            if (this.ADOCnn.State == ConnectionState.Closed) { this.ADOCnn.Open(); }
            if (string.IsNullOrEmpty(cmdText)) { cmdText = ""; }
            return new OdbcCommand(cmdText, this.ADOCnn as OdbcConnection);
        }

        #region API

        public override DataTable LoadData(string query)
        {
            return PullData<OdbcDataAdapter>(query);
        }

        public override void FillTable(string query, int maxRecords, DataTable table)
        {
            using (var da = new OdbcDataAdapter())
            {
                var cmd = da.SelectCommand = this.ADOCnn.CreateCommand() as OdbcCommand;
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

        /// <summary>
        /// Internal helper method to enumerate  ODBC Data Source Names
        /// </summary>
        /// <returns>The enumerated list of ODBC Data Source Names as List&lt;string&gt;.</returns>
        private static List<string> EnumDsn()
        {
            // Per-user names are listed first, then machine-wide ones. A name defined in both
            // places appears twice, which FindIndex in TryOdbcDsn does not mind.
            List<string> enumDsn = new List<string>();

            //HKEY_CURRENT_USER
            enumDsn.AddRange(EnumDsn(Registry.CurrentUser));

            //HKEY_LOCAL_MACHINE
            enumDsn.AddRange(EnumDsn(Registry.LocalMachine));

            #region Log ODBC Data Source Names
            // The log label carries the 32- or 64-bit text, because each process bitness sees its
            // own registry view of data sources.
            string xMsg = GxEnv.ResxText("GxDbPrv_Lab_ODBC_DSN", GxEnv.ResxText32or64Bit);
            xMsg += GxEnv.LogMsgNewLine;
            xMsg += string.Join(GxEnv.LogMsgNewLine, enumDsn.ToArray());
            scLog.Info(xMsg);
            #endregion Log ODBC Data Source Names

            return enumDsn;
        }

        /// <summary>
        /// Internal helper method to enumerate  ODBC Data Source Names
        /// </summary>
        /// <param name="rootKey">Windows Registry Root Key</param>
        /// <returns>The enumerated list of ODBC Data Source Names as List&lt;string&gt;.</returns>
        private static IEnumerable<string> EnumDsn(RegistryKey rootKey)
        {
            // A missing key gives null, and then nothing is returned for that root, so an empty
            // list is possible.
            using (RegistryKey regKey = rootKey.OpenSubKey(@"Software\ODBC\ODBC.INI\ODBC Data Sources"))
            if (regKey != null)
            {
                foreach (string dsnName in regKey.GetValueNames())
                {
                    string desc = regKey.GetValue(dsnName, "").ToString();
                    yield return dsnName;
                }
            }
            yield break;
        }

        /// <summary>
        /// This API tries to resolve if the required ODBC DSN channel is available.
        /// </summary>
        /// <param name="name">Name of the ODBC DSN channel.</param>
        /// <returns>TRUE if the ODBC DSN channel is available, otherwise FALSE</returns>
        private static bool TryOdbcDsn(string name)
        {
            // The match is exact and case sensitive, so "MyDsn" does not match "mydsn"; a null
            // name never matches a listed name.
            return scOdbcDsn.FindIndex(s => s == name) == -1 ? false : true;
        }
    }
}
