using System.Collections.ObjectModel;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
  /// <summary>
  /// Explorer pane: the database groups with their databases.
  /// </summary>
  internal class GoExplorerViewModel : DockPane
  {
    internal const string DockPaneID = "Drametix_GeODinXtn_AGP_Dockpane_GoExplorer";

    protected GoExplorerViewModel()
    {
      Nodes = new ObservableCollection<GoNode>();
    }

    public ObservableCollection<GoNode> Nodes { get; private set; }

    /// <summary>
    /// Rebuilds the tree of the explorer pane, if the pane is there.
    /// </summary>
    internal static void Refresh()
    {
      var pane = FrameworkApplication.DockPaneManager.Find(DockPaneID) as GoExplorerViewModel;
      if (pane == null)
        return;
      pane.Rebuild();
    }

    private void Rebuild()
    {
      Nodes.Clear();
      foreach (GoDataBase db in GXtn.Data.DataBases)
      {
        db.Node = null;
      }
      foreach (GoDBGroup grp in GXtn.Data.DataBaseGroups)
      {
        GoNode grpNode = new GoNode(grp);
        foreach (GoDataBase db in grp.FindTreeViewDataBases)
        {
          grpNode.Children.Add(new GoNode(db));
        }
        Nodes.Add(grpNode);
      }
    }
  }
}
