/*
 * Ribbon button whose click brings the settings dock pane forward through the view model's static
 * Show.
 */
using ArcGIS.Desktop.Framework.Contracts;

namespace Drametix.GeODinXtn.AGP.UI
{
    internal class PxSettingsDockpane_ShowButton : Button
    {
        protected override void OnClick()
        {
            PxSettingsDockpaneViewModel.Show();
        }
    }
}
