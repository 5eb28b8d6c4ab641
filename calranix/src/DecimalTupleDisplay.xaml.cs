/*
 * Shows a key label with two numbers side by side, each with its own unit. value_ and unit_ hold
 * the pair: Value1_ and Unit1_ use index 0, and Value2_ and Unit2_ use index 1. Setting a value
 * stores it and refreshes the matching label through Text1_ or Text2_, using the one shared
 * Format_.
 */
using System.Windows;
using System.Windows.Controls;

namespace calranix
{
    /// <summary>
    /// Interaction logic for DecimalTupleDisplay.xaml
    /// </summary>
    public partial class DecimalTupleDisplay : UserControl
    {
        /// <summary>
        /// Fixed at two slots; index 0 backs Value1_ and index 1 backs Value2_, and both stay 0.0
        /// until set.
        /// </summary>
        private double[] value_ = new double[2];
        public double Value1_
        {
            get
            { return value_[0]; }
            set
            {
                value_[0] = value;
                Text1_ = value.ToString( Format_ );
            }
        }
        public double Value2_
        {
            get
            { return value_[1]; }
            set
            {
                value_[1] = value;
                Text2_ = value.ToString(Format_);
            }
        }
        /// <summary>
        /// Read on every value write, so a new format shows on the next Value1_ or Value2_
        /// assignment.
        /// </summary>
        public string Format_ { get; set; } = "F1";
        
        /// <summary>
        /// Both unit strings are null until Unit1_ or Unit2_ is set.
        /// </summary>
        private string[] unit_ = new string[2];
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
        public string Text1_
        {
            get
            { return Value1_.ToString(Format_); }
            set
            { value_label1_.Content = Value1_.ToString(Format_); }
        }
        public string Text2_
        {
            get
            { return Value2_.ToString(Format_); }
            set
            { value_label2_.Content = Value2_.ToString(Format_); }
        }
        public string Unit1_
        {
            get
            { return unit_[0]; }
            set
            {
                unit_label1_.Content = value;
                unit_[0] = value;
            }
        }
        public string Unit2_
        {
            get
            { return unit_[1]; }
            set
            {
                unit_label2_.Content = value;
                unit_[1] = value;
            }
        }

        public DecimalTupleDisplay()
        {
            InitializeComponent();
        }
    }
}
