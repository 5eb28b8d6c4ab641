/*
 * Shows one labelled number with a unit. Setting Value_ stores the double and formats it with
 * Format_ into value_label_, and Key_ and Unit_ write their strings straight into key_label and
 * unit_label. Each setter updates its label at once, so the labels from the XAML must already
 * exist, which holds once the constructor has run InitializeComponent.
 */
using OxyPlot;
using System.Windows;
using System.Windows.Controls;

namespace calranix
{
    /// <summary>
    /// Interaction logic for DecimalDisplay.xaml
    /// </summary>
    public partial class DecimalDisplay : UserControl
    {
        private double value_;
        public double Value_
        {
            get
            { return value_; }
            set
            {
                value_ = value;
                // Assigning Text_ pushes the new number to the screen; with the default "F1",
                // 3.14159 shows as "3.1".
                Text_ = value.ToString( Format_ );
            }
        }
        public string Format_ { get; set; } = "F1";
        private string unit_;
        private string key_;
      
        public string Key_
        {
            get
            { return key_; }
            set
            {
                key_ = value;
                key_label.Content = value;
            }
        }
        public string Text_
        {
            get
            { return Value_.ToString( Format_ ); }
            set
            { value_label_.Content = Value_.ToString( Format_ ); }
        }
        public string Unit_
        {
            get
            { return unit_; }
            set
            {
                unit_label.Content = value;
                unit_ = value;
            }
        }

        public DecimalDisplay()
        {
            InitializeComponent();
        }
    }
}
