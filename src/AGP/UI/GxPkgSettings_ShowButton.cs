using ArcGIS.Desktop.Framework.Contracts;
using Drametix.GeODinXtn.DM;

namespace Drametix.GeODinXtn.AGP.UI
{
    internal class GxPkgSettings_ShowButton : Button
    {
        /// <summary>
        /// Shows the package properties: create, open or save a package.
        /// </summary>
        protected override void OnClick()
        {
            GxPkgSettings.ShowDialog();
        }
    }
}
