/*
 * Exercises the device plugin with no hardware: discovery against local laser hosts, parsing of a
 * settings reply into values and rep-rate tables, error-code lookup, the ValidatedVar interlocks
 * between controls of the laser and OPA models, the SDK's action list and power-on-hours query,
 * and timeout sweeps of the internal command queue. Classes that change the thread culture or
 * plugin settings do it in their constructor, which xUnit runs anew for each test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using LaserController;
using Newtonsoft.Json;
using Thorlabs.Device.Plugin.Model;
using Thorlabs.Device.Plugin.Plugin;
using Thorlabs.Device.Shared.Interfaces;
using Thorlabs.PluginInterfaces;
using Xunit;

namespace Thorlabs.Device.Tests
{
    public class PluginDiscoveryTests
    {
        /// <summary>
        /// Settings.Default is shared by the whole process, so each test here sets the networked
        /// address before it runs.
        /// </summary>
        public PluginDiscoveryTests()
        {
            // The second laser of the stand-in listens on this machine: nothing reaches the default address.
            Thorlabs.Device.Plugin.Properties.Settings.Default.NetworkAddress = "localhost";
        }

        public static IEnumerable<object[]> Entries()
        {
            yield return new object[] { "FSL1030X1", "FSLOPAX1", "HP", "L0000001", "127.0.0.1" };
            yield return new object[] { "FSL1030X2", "FSL1030X2", "X2", "L0000002", "localhost" };
            yield return new object[] { "FSLOPAX1", "FSLOPAX1", "OPA", "L0000002", "localhost" };
        }

        [Theory]
        [MemberData(nameof(Entries))]
        public void EachEntryListsOnlyItsOwnProduct(string product, string secondLaser, string entryName, string serial, string port)
        {
            // Any entry name other than HP or X2 builds the OPA entry.
            IPluginEntry entry = entryName == "HP" ? new YFiHPDevicePluginEntry() as IPluginEntry
                : entryName == "X2" ? new X2PluginEntry() as IPluginEntry : new OPAPluginEntry();

            // The using blocks dispose both hosts at the end of each row even when an assertion
            // fails.
            using (var local = new LaserControllerHost("FSL1030X1", "L0000001", 50000))
            using (var networked = new LaserControllerHost(secondLaser, "L0000002", 50001))
            {
                local.Start();
                networked.Start();

                // Each entry sees both lasers but must keep only the one of its own product, so a
                // single device is expected.
                DeviceInfo[] found = entry.GetAvailableDevices();

                DeviceInfo device = Assert.Single(found);
                Assert.Equal(serial, device.SerialNumber);
                Assert.Equal(product, device.Product);
                Assert.Equal(port, device.Port);
                Assert.Equal("1.0-standin", device.FWVersion);
                // The out overload on the base PluginEntry returns the count and, for one device,
                // a serials string equal to its serial.
                Assert.Equal(1, ((PluginEntry)entry).GetAvailableDevices(out string serials));
                Assert.Equal(serial, serials);
            }
        }

        [Fact]
        public void NoLaserListening_FindsNothing()
        {
            // No host is started, so nothing answers and discovery must yield an empty array
            // rather than throw.
            Assert.Empty(new YFiHPDevicePluginEntry().GetAvailableDevices());
        }
    }

    public class PluginSettingsTests : IDisposable
    {
        /// <summary>
        /// One reply line: the command name, RC:0, then NAME:VALUE pairs split by commas, list
        /// values split by backticks, and a closing newline. The YFi and OPA tests read different
        /// names from the same line.
        /// </summary>
        private const string Reply = "QUERY_SETTINGS,RC:0,COMPRESSOR_SETPOINT:12000,DDG_DIVISION:2,PRIMITIVE_FREQUENCY:40," +
            "PWRAMP_MAX_CURRENT:12.5,PWR_SPECTROMETER_SN:SP0001,OPA_MAX_REPRATE:10,PIEZO_X_MAX:5,OPA_SPECTROMETER_SN:SP0002," +
            "TIME_OVERLAP_MAX:10,TIME_OVERLAP_MIN:0.5,TIME_OVERLAP_SETPOINT:4.3," +
            "REP_RATE_DIVISORS:1`2`4`8,PWR_CURRENTS:10`8.5`7`5.5,DISPERSION_OFFSETS:100`200`300`400\n";

        /// <summary>
        /// Captured before the constructor replaces the culture, so Dispose can put back the runner
        /// thread's own culture.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public PluginSettingsTests()
        {
            // Parsing runs under the invariant culture unless a test sets another, so results
            // don't depend on the machine's locale.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }

        [Fact]
        public void YFiSettings_ReadValuesAndRepRateTable()
        {
            var settings = new YFiSettings();

            settings.LoadFromString(Reply);

            Assert.Equal(12000, settings._CmprSetpoint.Value);
            Assert.Equal(2, settings._DDGDiv.Value);
            Assert.Equal(12.5f, settings._PwrDiodeMaxCurrent.Value);
            Assert.Equal("SP0001", settings._PwrSpecSn.Value);
            // For the YFi settings the current table is the base table object itself.
            Assert.Same(settings.BaseRepRateTable, settings.RepRateTable);
            Assert.Equal(new[] { 1, 2, 4, 8 }, settings.RepRateTable.RepRateDivisors);
            // Rates are PRIMITIVE_FREQUENCY divided by each divisor, written with two decimals:
            // 40/1 = 40.00, 40/2 = 20.00, 40/4 = 10.00, 40/8 = 5.00.
            Assert.Equal(new[] { "40.00", "20.00", "10.00", "5.00" }, settings.RepRateTable.RepRates);
            Assert.Equal(new[] { 10f, 8.5f, 7f, 5.5f }, settings.RepRateTable.PowerDiodeCurrents);
            Assert.Equal(new[] { 100, 200, 300, 400 }, settings.RepRateTable.DispersionOffsets);
        }

        [Fact]
        public void OPASettings_CutTheOpaTableAtTheMaximumRepRate()
        {
            var settings = new OPASettings();

            settings.LoadFromString(Reply);

            Assert.Equal(10f, settings._OPAMaxRepRate.Value);
            Assert.Equal(5f, settings._PiezoXMax.Value);
            Assert.Equal("SP0002", settings._OPASpecSn.Value);
            Assert.Equal(new[] { 10f, 0.5f, 4.3f }, new[] { settings._TimeOverlapMax.Value, settings._TimeOverlapMin.Value, settings._TimeOverlapSetpoint.Value });
            // With OPA_MAX_REPRATE:10 only rates of at most 10 remain, divisors 4 and 8 (10.00 and
            // 5.00); currents and offsets are cut at the same positions, keeping their third and
            // fourth entries.
            Assert.Equal(new[] { 4, 8 }, settings.OPARepRateTable.RepRateDivisors);
            Assert.Equal(new[] { "10.00", "5.00" }, settings.OPARepRateTable.RepRates);
            Assert.Equal(new[] { 7f, 5.5f }, settings.OPARepRateTable.PowerDiodeCurrents);
            Assert.Equal(new[] { 300, 400 }, settings.OPARepRateTable.DispersionOffsets);
            // Cutting the OPA table leaves the base table whole.
            Assert.Equal(new[] { 1, 2, 4, 8 }, settings.BaseRepRateTable.RepRateDivisors);
        }

        [Fact]
        public void OPASettings_MaximumBelowEveryRate_LeavesTheOpaTableEmpty()
        {
            var settings = new OPASettings();

            // A maximum of 1 is below even the lowest rate, 5.00, so every row is cut.
            settings.LoadFromString(Reply.Replace("OPA_MAX_REPRATE:10", "OPA_MAX_REPRATE:1"));

            Assert.Empty(settings.OPARepRateTable.RepRateDivisors);
            Assert.Empty(settings.OPARepRateTable.RepRates);
            Assert.Equal(new[] { 1, 2, 4, 8 }, settings.BaseRepRateTable.RepRateDivisors);
        }

        [Fact]
        public void YFiSettings_ReadTheDevicesDotDecimalsOnACommaCulture()
        {
            // de-DE writes decimals with a comma, yet the dot values 12.5 and 8.5 must still
            // parse, so the parser can't rely on the current culture. Dispose restores the culture
            // afterwards.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var settings = new YFiSettings();

            settings.LoadFromString(Reply);

            Assert.Equal(12.5f, settings._PwrDiodeMaxCurrent.Value);
            Assert.Equal(new[] { 10f, 8.5f, 7f, 5.5f }, settings.RepRateTable.PowerDiodeCurrents);
        }
    }

    public class PluginErrorsTests
    {
        /// <summary>
        /// 12345 matches none of the listed codes and yields the fallback text with the number in
        /// decimal.
        /// </summary>
        [Theory]
        [InlineData(0x2328, "Server invalid arguments error")]
        [InlineData(0x03E9, "Virtual COM Port address invalid")]
        [InlineData(0x03EB, "Virtual COM port baud rate invalid")]
        [InlineData(0x232B, "Server load settings error")]
        [InlineData(0x232C, "Server save settings error")]
        [InlineData(0x80E8, "Client application timed out waiting for response")]
        [InlineData(12345, "Undefined error code 12345")]
        public void LookupError_GivesTheTextOfTheCode(int code, string text)
        {
            Assert.Equal(text, new Errors().LookupError(code));
        }
    }

    public class PluginInterlockTests
    {
        [Fact]
        public void SettingVal_InvalidatesSendsOnceAndDisablesUntilValidated()
        {
            var sent = new List<int>();
            var disabled = new List<bool>();
            // Values go to the send action passed in; each Disables callback is told false when
            // the control turns invalid and true when it is validated again.
            var divisor = new ValidatedVar<int>(true, sent.Add);
            divisor.Disables.Add(disabled.Add);

            // The first set sends 4 and leaves the variable invalid until Validate.
            divisor.Val = 4;
            divisor.Val = 8; // while the first is under way: kept, not sent

            Assert.Equal(new[] { 4 }, sent);
            Assert.Equal(8, divisor.Val);
            Assert.False(divisor.Valid);
            Assert.False(divisor.IsCtrlEnabled);
            Assert.Equal(new[] { false }, disabled);

            // Validate marks the value confirmed and tells each Disables callback true, once.
            divisor.Validate();

            Assert.True(divisor.Valid);
            Assert.True(divisor.IsCtrlEnabled);
            Assert.Equal(new[] { false, true }, disabled);
        }

        [Fact]
        public void YFiHPModel_InterlocksBetweenTheLaserControls()
        {
            var model = new YFiHPModel(new YFiDataService());

            // The rep rate can change only while the power amplifier is off.
            Assert.True(model.DivIndex.IsCtrlEnabled);
            // Turning the amplifier on must disable the rep-rate control, and turning it off must
            // enable it again.
            model.PowerampState.SetDiscrete(true);
            Assert.False(model.DivIndex.IsCtrlEnabled);
            model.PowerampState.SetDiscrete(false);
            Assert.True(model.DivIndex.IsCtrlEnabled);

            // A switching preamp holds the power amplifier; a switching power amplifier holds both others.
            model.PreampState.Invalidate();
            Assert.False(model.PowerampState.Valid);
            model.PreampState.Validate();
            model.PowerampState.Invalidate();
            Assert.False(model.PreampState.Valid);
            Assert.False(model.OscillatorState.Valid);
            model.PowerampState.Validate();

            // A rep-rate change holds the compressor and the diode current.
            model.DivIndex.Invalidate();
            Assert.False(model.CmprCnt.Valid);
            Assert.False(model.PowerAmpDiodeCurrent.Valid);
            model.DivIndex.Validate();

            // A soft reset holds every control until it answers.
            model.IsResetting.Invalidate();
            // Snapshot of all six laser controls after the reset starts; each must be invalid.
            var held = new[] { model.OscillatorState.Valid, model.PreampState.Valid, model.PowerampState.Valid,
                model.DivIndex.Valid, model.CmprCnt.Valid, model.PowerAmpDiodeCurrent.Valid };
            Assert.All(held, Assert.False);
            // Validating the reset alone must release every control it held.
            model.IsResetting.Validate();
            Assert.True(model.OscillatorState.Valid && model.PreampState.Valid && model.PowerampState.Valid &&
                model.DivIndex.Valid && model.CmprCnt.Valid && model.PowerAmpDiodeCurrent.Valid);
        }

        [Fact]
        public void OPAModel_OptimisationNeedsTheLaserOnAndHoldsTheOtherControls()
        {
            var model = new OPAModel(new YFiDataService());
            var changes = new List<string>();
            // Records the property names RunningPointingOpti raises, so the test can check that a
            // change of IsCtrlEnabled is announced.
            model.RunningPointingOpti.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Pointing optimisation needs preamp and power amplifier on and settled; OPA mode needs the amplifier off.
            Assert.False(model.RunningPointingOpti.IsCtrlEnabled);
            Assert.True(model.OPAMode.IsCtrlEnabled);
            model.PreampState.SetDiscrete(true);
            model.PowerampState.SetDiscrete(true);
            Assert.True(model.RunningPointingOpti.IsCtrlEnabled);
            Assert.True(model.RunningTimeOverlapOpti.IsCtrlEnabled);
            Assert.False(model.OPAMode.IsCtrlEnabled);
            // The enabled state changed because of other controls, and the test requires that
            // change to be raised as PropertyChanged.
            Assert.Contains(nameof(model.RunningPointingOpti.IsCtrlEnabled), changes);
            model.PreampState.Invalidate();
            Assert.False(model.RunningPointingOpti.IsCtrlEnabled);
            model.PreampState.Validate();

            // While it runs, the laser controls and the other optimisation wait for its answer.
            model.RunningPointingOpti.Invalidate();
            Assert.All(new[] { model.PreampState.Valid, model.PowerampState.Valid, model.PowerAmpDiodeCurrent.Valid,
                model.DivIndex.Valid, model.CmprCnt.Valid, model.RunningTimeOverlapOpti.Valid }, Assert.False);
            // The time-overlap optimisation stays disabled while the pointing one runs and is
            // enabled again once that one is validated.
            Assert.False(model.RunningTimeOverlapOpti.IsCtrlEnabled);
            model.RunningPointingOpti.Validate();
            Assert.True(model.RunningTimeOverlapOpti.IsCtrlEnabled);
        }
    }

    public class PluginSdkTests
    {
        [Fact]
        public void GetActions_ListsTheExportedActionsWithTheirParameters()
        {
            var sdk = new YFiHPSDK(new YFiDataService());

            // GetActions returns a JSON array of actions; ToDictionary also fails the test if two
            // actions share a name.
            List<DeviceAction> actions = JsonConvert.DeserializeObject<List<DeviceAction>>(sdk.GetActions());

            var byName = actions.ToDictionary(a => a.Name);
            // Exactly these four actions, compared in sorted order so their listed order doesn't
            // matter.
            Assert.Equal(new[] { "GetLogFile", "GetPOH", "GetSettingsString", "SetSettingsString" }, byName.Keys.OrderBy(n => n));
            Assert.Equal(BaseType.String, byName["GetLogFile"].ReturnType);
            ActionParameter date = Assert.Single(byName["GetLogFile"].Parameters);
            Assert.Equal("date_str", date.Name);
            Assert.Equal(BaseType.String, date.ParamType);
            Assert.Equal(BaseType.Void, byName["SetSettingsString"].ReturnType);
            ActionParameter settings = Assert.Single(byName["SetSettingsString"].Parameters);
            Assert.Equal("settings", settings.Name);
            Assert.Equal(BaseType.String, settings.ParamType);
            Assert.Empty(byName["GetPOH"].Parameters);
            Assert.Empty(byName["GetSettingsString"].Parameters);
        }

        [Fact]
        public void GetPOH_GivesTheModelsPowerOnHours()
        {
            var dataService = new YFiDataService();
            var model = new YFiHPModel(dataService);
            // SDK and model are built on the same data service object, and GetPOH must report the
            // values set on the model.
            var sdk = new YFiHPSDK(dataService);
            // As GET_SM_STATE reports them: seconds.
            model.OscPOH.SetDiscrete(1200 * 3600 + 1800);
            model.PreampPOH.SetDiscrete(1100 * 3600);
            model.PwrampPOH.SetDiscrete(3599);

            // Whole hours, comma-separated, oscillator then preamp then power amplifier: 4321800 s
            // gives 1200 with the 1800 s dropped, 3960000 s gives 1100, and 3599 s gives 0.
            sdk.InvokeQueryAction("GetPOH", out string poh);

            Assert.Equal("1200,1100,0", poh);
        }
    }

    public class PluginCommandQueueTests
    {
        [Fact]
        public void RemoveTimedOutCmds_CallsBackEachCommandItRemoves()
        {
            // SentQueue is internal, so it is looked up by name in the plugin assembly and driven
            // through reflection.
            Type type = typeof(YFiDataService).Assembly.GetType("Thorlabs.Device.Plugin.Model.SentQueue"); // internal
            object queue = Activator.CreateInstance(type);
            var answers = new List<string>();
            // The first command times out while the second's slow timeout callback runs.
            type.GetMethod("Enqueue").Invoke(queue, new object[] { "SET_TIME,RC:", new CmdCallback(answers.Add), 100 });
            type.GetMethod("Enqueue").Invoke(queue, new object[] { "GET_SM_STATE,RC:", new CmdCallback(r => Thread.Sleep(200)), 0 });

            // Two sweeps in a row, and answers must still hold a single entry: the first command's
            // callback runs once across both.
            type.GetMethod("RemoveTimedOutCmds").Invoke(queue, null);
            type.GetMethod("RemoveTimedOutCmds").Invoke(queue, null);

            Assert.Equal(new[] { "SET_TIME,RC:33000\n" }, answers);
        }
    }
}
