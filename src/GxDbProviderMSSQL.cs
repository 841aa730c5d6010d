/*
 * Builds a SQL Server provider for connections whose provider name is "MSSQL" or starts with the
 * SQLOLEDB segment. TryCreate checks the provider name and returns null for other providers.
 * Otherwise the constructor builds an ADO connection string from the server and database
 * parameters plus the parent's user and password. The overrides give the base class SqlConnection,
 * SqlCommand and SqlDataAdapter objects for loading and filling data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;

using log4net;

namespace Drametix.GeODinXtn
{
  internal class GxDbProviderMSSQL : GxDbProviderADO
  {
    private GxDbProviderMSSQL(GxDbConnection gxCnn)
      : base(gxCnn, MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      var dbConBuilder = new SqlConnectionStringBuilder();
      bool isMSSQL = gxCnn.DbCnnPrv.ToUpper() == "MSSQL";
      bool isOLEDB = gxCnn.DbCnnPrv.Split('.')[0].ToUpper() == "SQLOLEDB";

      // The connection parameters are looked up by upper-case keys, so "SERVER" and "DATABASE"
      // must be present in DbCnnParams.
      dbConBuilder.Add("server", gxCnn.DbCnnParams["Server".ToUpper()]);
      dbConBuilder.Add("Database", gxCnn.DbCnnParams["Database".ToUpper()]);
      UpdateDbCnnUsrPwd(dbConBuilder);

      if (gxCnn.DbCnnParams.ContainsKey("PERSISTSECURITYINFO")) { dbConBuilder.Add("Persist Security Info", gxCnn.DbCnnParams["PERSISTSECURITYINFO"]); }

      ADOCnnStr = dbConBuilder.ConnectionString;
    }

    internal static IGxDbProvider TryCreate(GxDbConnection gxCnn)
    {
      gxCnn.Log.Debug(string.Format("{0}.{1}()@{2}",
        MethodBase.GetCurrentMethod().DeclaringType.ToString().Split('.').Last(),
        MethodBase.GetCurrentMethod().Name,
        gxCnn.DbName));

      bool isMSSQL = gxCnn.DbCnnPrv.ToUpper() == "MSSQL";
      bool isOLEDB = gxCnn.DbCnnPrv.Split('.')[0].ToUpper() == "SQLOLEDB";

      // The check ignores case, so "mssql" is accepted; for a name such as "SQLOLEDB.1" only the
      // part before the first dot is compared.
      return !(isMSSQL|| isOLEDB)
        ? null
        : new GxDbProviderMSSQL(gxCnn);
    }

    #region Provider specific
    protected override string ADOCnnUsrKey { get { return "User ID"; } }
    protected override string ADOCnnPwdKey { get { return "Password"; } }
    protected override bool IsDbCnnSupported { get { return true; } }
    protected override IDbConnection CreateDbCnn(string connectionString) { return new SqlConnection(connectionString); }

    /// <summary>
    /// Parses the stored connection string again and overwrites only the login keys, so server,
    /// database and other settings are kept.
    /// </summary>
    protected override string UpdateDbCnnLogin()
    {
      SqlConnectionStringBuilder conBuilder = new SqlConnectionStringBuilder();
      conBuilder.ConnectionString = ADOCnnStr;
      UpdateDbCnnUsrPwd(conBuilder);
      return conBuilder.ConnectionString;
    }
    
    /// <summary>
    /// A null user or password leaves the key already in the builder unchanged instead of clearing
    /// it.
    /// </summary>
    private void UpdateDbCnnUsrPwd(SqlConnectionStringBuilder cnnStrBuilder)
    {
      if (Parent.DbUsr != null)
      {
        cnnStrBuilder[ADOCnnUsrKey] = Parent.DbUsr;
      }
      if (Parent.DbPwd != null)
      {
        cnnStrBuilder[ADOCnnPwdKey] = Parent.DbPwd;
      }
    }
    #endregion

    /// <summary>
    /// Opens a closed connection before the command is made, and turns null command text into an
    /// empty string.
    /// </summary>
    protected override IDbCommand CreateDbCmd(string cmdText)
    {
      if (ADOCnn.State == ConnectionState.Closed)
      {
        ADOCnn.Open();
      }

      if (string.IsNullOrEmpty(cmdText)) { cmdText = ""; }

      return new SqlCommand(cmdText, ADOCnn as SqlConnection);
    }

    #region Loading data...
    public override DataTable LoadData(string query)
    {
      return PullData<SqlDataAdapter>(query);
    }
    #endregion


    #region GoDataBase Fill....
    /// <summary>
    /// A negative maxRecords fills every row. Otherwise the adapter fills from record 0 with that
    /// limit, where ADO.NET treats a limit of 0 as no limit. The adapter opens and closes a closed
    /// connection itself, and both adapter and command are disposed on exit.
    /// </summary>
    public override void FillTable(string query, int maxRecords, DataTable table)
    {
      using (var adapter = new SqlDataAdapter())
      using (var cmd = adapter.SelectCommand = ADOCnn.CreateCommand() as SqlCommand)
      {
        GxSQL.LogStart(DbName, query);
        adapter.SelectCommand.CommandText = query;

        if (maxRecords < 0) { adapter.Fill(table); }
        else { adapter.Fill(0, maxRecords, new DataTable[] { table }); }

        GxSQL.LogDone();
      }
    }
    #endregion GoDataBase Fill....
  }
}
