using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thorlabs.Device.Plugin.View
{
    /// <summary>
    /// Interaction logic for OPAMainContent.xaml
    /// </summary>
    public partial class OPAMainContent : UserControl
    {
        public OPAMainContent()
        {
            InitializeComponent();

            // Set default value for Reference spectrum (combo box) if not yet set in Prism Command.
            if (RefSpecComboBox.SelectedItem == null)
            {
                RefSpecComboBox.SelectedItem = "None";
            }
        }

        // This fix has to added per specialized UserControl for each laser version (!)
        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SpectrumPlot.Focus();
        }

        private void EnabledChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the enabled state of a numeric control changes: focus on the Active Area
            if (sender is Control control)
            {
                if (control == PowerAmpDiodeCurrentNumericControl && SpectrumPlot != null)
                    SpectrumPlot.Focus();
                else
                    control.Focus();
            }
        }

        private void KeyDownHandler(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Escape)
                SpectrumPlot.Focus();
        }

    }
}
