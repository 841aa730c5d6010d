/*
 * Dialog window whose data context is the package property view model.
 */
using System.Windows;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Package properties dialog over a GxPkgPropertyViewModel.
    /// </summary>
    public partial class GxPkgPropertyWindow : Window
    {
        public GxPkgPropertyWindow()
        {
            InitializeComponent();
        }

        public GxPkgPropertyViewModel ViewModel
        {
            get { return (GxPkgPropertyViewModel)DataContext; }
            set { DataContext = value; }
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; closing it
            // any other way returns false.
            DialogResult = true;
        }
    }
}
