/*
 * A numeric box that reports step direction rather than values. The plus and minus buttons and a
 * typed entry each raise OnNumericDataChanged, with int_data_ set to 1 for up or 0 for down, and
 * the shown value changes only when Numeric_Data_ is set. That setter shows the value with three
 * decimals, or "----" when it is within 1e-6 of zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace calranix
{
    /// <summary>
    /// Interaction logic for IncDecNumericControl.xaml
    /// </summary>
    public partial class IncDecNumericControl : NumericControl
    {
        public override double Numeric_Data_ 
        { 
            get
            { return numeric_data_; }
            set
            {
                numeric_data_ = value;

                if (Math.Abs(value) < 1e-6)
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
                        text_.Text = numeric_data_.ToString( "F3" ) ;
                    }
                }
            } 
        }
        public IncDecNumericControl()
        {
            InitializeComponent();
            // Hands the box from the XAML to NumericControl's text_; setting 0.0 afterwards shows
            // the placeholder.
            base.text_ = text_;
            Numeric_Data_ = 0.0;
        }

        protected override void minus_button_Click(object sender, RoutedEventArgs e)
        {
            NumericEventArgs args = new NumericEventArgs();
            args.int_data_ = 0;
            this.OnNumericDataChanged( args );

        }

        protected override void plus_button_Click(object sender, RoutedEventArgs e)
        {
            NumericEventArgs args = new NumericEventArgs();
            args.int_data_ = 1;
            this.OnNumericDataChanged( args );
        }

        protected override void text_LostFocus(object sender, RoutedEventArgs e)
        {
            double val = 0;
            
            // The text shows three decimals, so a value equal to the shown one is no step at all.
            if (double.TryParse(text_.Text, out val) && val != Math.Round(Numeric_Data_, 3))
            { 
                NumericEventArgs args = new NumericEventArgs();
                // Only the direction is sent: with 2.500 shown, typing 2.7 sends 1 and typing 2.1
                // sends 0. Text that does not parse, such as "----", raises nothing.
                if ( val > Numeric_Data_ )
                { 
                    args.int_data_ = 1;
                }
                else
                {
                    args.int_data_ = 0;
                }
                this.OnNumericDataChanged(args);
            }
        }
    }
}
