/*
 * Provides MySQL access for a GxDbConnection whose provider name is MySQL in any casing. TryCreate
 * declines every other provider, and the constructor builds the base connection string from the
 * parent's parameter dictionary. UpdateDbCnnLogin layers the parent's current login over that
 * string, CreateDbCmd opens the connection on demand, and FillTable loads query results into a
 * table with an optional row limit.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Linq;
using System.Data.OleDb;


namespace Drametix.GeODinXtn
{
  #region ProviderClass MySQL
  //+
  //+===========================================
  internal class GxDbProviderMySQL : GxDbProviderADO
  //=============================
  {
    //------------------------------------------
    private GxDbProviderMySQL(GxDbConnection gxCnn)
    //------------------------------------------
      : base(gxCnn, MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      var mySqlBuilder = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder();

      // The indexer requires SERVER, DATABASE, USER_NAME and PASSWORD in DbCnnParams; a missing
      // key throws KeyNotFoundException out of TryCreate.
      mySqlBuilder.Add("Server", gxCnn.DbCnnParams["Server".ToUpper()]);
      mySqlBuilder.Add("Database", gxCnn.DbCnnParams["Database".ToUpper()]);
      mySqlBuilder.Add(ADOCnnUsrKey, gxCnn.DbCnnParams["User_Name".ToUpper()]);
      mySqlBuilder.Add(ADOCnnPwdKey, gxCnn.DbCnnParams["Password".ToUpper()]);

      ADOCnnStr = mySqlBuilder.ConnectionString;
    }
    //-------------------------------------------
    internal static IGxDbProvider TryCreate(GxDbConnection gxCnn)
    //-------------------------------------------
    {
      gxCnn.Log.Debug(string.Format("{0}.{1}()@{2}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString().Split('.').Last(), System.Reflection.MethodBase.GetCurrentMethod().Name, gxCnn.DbName));

      // Compares case-insensitively, so "mysql" or "MYSQL" both select this provider.
      if (!(gxCnn.DbCnnPrv.ToUpper() == "MySQL".ToUpper()))
      {
        return null;
      }
      else
      {
        return new GxDbProviderMySQL(gxCnn);
      }
    }

    #region overrides...

    protected override string ADOCnnUsrKey { get { return "Username"; } }
    protected override string ADOCnnPwdKey { get { return "Password"; } }
    protected override bool IsDbCnnSupported { get { return true; } }

    //-------------------------------
    protected override IDbConnection CreateDbCnn(string connectionString)
    //-------------------------------
    {
      return new MySql.Data.MySqlClient.MySqlConnection(connectionString);
    }

    //-------------------------------
    protected override string UpdateDbCnnLogin()
    //-------------------------------
    {
      var conStrBuilder = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder();
      // Starts from the stored string, so Server and Database are kept and only the login is
      // replaced. A null user or password in the parent leaves the stored value in place.
      conStrBuilder.ConnectionString = ADOCnnStr;

      if (Parent.DbUsr != null) { conStrBuilder[ADOCnnUsrKey] = Parent.DbUsr; }
      if (Parent.DbPwd != null) { conStrBuilder[ADOCnnPwdKey] = Parent.DbPwd; }

      return conStrBuilder.ConnectionString;
    }

    //--------------------
    protected override IDbCommand CreateDbCmd(string cmdText)
    //--------------------
    {
      // Opens only from the Closed state; other states are left as they are. A null or empty text
      // becomes an empty command.
      if (ADOCnn.State == ConnectionState.Closed) ADOCnn.Open();
      //
      return new MySql.Data.MySqlClient.MySqlCommand(string.IsNullOrEmpty(cmdText) ? "" : cmdText, (MySql.Data.MySqlClient.MySqlConnection)ADOCnn);
    }
    #endregion

    //-----------------------------------
    public override DataTable LoadData(string query)
    //-----------------------------------
    {
      // Delegates to the base class's PullData, with the MySQL adapter as the type argument.
      return this.PullData<MySql.Data.MySqlClient.MySqlDataAdapter>(query);
    }
    //-----------------------------------
    //
    //####################################################
    public override void FillTable(string query, int maxRecords, DataTable table)
    //#####################################################
    {
      using (var ada = new MySql.Data.MySqlClient.MySqlDataAdapter())
      {
        var cmd = ada.SelectCommand = ADOCnn.CreateCommand() as MySql.Data.MySqlClient.MySqlCommand;
        try
        {
          GxSQL.LogStart(DbName, query, "FillTable");

          ada.SelectCommand.CommandText = query;
          // A negative limit loads every row. Otherwise Fill starts at record 0 and reads up to
          // maxRecords rows, where 0 again means all. Fill opens a closed connection for the call
          // and closes it afterwards.
          if (maxRecords < 0) { ada.Fill(table); }
          else { ada.Fill(0, maxRecords, new System.Data.DataTable[1] { table }); }

          GxSQL.LogDone("FillTable");
        }
        finally
        {
          if (cmd != null) cmd.Dispose();
        }
      }
    }
  }
  #endregion
}
