using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP.UI
{
    public partial class GoExplorerView : UserControl
    {
        public GoExplorerView()
        {
            InitializeComponent();
        }
    }
}
