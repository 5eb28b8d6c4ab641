/*
 * The options dialog: the laser's operating hours (UpdatePOH), its settings and rep-rate table,
 * a log file for a chosen date and the time-overlap reference. The settings come from
 * GetSettingsString as the laser's reply, "QUERY_SETTINGS,RC:0,NAME:VALUE,..."; each NAME:VALUE
 * gets a TextSetting field, except the rep-rate lists (joined by a backtick), which fill the table.
 * Save sends everything back through SetSettingsString as one "SAVE_SETTINGS,NAME:VALUE,..." line.
 * The host sets the four delegates before showing the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Thorlabs.Device.Shell.View
{
    public partial class OptionWindow : RadWindow
    {
        public DelGetSettingsString GetSettingsString;
        public DelSetSettingsString SetSettingsString;
        public DelSetSettingsString SetTimeOverlapReference;
        public DelGetLogFile GetLogFile;

        private const string Divisors = "REP_RATE_DIVISORS", Currents = "PWR_CURRENTS", Offsets = "DISPERSION_OFFSETS";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private readonly List<TextSetting> textSettings = new List<TextSetting>();
        private readonly ObservableCollection<RepRateDataGridEntry> repRates = new ObservableCollection<RepRateDataGridEntry>();

        public OptionWindow()
        {
            InitializeComponent();
            RepRateGrid.ItemsSource = repRates;
            LogDate.SelectedDate = DateTime.Today;
        }

        public void UpdatePOH(string text)
        {
            POHText.Text = text;
        }

        private void OptionWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReadSettings();
        }

        private void ReadSettings_Click(object sender, RoutedEventArgs e)
        {
            ReadSettings();
        }

        private void ReadSettings()
        {
            textSettings.Clear();
            SettingsPanel.Children.Clear();
            repRates.Clear();

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string token in GetSettingsString().Split(','))
            {
                string[] kv = token.Trim().Split(':');
                if (kv.Length == 2 && kv[0] != "RC")
                    values[kv[0]] = kv[1];
            }

            foreach (KeyValuePair<string, string> kv in values.Where(v => v.Key != Divisors && v.Key != Currents && v.Key != Offsets))
            {
                TextSetting setting = new TextSetting
                {
                    Label_Text_ = kv.Key,
                    Val_Type = int.TryParse(kv.Value, NumberStyles.Integer, Inv, out int i) ? ParseFor.INT
                             : double.TryParse(kv.Value, NumberStyles.Float, Inv, out double d) ? ParseFor.DOUBLE : ParseFor.NULL,
                    Margin = new Thickness(2)
                };
                setting.text_field_.Text = kv.Value;
                textSettings.Add(setting);

                DockPanel row = new DockPanel();
                TextBlock label = new TextBlock { Text = kv.Key, Width = 190, VerticalAlignment = VerticalAlignment.Center };
                row.Children.Add(label);
                row.Children.Add(setting);
                SettingsPanel.Children.Add(row);
            }

            if (values.ContainsKey(Divisors) && values.ContainsKey(Currents) && values.ContainsKey(Offsets))
            {
                float primitive = values.ContainsKey("PRIMITIVE_FREQUENCY") ? float.Parse(values["PRIMITIVE_FREQUENCY"], Inv) : 0;
                string[] divisors = values[Divisors].Split('`');
                string[] currents = values[Currents].Split('`');
                string[] offsets = values[Offsets].Split('`');
                for (int row = 0; row < divisors.Length; row++)
                {
                    int div = int.Parse(divisors[row], Inv);
                    repRates.Add(new RepRateDataGridEntry(div)
                    {
                        RepetitionRate = primitive / div,
                        PowerDiodeCurrent = float.Parse(currents[row], Inv),
                        DispersionCount = int.Parse(offsets[row], Inv)
                    });
                }
            }
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // Nothing was read (no laser): an empty line would clear the laser's tables.
            if (textSettings.Count == 0)
                return;

            RepRateGrid.CommitEdit(DataGridEditingUnit.Row, true);
            string line = "SAVE_SETTINGS";
            foreach (TextSetting setting in textSettings)
                line += "," + setting.Label_Text_ + ":" + setting.text_field_.Text.Trim();
            if (repRates.Count > 0)
            {
                line += "," + Divisors + ":" + string.Join("`", repRates.Select(r => r.RepRateDivisor.ToString(Inv)))
                      + "," + Currents + ":" + string.Join("`", repRates.Select(r => r.PowerDiodeCurrent.ToString(Inv)))
                      + "," + Offsets + ":" + string.Join("`", repRates.Select(r => r.DispersionCount.ToString(Inv)));
            }
            SetSettingsString(line);
        }

        private void GetLogFile_Click(object sender, RoutedEventArgs e)
        {
            // The plug-in asks where to save the log once the laser has sent it.
            GetLogFile((LogDate.SelectedDate ?? DateTime.Today).ToString("yyyy-MM-dd", Inv));
        }

        private void TimeOverlapReference_Click(object sender, RoutedEventArgs e)
        {
            // The plug-in writes its current spectrum as the reference.
            SetTimeOverlapReference("");
        }
    }
}
