using System.Windows;
using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP.UI
{
    public partial class GoExplorerView : UserControl
    {
        public GoExplorerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tree's selection is not bindable, so it is handed to the view model here.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((GoExplorerViewModel)DataContext).SelectedNode = e.NewValue as GoNode;
        }
    }
}
