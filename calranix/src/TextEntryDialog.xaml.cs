/*
 * Asks for a single word and passes it to the callback, together with the point list given at
 * construction. Saving keeps the text up to the first space, closes the window, and calls the
 * callback only if something is left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using OxyPlot;

namespace calranix
{
    /// <summary>
    /// Interaction logic for TextEntryDialog.xaml
    /// </summary>
    public partial class TextEntryDialog : Window
    {


        private SpectrumDelegate callback_;
        List<DataPoint> xy_;

        public TextEntryDialog(string prompt, SpectrumDelegate del, List<DataPoint> xy)
        {
            xy_ = xy;
            callback_ = del;
            InitializeComponent();
            prompt_tb_.Text = prompt;
        }

        private void save_btn__Click(object sender, RoutedEventArgs e)
        {
            string data = string_entry_tb_.Text;


            if ( data.Contains( ' ' ) )
            {
                // "scan 2" becomes "scan", while " scan" becomes empty and no callback runs.
                data = data.Remove(data.IndexOf(' '));
            }

            this.Close();

            if (data.Length > 0)
            {
                callback_(data, xy_);
            }

        }
    }
}
