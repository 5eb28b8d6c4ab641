using System.Windows;
using System.Windows.Input;
using calranix;

namespace ControlsExample
{
    /// <summary>
    /// Shows each calranix control; the buttons toggle the indicators and open the text entry dialog.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Int_Changed(object sender, NumericEventArgs e)
        {
            int_.Numeric_Data_ = e.int_data_;
            status_.Text = "Int value: " + int_.Text_;
        }

        private void IncDec_Changed(object sender, NumericEventArgs e)
        {
            incdec_.Numeric_Data_ += e.int_data_ == 1 ? 0.1 : -0.1;
            power_.Value_ = incdec_.Numeric_Data_;
            status_.Text = "Inc/dec value: " + incdec_.Text_;
        }

        private void Ok_Click(object sender, MouseButtonEventArgs e)
        {
            ok_.Value_ = !ok_.Value_;
        }

        private void Power_Click(object sender, RoutedEventArgs e)
        {
            power_btn_.State_ = power_btn_.State_ == ButtonState.ON ? ButtonState.OFF : ButtonState.ON;
            link_.Connected_ = power_btn_.State_ == ButtonState.ON;
            status_.Text = "Power " + power_btn_.State_ + ", connected " + link_.Connected_;
        }

        private void Laser_Click(object sender, RoutedEventArgs e)
        {
            laser_btn_.State_ = laser_btn_.State_ == ButtonState.ON ? ButtonState.OFF : ButtonState.ON;
            lock_.State_ = laser_btn_.State_ == ButtonState.ON ? Interlock.UNLOCKED : Interlock.LOCKED;
            status_.Text = "Laser " + laser_btn_.State_ + ", interlock " + lock_.State_;
        }

        private void Error_Click(object sender, RoutedEventArgs e)
        {
            error_.Err_Msg_ = "Example error (Reset clears it)";
        }

        private void Dialog_Click(object sender, RoutedEventArgs e)
        {
            new TextEntryDialog("Enter a name", (name, xy) => status_.Text = "Entered: " + name, null).ShowDialog();
        }
    }
}
