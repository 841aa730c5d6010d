using System.Windows.Controls;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Shows the add-in's information rows (host, add-in, configuration, package, program).
    /// </summary>
    public partial class GxSettingsControl : UserControl
    {
        public GxSettingsControl()
        {
            InitializeComponent();
            InfoText.Text = GXtnArcPro.InfoText();
        }
    }
}
