/*
 * Backs the property dock pane, which shows the item selected in the explorer pane.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Property pane of the add-in: the item selected in the explorer.
    /// </summary>
    internal class GoPropertyDockpaneViewModel : DockPane
    {
        internal const string DockPaneID = "Drametix_GeODinXtn_AGP_Dockpane_GoProperty";

        private GoItem _Item;

        protected GoPropertyDockpaneViewModel()
        {
        }

        public GoItem Item
        {
            get { return _Item; }
            // SetProperty stores the value and raises the change notification for Item.
            private set { SetProperty(ref _Item, value, () => Item); }
        }

        internal static void Show()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(DockPaneID) as GoPropertyDockpaneViewModel;
            if (pane == null)
                return;
            // The item is taken from the explorer's selection when Show runs. A later selection
            // reaches this pane only through another Show.
            pane.Item = ((GoExplorerViewModel)FrameworkApplication.DockPaneManager.Find(GoExplorerViewModel.DockPaneID)).SelectedItem;
            pane.Activate();
        }
    }
}
