using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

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

        /// <summary>
        /// A right-click selects its node, so the context menu acts on it.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            while (source != null && !(source is TreeViewItem))
            {
                source = VisualTreeHelper.GetParent(source);
            }
            if (source != null)
                ((TreeViewItem)source).IsSelected = true;
        }
    }
}
