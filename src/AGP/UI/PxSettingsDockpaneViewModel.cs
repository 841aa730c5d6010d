/*
 * View model for a settings dock pane: the static Show finds the pane by its DAML id and activates
 * it, and Heading is a bindable title.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
    internal class PxSettingsDockpaneViewModel : DockPane
    {
        private string _heading = "GeODinXtn";

        protected PxSettingsDockpaneViewModel()
        {
        }

        
        internal static void Show()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(
                "Drametix_GeODinXtn_AGP_Dockpane_GxSettings");

            // If no pane is registered under that id, the call does nothing instead of throwing.
            if (pane == null)
                return;
            pane.Activate();
        }

        
        public string Heading
        {
            get { return _heading; }
            set
            {
                // SetProperty stores the value and raises property-changed notification for
                // Heading.
                SetProperty(ref _heading, value, () => Heading);
            }
        }
    }
}
