/*
 * Checks what the user typed into a single text box when it loses focus (the XAML wires LostFocus
 * to the handler) and writes back a normalized value. Val_Type picks the parser; text that fails
 * to parse is replaced by zero and a message box is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Thorlabs.Device.Shell.View
{
    /// <summary>
    /// Interaction logic for TextSetting.xaml
    /// </summary>
    public partial class TextSetting: UserControl
    {

        /* Set the text for this to use */
        public string Label_Text_ { get; set; } = "Setting";
        /// <summary>
        /// With the default NULL, the handler leaves any text unchanged, so a host must set this to
        /// get any checking.
        /// </summary>
        public ParseFor Val_Type { get; set; } = ParseFor.NULL;

        public TextSetting()
        {
            InitializeComponent();
        }

        /* 
         * event emitted from XAML
         * Reads text field and updates text if correct
         * Malformed text is set to null or 0
         */
        private void text_field__LostFocus(object sender, EventArgs e)
        {
            string val = this.text_field_.Text; //get text
            int _int;
            double _double;
            int _bool;

            switch (Val_Type)
            {
                case ParseFor.NULL:
                    break;
                case ParseFor.INT:
                    // Writing the parsed value back normalizes the text, for example " 007"
                    // becomes "7".
                    if (int.TryParse(val, out _int)) //correct value
                    {
                        this.text_field_.Text = _int.ToString();
                    }
                    else //malformed value
                    {
                        this.text_field_.Text = 0.ToString();
                        MessageBox.Show("Invalid entry.");
                    }
                    break;
                case ParseFor.DOUBLE:
                    if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out _double))
                    {
                        this.text_field_.Text = _double.ToString(CultureInfo.InvariantCulture);
                    }
                    else //malformed value
                    {
                        // The laser's settings line takes a decimal point whatever the culture.
                        this.text_field_.Text = 0.ToString("F2", CultureInfo.InvariantCulture);
                        MessageBox.Show("Invalid entry.");
                    }
                    break;
                // The BOOL case accepts any integer text, so "2" is kept as "2" and only
                // non-numeric text falls back to "0".
                case ParseFor.BOOL:
                    if (int.TryParse(val, out _bool)) //correct value
                    {
                        this.text_field_.Text = _bool.ToString();
                    }
                    else //malformed value
                    {
                        this.text_field_.Text = 0.ToString();
                        MessageBox.Show("Invalid entry.");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
