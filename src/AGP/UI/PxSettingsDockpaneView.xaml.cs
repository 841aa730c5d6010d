/*
 * Code-behind for a WPF user control whose constructor only builds the layout declared in its XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Interaction logic for PxSettingsDockpane.xaml
    /// </summary>
    public partial class PxSettingsDockpaneView : UserControl
    {
        public PxSettingsDockpaneView()
        {
            // Creates the XAML-declared elements; named child controls are unset until this call
            // runs.
            InitializeComponent();
        }
    }
}
