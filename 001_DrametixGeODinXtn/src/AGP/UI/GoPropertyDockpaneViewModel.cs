using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
  /// <summary>
  /// Property pane of the add-in.
  /// </summary>
  internal class GoPropertyDockpaneViewModel : DockPane
  {
    internal const string DockPaneID = "Drametix_GeODinXtn_AGP_Dockpane_GoProperty";

    protected GoPropertyDockpaneViewModel()
    {
    }

    internal static void Show()
    {
      var pane = FrameworkApplication.DockPaneManager.Find(DockPaneID);
      if (pane == null)
        return;
      pane.Activate();
    }
  }
}
