/*
 * Writes paired debug log entries around SQL work, with the calling member's name filled in by the
 * compiler. LogStart logs the member, the connection name and the command text on a new line.
 * LogDone logs an underscore rule two characters longer than the member name, for example eleven
 * underscores for "FillTable", followed by "done".
 */
using log4net;

namespace Drametix.GeODinXtn
{
  static internal class GxSQL
  {
    private static readonly ILog Log;

    static GxSQL()
    {
      Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }

    public static void LogStart(string dbCnnName, string cmdText, [System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
    {
      string msg = FW.GxEnv.LogMsgNewLine + cmdText;
      Log.Debug(string.Format("{0}()@«{1}»...{2}", memberName, dbCnnName, msg));
    }

    public static void LogDone([System.Runtime.CompilerServices.CallerMemberName] string memberName = "")
    {
      Log.Debug(string.Format("{0}done\n", new string('_', memberName.Length + 2)));
    }
  }
}
