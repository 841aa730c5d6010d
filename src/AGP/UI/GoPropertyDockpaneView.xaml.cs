/*
 * Code-behind of the property pane's view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP.UI
{
    public partial class GoPropertyDockpaneView : UserControl
    {
        public GoPropertyDockpaneView()
        {
            InitializeComponent();
        }
    }
}
