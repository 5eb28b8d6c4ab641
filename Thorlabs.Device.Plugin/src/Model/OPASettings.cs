/*
 * Extends YFiSettings with OPA settings and a repetition-rate table. Each LaserSetting field is
 * built with its key name and registered in the base IntSettings, FSettings or StrSettings list
 * according to its value type. LoadFromString splits the comma-separated key:value text into a raw
 * dictionary and lets the base class parse the same string. It then builds OPARepRateTable from
 * that dictionary, _PrimitiveFreq and _OPAMaxRepRate.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.Device.Plugin.Model
{
    public class OPASettings : YFiSettings
    {
        public LaserSetting<int> _BypassMotorDebug = new LaserSetting<int>("BYPASS_MOTOR_DEBUG");
        public LaserSetting<int> _BypassMotorSetpointHp = new LaserSetting<int>("BYPASS_MOTOR_SETPOINT_HP");
        public LaserSetting<int> _BypassMotorSetpointOpa = new LaserSetting<int>("BYPASS_MOTOR_SETPOINT_OPA");

        public LaserSetting<int> _OPASpectrometerExp = new LaserSetting<int>("OPA_SPECTROMETER_EXPOSURE_US_MHZ");

        public LaserSetting<float> _OPAPowerOffset = new LaserSetting<float>("OPA_POWER_OFFSET");
        public LaserSetting<float> _OPAPowerScale = new LaserSetting<float>("OPA_POWER_SCALE");
        public LaserSetting<float> _OPAMaxRepRate = new LaserSetting<float>("OPA_MAX_REPRATE");

        public LaserSetting<float> _PiezoXMax = new LaserSetting<float>("PIEZO_X_MAX");
        public LaserSetting<float> _PiezoXMin = new LaserSetting<float>("PIEZO_X_MIN");
        public LaserSetting<float> _PiezoYMax = new LaserSetting<float>("PIEZO_Y_MAX");
        public LaserSetting<float> _PiezoYMin = new LaserSetting<float>("PIEZO_Y_MIN");
        public LaserSetting<float> _PiezoXSetpoint = new LaserSetting<float>("PIEZO_X_SETPOINT");
        public LaserSetting<float> _PiezoYSetpoint = new LaserSetting<float>("PIEZO_Y_SETPOINT");
        public LaserSetting<float> _TimeOverlapMax = new LaserSetting<float>("TIME_OVERLAP_MAX");
        public LaserSetting<float> _TimeOverlapMin = new LaserSetting<float>("TIME_OVERLAP_MIN");
        public LaserSetting<float> _TimeOverlapSetpoint = new LaserSetting<float>("TIME_OVERLAP_SETPOINT");

        public LaserSetting<String> _OPASpecSn = new LaserSetting<String>("OPA_SPECTROMETER_SN");

        /// <summary>
        /// Filled only by LoadFromString; until then it holds whatever a new RepRateTable starts
        /// with.
        /// </summary>
        public RepRateTable OPARepRateTable = new RepRateTable();

        /// <summary>
        /// Registration is by value type: a new field must be added both above and to the matching
        /// list here, or the base lists will not contain it.
        /// </summary>
        public OPASettings()
        {
            this.IntSettings.Add(_BypassMotorDebug);
            this.IntSettings.Add(_BypassMotorSetpointHp);
            this.IntSettings.Add(_BypassMotorSetpointOpa);
            this.IntSettings.Add(_OPASpectrometerExp);
            this.FSettings.Add(_OPAPowerOffset);
            this.FSettings.Add(_OPAPowerScale);
            this.FSettings.Add(_OPAMaxRepRate);
            this.FSettings.Add(_PiezoXMax);
            this.FSettings.Add(_PiezoXMin);
            this.FSettings.Add(_PiezoYMax);
            this.FSettings.Add(_PiezoYMin);
            this.FSettings.Add(_PiezoXSetpoint);
            this.FSettings.Add(_PiezoYSetpoint);
            this.FSettings.Add(_TimeOverlapMax);
            this.FSettings.Add(_TimeOverlapMin);
            this.FSettings.Add(_TimeOverlapSetpoint);
            this.StrSettings.Add(_OPASpecSn);
        }

        /// <summary>
        /// Parsing "A:1,B:2,junk" gives {A:"1", B:"2"}: entries without ':' are skipped, and
        /// anything after a second ':' is dropped. Keys and values are not trimmed, and a key seen
        /// twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public override void LoadFromString(String str)
        {
            var rawTable = new Dictionary<String, String>();
            var lines = str.Split(',').ToList();
            foreach (var curLine in lines)
            {
                if (curLine.Contains(':') == false)
                {
                    continue;
                }
                rawTable.Add(curLine.Split(':')[0], curLine.Split(':')[1]);
            }
            // Runs before LoadTable, so LoadTable receives _OPAMaxRepRate.Value as it stands after
            // the base parsing.
            base.LoadFromString(str);
            OPARepRateTable.LoadTable(rawTable, _PrimitiveFreq, _OPAMaxRepRate.Value);
        }
    }
}
