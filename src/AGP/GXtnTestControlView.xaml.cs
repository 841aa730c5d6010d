/*
 * Code-behind of a user control that only loads its markup.
 */
using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP
{
    public partial class GXtnTestControlView : UserControl
    {
        public GXtnTestControlView()
        {
            InitializeComponent();
        }
    }
}
