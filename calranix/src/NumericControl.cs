/*
 * Abstract base for a WPF numeric entry control that pairs a text box with plus, minus and
 * focus-loss handlers and raises Numeric_Changed_. Subclasses supply the value through
 * Numeric_Data_ and implement the handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace calranix
{
    /// <summary>
    /// Base class for numeric entry controls.
    /// </summary>
    public abstract class NumericControl : UserControl
    {
        public TextBox text_;

        public event EventHandler<NumericEventArgs> Numeric_Changed_;
        protected double numeric_data_;
        public abstract double Numeric_Data_ { get; set; }
        
        /// <summary>
        /// Reads and writes text_ directly, so text_ must be assigned first.
        /// </summary>
        public string Text_
        {
            get
            { return text_.Text; }
            set
            { text_.Text = value; }
        }

        public NumericControl()
        {
            // Calls the subclass's setter before the subclass constructor body runs.
            this.Numeric_Data_ = 0.0;
        }

        protected abstract void minus_button_Click(object sender, RoutedEventArgs e);

        protected abstract void plus_button_Click(object sender, RoutedEventArgs e);

        protected abstract void text_LostFocus(object sender, RoutedEventArgs e);

        protected virtual void OnNumericDataChanged(NumericEventArgs e)
        {
            // The local copy keeps the null check and the call on the same handler list.
            EventHandler<NumericEventArgs> handler = Numeric_Changed_;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class NumericEventArgs : EventArgs
    {
        public int int_data_ { get; set; }
        public double dbl_data_ { get; set; }
    }
}
