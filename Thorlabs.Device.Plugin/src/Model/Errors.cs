/*
 * Maps each ErrorLUT member to a readable message and turns integer error codes into those
 * messages. The constructor fills the table once. LookupError casts the integer to ErrorLUT and
 * reads the table, falling back to "Undefined error code" plus the number when the code has no
 * entry. Messages are grouped by the subsystem in each key's prefix: virtual COM port, laser diode
 * and TEC drivers, the DDG, AD/DA, state machine, CPLD and stepper motors, server, spectrometer,
 * IO manager, settings, OPA and bypass motor.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.Device.Plugin.Model
{
    public class Errors
    {
        /// <summary>
        /// The table is keyed by ErrorLUT, so an integer code must be cast before lookup, as
        /// LookupError does; the field is internal and assignable, so other code in the assembly
        /// can read, add or replace entries after construction.
        /// </summary>
        internal Dictionary<ErrorLUT, String> error_dict_;

        /// <summary>
        /// Entries are set through the indexer, not Add, so if two ErrorLUT members share an
        /// underlying value the later line overwrites the earlier message instead of throwing. Line
        /// order has no other effect on lookup, and a member missing from this list gets the
        /// undefined-code text from LookupError.
        /// </summary>
        public Errors()
        {
            error_dict_ = new Dictionary<ErrorLUT, string>();

            // A_OK maps to "No Error", so LookupError returns text even on success; to tell
            // success from failure, compare the code rather than test the message.
            error_dict_[ErrorLUT.A_OK] = "No Error";
            error_dict_[ErrorLUT.API_ERR] = "API Error Undefined";
            // These entries have no subsystem prefix and cover handles, string formatting, buffer
            // size and mutex locking; LookupError returns them like any other entry.
            error_dict_[ErrorLUT.OBJ_HANDLE_ERR] = "Object handle error";
            error_dict_[ErrorLUT.STR_FMT_ERR] = "String format error";
            error_dict_[ErrorLUT.BUFF_OVERFLOW] = "Buffer overflow";
            error_dict_[ErrorLUT.MUTEX_LOCK_ERR] = "Mutex lock error";
            // The controller entries cover logoff and setting the controller clock, then three
            // separate keys for loading, writing and updating the power-on hour count.
            error_dict_[ErrorLUT.POWER_DOWN] = "Controller computer logoff error";
            error_dict_[ErrorLUT.SET_TIME_ERROR] = "Error setting controller date and time";
            error_dict_[ErrorLUT.LOAD_POH_ERR] = "Error loading power on hours";
            error_dict_[ErrorLUT.WRITE_POH_ERR] = "Error writing power on hours";
            error_dict_[ErrorLUT.UPDATE_POH_ERR] = "Error updating power on hours";
            // All serial-link messages use the VCP prefix. There are separate keys for opening,
            // configuring, baud rate, stop bits, reading, writing, timing out, an uninitialised
            // port and failing to locate the port.
            error_dict_[ErrorLUT.VCP_ADDR_INVALID] = "Virtual COM Port address invalid";
            error_dict_[ErrorLUT.VCP_CANNOT_OPEN] = "Virtual COM port cannot open";
            error_dict_[ErrorLUT.VCP_INVALID_BAUD] = "Virtual COM port baud rate invalid";
            error_dict_[ErrorLUT.VCP_INVALID_STOP_BITS] = "Virtual COM port stop bits invalid";
            error_dict_[ErrorLUT.VCP_ERR_CONFIGURE] = "Virtual COM port configuration error";
            error_dict_[ErrorLUT.VCP_ERR_WRITE] = "Virtual COM port write error";
            error_dict_[ErrorLUT.VCP_ERR_UNINIT] = "Virtual COM port not initialized";
            error_dict_[ErrorLUT.VCP_ERR_READ] = "Virtual COM port read error";
            error_dict_[ErrorLUT.VCP_TIMEOUT] = "Virtual COM port timeout";
            error_dict_[ErrorLUT.VCP_ALREADY_OPEN] = "Virtual COM port already open";
            error_dict_[ErrorLUT.VCP_CANNOT_FIND_ADDR] = "Cannot locate serial port";
            // Laser diode driver messages: the *_RET_ERR keys cover a reply whose control,
            // address, sequence or checksum field is wrong, as their texts state, and are kept
            // apart from the set, get and reset command failures.
            error_dict_[ErrorLUT.MLDD_INIT_ERR] = "Laser diode intialization errror";
            error_dict_[ErrorLUT.MLDD_SET_PARAM_ERR] = "Laser diode set parameter error";
            error_dict_[ErrorLUT.MLDD_SET_CURRENT_ERR] = "Laser diode set current error";
            error_dict_[ErrorLUT.MLDD_INVALID_RETURN] = "Laser diode invalid return code";
            error_dict_[ErrorLUT.MLDD_CTRL_RET_ERR] = "Laser diode invalid rc control value";
            error_dict_[ErrorLUT.MLDD_ADDR_RET_ERR] = "Laser diode invalid rc address value";
            error_dict_[ErrorLUT.MLDD_SEQ_RET_ERR] = "Laser diode invalid rc sequence value";
            error_dict_[ErrorLUT.MLDD_CSUM_RET_ERR] = "Laser diode invalid rc checksum value";
            error_dict_[ErrorLUT.MLDD_GET_PARAM_ERR] = "Laser diode get parameter error";
            error_dict_[ErrorLUT.MLDD_GET_SN_ERR] = "Laser diode get serial number error";
            error_dict_[ErrorLUT.MLDD_GET_STATUS_ERR] = "Laser diode get status error";
            error_dict_[ErrorLUT.MLDD_GET_CURRENT_ERR] = "Laser diode get current error";
            error_dict_[ErrorLUT.MLDD_RESET_ERR] = "Laser diode reset error";
            error_dict_[ErrorLUT.MLDD_EMPTY_BUFFER] = "Laser diode empty buffer";
            // TEC driver messages follow the same init, set, get and reset pattern as the laser
            // diode group, plus an enable failure.
            error_dict_[ErrorLUT.MLTEC_INIT_ERR] = "TEC driver intialization error";
            error_dict_[ErrorLUT.MLTEC_SET_PARAM_ERR] = "TEC driver set parameter error";
            error_dict_[ErrorLUT.MLTEC_ENABLE_ERR] = "TEC driver enable error";
            error_dict_[ErrorLUT.MLTEC_RESET_ERR] = "TEC driver reset error";
            error_dict_[ErrorLUT.MLTEC_GET_SN_ERR] = "TEC driver get serial number error";
            error_dict_[ErrorLUT.MLTEC_GET_PARAM_ERR] = "TEC driver get parameter error";
            // Delay generator keys use both the T560DDG_ and the T560_ prefix. Each set and get
            // action on channel, delay, polarity, width, trigger level, termination and division
            // has its own key.
            error_dict_[ErrorLUT.T560DDG_INIT_ERROR] = "DDG intialization error";
            error_dict_[ErrorLUT.T560DDG_SEND_MSG_ERR] = "DDG send message error";
            error_dict_[ErrorLUT.T560_GET_STATUS_ERR] = "DDG get status error";
            error_dict_[ErrorLUT.T560_ERROR_STATE] = "DDG in error state";
            error_dict_[ErrorLUT.T560DDG_SET_CH_ERR] = "DDG set channel error";
            error_dict_[ErrorLUT.T560DDG_SET_DELAY_ERR] = "DDG set delay error";
            error_dict_[ErrorLUT.T560DDG_SET_POL_ERR] = "DDG set polarity error";
            error_dict_[ErrorLUT.T560DDG_SET_WIDTH_ERR] = "DDG set pulse width error";
            error_dict_[ErrorLUT.T560DDG_SET_TRLVL_ERR] = "DDG set trigger level error";
            error_dict_[ErrorLUT.T560DDG_SET_TRTERM_ERR] = "DDG set trigger termination error";
            error_dict_[ErrorLUT.T560DDG_SET_TRDIV_ERR] = "DDG set trigger division error";
            error_dict_[ErrorLUT.T560DDG_GET_CH_ERR] = "DDG get channel error";
            error_dict_[ErrorLUT.T560DDG_GET_DELAY_ERR] = "DDG get delay error";
            error_dict_[ErrorLUT.T560DDG_GET_POL_ERR] = "DDG get polarity error";
            error_dict_[ErrorLUT.T560DDG_GET_WIDTH_ERR] = "DDG get pulse width error";
            error_dict_[ErrorLUT.T560DDG_GET_TRLVL_ERR] = "DDG get trigger level error";
            error_dict_[ErrorLUT.T560DDG_GET_TRTERM_ERR] = "DDG get trigger termination error";
            error_dict_[ErrorLUT.T560DDG_GET_TRDIV_ERR] = "DDG get trigger division error";
            error_dict_[ErrorLUT.T560DDG_SET_VERB_ERR] = "DDDG set verbose error";
            error_dict_[ErrorLUT.T560DDG_BURST_RESET_ERR] = "DDG burset reset error";
            // AD/DA converter messages are keyed with the SPI_ADDA prefix. The readback, checksum
            // and out-of-range entries cover the DAC side, as the keys' DAC and RDBCK parts show.
            error_dict_[ErrorLUT.SPI_ADDA_INIT_ERR] = "AD/DA initialization error";
            error_dict_[ErrorLUT.SPI_ADDA_WRITE_ERR] = "AD/DA write error";
            error_dict_[ErrorLUT.SPI_ADDA_RDSZ_ERR] = "AD/DA read size error";
            error_dict_[ErrorLUT.SPI_ADDA_READ_ERR] = "AD/DA read error";
            error_dict_[ErrorLUT.SPI_ADDA_WR_ERR] = "AD/DA wr error";
            error_dict_[ErrorLUT.SPI_ADDA_INVALID_CH] = "AD/DA invalid channel selection";
            error_dict_[ErrorLUT.SPI_ADDA_RDBCK_ERR] = "AD/DA readback error";
            error_dict_[ErrorLUT.SPI_ADDA_DAC_CSUM] = "AD/DA checksum error";
            error_dict_[ErrorLUT.SPI_ADDA_DAC_OORANGE] = "AD/DA out of range";
            // In the state machine group, the *_INTERLOCKED keys and SM_MASTER_KEY_OPEN report an
            // interlock or key condition, while the *_ON_ERR and *_OFF_ERR keys report a failure
            // to switch a stage.
            error_dict_[ErrorLUT.SM_INVALID_ERR] = "State machine invalid.";
            error_dict_[ErrorLUT.SM_PREAMP_OFF_ERR] = "State machine premap off error";
            error_dict_[ErrorLUT.SM_POWER_AMP_OFF_ERR] = "State machine power amp off error";
            error_dict_[ErrorLUT.SM_OSC_ON_ERR] = "State macine oscillator on error";
            error_dict_[ErrorLUT.SM_NOT_CONNECTED] = "State machine not connected error";
            error_dict_[ErrorLUT.SM_LOGGER_ERR] = "State machine logger error";
            error_dict_[ErrorLUT.SM_OSC_INTERLOCKED] = "State machine oscillator interlock error";
            error_dict_[ErrorLUT.SM_PRE_INTERLOCKED] = "State machine preamp interlock";
            error_dict_[ErrorLUT.SM_PWR_INTERLOCKED] = "State machine power amplifier interlock";
            error_dict_[ErrorLUT.SM_MASTER_KEY_OPEN] = "Master key open";
            error_dict_[ErrorLUT.SM_PREAMP_ON_ERR] = "Error turning preamp on";
            error_dict_[ErrorLUT.SM_POWER_AMP_ON_ERR] = "Error turning poweramp on";
            error_dict_[ErrorLUT.SM_OSC_OFF_ERR] = "Error turning oscillator off";
            error_dict_[ErrorLUT.SM_REPRATE_INTERLOCKED] = "Repetition rate change interlocked";
            // YFM keys cover initialising the AD/DA, CPLD and power diode, motion control, the DDG
            // divisor choice, each driver or controller that is not connected, and the IO queue.
            error_dict_[ErrorLUT.YFM_ERR] = "Undefined YFi error";
            error_dict_[ErrorLUT.YFM_SPI_ADDA_INIT_ERR] = "YFi AD/DA initialzation error";
            error_dict_[ErrorLUT.YFM_CPLD_INIT_ERR] = "YFi CPLD initialzation error";
            error_dict_[ErrorLUT.YFM_PLDD_INIT_ERR] = "YFi power diode intialization error";
            error_dict_[ErrorLUT.YFM_MOTION_CTRL_ERR] = "YFi motion control error";
            error_dict_[ErrorLUT.YFM_INVALID_DDG_DIVISOR] = "Invalid DDG divisor selection";
            error_dict_[ErrorLUT.YFM_PWR_LDD_NOT_CONNECTED] = "Poweramp diode driver not connected";
            error_dict_[ErrorLUT.YFM_PRE_LDD_NOT_CONNECTED] = "Preamp diode driver not connected";
            error_dict_[ErrorLUT.YFM_TEC_NOT_CONNECTED] = "TEC controller not connected";
            error_dict_[ErrorLUT.YFM_LHCPLD_NOT_CONNECTED] = "LH CPLD not connected";
            error_dict_[ErrorLUT.YFM_MCCPLD_NOT_CONNECTED] = "CTRLR CPLD not connected";
            error_dict_[ErrorLUT.YFM_IOQ_FLUSH_ERR] = "IO queue flush error";
            error_dict_[ErrorLUT.YFM_IOQ_GET_ERR] = "IO queue get error";
            error_dict_[ErrorLUT.YFM_UPDATE_IO_ERR] = "Error updating IO";
            // CPLD keys cover the slave link, GPIO direction, data, address and read/write lines,
            // readback, and the stepper motor's step count, move, limit, home, position and sleep.
            error_dict_[ErrorLUT.CPLD_SLAVE_ERR] = "CPLD error";
            error_dict_[ErrorLUT.CPLD_SLAVE_INIT_ERR] = "CPLD initializaiton error";
            error_dict_[ErrorLUT.CPLD_SLAVE_SEND_MSG_ERR] = "CPLD send message error";
            error_dict_[ErrorLUT.CPLD_NOT_CONNECTED] = "CPLD not connected";
            error_dict_[ErrorLUT.CPLD_GPIO_SET_DIR_ERR] = "CPLD IO set direction error";
            error_dict_[ErrorLUT.CPLD_GPIO_SET_DATA_ERR] = "CPLD set data line error";
            error_dict_[ErrorLUT.CPLD_GPIO_SET_ADDR_ERR] = "CPLD set address error";
            error_dict_[ErrorLUT.CPLD_GPIO_SET_WRRE_ERR] = "CPLD set R/W enable error";
            error_dict_[ErrorLUT.CPLD_GPIO_CANNOT_CONFIG] = "CPLD IO cannot config";
            error_dict_[ErrorLUT.CPLD_ERR_ON_READBACK] = "CPLD error on readback";
            error_dict_[ErrorLUT.CPLD_STEP_CNT_OORANGE] = "CPLD step count out of range";
            error_dict_[ErrorLUT.CPLD_MOVE_ERROR] = "Move stepper motor error";
            error_dict_[ErrorLUT.CPLD_STEPPER_LIMIT] = "Stepper motor limit reached";
            error_dict_[ErrorLUT.CPLD_HOME_ERR] = "Home stepper motor error";
            error_dict_[ErrorLUT.CPLD_POS_ERR] = "Stepper motor position error";
            error_dict_[ErrorLUT.CPLD_SLAVE_SLEEP_ERROR] = "Stepper sleep mode error";
            // Server-side messages: arguments, spectrum, repeated initialisation, loading and
            // saving settings, repetition rate, log file requests, the configuration file, and the
            // task queue.
            error_dict_[ErrorLUT.SRV_INVALID_ARGS] = "Server invalid arguments error";
            error_dict_[ErrorLUT.SRV_SPECTRUM_ERR] = "Server spectrum error";
            error_dict_[ErrorLUT.SRV_ALREADY_INIT] = "Server already intialized";
            error_dict_[ErrorLUT.SRV_SETTINGS_LOAD_ERR] = "Server load settings error";
            error_dict_[ErrorLUT.SRV_SETTINGS_SAVE_ERR] = "Server save settings error";
            error_dict_[ErrorLUT.SRV_REPRATE_ERR] = "Server set reprate error";
            error_dict_[ErrorLUT.SRV_INVALID_LOGFILE] = "Invalid logfile requested";
            error_dict_[ErrorLUT.SRV_INI_CORRUPTED] = "Configuration file corrupted";
            error_dict_[ErrorLUT.SRV_RX_QUEUE_SZ_ERR] = "Task queue overrun";
            // This text is a warning rather than a failure, yet LookupError returns it exactly
            // like the error messages, so only the code tells them apart.
            error_dict_[ErrorLUT.SRV_INI_RECOVERED] = "Warning, configuration file recovered";
            // Spectrometer messages cover initialisation, configuration and spectrum length.
            error_dict_[ErrorLUT.SPEC_INIT_ERROR] = "Spectrometer intialization error";
            error_dict_[ErrorLUT.SPEC_CONFIG_ERROR] = "Spectrometer configuration error";
            error_dict_[ErrorLUT.SPEC_LENGHT_ERROR] = "Spectrum length error";
            // IO manager messages, with the client command timeout entry placed among them; its
            // text says the client timed out waiting for a response.
            error_dict_[ErrorLUT.IO_MGR_CPLD_FAULT] = "IO manager logic fault";
            error_dict_[ErrorLUT.IO_MGR_TEMP_OUT_OF_RANGE] = "IO temperature out of range";
            error_dict_[ErrorLUT.IO_MGR_TEC_ERROR] = "IO manager TEC error";
            error_dict_[ErrorLUT.CLIENT_CMD_TIMEOUT] = "Client application timed out waiting for response";
            error_dict_[ErrorLUT.IO_MGR_IO_ERROR] = "IO error";
            error_dict_[ErrorLUT.IO_MGR_IO_TIMEOUT] = "IO timeout";
            // Settings messages cover loading, saving, table size, reading one setting and
            // updating settings.
            error_dict_[ErrorLUT.SETTINGS_LOAD_ERR] = "Error loading settings";
            error_dict_[ErrorLUT.SETTINGS_SAVE_ERR] = "Error saving settings";
            error_dict_[ErrorLUT.SETTINGS_TABLE_SZ_ERR] = "Settings table size error";
            error_dict_[ErrorLUT.SETTINGS_GET_ERR] = "Error retrieving setting";
            error_dict_[ErrorLUT.SETTINGS_SET_ERR] = "Error updating settings";
            // OPA messages cover the piezo range, the bypass motor setting, and the range, setting
            // and loading of the time overlap motor.
            error_dict_[ErrorLUT.OPA_PIEZO_OOR_ERR] = "OPA piezo out of range";
            error_dict_[ErrorLUT.OPA_BYPASS_SET_ERR] = "Error setting bypass motor";
            error_dict_[ErrorLUT.OPA_TIME_OVERLAP_OOR_ERR] = "Time overlap motor out of range";
            error_dict_[ErrorLUT.OPA_TIME_OVERLAP_SET_ERR] = "Error setting time overlap motor";
            error_dict_[ErrorLUT.OPA_TIME_OVERLAP_LOAD_ERR] = "OPA time overlap load error";
            // Bypass motor messages cover allocation, initialisation, homing, status, absolute and
            // relative moves, RS and the interlock.
            error_dict_[ErrorLUT.BYPASS_MOTOR_ALLOC_ERR] = "Bypass motor allocation error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_INIT_ERR] = "Bypass motor initialization error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_HOME_ERR] = "Bypass motor home error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_STAT_ERR] = "Bypass motor status error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_MOV_ABS_ERR] = "Bypass motor move absolute error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_MOV_REL_ERR] = "Bypass motor move relative error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_RS_ERR] = "Bypass motor RS error";
            error_dict_[ErrorLUT.BYPASS_MOTOR_INTERLOCKED] = "Bypass motor interlocked";
        }


        /// <summary>
        /// Casting any int to ErrorLUT succeeds even when no member has that value, so an unmatched
        /// code reaches the dictionary indexer, which throws KeyNotFoundException. For a code n
        /// with no entry the result is "Undefined error code n"; a code with an entry gets its
        /// stored message unchanged.
        /// </summary>
        public string LookupError(int ec)
        {
            string ret = "Undefined error code  " + ec.ToString();
            try
            {
                ret = error_dict_[(ErrorLUT)ec];
            }
            catch
            {
                // Any exception from the lookup ends here, so the method does not throw for an
                // unknown code.
                return "Undefined error code " + ec.ToString();
            }

            return ret;
        }
    }
}
