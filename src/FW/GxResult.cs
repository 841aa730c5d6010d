/*
 * Holds an operation's outcome: a nonzero ErrorCode, a non-blank ErrorMessage or IsCanceled makes
 * it failed, and Value then reads null.
 */
namespace Drametix.GeODinXtn.FW
{
  /// <summary>
  /// GxResult: Both result and exception: Support exceptional overload
  /// </summary>
  public class GxResult : IGxResult
  {
    private int    _ErrorCode   = 0;
    private object _Value       = null;

    public int ErrorCode // 0 pass; otherwise fail
    {
      get { return _ErrorCode; }
      set
      {
        _ErrorCode = value;
        // Setting the code back to 0 also clears the message, so the result passes again.
        if (_ErrorCode == 0)
        {
          ErrorMessage = string.Empty;
        }
      }
    }

    public string ErrorMessage
    {
      get { return _ErrorMessage; }
      set
      {
        if (string.IsNullOrWhiteSpace(value))
        {
          _ErrorMessage = string.Empty;
        }
        else
        {
          // A message given while the code is still 0 sets the code to 1, so a message alone marks
          // failure.
          _ErrorMessage = value; if (this.ErrorCode == 0) ErrorCode = 1;
        }
      }
    }
    public bool IsCanceled { get; set; }
    public bool IsFailed { get { return IsCanceled || ErrorCode != 0; } }

    public object Tag;
    /// <summary>
    /// The stored value is kept while failed and shows again once IsFailed turns false.
    /// </summary>
    public object Value { get { return (IsFailed) ? null : _Value; } set { _Value = value; } }

    private string _ErrorMessage = "";
  } // GxResult

}
