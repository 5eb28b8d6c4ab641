/*
 * Keeps the UI-bound state of a laser controller and turns user actions into commands on a
 * YFiDataService. Each writable ValidatedVar is built with a model method that sends its value
 * through the data service, passing a Process callback for the reply. A reply is a comma-separated
 * line whose second field carries RC:n and whose other fields are mostly KEY:VALUE pairs. The
 * callback checks the return code with CheckRC, writes the parsed values back with SetDiscrete and
 * calls Validate on the variables involved. Settings replies fill a shared YFiSettings, whose
 * rep-rate table then supplies the divisor index, the compressor base position and the recommended
 * current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using OxyPlot;
using Prism.Mvvm;
using System.IO;
using System.Windows;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Thorlabs.Device.Plugin.Model
{
    public class YFiHPModel : BindableBase
    {
        public ValidatedVar<bool> IsResetting { get; set; }
        public ValidatedVar<bool> ErrorState { get; set; }
        public ValidatedVar<bool> OscillatorState { get; set; }
        public ValidatedVar<bool> PreampState { get; set; }
        public ValidatedVar<bool> PowerampState { get; set; }
        public ValidatedVar<double> PowerAmpDiodeCurrent { get; set; }
        public ValidatedVar<string> RecommendedCurrentString { get; set; }
        public ValidatedVar<string> CmprCntAbsString { get; set; }
        public ValidatedVar<int> OscPOH { get; set; }
        public ValidatedVar<int> PreampPOH { get; set; }
        public ValidatedVar<int> PwrampPOH { get; set; }
        public ValidatedVar<int> DivIndex { get; set; }
        public ValidatedVar<string> OutputEngValueString { get; set; }
        public ValidatedVar<string> OutputPwrValueString { get; set; }
        public ValidatedVar<string> LongStatus { get; set; }
        public ValidatedVar<string> RepRateString { get; set; }
        public ValidatedVar<string> ShortStatus { get; set; }
        public ValidatedVar<int> CmprCnt { get; set; }
        bool canChangeRepRate = false;

        /// <summary>
        /// Absolute compressor step count that CmprCnt is measured from. It is reloaded from the
        /// rep-rate table's DispersionOffsets whenever the divisor index is set from a reply, so
        /// the same displayed count means a different absolute position at each rep rate.
        /// </summary>
        protected int cmprBasePosition = 0;
        protected Errors errors = new Errors();
        protected ObservableCollection<string> repRateStrings = new ObservableCollection<string>();
        protected List<DataPoint> oscSpectrumData;
        protected List<DataPoint> refSpectrumData;
        public List<DataPoint> OscSpectrumData
        {
            get => oscSpectrumData;
            set => SetProperty(ref oscSpectrumData, value);
        }
        public List<DataPoint> RefSpectrumData
        {
            get => refSpectrumData;
            set => SetProperty(ref refSpectrumData, value);
        }
        public ObservableCollection<string> RepRateStrings
        {
            get => repRateStrings;
            set => SetProperty(ref repRateStrings, value);
        }

        protected YFiDataService dataService;
        /// <summary>
        /// Shared by every callback. LoadFromString replaces its rep-rate table, so DivIndex values
        /// only make sense against the table loaded last.
        /// </summary>
        protected YFiSettings settings;
        public YFiHPModel(YFiDataService data_service)
        {
            dataService = data_service;

            // Save-settings, query-settings and log replies come back through these slots on the
            // data service rather than through a per-call callback argument.
            dataService.SetSettingsCallback = new CmdCallback(ProcessSaveSettings);
            dataService.QuerySettingsCallback = new CmdCallback(ProcessQuerySettings);


            dataService.GetLogFileCallback = new CmdCallback(ProcessLogFile);


            OnPropertyChanged("PreampState");
            OnPropertyChanged("PowerampState");
            OnPropertyChanged("oscSpectrumData");
            OnPropertyChanged("refSpectrumData");

            settings = new YFiSettings();

            oscSpectrumData = new List<DataPoint>();
            refSpectrumData = new List<DataPoint>();


            // Variables built with false and no method are display-only. Those built with true get
            // the model method that pushes a new value to the controller.
            OscPOH = new ValidatedVar<int>(false);
            PreampPOH = new ValidatedVar<int>(false);
            PwrampPOH = new ValidatedVar<int>(false);
            PowerAmpDiodeCurrent = new ValidatedVar<double>(true, SetPowerDiodeCurrent);
            CmprCntAbsString = new ValidatedVar<string>(false);
            CmprCnt = new ValidatedVar<int>(true, SetCmprCnt);
            DivIndex = new ValidatedVar<int>(true, SetRepRate);
            OscillatorState = new ValidatedVar<bool>(true, SetOscState);
            PowerampState = new ValidatedVar<bool>(true, SetPwrampState);
            PreampState = new ValidatedVar<bool>(true, SetPreampState);
            ErrorState = new ValidatedVar<bool>(false);
            IsResetting = new ValidatedVar<bool>(true, SoftReset);
            LongStatus = new ValidatedVar<string>(false);
            OutputEngValueString = new ValidatedVar<string>(false);
            OutputPwrValueString = new ValidatedVar<string>(false);
            RecommendedCurrentString = new ValidatedVar<string>(false);
            RepRateString = new ValidatedVar<string>(false);
            ShortStatus = new ValidatedVar<string>(false);

            // Each Disables entry is a delegate that copies the flag it receives onto another
            // variable's Valid. This ties the oscillator, amplifier, rate, compressor and current
            // controls to each other and to IsResetting.
            OscillatorState.Disables.Add(x => PowerampState.Valid = x);
            PreampState.Disables.Add(x => PowerampState.Valid = x);
            PowerampState.Disables.Add(x => PreampState.Valid = x);
            PowerampState.Disables.Add(x => OscillatorState.Valid = x);
            DivIndex.Disables.Add(x => CmprCnt.Valid = x);
            DivIndex.Disables.Add(x => PowerAmpDiodeCurrent.Valid = x);
            IsResetting.Disables.Add(x => OscillatorState.Valid = x);
            IsResetting.Disables.Add(x => PowerampState.Valid = x);
            IsResetting.Disables.Add(x => PreampState.Valid = x);
            IsResetting.Disables.Add(x => DivIndex.Valid = x);
            IsResetting.Disables.Add(x => CmprCnt.Valid = x);
            IsResetting.Disables.Add(x => PowerAmpDiodeCurrent.Valid = x);
            // The predicate given here is true only while the power amp is off, and it links
            // DivIndex's validity to PowerampState.
            ValidatedVar<bool>.LinkValid(PowerampState, DivIndex, () => !PowerampState.Val);

            // Starting status is no error, an empty detail text and a short status of "Ok".
            ErrorState.SetDiscrete(false);
            LongStatus.SetDiscrete("");
            ShortStatus.SetDiscrete("Ok");


            // The controller reports power-on counts, and the data service receives them through
            // these delegates divided by 3600 in integer arithmetic, so 7199 gives 1.
            data_service.POH = new YFiPOH(() => OscPOH.Val / 3600, () => PreampPOH.Val / 3600, () => PwrampPOH.Val / 3600);
        }



        #region Exposed model methods

        public static void ReturnVoid(bool inp) { }

        public void Init()
        {

        }

        

        /// <summary>
        /// Rebuilds the reference spectrum from a text file with one "x,y" pair per line. A path
        /// containing "None" skips reading and leaves the list empty.
        /// </summary>
        public void LoadRefSpectrum(string path)
        {
            refSpectrumData = new List<DataPoint>();

            if (!path.Contains("None"))
            {
                try
                {
                    // populate ref spectrum
                    foreach (string str in System.IO.File.ReadLines(path))
                    {
                        // Both columns are parsed with the invariant culture, so "1030.5,0.82"
                        // gives DataPoint(1030.5, 0.82); columns after the second are ignored.
                        refSpectrumData.Add(
                            new DataPoint(double.Parse(str.Split(',')[0], CultureInfo.InvariantCulture), double.Parse(str.Split(',')[1], CultureInfo.InvariantCulture)));
                    }
                }
                catch (Exception)
                {
                    // A bad or missing line ends the loop, and the points read before it stay in
                    // the list.
                    MessageBox.Show("Error: Cannot read reference spectrum file: " + path);
                }
            }

            // The field was assigned directly, bypassing SetProperty, so the change is raised here
            // on every path, including the "None" case.
            OnPropertyChanged("RefSpectrumData");
        }

        public void MotorReset()
        {
            // ProcessMCReset handles the reply and sets CmprCnt to 0 when the reply is RC:0.
            dataService.MotorReset(ProcessMCReset);
        }

        public void PowerDown()
        {
            dataService.PowerDown();            
        }

        public void SetPowerDiodeCurrent(double current)
        {
            dataService.SetPowerAmpDiodeCurrent(current, ProcessPowerAmpDiodeCurrent);
        }

        public void SetCmprCnt(int setpoint)
        {
            // The UI value is relative, so the base is added back before sending. With a base of
            // 1200, a setpoint of 50 sends 1250.
            dataService.SetCompressorOffset(setpoint + cmprBasePosition, ProcessCmpr);
        }

        public void SetOscState(bool on)
        {
            // All three stage setters flush the service queues first and share ProcessChangeState
            // for the reply.
            dataService.FlushQs();
            dataService.SetOscState(on, ProcessChangeState);
        }

        public void SetPreampState(bool on)
        {
            dataService.FlushQs();
            dataService.SetPreampState(on, ProcessChangeState);
        }

        public void SetPwrampState(bool on)
        {
            dataService.FlushQs();
            dataService.SetPwrampState(on, ProcessChangeState);
        }

        public void SetRepRate(int index)
        {
            // The divisor value is sent, not the index. With divisors {1, 2, 4}, index 2 sends 4.
            dataService.SetRepRate(settings.RepRateTable.RepRateDivisors[index], ProcessRepRate);
        }

        public void ModelSoftReset()
        {
            // IsResetting was built with SoftReset as its method. ProcessSoftReset validates it
            // again once the controller answers.
            IsResetting.Val = true;
        }


        private void SoftReset(bool b = true)
        {
            dataService.SoftReset(ProcessSoftReset);
        }

        /// <summary>
        /// Pulls the number after "RC:" up to the next comma, or up to a newline if no comma
        /// follows. For "SET_X,RC:5,A:1" it reads "5", raises the error state and fills LongStatus
        /// from the error table. Text that does not parse as an integer is ignored.
        /// </summary>
        private void CheckRC(string res)
        {
            if (!res.Contains("RC:")) return;
            string rc_string;
            int rc_int;
            int rc_start = res.IndexOf("RC:") + 3;
            int rc_end = res.IndexOf(',', res.IndexOf("RC:"));
            if (rc_end < 0) rc_end = res.IndexOf('\n', res.IndexOf("RC:"));
            rc_string = res.Substring(rc_start, rc_end - rc_start);
            if (int.TryParse(rc_string, out rc_int))
            {
                if (rc_int == 0)
                {
                    //If DS is currently entering an RC != 0 state, and the response is from a get_SM_state, clear the error state
                    if (ErrorState.Val && res.Contains("GET_SM_STATE,RC:"))
                    {
                        if (LongStatus.Val.Contains("Master key"))
                        {
                            ErrorState.SetDiscrete(false);
                            ShortStatus.SetDiscrete("OK");
                            LongStatus.SetDiscrete("");
                        }
                    }
                    return;
                }
                else
                {
                    // These use Val rather than SetDiscrete, unlike the clearing branch above.
                    ErrorState.Val = true;
                    ShortStatus.Val = "Error: " + rc_string;
                    LongStatus.Val = errors.LookupError(rc_int);
                }
            }
            else return; //Unable to parse
        }

        public void GetState()
        {
            dataService.GetState(ProcessState);
        }

        public void GetSettingsString()
        {
            dataService.GetSettingsString();
        }

        public void QuerySpectrum()
        {
            dataService.QuerySpectrum(ProcessOscSpectrum);
        }




        public void SetTime()
        {
            dataService.SetTime(ProcessSetTime);
        }

        #endregion



        #region Command Callbacks

        private void ProcessChangeState(string res)
        {
            CheckRC(res);
            PreampState.Validate();
            PowerampState.Validate();
        }

        /// <summary>
        /// Converts the controller's absolute STEP_CNT to the relative count shown in CmprCnt. With
        /// a base of 1200, STEP_CNT:1250 shows 50 and "Abs 1250".
        /// </summary>
        private void ProcessCmpr(string res)
        {
            int stepcnt;
            string stepcnt_string;

            List<string> tokenized = new List<string>(res.Split(','));
            Dictionary<string, string> tokens;

            CheckRC(res);

            tokens = GenerateTokenDictionary(tokenized);

            // The return code is read from the second comma field, so a reply needs at least two
            // fields.
            if (tokenized[1].Contains("RC:0"))
            {
                if (tokens.TryGetValue("STEP_CNT", out stepcnt_string))
                {
                    if (int.TryParse(stepcnt_string, out stepcnt))
                    {
                        CmprCnt.SetDiscrete(stepcnt - cmprBasePosition);
                        CmprCntAbsString.SetDiscrete("Abs " + stepcnt.ToString());
                        OnPropertyChanged("CmprCnt");
                    }
                }
            }

            // Validate runs whether or not the reply succeeded.
            CmprCnt.Validate();
        }

        protected void ProcessLogFile(string res)
        {
            List<string> tokenized = new List<string>(res.Split(','));

            // A reply with a non-zero code goes through CheckRC for the status display and opens
            // no dialog.
            CheckRC(res);

            if (!tokenized[1].Contains("RC:0"))
            {
                return;
            }
            else
            {
                // The save dialog is queued onto the application dispatcher so that it runs on the
                // UI thread.
                Application.Current.Dispatcher.InvokeAsync(() => SaveLogDialog(res));
            }



        }

        protected void SaveLogDialog(string res)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            if (res.Contains("RC:0"))
            {
                try
                {
                    // Tabs in the reply become line breaks, and everything after the first "DATA:"
                    // is written. For "LOG,RC:0,DATA:a\tb" the file contains "a", a newline and
                    // "b".
                    res = res.Replace('\t', '\n');
                    if (sfd.ShowDialog() == true)
                    {
                        File.WriteAllText(sfd.FileName, res.Substring(res.IndexOf("DATA:") + 5, res.Length - res.IndexOf("DATA:") - 5));
                        MessageBox.Show("Log file saved to " + sfd.FileName);
                    }
                }
                catch
                {
                    // Any exception from the dialog or the write ends up here, including a missing
                    // "DATA:" marker.
                    MessageBox.Show("Invalid save directory");
                }
            }
            else
            {
                MessageBox.Show("Error loading log file from controller.");
            }
        }

        /// <summary>
        /// Reads the CURRENT value from a successful reply with the invariant culture and stores
        /// it, then validates the current control whatever the outcome.
        /// </summary>
        protected void ProcessPowerAmpDiodeCurrent(string res)
        {
            double current;
            string current_string;

            List<string> tokenized = new List<string>(res.Split(','));
            Dictionary<string, string> tokens = GenerateTokenDictionary(tokenized);


            CheckRC(res);

            if (tokenized[1].Contains("RC:0"))
            {
                if (tokens.TryGetValue("CURRENT", out current_string))
                {
                    if (double.TryParse(current_string, NumberStyles.Float, CultureInfo.InvariantCulture, out current))
                    {
                        PowerAmpDiodeCurrent.Val = current;
                    }
                }
            }
            

            PowerAmpDiodeCurrent.Validate();
        }

        /// <summary>
        /// Applies a periodic state reply. Each key is optional and is applied only if present and
        /// parseable, so a partial reply updates only the fields it carries.
        /// </summary>
        protected virtual void ProcessState(string res)
        {
            double val_float;
            int val_int;
            string tempStr;

            List<string> tokenized = new List<string>(res.Split(','));
            Dictionary<string, string> tokens = GenerateTokenDictionary(tokenized);

            CheckRC(res);

            // The reported current is applied only while the control is valid, and only when it
            // differs from the held value.
            if (tokens.TryGetValue("PWR_DIODE_CURRENT", out tempStr) && PowerAmpDiodeCurrent.Valid)
            {
                if (double.TryParse(tempStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val_float))
                {
                    if (PowerAmpDiodeCurrent.Val != val_float)
                    {
                        PowerAmpDiodeCurrent.SetDiscrete(val_float);
                    }
                }
            }

            if (tokens.TryGetValue("OUTPUT_PWR", out tempStr))
            {
                if (double.TryParse(tempStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val_float))
                {
                    // F2 formatting uses the current culture. A value of 3.456 shows as "3.46 W".
                    OutputPwrValueString.SetDiscrete(val_float.ToString("F2") + " W");
                }
            }

            if (tokens.TryGetValue("OUTPUT_ENG", out tempStr))
            {
                if (double.TryParse(tempStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val_float))
                {
                    OutputEngValueString.SetDiscrete(val_float.ToString("F2") + " uJ");
                }
            }

            if (tokens.TryGetValue("DISPERSION_OFFSET", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    // The compressor count is refreshed only while CmprCnt is valid, using the
                    // same relative conversion as ProcessCmpr.
                    if (CmprCnt.Valid)
                    {
                        CmprCnt.SetDiscrete(val_int - cmprBasePosition);
                        CmprCntAbsString.SetDiscrete("Abs " + val_int.ToString());
                        OnPropertyChanged("CmprCnt");
                    }
                }
            }

            if (tokens.TryGetValue("DDG_DIVISOR", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    // DivIndex is the position of the reported divisor in the table. The base
                    // position and the recommended current are read at that same index, so the
                    // divisor, offset and current lists must stay aligned.
                    DivIndex.SetDiscrete(settings.RepRateTable.RepRateDivisors.IndexOf(val_int));
                    cmprBasePosition = settings.RepRateTable.DispersionOffsets[DivIndex.Val];
                    RecommendedCurrentString.SetDiscrete("Recommended " + settings.RepRateTable.PowerDiodeCurrents[DivIndex.Val].ToString("F2") + " A");
                }
            }

            if (tokens.TryGetValue("ON_STATE", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    // ON_STATE is a level in which each stage adds to the previous one: 1 turns on
                    // the oscillator, 2 adds the preamp and 3 adds the power amp. Zero and any
                    // unknown value turn all three off.
                    switch (val_int)
                    {
                        case 0:
                            OscillatorState.SetDiscrete(false);
                            PreampState.SetDiscrete(false);
                            PowerampState.SetDiscrete(false);
                            break;
                        case 1:
                            OscillatorState.SetDiscrete(true);
                            PreampState.SetDiscrete(false);
                            PowerampState.SetDiscrete(false);
                            break;
                        case 2:
                            OscillatorState.SetDiscrete(true);
                            PreampState.SetDiscrete(true);
                            PowerampState.SetDiscrete(false);
                            break;
                        case 3:
                            OscillatorState.SetDiscrete(true);
                            PreampState.SetDiscrete(true);
                            PowerampState.SetDiscrete(true);
                            break;
                        default:
                            OscillatorState.SetDiscrete(false);
                            PreampState.SetDiscrete(false);
                            PowerampState.SetDiscrete(false);
                            break;
                    }
                }
            }

            if (tokens.TryGetValue("REPETITION_RATE", out tempStr))
            {
                if (double.TryParse(tempStr, NumberStyles.Float, CultureInfo.InvariantCulture, out val_float))
                {
                    RepRateString.SetDiscrete(val_float.ToString("F2") + " MHz");
                }
            }

            // Power-on counts are stored raw; the division by 3600 happens only in the delegates
            // given to the data service.
            if (tokens.TryGetValue("OSC_POH", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    OscPOH.SetDiscrete(val_int);
                }
            }

            if (tokens.TryGetValue("PREAMP_POH", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    PreampPOH.SetDiscrete(val_int);
                }
            }

            if (tokens.TryGetValue("PWRAMP_POH", out tempStr))
            {
                if (int.TryParse(tempStr, out val_int))
                {
                    PwrampPOH.SetDiscrete(val_int);
                }
            }
        }

        protected void ProcessMCReset(string res)
        {
            List<string> tokenized = new List<string>(res.Split(','));

            CheckRC(res);

            if (tokenized[1].Contains("RC:0"))
            {
                CmprCnt.SetDiscrete(0);
            }
        }

        /// <summary>
        /// Builds the oscillator spectrum from every "x:y" field of a successful reply. Fields
        /// without exactly one colon, and fields whose parts do not both parse as numbers (such as
        /// "RC:0"), are skipped. For "SPEC,RC:0,1030.1:0.5" the result is one point (1030.1, 0.5).
        /// </summary>
        protected void ProcessOscSpectrum(string res)
        {
            bool success = false;
            double xvalue = 0.0;
            double yvalue = 0.0;
            List<string> xy = new List<string>();
            List<string> tokenized = new List<string>(res.Split(','));
            List<DataPoint> spec = new List<DataPoint>();

            CheckRC(res);

            if (!tokenized[1].Contains("RC:0"))
            {
                return;
            }

            foreach (string token in tokenized)
            {
                if (!tokenized[1].Contains("RC:0"))
                {
                    return;
                }

                xy = new List<string>(token.Split(':'));

                if (xy.Count != 2) //Invalid data.  The above lines may be technically redundant
                {
                    continue;
                }

                success = double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out xvalue);
                if (success)
                {
                    success &= double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out yvalue);
                }

                if (success)
                {
                    spec.Add(new DataPoint(xvalue, yvalue));
                }

            }

            // Assigning through the property raises the change notification for the plot.
            OscSpectrumData = spec;
        }

        /// <summary>
        /// Keeps the raw reply in the data service for a later save, then loads the settings and
        /// rebuilds the rate choices and the current divisor index from DDG_DIVISION. Exceptions
        /// raised during loading are shown in a message box.
        /// </summary>
        protected virtual void ProcessQuerySettings(string res)
        {
            CheckRC(res);

            dataService.SettingsString = res;
            try
            {
                settings.LoadFromString(res);
                RepRateStrings = new ObservableCollection<string>(settings.RepRateTable.RepRates);
                DivIndex.SetDiscrete(settings.RepRateTable.RepRateDivisors.IndexOf(settings._DDGDiv.Value));
                cmprBasePosition = settings.RepRateTable.DispersionOffsets[DivIndex.Val];
                // The base was just set from the same table entry, so this always yields 0.
                CmprCnt.SetDiscrete(settings.RepRateTable.DispersionOffsets[DivIndex.Val] - cmprBasePosition);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Applies a rate-change reply. The divisor sets the index, base position, rate label and
        /// recommended current, and a reported diode current is applied as well.
        /// </summary>
        protected void ProcessRepRate(string res)
        {
            bool success;
            double dbl_val;
            int int_val = 1;
            string tempStr;

            List<string> tokenized = new List<string>(res.Split(','));
            Dictionary<string, string> tokens = GenerateTokenDictionary(tokenized);

            CheckRC(res);

            if (tokenized[1].Contains("RC:0"))
            {
                if (tokens.TryGetValue("DIV", out tempStr))
                {
                    success = int.TryParse(tempStr, out int_val);
                    if (success)
                    {
                        DivIndex.SetDiscrete(settings.RepRateTable.RepRateDivisors.IndexOf(int_val));
                        cmprBasePosition = settings.RepRateTable.DispersionOffsets[DivIndex.Val];
                        // The rate label comes from the local table rather than from the device.
                        RepRateString.SetDiscrete(settings.RepRateTable.RepRates[DivIndex.Val] + " MHz");
                        RecommendedCurrentString.SetDiscrete("Recommended " + settings.RepRateTable.PowerDiodeCurrents[DivIndex.Val].ToString("F2") + " A");
                    }
                }

                if (tokens.TryGetValue("PWR_DIODE_CURRENT", out tempStr))
                {
                    success = double.TryParse(tempStr, NumberStyles.Float, CultureInfo.InvariantCulture, out dbl_val);
                    if (success)
                    {
                        PowerAmpDiodeCurrent.SetDiscrete(dbl_val);
                    }
                }
            }

            // These three controls are validated even when the reply failed.
            CmprCnt.Validate();
            PowerAmpDiodeCurrent.Validate();
            DivIndex.Validate();
        }

        /// <summary>
        /// Reloads settings from the SettingsString that ProcessQuerySettings stored, so a query
        /// must have completed before a save reply is handled.
        /// </summary>
        protected virtual void ProcessSaveSettings(string res)
        {
            List<string> tokenized = new List<string>(res.Split(','));

            CheckRC(res);

            if (!tokenized[1].Contains("RC:0"))
            {
                return;
            }
            else
            {
                settings.LoadFromString(dataService.SettingsString);
                // The last table entry is selected; with four divisors the index becomes 3.
                DivIndex.Val = settings.RepRateTable.RepRateDivisors.Count - 1;

                OnPropertyChanged("RepRateStrings");
                OnPropertyChanged("RepRateString");
            }
        }

        /// <summary>
        /// Clears the error display when the reply's RC is 0, then validates IsResetting and the
        /// controls it lists in Disables apart from OscillatorState.
        /// </summary>
        protected void ProcessSoftReset(string res)
        {
            int int_val;

            List<string> tokenized = new List<string>(res.Split(','));

            Dictionary<string, string> tokens = GenerateTokenDictionary(tokenized);

            CheckRC(res);

            if (int.TryParse(tokens["RC"], out int_val))
            {
                if (int_val == 0)
                {
                    ErrorState.Val = false;
                    ShortStatus.Val = "OK";
                    LongStatus.Val = "";
                }
            }

            IsResetting.Validate();
            PreampState.Validate();
            PowerampState.Validate();
            DivIndex.Validate();
            CmprCnt.Validate();
            PowerAmpDiodeCurrent.Validate();
        }

        protected void ProcessSetTime(string res)
        {
            CheckRC(res);
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Maps each field that contains a colon to the text before its first colon and the text
        /// between its first and second colons. A repeated key makes Add throw, so each key may
        /// appear only once per reply.
        /// </summary>
        protected Dictionary<string, string> GenerateTokenDictionary(List<string> tokens)
        {
            Dictionary<string, string> tokenDictionary = new Dictionary<string, string>();
            foreach (string str in tokens)
            {
                if (str.Contains(':'))
                {
                    tokenDictionary.Add(str.Split(':')[0], str.Split(':')[1]);
                }
            }
            return tokenDictionary;
        }

        /// <summary>
        /// Returns false when the text after the first colon contains any '0', so "X:0" and "X:10"
        /// both give false and "X:1" gives true. The token must contain a colon.
        /// </summary>
        public static bool ParseStateFromToken(string token)
        {
            if (token.Split(':')[1].Contains("0"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion
    }
}
