using System;
using System.Data;
using System.Reflection;

using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn
{

    /// <summary>
    /// Data Base Connectivity class to use ADO.NET on a specified Data Base Connection
    /// </summary>
    internal abstract class GxDbProviderADO : GxDbProvider
    {

        #region Properties
        /// <summary>
        /// This guard property informs optionally the sub-class, it might take actions for connection checks.
        /// </summary>
        protected abstract bool IsDbCnnSupported { get; }
        #endregion Properties

        #region Abstract Methods
        /// <summary>
        /// This virtual method creates a sub-class, specialized ADO.NET database connection with the needed connection string.
        /// </summary>
        /// <param name="connectionString">The needed ADO.NET database connection string</param>
        /// <returns>ADO.NET specialized database connection as IDbConnection</returns>
        protected abstract IDbConnection CreateDbCnn(string connectionString);

        /// <summary>
        /// Abstract method for sub-class specific ADO.NET modifications regarding to database login credentails.
        /// </summary>
        /// <returns>The needed ADO.NET database connection string</returns>
        protected abstract string UpdateDbCnnLogin();

        /// <summary>
        /// This virtual method creates a sub-class, specialized ADO.NET database command with the
        /// needed command string.
        /// </summary>
        /// <param name="cmdText">Database command text as string</param>
        /// <returns>ADO.NET specialized database command as IDbCommand</returns>
        protected abstract IDbCommand CreateDbCmd(string cmdText);
        #endregion Abstract Methods

        #region Class Constructor
        /// <summary>
        /// This protected class constructor indicates a sub-class invokation.
        /// </summary>
        /// <param name="parent">The parent instance reference</param>
        /// <param name="loggerName">Visibility of the sub-class instance by it's type instance class names used for logging</param>
        protected GxDbProviderADO(GxDbConnection parent, string loggerName = null) : base(parent, loggerName)
        {
            // Subclasses may replace this string in their own constructors, which run after this
            // one.
            ADOCnnStr = parent.DbCnnStr;
        }
        #endregion Class Constructor

        #region Properties
        /// <summary>
        /// Internal backing storage points to the sub-class speciailized ADO.NET database connection of type IDbConnection
        /// </summary>
        protected IDbConnection ADOCnn { get; set; }

        /// <summary>
        /// Internal database connection string specify the credentials to open a database connection of a sub-class database.
        /// </summary>
        protected string ADOCnnStr { get; set; }

        /// <summary>
        /// Internal virtual property to define a symbolic reference (literal) user name property. O
        /// OleDbConnectionStringBuilder expose it as "User ID", whereas SqlConnectionStringBuilder and
        /// most other vendors as "User Id". Hence .NET Framework allow for explicit property names implement
        /// the <see cref="ADOCnnUsrKey"/> as https://msdn.microsoft.com/en-us/library/a2514hz3.aspx.
        /// </summary>
        protected virtual string ADOCnnUsrKey
        {
            get { return Parent.DbCnnUsrKey; }
        }

        /// <summary>
        /// internal virtual property to define a symbolic reference (literal) password property. As default the standard
        /// database connection string definition is assumed.
        /// </summary>
        protected virtual string ADOCnnPwdKey
        {
            get { return Parent.DbCnnPwdKey; }
        }

        /// <summary>
        /// This public property indicates about the status of the database connection. For this, the sub-class
        /// represented ADO.NET database connection query should report at minimum on state <see cref="ConnectionState.Open"/> or higher.
        /// </summary>
        public override bool IsOpened
        {
            get
            {
                // Closed is 0 and Broken is 16 in ConnectionState, so Open, Connecting, Executing
                // and Fetching all count as opened.
                return ADOCnn != null
                    && ADOCnn.State > ConnectionState.Closed
                    && ADOCnn.State < ConnectionState.Broken;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// This public method serves as a wrapper around overloaded sub-class specialized ADO.NET database connection open methods.
        /// </summary>
        public override void Open()
        {
            #region Logging
            this.Log.Debug(string.Format("{0}()@{1}"
                , MethodBase.GetCurrentMethod().Name
                , this.DbName));
            #endregion Logging

            var excMsg = string.Empty;

            //!HACK: Having Odbc connection the connection opened after UpdateDbCnnLogin() caused
            //! «OdbcException: The result did not provide an update count.»
            if (ADOCnn != null && ADOCnn.State == ConnectionState.Closed)
            {
                this.ADOCnn.Open();
            }

            if (!this.IsOpened)
            {
                // The failed connection is disposed first, so an error later never leaves a
                // half-built ADOCnn behind.
                this.Remove();
                string modifiedACSstring;
                try
                {
                    modifiedACSstring = this.UpdateDbCnnLogin();
                }
                catch (Exception exc)
                {
                    #region Logging
                    this.Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, exc.GetType(), exc.Message));
                    #endregion Logging
                    // The message always says "OLE", whichever subclass failed.
                    excMsg = GxEnv.ResxText("GxDbCnn_Exc_StringInvalid", "\n", this.DbName, "OLE");
                    throw new GxDbCnnException(enumExcLevel.Fatal, excMsg, null);
                }

                try
                {
                    this.ADOCnn = this.CreateDbCnn(modifiedACSstring);
                    this.ADOCnn.Open();
                }
                catch (Exception exception)
                {
                    #region Logging
                    this.Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, exception.GetType(), exception.Message));
                    #endregion Logging
                    // A connection that cannot be opened is disposed and set to null again before
                    // the exception is thrown.
                    this.Remove();
                    excMsg = GxEnv.ResxText("GxDbCnn_Exc_OpenFailed", "\n", this.DbName);
                    throw new GxDbCnnOpenFailed(enumExcLevel.Fatal, excMsg, exception);
                }
            }
        }

        /// <summary>
        /// This public method serves as a wrapper around sub-class specialized ADO.NET database connection close method.
        /// </summary>
        public override void Close()
        {
            #region Logging
            this.Log.Debug(string.Format("{0}()@{1}"
                , MethodBase.GetCurrentMethod().Name
                , this.DbName));
            #endregion Logging

            if (this.IsOpened)
                this.ADOCnn.Close();
        }

        /// <summary>
        /// Remove a sub-class specialized ADO.NET database connection and dereferences.
        /// </summary>
        public override void Remove()
        {
            #region Logging
            this.Log.Debug(string.Format("{0}()@{1}"
                , MethodBase.GetCurrentMethod().Name
                , this.DbName));
            #endregion Logging
            if (this.ADOCnn != null)
            {
                this.ADOCnn.Dispose();
                this.ADOCnn = null;
            }
        }

        /// <summary>
        /// The method allow for a ADO.NET specification when a specific table is not available
        /// within a database the sub-class ADO.NET connection refers to.
        /// </summary>
        /// <param name="shortTblName">The required non-qualified table name</param>
        /// <returns>TRUE when the table exists, otherwise FALSE</returns>
        public override bool ExistsTbl(string shortTblName)
        {
            #region Loggging
            this.Log.Debug(string.Format("{0} «{1}»"
                , MethodBase.GetCurrentMethod().Name
                , shortTblName));
            #endregion Loggging

            var tblExists = false;

            // The table only counts as existing if running the generated query works; any
            // exception means it does not exist.
            using (var cmd = this.CreateDbCmd(DbCmdText.APP_ExistsTable(shortTblName)))
            {
                try
                {
                    GxSQL.LogStart(this.DbName, cmd.CommandText, "ExistsTbl");
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // Getting a reader is enough; no rows are read, so an empty table still
                        // counts as existing.
                        tblExists = true;
                    }
                }
                catch (System.Exception exc)
                {
                    #region Logging
                    this.Log.Debug(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, exc.GetType(), exc.Message));
                    #endregion Logging
                }
                finally
                {
                    GxSQL.LogDone("ExistsTbl");
                }
            }

            return tblExists;
        }
        #endregion Methods

        /// <summary>
        /// Internal generic helper method of GxDBProviderADO to wrap similar implementations of
        /// ADO.NET database provider specific methods,
        /// </summary>
        /// <typeparam name="T">ADO.NET database provider specific IDbDataAdapter</typeparam>
        /// <param name="query">Query Name</param>
        /// <returns>DataTable holding the query results</returns>
        protected DataTable PullData<T>(string query) where T : IDbDataAdapter, IDisposable, new()
        {
            using (var adp = new T())
            {
                // ADOCnn must not be null here, so Open has to succeed before this is called.
                var cmd = adp.SelectCommand = ADOCnn.CreateCommand();
                try
                {
                    GxSQL.LogStart(this.DbName, query, "PullData");
                    adp.SelectCommand.CommandText = query;
                    var ds = new System.Data.DataSet();
                    adp.Fill(ds);
                    GxSQL.LogDone("PullData");
                    // Only the first result table is returned; if the query gives no result set,
                    // Tables[0] throws.
                    return ds.Tables[0];
                }
                finally
                {
                    if (cmd != null) { cmd.Dispose(); }
                }
            }
        }
    }
}
