#pragma warning disable 1591   // Ignore "Missing XML Comment" warning

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Drametix.GeODinXtn.UI {
    /// <summary>
    /// Interaction logic for GoQryBuilderControl.xaml
    /// </summary>
    public partial class GoQryBuilderControl : System.Windows.Controls.UserControl {
        #region Constructor

        public GoQryBuilderControl() {
            InitializeComponent();
        }

        #endregion

        #region Routed event handlers for button controls only

        private void OnViewClose(object sender, System.Windows.RoutedEventArgs e) {
            // Routed events originating from this UI view 
            //  close the parent window (=attached dialog)

            // IMPORTANT: 
            // The names of the window buttons MUST match a literal in the routed event.

            // Note: we are ignoring explicit button args in particular IsDefault or IsCancel args...
            bool result = false;
            try {
                if (sender is Button) {
                    // Any other button name leaves result false and closes the dialog as a cancel.
                    switch (((Button)sender).Name) {
                        case "Btn_Cancel":
                            result = false;
                            break;
                        // Update runs before DialogResult is set, so if it throws, the catch
                        // reports it and the dialog stays open.
                        case "Btn_OK":
                            (this.DataContext as GoQryBuilderVM).Update();
                            result = true;
                            break;
                    }
                }

                // Find containing window, assign DialogResult and close...
                Window win = Window.GetWindow(this);
                // Null when this control has no hosting window; nothing is closed then.
                if (win != null) {
                    // WPF allows DialogResult only on a window opened with ShowDialog; otherwise
                    // it throws and the catch reports it.
                    win.DialogResult = result;
                    win.Close();
                }
            }
            catch (Exception ex) {
                GXtn.Dialog.ShowException(ex, string.Format("{0}...", System.Reflection.MethodBase.GetCurrentMethod().Name), GoQryBuilderVM.Log);
            }
        }
        #endregion

    }
}
#pragma warning restore 1591
