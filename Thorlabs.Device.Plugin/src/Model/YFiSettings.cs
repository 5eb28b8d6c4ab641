/*
 * Holds the laser controller's configuration as named, typed settings together with a rep-rate
 * table built from them. LoadFromString splits a comma-separated KEY:VALUE reply into a dictionary
 * and fills each registered int, float and string setting whose Name matches a key. It then has
 * RepRateTable.LoadTable build the divisor, current, offset and rate-label lists from
 * backtick-separated values and PRIMITIVE_FREQUENCY. Parse failures are swallowed throughout, so
 * missing or malformed keys leave earlier values or shortened lists in place.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Thorlabs.Device.Plugin.Model
{
    /// <summary>
    /// Non-generic class with only a protected constructor; LaserSetting&lt;T&gt; below does not
    /// derive from it.
    /// </summary>
    public abstract class LaserSetting
    {
        protected LaserSetting() { }
    }

    public class LaserSetting<T>
    {
        /// <summary>
        /// Matched exactly against the keys of the settings reply.
        /// </summary>
        public string Name { get; set; } = "Blank";
        public T Value { get; set; }
        public LaserSetting(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// Four lists that are read at the same index, so entry i of each describes the same rep rate.
    /// </summary>
    public class RepRateTable
    {
        public List<float> PowerDiodeCurrents = new List<float>();
        public List<int> RepRateDivisors = new List<int>();
        public List<int> DispersionOffsets = new List<int>();
        public List<string> RepRates = new List<string>();
        /// <summary>
        /// Rebuilds all four lists from the reply dictionary. A missing key or bad entry stops only
        /// that list, keeping the items parsed before it.
        /// </summary>
        public void LoadTable(
            Dictionary<string, string> kvps, LaserSetting<float> pfreq, float
                max_rate = -10)
        {
            int first_index = 0;

            RepRateDivisors.Clear();
            try
            {
                // The value is backtick-separated, for example "1`2`4".
                foreach (string str in kvps["REP_RATE_DIVISORS"].Split('`'))
                {
                    RepRateDivisors.Add(int.Parse(str));
                }
            }
            catch { }


            PowerDiodeCurrents.Clear();
            try
            {
                foreach (string str in kvps["PWR_CURRENTS"].Split('`'))
                {
                    PowerDiodeCurrents.Add(float.Parse(str, CultureInfo.InvariantCulture));
                }
            }
            catch { }


            DispersionOffsets.Clear();
            try
            {
                foreach (string str in kvps["DISPERSION_OFFSETS"].Split('`'))
                {
                    DispersionOffsets.Add(int.Parse(str));
                }
            }
            catch { }

            RepRates.Clear();
            try
            {
                foreach (int dv in RepRateDivisors)
                {
                    // Each label is the primitive frequency divided by the divisor; 80 divided by
                    // 4 gives "20.00". The F2 format uses the current culture.
                    RepRates.Add((pfreq.Value / dv).ToString("F2"));
                }
            }
            catch { }

            // The default of -10 means no limit, and the lists are left whole.
            if (max_rate < 0)
            {
                return;
            }
            // Drops the leading entries whose rate exceeds max_rate. With a frequency of 80,
            // divisors {2, 4, 8} and max_rate 25, the rates are 40, 20 and 10, the first index is
            // 1, and divisors {4, 8} remain. If no rate fits, every entry is removed.
            first_index = RepRateDivisors.FindIndex(x => (pfreq.Value / x) <= max_rate);
            if (first_index < 0)
            {
                first_index = RepRateDivisors.Count;
            }

            // Each list must hold at least first_index items, or RemoveRange throws.
            RepRateDivisors.RemoveRange(0, first_index);
            PowerDiodeCurrents.RemoveRange(0, first_index);
            DispersionOffsets.RemoveRange(0, first_index);
            RepRates.RemoveRange(0, first_index);

        }

    }

    /// <summary>
    /// Each setting's name string is the key looked up in the controller's settings reply.
    /// </summary>
    public class YFiSettings
    {
        public LaserSetting<int> _PreampDebug = new LaserSetting<int>("PREAMP_DEBUG_MODE");
        public LaserSetting<int> _PwrampDebug = new LaserSetting<int>("PWRAMP_DEBUG_MODE");
        public LaserSetting<int> _CmprOffset = new LaserSetting<int>("COMPRESSOR_OFFSET");
        public LaserSetting<int> _CmprSetpoint = new LaserSetting<int>("COMPRESSOR_SETPOINT");
        public LaserSetting<int> _DDGDiv = new LaserSetting<int>("DDG_DIVISION");
        public LaserSetting<int> _DDGMode = new LaserSetting<int>("DDG_DEBUG_MODE");
        public LaserSetting<int> _PwrDiodeEnable = new LaserSetting<int>("PWR_DIODE_ENABLE");
        public LaserSetting<float> _DDGPulseWidth = new LaserSetting<float>("DDG_PULSE_WIDTH");
        public LaserSetting<float> _DDGDelay = new LaserSetting<float>("DDG_DELAY");
        public LaserSetting<float> _DDGTriggerLvl = new LaserSetting<float>("DDG_TRIGGER_LEVEL");
        public LaserSetting<float> _ExpScaleMicrosecondMHz = new LaserSetting<float>("EXP_SCALE_US_MHZ");
        public LaserSetting<float> _OscVoltage = new LaserSetting<float>("OSCILLATOR_VOLTS");
        public LaserSetting<float> _PDMaxISlope = new LaserSetting<float>("PD_MAX_CURRENT_SLOPE");
        public LaserSetting<float> _PDMaxIOffset = new LaserSetting<float>("PD_MAX_CURRENT_OFFSET");
        public LaserSetting<float> _PDPwrOffset = new LaserSetting<float>("PD_PWR_OFFSET");
        public LaserSetting<float> _PreampHfRefVolts = new LaserSetting<float>("PD_HF_REF_VOLTS");
        public LaserSetting<float> _PreampLfRefVolts = new LaserSetting<float>("PD_LF_REF_VOLTS");
        public LaserSetting<float> _PreampXFreq = new LaserSetting<float>("PREAMP_CROSSOVER_FREQ");
        public LaserSetting<float> _PreDiodeCurrent = new LaserSetting<float>("PREAMP_DIODE_CURRENT");
        public LaserSetting<float> _PDPwrScale = new LaserSetting<float>("PD_PWR_SCALE");
        public LaserSetting<float> _PwrDiodeMaxCurrent = new LaserSetting<float>("PWRAMP_MAX_CURRENT");
        public LaserSetting<float> _PrimitiveFreq = new LaserSetting<float>("PRIMITIVE_FREQUENCY");
        public LaserSetting<float> _RFRefVoltage = new LaserSetting<float>("RF_REF_VOLTS");
        public LaserSetting<float> _TECSetpoint = new LaserSetting<float>("TEC_SETPOINT");
        public LaserSetting<string> _PwrSpecSn = new LaserSetting<string>("PWR_SPECTROMETER_SN");
        /// <summary>
        /// The lists hold the same instances as the fields above, so loading through the lists
        /// updates those fields.
        /// </summary>
        public List<LaserSetting<int>> IntSettings = new List<LaserSetting<int>>();
        public List<LaserSetting<float>> FSettings = new List<LaserSetting<float>>();
        public List<LaserSetting<string>> StrSettings = new List<LaserSetting<string>>();
        public RepRateTable RepRateTable = new RepRateTable();
        public RepRateTable BaseRepRateTable = new RepRateTable();
        public YFiSettings()
        {
            IntSettings.Add(_PreampDebug);
            IntSettings.Add(_PwrampDebug);
            IntSettings.Add(_CmprOffset);
            IntSettings.Add(_CmprSetpoint);
            IntSettings.Add(_DDGDiv);
            IntSettings.Add(_DDGMode);
            IntSettings.Add(_PwrDiodeEnable);
            FSettings.Add(_DDGPulseWidth);
            FSettings.Add(_DDGDelay);
            FSettings.Add(_DDGTriggerLvl);
            FSettings.Add(_ExpScaleMicrosecondMHz);
            FSettings.Add(_OscVoltage);
            FSettings.Add(_PDMaxISlope);
            FSettings.Add(_PDMaxIOffset);
            FSettings.Add(_PDPwrOffset);
            FSettings.Add(_PreampHfRefVolts);
            FSettings.Add(_PreampLfRefVolts);
            FSettings.Add(_PreampXFreq);
            FSettings.Add(_PreDiodeCurrent);
            FSettings.Add(_PDPwrScale);
            FSettings.Add(_PwrDiodeMaxCurrent);
            FSettings.Add(_PrimitiveFreq);
            FSettings.Add(_RFRefVoltage);
            FSettings.Add(_TECSetpoint);
            StrSettings.Add(_PwrSpecSn);
        }

        /// <summary>
        /// Every comma field with a colon becomes a dictionary entry. A repeated key makes Add
        /// throw out of this method, and only the text up to a second colon is kept as the value.
        /// </summary>
        public virtual void LoadFromString(string str)
        {
            Dictionary<string, string> token_dict = new Dictionary<string, string>();

            List<string> tokens = new List<string>(str.Split(','));

            foreach (string parm_token in tokens)
            {
                if (!parm_token.Contains(':'))
                {
                    continue;
                }

                token_dict.Add(parm_token.Split(':')[0], parm_token.Split(':')[1]);
            }

            foreach (LaserSetting<int> item in IntSettings)
            {
                try
                {
                    // A missing key or an unparseable number is caught, and the setting keeps its
                    // previous value.
                    item.Value = int.Parse(token_dict[item.Name]);
                }
                catch { }
            }

            foreach (LaserSetting<float> item in FSettings)
            {
                try
                {
                    item.Value = float.Parse(token_dict[item.Name], CultureInfo.InvariantCulture);
                }
                catch { }
            }

            foreach (LaserSetting<string> item in StrSettings)
            {
                try
                {
                    item.Value = token_dict[item.Name];
                }
                catch { }
            }

            // No max_rate is passed, so the table is not trimmed. Afterward RepRateTable and
            // BaseRepRateTable refer to the same object.
            BaseRepRateTable.LoadTable(token_dict, _PrimitiveFreq);
            RepRateTable = BaseRepRateTable;



        }
    }


}
