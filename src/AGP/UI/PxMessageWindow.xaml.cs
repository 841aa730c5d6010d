using System.Windows;
using Drametix.GeODinXtn.UI;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Message window; the chosen button is set as Result on its GxMessageVM.
    /// </summary>
    public partial class PxMessageWindow : Window
    {
        public PxMessageWindow()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            ((GxMessageVM)DataContext).Result = MessageBoxResult.OK;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            ((GxMessageVM)DataContext).Result = MessageBoxResult.Cancel;
            Close();
        }
    }
}
