using System.Windows;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Hosts the query builder; its buttons close this window.
    /// </summary>
    public partial class PxQryBuilderWindow : Window
    {
        public PxQryBuilderWindow()
        {
            InitializeComponent();
        }
    }
}
