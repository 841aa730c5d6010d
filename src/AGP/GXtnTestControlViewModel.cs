/*
 * Custom control view model with one Text property, starting as "Custom Control", whose setter
 * raises change notification through SetProperty.
 */
using ArcGIS.Desktop.Framework;

namespace Drametix.GeODinXtn.AGP
{
    internal class GXtnTestControlViewModel : ArcGIS.Desktop.Framework.Contracts.CustomControl
    {
        private string _text = "Custom Control";

        public string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value, () => Text); }
        }
    }
}
