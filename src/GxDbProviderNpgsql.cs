/*
 * Supplies the PostgreSQL form of the ADO.NET provider, built on Npgsql. TryCreate builds it only
 * for the "PG" provider tag, and the constructor turns the parent's parameter map into an Npgsql
 * connection string with pooling off. When the base Open runs, UpdateDbCnnLogin applies any
 * project credentials to that string before CreateDbCnn makes the NpgsqlConnection. Commands,
 * LoadData and FillTable then use that stored connection, so Open must have run first.
 */
using System;
using System.Data;
using System.Linq;

using Npgsql;

namespace Drametix.GeODinXtn
{
    /// <summary>
    /// PostgreSQL Database Provider class definition
    /// </summary>
    internal class GxDbProviderNpgsql : GxDbProviderADO
    {

        #region Class Constructor
        /// <summary>
        /// Internal class constructor.
        /// </summary>
        /// <param name="gxCnn">a class container reference of managing GeODin class library database connections.</param>
        private GxDbProviderNpgsql(GxDbConnection gxCnn) : base(gxCnn, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString())
        {
            NpgsqlConnectionStringBuilder npgCsb = new NpgsqlConnectionStringBuilder();

            // Parameter keys are upper-cased before lookup, so "User_Name" reads the "USER_NAME"
            // entry.
            npgCsb.Add("Host", gxCnn.DbCnnParams["Server".ToUpper()]);
            npgCsb.Add("Database", gxCnn.DbCnnParams["Database".ToUpper()]);
            // These keys come from this class's overrides, "Username" and "Password", the same
            // keys UpdateDbCnnLogin later rewrites.
            npgCsb.Add(this.ADOCnnUsrKey, gxCnn.DbCnnParams["User_Name".ToUpper()]);
            npgCsb.Add(this.ADOCnnPwdKey, gxCnn.DbCnnParams["Password".ToUpper()]);
            npgCsb.Add("Pooling", "false");

            // Replaces the string the base constructor copied from the parent, so UpdateDbCnnLogin
            // starts from this built string.
            this.ADOCnnStr = npgCsb.ConnectionString;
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

            // The tag is compared upper-cased, so "pg" and "PG" both give a provider and any other
            // tag gives null.
            if (0 != 0
                || gxCnn.DbCnnPrv.ToUpper() == "PG"
                )
            {
                return new GxDbProviderNpgsql(gxCnn);
            }
            return null;
        }

        protected override string ADOCnnUsrKey
        {
            get { return "Username"; }
        }

        protected override string ADOCnnPwdKey
        {
            get { return "Password"; }
        }

        protected override bool IsDbCnnSupported
        {
            get { return true; }
        }

        protected override IDbConnection CreateDbCnn(string connectionString)
        {
            return new NpgsqlConnection(connectionString);
        }

        protected override string UpdateDbCnnLogin()
        {
            NpgsqlConnectionStringBuilder npgCsb = new NpgsqlConnectionStringBuilder();
            npgCsb.ConnectionString = ADOCnnStr;

            // when required use project defined credentials
            if (Parent.DbUsr != null)
            {
                // Only a null value leaves the built-in user in place; an empty string still
                // overwrites it.
                npgCsb[ADOCnnUsrKey] = Parent.DbUsr;
            }

            // when required use project defined credentials
            if (Parent.DbPwd != null)
            {
                npgCsb[ADOCnnPwdKey] = Parent.DbPwd;
            }

            return npgCsb.ConnectionString;
        }

        protected override IDbCommand CreateDbCmd(string cmdText)
        {
            // Reopens a closed connection, but ADOCnn must already exist, which the base Open sets
            // up.
            if (this.ADOCnn.State == ConnectionState.Closed) { this.ADOCnn.Open(); }
            // A null text becomes an empty string, so the command is always created with non-null
            // text.
            if (string.IsNullOrEmpty(cmdText)) { cmdText = ""; }
            return new NpgsqlCommand(cmdText, this.ADOCnn as NpgsqlConnection);
        }

        #region API

        public override DataTable LoadData(string query)
        {
            return PullData<NpgsqlDataAdapter>(query);
        }

        public override void FillTable(string query, int maxRecords, DataTable table)
        {
            using (var da = new NpgsqlDataAdapter())
            {
                var cmd = da.SelectCommand = this.ADOCnn.CreateCommand() as NpgsqlCommand;
                try
                {
                    GxSQL.LogStart(this.DbName, query, "FillTable");
                    da.SelectCommand.CommandText = query;
                    // A negative maxRecords loads every row; otherwise rows are taken from record
                    // 0, so 50 loads at most the first 50.
                    if (maxRecords < 0)
                        da.Fill(table);
                    else
                        da.Fill(0, maxRecords, table);
                    // Skipped when Fill throws; the finally block only disposes the command.
                    GxSQL.LogDone("FillTable");
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); }
                }
            }
        }
        #endregion API

    }
}
