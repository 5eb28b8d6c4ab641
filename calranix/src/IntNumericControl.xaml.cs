/*
 * An integer box whose buttons step the digit at the caret. Both buttons and a typed entry raise
 * OnNumericDataChanged with int_data_ holding the new integer, and the shown value changes only
 * when Numeric_Data_ is set. That setter shows the integer part, or "----" when the magnitude is
 * below 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace calranix
{
    /// <summary>
    /// Interaction logic for IntNumericControl.xaml
    /// </summary>
    public partial class IntNumericControl : NumericControl
    {
        public override double Numeric_Data_
        {
            get
            { return numeric_data_; }
            set
            {
                numeric_data_ = value;
               
                if (Math.Abs(value) < 1)
                { 
                    if (text_ != null)
                    {
                        text_.Text = "----";
                    }
                }
                else
                {
                    if (text_ != null)
                    {
                        text_.Text = ((int)numeric_data_).ToString();
                    }
                }
            }
        }
        public IntNumericControl()
        {
            InitializeComponent();
            base.text_ = text_;
            Numeric_Data_ = 0.0;

        }

        protected override void minus_button_Click(object sender, RoutedEventArgs e)
        {
            int val = 0;
            // The power of ten picks the digit left of the caret. For "1234" with the caret at 2,
            // pow is 100, so minus sends 1134; with the caret at the end, pow is 1.
            int pow = (int)Math.Pow(10, (text_.Text.Length - text_.CaretIndex));
            NumericEventArgs args = new NumericEventArgs();
            

            // The placeholder "----" does not parse, so it is caught here: from a blank value,
            // minus sends -1 and plus sends 1.
            if (text_.Text.Contains("--"))
            {
                args.int_data_ = -1;
                this.OnNumericDataChanged(args);
            }
            else if (int.TryParse(text_.Text, out val))
            {
                if (text_.CaretIndex > 0)
                {
                    args.int_data_ = val - pow;
                }
                else
                {
                    // With the caret before the first digit, pow would exceed the number, so the
                    // step falls back to one.
                    args.int_data_ = val - 1;
                }
                this.OnNumericDataChanged(args);
            }
        }

        protected override void plus_button_Click(object sender, RoutedEventArgs e)
        {
            int val = 0;
            int pow = (int)Math.Pow(10, (text_.Text.Length - text_.CaretIndex));
            NumericEventArgs args = new NumericEventArgs();
            
            if (text_.Text.Contains("--"))
            {
                args.int_data_ = 1;
                this.OnNumericDataChanged(args);
            }
            else if (int.TryParse(text_.Text, out val))
            {
                if (text_.CaretIndex > 0)
                {
                    args.int_data_ = val + pow;
                }
                else
                {
                    args.int_data_ = val + 1;
                }
                this.OnNumericDataChanged(args);
            }
        }

        protected override void text_LostFocus(object sender, RoutedEventArgs e)
        {
            int val = 0;

            NumericEventArgs args = new NumericEventArgs();
            // Unlike the buttons, a typed entry sends the parsed integer as it is; text that does
            // not parse sends nothing.
            if (int.TryParse(text_.Text, out val))
            {
                args.int_data_ = val;
                this.OnNumericDataChanged(args);
            }
        }
    }
}
