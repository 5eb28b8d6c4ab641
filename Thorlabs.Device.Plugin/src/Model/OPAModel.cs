/*
 * Extends the YFiHPModel laser model with OPA mode, a bypass motor, piezo pointing and
 * time-overlap control. Each public command converts its argument and hands it to the data service
 * along with a Process* callback. The callback checks the reply's "RC:" return code through
 * CheckRC and usually re-validates the ValidatedVar that started the request. The constructor
 * builds a graph of Disables actions and LinkValid links, so that OPA mode and either running
 * optimization change which other controls are valid. ProcessState reads periodic state tokens to
 * keep OPA mode, the rep-rate table and the displayed power, energy and position values in sync.
 * YFiPOH groups three delegates that each return an int.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Thorlabs;
using OxyPlot;
using Telerik.Windows.Controls;
using System.Windows;
using System.Collections.ObjectModel;
using Microsoft.Practices.Unity;
using System.Windows.Threading;
using Prism.Events;
using System.Threading;

namespace Thorlabs.Device.Plugin.Model
{
    public class OPAModel : YFiHPModel
    {
        /// <summary>
        /// Built with SetOPAMode as its action, and confirmed in ProcessBypassMode once the device
        /// replies; ProcessState also sets it directly from the OPA_STATE token.
        /// </summary>
        public ValidatedVar<bool> OPAMode { get; set; }
        public ValidatedVar<bool> RunningPointingOpti { get; set; }
        public ValidatedVar<bool> RunningTimeOverlapOpti { get; set; }
        public ValidatedVar<string> OPAPowerValueString { get; set; }
        public ValidatedVar<string> WildcardValueString { get; set; }


        /// <summary>
        /// Held in degrees; ProcessState converts it from the raw BYPASS_POSITION motor counts.
        /// </summary>
        public double BypassMotorPosition { get; set; } = 0;
        public double PiezoXPosition { get; set; } = 0;
        public double PiezoYPosition { get; set; } = 0;
        public double TimeOverlapPosition { get; set; } = 0;
        /// <summary>
        /// Starts at count 0, so WaitOne in SetBypassMotorBlocking blocks until
        /// ProcessBypassMotorPosition calls Release; the maximum count is 1.
        /// </summary>
        private Semaphore bypassMotorSemaphore = new Semaphore(0, 1);

        /// <summary>
        /// Scale between degrees and motor counts, used in both directions: 2.5 degrees becomes 995
        /// counts, and 995 counts reads back as 2.5 degrees.
        /// </summary>
        private const int kBypassCountsPerDeg = 398;

        public OPAModel(YFiDataService data_service) : base(data_service)
        {
            dataService = data_service;
            // Registers the device-side hooks (time-overlap reference write, settings save and
            // query, log file) so the data service calls back into this model.
            dataService.WriteTOReferenceDelegate = TimeOverlapWriteReference;
            dataService.SetSettingsCallback = ProcessSaveSettings;
            dataService.QuerySettingsCallback = ProcessQuerySettings;
            dataService.GetLogFileCallback = ProcessLogFile;
            OnPropertyChanged("PreampState");
            OnPropertyChanged("PowerampState");
            OnPropertyChanged("oscSpectrumData");
            OnPropertyChanged("refSpectrumData");

            // Replaces the settings with an OPASettings instance, which the casts in SetOPAMode
            // and ProcessState rely on to reach OPARepRateTable.
            settings = new OPASettings();

            oscSpectrumData = new List<DataPoint>();
            refSpectrumData = new List<DataPoint>();

            OPAPowerValueString = new ValidatedVar<string>(false, null);
            OPAMode = new ValidatedVar<bool>(true, SetOPAMode);
            RunningPointingOpti = new ValidatedVar<bool>(true, RunPointingOpti);
            RunningTimeOverlapOpti = new ValidatedVar<bool>(true, RunTimeOverlapOpti);
            WildcardValueString = new ValidatedVar<string>(false, null);

            // Each Disables action is given a bool and copies it into another control's Valid
            // flag, so OPA mode governs the amplifier states, divisor index and compressor count.
            OPAMode.Disables.Add((bool x) => PowerampState.Valid = x);
            OPAMode.Disables.Add((bool x) => PreampState.Valid = x);
            OPAMode.Disables.Add((bool x) => DivIndex.Valid = x);
            OPAMode.Disables.Add((bool x) => CmprCnt.Valid = x);

            RunningPointingOpti.Disables.Add((bool x) => PowerampState.Valid = x);
            RunningPointingOpti.Disables.Add((bool x) => PreampState.Valid = x);
            RunningPointingOpti.Disables.Add((bool x) => PowerAmpDiodeCurrent.Valid = x);
            RunningPointingOpti.Disables.Add((bool x) => DivIndex.Valid = x);
            RunningPointingOpti.Disables.Add((bool x) => CmprCnt.Valid = x);
            // The two optimizations each set the other's Valid flag, which keeps one from being
            // started while the other's state is changing.
            RunningPointingOpti.Disables.Add((bool x) => RunningTimeOverlapOpti.Valid = x);

            RunningTimeOverlapOpti.Disables.Add((bool x) => RunningPointingOpti.Valid = x);
            RunningTimeOverlapOpti.Disables.Add((bool x) => PowerampState.Valid = x);
            RunningTimeOverlapOpti.Disables.Add((bool x) => PreampState.Valid = x);
            RunningTimeOverlapOpti.Disables.Add((bool x) => PowerAmpDiodeCurrent.Valid = x);
            RunningTimeOverlapOpti.Disables.Add((bool x) => DivIndex.Valid = x);
            RunningTimeOverlapOpti.Disables.Add((bool x) => CmprCnt.Valid = x);

            // Ties the power amplifier to OPA mode, with the extra condition that it is only
            // relevant while the power amplifier is off.
            ValidatedVar<bool>.LinkValid(PowerampState, OPAMode, () => !PowerampState.Val);
            ValidatedVar<bool>.LinkValid(PowerampState, RunningPointingOpti);
            ValidatedVar<bool>.LinkValid(PreampState, RunningPointingOpti);
            ValidatedVar<bool>.LinkValid(PowerampState, RunningTimeOverlapOpti);
            ValidatedVar<bool>.LinkValid(PreampState, RunningTimeOverlapOpti);

            // Starts with no error and an "Ok" short status until a reply carries a non-zero
            // return code.
            ErrorState.SetDiscrete(false);
            LongStatus.SetDiscrete("");
            ShortStatus.SetDiscrete("Ok");
        }

        public void RunPointingOpti(bool run)
        {
            dataService.RunPointingOpti(run, ProcessRunPointingOpti);
        }

        public void RunTimeOverlapOpti(bool run)
        {
            dataService.RunTimeOverlapOpti(run, ProcessRunTimeOverlapOpti);
        }

        public void SaveHPBypassPosition(double x)
        {
            // The cast truncates toward zero: 1.25 degrees gives 497.5, which is sent as 497
            // counts.
            dataService.SaveHPBypassPosition((int)(x * kBypassCountsPerDeg), ProcessSaveIndividualSetting);
        }

        public void SaveOPABypassPosition(double x)
        {
            dataService.SaveOPABypassPosition((int)(x * kBypassCountsPerDeg), ProcessSaveIndividualSetting);
        }

        public void SavePointingXY(double x, double y)
        {
            dataService.SavePointingXY(x, y, ProcessSaveIndividualSetting);
        }

        public void SetBypassMotor(double pos)
        {
            // Does not block; the reply is only checked for a return code.
            dataService.SetBypassMotorPosition((int)(pos * kBypassCountsPerDeg), CheckRC);
        }

        /// <summary>
        /// Blocks the calling thread until the reply arrives and ProcessBypassMotorPosition
        /// releases the semaphore.
        /// </summary>
        public void SetBypassMotorBlocking(double pos)
        {
            dataService.SetBypassMotorPosition((int)(pos * kBypassCountsPerDeg), ProcessBypassMotorPosition);
            bypassMotorSemaphore.WaitOne();
        }

        public void SetOPAMode(bool is_opa)
        {
            // Switches the rep-rate table and rebuilds RepRateStrings before the command goes out,
            // so the choices in the UI already match the requested mode.
            if (is_opa)
            {
                settings.RepRateTable = ((OPASettings)settings).OPARepRateTable;
            }
            else
            {
                settings.RepRateTable = settings.BaseRepRateTable;
            }
            RepRateStrings = new ObservableCollection<string>(settings.RepRateTable.RepRates);
            dataService.SetOPAMode(is_opa, ProcessBypassMode);
        }

        public void SetPointingXY(double x, double y)
        {
            dataService.SetPointingXY(x, y, ProcessPointingXY);
        }

        public void SetTimeOverlap(double x)
        {
            dataService.SetTimeOverlap(x, ProcessTimeOverlap);
        }

        /// <summary>
        /// Serializes the oscillator spectrum as "x:y" pairs separated by commas, using the
        /// invariant culture so the decimal separator is always a dot.
        /// </summary>
        public void TimeOverlapWriteReference()
        {
            string data_string = "";
            // Holds the lock on the list while enumerating it, so the points cannot change
            // mid-loop under code that locks the same list.
            lock (OscSpectrumData)
            {
                foreach (DataPoint dp in OscSpectrumData)
                {
                    data_string += "," + dp.X.ToString(CultureInfo.InvariantCulture) + ":" + dp.Y.ToString(CultureInfo.InvariantCulture);
                }
            }
            // Drops the leading comma: points (1,2) and (3,4.5) give ",1:2,3:4.5" and then
            // "1:2,3:4.5"; an empty spectrum sends an empty string.
            data_string = data_string.TrimStart(',');
            dataService.WriteTimeOverlapReference(data_string, ProcessWriteTimeOverlapReference);
        }

        void SoftReset(bool b = true)
        {
            dataService.SoftReset(ProcessSoftReset);
        }

        /// <summary>
        /// Reads the integer after "RC:" and ends it at the next comma, or at a newline when there
        /// is no comma. For example, "SET,RC:5,OK" yields 5, sets the error state and looks up the
        /// long text. A zero or non-numeric code leaves the status as it was and clears nothing.
        /// </summary>
        private void CheckRC(string res)
        {
            if (!res.Contains("RC:"))
                return;
            int start = res.IndexOf("RC:") + 3;
            int lastComma = res.IndexOf(',', res.IndexOf("RC:"));
            if (lastComma < 0)
            {
                lastComma = res.IndexOf('\n', res.IndexOf("RC:"));
            }

            string rcString = res.Substring(start, lastComma - start);
            if (int.TryParse(rcString, out int rc))
            {
                if (rc == 0)
                    return;
                ErrorState.Val = true;
                ShortStatus.Val = "Error: " + rcString;
                LongStatus.Val = errors.LookupError(rc);
            }
        }

        public void QueryOPASpectrum()
        {
            dataService.QueryOPASpectrum(ProcessOscSpectrum);
        }

        private void ProcessBypassMode(string res)
        {
            CheckRC(res);
            OPAMode.Validate();
        }

        private void ProcessBypassMotorPosition(string res)
        {
            CheckRC(res);
            // Unblocks the thread waiting in SetBypassMotorBlocking, after the return code has
            // been checked.
            bypassMotorSemaphore.Release();
        }

        private void ProcessChangeState(string res)
        {
            CheckRC(res);
            PreampState.Validate();
            PowerampState.Validate();
        }

        /// <summary>
        /// Accepts STEP_CNT only when the second comma-separated field holds "RC:0", so the reply
        /// must have at least two fields. With STEP_CNT 1200 and cmprBasePosition 1000, CmprCnt
        /// becomes 200 and the absolute text becomes "Abs 1200". CmprCnt is re-validated whether or
        /// not the reply succeeded.
        /// </summary>
        private void ProcessCmpr(string res)
        {
            List<string> returnValues = res.Split(',').ToList();
            var tokenDictionary = GenerateTokenDictionary(returnValues);
            CheckRC(res);
            if (returnValues[1].Contains("RC:0"))
            {
                if (tokenDictionary.TryGetValue("STEP_CNT", out string position_str))
                {
                    if (int.TryParse(position_str, out int position))
                    {
                        CmprCnt.SetDiscrete(position - cmprBasePosition);
                        CmprCntAbsString.SetDiscrete("Abs " + position.ToString());
                        OnPropertyChanged("CmprCnt");
                    }
                }
            }
            CmprCnt.Validate();
        }

        private void ProcessPointingXY(string res)
        {
            CheckRC(res);
        }

        private void ProcessRunPointingOpti(string res)
        {
            List<string> returnValues = res.Split(',').ToList();
            var tokenDictionary = GenerateTokenDictionary(returnValues);
            CheckRC(res);            
            RunningPointingOpti.Validate();
            // Shows the raw reply in a message box on a background task so the callback does not
            // wait for the dialog to close.
            Task.Run(() => (MessageBox.Show(res)));
        }

        private void ProcessRunTimeOverlapOpti(string res)
        {
            List<string> returnValues = res.Split(',').ToList();
            var tokenDictionary = GenerateTokenDictionary(returnValues);
            CheckRC(res);
            RunningTimeOverlapOpti.Validate();
            Task.Run(() => (MessageBox.Show(res)));
        }

        /// <summary>
        /// Lets the base class process the reply first, then applies the OPA-specific tokens.
        /// OPA_STATE is handled before the power tokens, so a mode change in the same reply already
        /// affects which of them are shown.
        /// </summary>
        protected override void ProcessState(string res)
        {
            List<string> fields = res.Split(',').ToList();
            var tokenDictionary = GenerateTokenDictionary(fields);
            base.ProcessState(res);
            if (tokenDictionary.TryGetValue("OPA_STATE", out string str))
            {
                if (int.TryParse(str, out int val))
                {
                    // Any positive OPA_STATE means OPA mode and selects the OPA rep-rate table;
                    // zero or a negative value selects the base table.
                    if (val > 0)
                    {
                        settings.RepRateTable = ((OPASettings)settings).OPARepRateTable;
                        RepRateStrings = new ObservableCollection<string>(settings.RepRateTable.RepRates);
                        OPAMode.SetDiscrete(true);
                    }
                    else
                    {
                        settings.RepRateTable = settings.BaseRepRateTable;
                        RepRateStrings = new ObservableCollection<string>(settings.RepRateTable.RepRates);
                        OPAMode.SetDiscrete(false);
                    }
                }
            }
            // In OPA mode the wildcard value is pulse energy: OPA_ENG 0.0123 shows as "12.30 nJ".
            // Otherwise OUTPUT_PWR is shown in watts. Both are formatted with the current culture.
            if (tokenDictionary.TryGetValue("OPA_ENG", out str) && OPAMode.Val)
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    WildcardValueString.SetDiscrete((val * 1000).ToString("F2") + " nJ");
                }
            }
            else if (tokenDictionary.TryGetValue("OUTPUT_PWR", out str))
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    WildcardValueString.SetDiscrete(val.ToString("F2") + " W");
                }
            }
            // Outside OPA mode the OPA power is shown as "----"; in OPA mode a reply without
            // OPA_PWR leaves the previous text in place.
            if (tokenDictionary.TryGetValue("OPA_PWR", out str) && OPAMode.Val)
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val) && OPAMode.Val)
                {
                    OPAPowerValueString.SetDiscrete(val.ToString("F2") + " W");
                }
            }
            else if (!OPAMode.Val)
            {
                OPAPowerValueString.SetDiscrete("----");
            }
            if (tokenDictionary.TryGetValue("BYPASS_POSITION", out str))
            {
                if (int.TryParse(str, out int val))
                {
                    // Converts counts to degrees in floating point: 995 counts becomes 2.5
                    // degrees.
                    BypassMotorPosition = (double)val / kBypassCountsPerDeg;
                }
            }
            if (tokenDictionary.TryGetValue("PIEZO_X", out str))
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    PiezoXPosition = val;
                }
            }
            if (tokenDictionary.TryGetValue("PIEZO_Y", out str))
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    PiezoYPosition = val;
                }
            }
            if (tokenDictionary.TryGetValue("TIME_OVERLAP_POSITION", out str))
            {
                if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out double val))
                {
                    TimeOverlapPosition = val;
                }
            }
        }

        private void ProcessTimeOverlap(string res)
        {
            CheckRC(res);
        }

        private void ProcessSaveIndividualSetting(string res)
        {
            CheckRC(res);
        }

        /// <summary>
        /// Reloads the settings only when the second reply field holds "RC:0"; any other code has
        /// already been reported through CheckRC.
        /// </summary>
        protected override void ProcessSaveSettings(string res)
        {
            List<string> return_values = res.Split(',').ToList();
            CheckRC(res);
            if (!return_values[1].Contains("RC:0"))
            {
            }
            else
            {
                settings.LoadFromString(dataService.SettingsString);
                // Selects the last divisor entry; with four divisors DivIndex becomes 3.
                DivIndex.Val = settings.RepRateTable.RepRateDivisors.Count - 1;
                OnPropertyChanged("RepRateStrings");
                OnPropertyChanged("RepRateString");
            }
        }

        private void ProcessWriteTimeOverlapReference(string res)
        {
            CheckRC(res);
        }
    }
    /// <summary>
    /// Holds three delegates that each return an int, one each for the oscillator, preamp and power
    /// amplifier.
    /// </summary>
    public struct YFiPOH
    {
        public delegate int POHDelegate();

        public POHDelegate OscPOH;
        public POHDelegate PreampPOH;
        public POHDelegate PwrampPOH;

        public YFiPOH(POHDelegate osc_poh, POHDelegate preamp_poh, POHDelegate pwramp_poh)
        {
            OscPOH = osc_poh;
            PreampPOH = preamp_poh;
            PwrampPOH = pwramp_poh;
        }
    }
}
