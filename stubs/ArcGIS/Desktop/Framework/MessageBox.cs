// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// No window is shown here: there is no user to answer.
using System.Windows;

namespace ArcGIS.Desktop.Framework.Dialogs
{
  /// <summary>The application's message box.</summary>
  public static class MessageBox
  {
    /// <summary>Shows nothing and returns MessageBoxResult.None.</summary>
    public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
    {
      return MessageBoxResult.None;
    }
  }
}
