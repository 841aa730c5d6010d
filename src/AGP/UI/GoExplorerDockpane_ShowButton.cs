using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
    internal class GoExplorerDockpane_ShowButton : Button
    {
        /// <summary>
        /// Brings the explorer pane forward each time the button is clicked.
        /// </summary>
        protected override void OnClick()
        {
            GoExplorerViewModel.Show();
        }
    }
}
