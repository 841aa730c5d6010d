using Drametix.GeODinXtn.AGP.UI;

using log4net;

namespace Drametix.GeODinXtn.UI
{
  /// <summary>
  /// View model of the query builder: the SQL of one query, written back by Update.
  /// </summary>
  public class GoQryBuilderVM
  {
    public static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private readonly GoQuery Query;

    public GoQryBuilderVM(GoNodeQry goQryVM)
    {
      Query = goQryVM.Query;
      SQL = Query.SQL;
    }

    public string SQL { get; set; }

    /// <summary>
    /// Writes the edited SQL into the query and saves it in the package.
    /// </summary>
    public void Update()
    {
      Query.SQL = SQL;
      Query.Save();
    }
  }
}
