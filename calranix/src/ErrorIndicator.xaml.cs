/*
 * Latches an error state for display. Assigning Err_Msg_ sets the flag, shows the message and
 * turns the LED red. The state stays until Reset, called directly or through the reset button,
 * clears the message and turns the LED green.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;


namespace calranix
{
    /// <summary>
    /// Interaction logic for ErrorIndicator.xaml
    /// </summary>
    public partial class ErrorIndicator : UserControl
    {

        private bool error_;

        public bool Error_
        {
            get { return error_; }
        }

        private string err_msg_;

        public string Err_Msg_
        {
            get { return err_msg_; }

            set
            {
                error_ = true;
                err_label_.Content = value;
                err_msg_ = value;
                status_led_.Fill = new SolidColorBrush(Colors.Red);
            }
        }

        public ErrorIndicator()
        {
            InitializeComponent();
            // Runs after InitializeComponent because Reset writes to err_label_ and status_led_;
            // the control starts green with no error.
            Reset();
        }

        public void Reset()
        {
            error_ = false;
            err_label_.Content = "";
            err_msg_ = "";
            status_led_.Fill = new SolidColorBrush(Colors.Green);
        }

        private void err_reset_btn_Click(object sender, RoutedEventArgs e)
        {
            Reset();
        }
    }
}
