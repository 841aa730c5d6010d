/*
 * Dialog that, on OK, builds a SpatialReference from the typed WKIDs; the caller reads it from the
 * SpatialReference property once the dialog has closed.
 */
using System.Windows;
using ArcGIS.Core.Geometry;

namespace CoordinateSystemAddin.UI
{
    /// <summary>
    /// Picks a coordinate system by its horizontal and, optionally, vertical WKID.
    /// </summary>
    public partial class CoordSysDialog : Window
    {
        public CoordSysDialog()
        {
            InitializeComponent();
        }

        public SpatialReference SpatialReference { get; private set; }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            int wkid, vcsWkid;
            if (int.TryParse(Wkid.Text, out wkid))
            {
                // The vertical WKID is used only when its text parses as an integer, so 4326 with
                // an empty vertical box gives a reference built from 4326 alone.
                SpatialReference = int.TryParse(VcsWkid.Text, out vcsWkid)
                    ? SpatialReferenceBuilder.CreateSpatialReference(wkid, vcsWkid)
                    : SpatialReferenceBuilder.CreateSpatialReference(wkid);
            }
            DialogResult = true;
        }
    }
}
