using System.Windows;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Login of a database connection (IGxDbLogin); the password box is not bindable, so OK
    /// hands its text on.
    /// </summary>
    public partial class PxDbLoginWindow : Window
    {
        public PxDbLoginWindow()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            ((IGxDbLogin)DataContext).DbPwd = DbPwd.Password;
            DialogResult = true;
        }
    }
}
