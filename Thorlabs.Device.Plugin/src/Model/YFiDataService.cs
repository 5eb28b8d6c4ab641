/*
 * Drives a laser controller over TCP. Each request goes out as a text line framed as '#' plus the
 * command plus a newline. Before sending, each request registers in sentQueue the reply prefix,
 * callback and timeout value it expects. Opening a device starts two threads that share the
 * connected flag and both queues: ProcessRecv splits the incoming byte stream into frames for
 * recvQueue, and ProcessOp pairs each received frame with a pending sentQueue entry and invokes
 * that entry's callback with the reply text. YFiHPDeviceCommandProvider holds the static connect,
 * discovery and send routines, and GetActions reports a type's ExportAction methods as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using Thorlabs.Device.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;

namespace Thorlabs.Device.Plugin.Model
{
    public class YFiDataService : DataService
    {
        /// <summary>
        /// Return codes used by TryOpenDevice, OpenDevice, TryCloseDevice and the callers that
        /// check them.
        /// </summary>
        public const int ERROR = -1;
        public const int SUCCESS = 1;

        /// <summary>
        /// Starts disconnected, with procCmd pointing at a no-op so that invoking it before
        /// anything else is assigned never hits null.
        /// </summary>
        public YFiDataService()
            : base()
        {
            connected = false;
            procCmd = new ResponseReceiveDelegate(CmdNoOp);
            OpQueue = new ConcurrentQueue<string>();
        }

        /// <summary>
        /// Frames parsed by ProcessRecv wait here until ProcessOp matches them to pending requests
        /// in sentQueue.
        /// </summary>
        private RecvQueue recvQueue = new RecvQueue();
        /// <summary>
        /// Pending requests, each holding the reply prefix, callback and timeout value given to
        /// Enqueue; ProcessOp takes entries out as replies match them and purges timed-out ones.
        /// </summary>
        private SentQueue sentQueue = new SentQueue();

        /// <summary>
        /// Registering the pending entry before writing the command means a fast reply cannot reach
        /// ProcessOp before there is an entry to match it, because an unmatched reply is discarded
        /// while other entries are pending. Every request method below follows the same
        /// enqueue-then-send order.
        /// </summary>
        public void QuerySpectrum(CmdCallback cb)
        {
            sentQueue.Enqueue("GET_PWR_SPECTRUM,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("GET_PWR_SPECTRUM", sendStream);
        } //QuerySpectrum

        public void QueryOPASpectrum(CmdCallback cb)
        {
            sentQueue.Enqueue("GET_OPA_SPECTRUM,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("GET_OPA_SPECTRUM", sendStream);
        } //QueryOPASpectrum

        public void GetState(CmdCallback cb)
        {
            sentQueue.Enqueue("GET_SM_STATE,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("GET_SM_STATE", sendStream);
        }

        public override int TryOpenDevice(string addr)
        {
            if (addr.Contains("127")) return OpenDevice(addr, 50000);
            else return OpenDevice(addr, 50001);
        } //TryOpenDevice

        /// <summary>
        /// Always reports SUCCESS: when connected it marks the handle invalid and stops the client,
        /// and any exception from StopClient is swallowed.
        /// </summary>
        public override int TryCloseDevice()
        {
            if (this.IsConnected == true)
            {
                deviceHandle = -1;
                try
                {
                    StopClient();
                    return SUCCESS;
                }
                catch
                {
                    return SUCCESS;
                }
            }
            else return SUCCESS;
        }

        /// <summary>
        /// Sets result only when at least one device answered the handshake, so otherwise the
        /// caller's value is left unchanged. The whole 10240-byte buffer is decoded and trailing
        /// NULs trimmed, because the provider copies only as many bytes as its list needs. Returns
        /// the number of devices found.
        /// </summary>
        public int List(ref string result)
        {
            int length = 10240;
            byte[] data = new byte[length];
            int n = YFiHPDeviceCommandProvider.YFiHPDeviceList(data, length);
            if (n > 0) result = System.Text.Encoding.UTF8.GetString(data, 0, length).TrimEnd('\0');
            return n;
        }


        /// <summary>
        /// Closes any open connection first, then connects and uses one NetworkStream for both
        /// reading and writing before starting the receive and processing threads. A handle of 0
        /// marks success. A failed connect or GetStream shows the exception in a message box, sets
        /// the handle to ERROR and clears SerialNO.
        /// </summary>
        public int OpenDevice(string ip_addr, int port)
        {
            try
            {
                TryCloseDevice();
                try
                {
                    client = YFiHPDeviceCommandProvider.YFiHPDeviceOpen(ip_addr, port);
                    recvStream = client.GetStream();
                    sendStream = client.GetStream();

                    deviceHandle = 0;
                    // connected must be set before the threads start, because both worker loops
                    // run only while it is true.
                    connected = true;

                    recvThread = new Thread(ProcessRecv);
                    recvThread.Start();

                    procThread = new Thread(ProcessOp);
                    procThread.Start();
                }
                catch (Exception eOpen)
                {
                    client?.Close();
                    MessageBox.Show(eOpen.ToString());
                    deviceHandle = ERROR;
                }

                if (deviceHandle >= 0)
                {
                    return SUCCESS;
                }
                else
                {
                    this.SerialNO = "";
                    return ERROR;
                }
            }

            catch (Exception ex)
            {
                this.SerialNO = "";
                return ERROR;
            }
        } //OpenDevice

        public void SaveHPBypassPosition(int x, CmdCallback cb)
        {
            sentQueue.Enqueue("SAVE_HP_BYPASS_POSITION,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SAVE_HP_BYPASS_POSITION,X:" + x.ToString(), sendStream);
        } //SaveHPBypassPosition

        public void SaveOPABypassPosition(int x, CmdCallback cb)
        {
            sentQueue.Enqueue("SAVE_OPA_BYPASS_POSITION,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SAVE_OPA_BYPASS_POSITION,X:" + x.ToString(), sendStream);
        } //SaveOPABypassPosition

        public void SavePointingXY(double x, double y, CmdCallback cb)
        {
            sentQueue.Enqueue("SAVE_POINTING_XY,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SAVE_POINTING_XY,X:" + x.ToString(CultureInfo.InvariantCulture) + ",Y:" + y.ToString(CultureInfo.InvariantCulture), sendStream);
        }

        public void SetPowerAmpDiodeCurrent(double amps, CmdCallback cb)
        {
            sentQueue.Enqueue("SET_POWERAMP_DIODE_CURRENT,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SET_POWERAMP_DIODE_CURRENT,CURRENT:" + amps.ToString("F2", CultureInfo.InvariantCulture), sendStream);
        }

        public void SoftReset(CmdCallback cb)
        {
            // Uses a longer timeout value (30000) than the usual 10000, and MotorReset uses 15000.
            sentQueue.Enqueue("SOFT_RESET,RC:", cb, 30000);
            YFiHPDeviceCommandProvider.SendCommand("SOFT_RESET", sendStream);
        }//SoftReset

        public void PowerDown()
        {
            // No pending entry is registered, so no callback runs for this command.
            YFiHPDeviceCommandProvider.SendCommand("QUIT,SHUTDOWN", sendStream);
        }

        public void MotorReset(CmdCallback cb)
        {
            sentQueue.Enqueue("MC_RESET,RC:", cb, 15000);
            YFiHPDeviceCommandProvider.SendCommand("MC_RESET", sendStream);
        }

        public void SetTime(CmdCallback cb)
        {
            // Counts the seconds from the local-time epoch to local now, truncated to int. A clock
            // one day past that epoch sends SEC:86400, and microseconds always go out as 0.
            int sinceEpoch = (int)(DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalSeconds;
            sentQueue.Enqueue("SET_TIME,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SET_TIME,SEC:" + sinceEpoch.ToString() + ",USEC:0", sendStream);
        }//SetTime

        [ExportAction]
        public string GetLogFile([Parameter] string date_str)
        {
            // Returns an empty string at once. The log contents reach GetLogFileCallback later
            // through ProcessOp, and the date text is passed through unchanged.
            sentQueue.Enqueue("GET_LOG_FILE,RC:", GetLogFileCallback, 10000);
            YFiHPDeviceCommandProvider.SendCommand("GET_LOG_FILE,DATE:" + date_str, sendStream);
            return "";
        }

        internal CmdCallback GetLogFileCallback;

        [ExportAction]
        public string GetSettingsString()
        {
            // Polls settingsString roughly once per millisecond, for up to 501 tries, until it
            // becomes non-empty; the SettingsString setter is what writes it. On timeout it shows
            // a message and returns the empty string. Either way the field is cleared so the next
            // call waits for a fresh value.
            int i = 0;
            sentQueue.Enqueue("QUERY_SETTINGS,RC:", QuerySettingsCallback, 10000);
            YFiHPDeviceCommandProvider.SendCommand("QUERY_SETTINGS", sendStream);

            string set_cpy;
            do
            {
                set_cpy = settingsString;
                Thread.Sleep(1);
                i++;
            } while (set_cpy.Length < 1 && i <= 500);

            // When the loop stops because it ran out of tries, i is left at 501.
            if (i > 500)
            {
                MessageBox.Show("Timed out waiting for settings.");
            }
            settingsString = "";
            return set_cpy;
        } //GetSettingsString

        private readonly string _lock = "";
        /// <summary>
        /// Reading is destructive: the getter returns the stored text and clears it under the same
        /// lock the setter takes, so each value is handed out only once.
        /// </summary>
        internal string SettingsString
        {
            get
            {
                lock (_lock)
                {
                    string ret = settingsString;
                    settingsString = "";
                    return ret;
                }
            }
            set
            {
                lock (_lock)
                {
                    this.settingsString = value;
                }
            }
        }
        internal CmdCallback QuerySettingsCallback;
        internal CmdCallback SetSettingsCallback;

        private string settingsString = "";

        [ExportAction]
        public string GetPOH()
        {
            try
            {
                // Joins OscPOH, PreampPOH and PwrampPOH as three comma-separated values. Any
                // exception, including one from POH being unset, yields an empty string.
                return POH.OscPOH().ToString() + "," + POH.PreampPOH().ToString() + "," + POH.PwrampPOH().ToString();
            }
            catch (System.Exception e)
            {
                return "";
            }
        } //GetPOH

        /// <summary>
        /// Flushes both pending requests and received frames that ProcessOp has not yet paired.
        /// </summary>
        public void FlushQs()
        {
            sentQueue.Flush();
            recvQueue.Flush();
        }

        public void RunPointingOpti(bool run, CmdCallback cb)
        {
            sentQueue.Enqueue("RUN_POINTING_OPTI,RC:", cb, 10000);
            // The command always carries X:2.5 and Y:2.5.
            YFiHPDeviceCommandProvider.SendCommand("RUN_POINTING_OPTI,X:2.5,Y:2.5", sendStream);
        }//RunPointingOpti

        public void RunTimeOverlapOpti(bool run, CmdCallback cb)
        {
            sentQueue.Enqueue("RUN_TIME_OVERLAP_OPTI,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("RUN_TIME_OVERLAP_OPTI", sendStream);
        }

        public void SetBypassMotorPosition(int pos, CmdCallback cb)
        {
            sentQueue.Enqueue("SET_BYPASS_MOTOR_POSITION,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SET_BYPASS_MOTOR_POSITION,POSITION:" + pos.ToString(), sendStream);
        } //SetBypassMotorPosition

        public void SetPointingXY(double x, double y, CmdCallback cb)
        {
            sentQueue.Enqueue("SET_POINTING_XY,RC:", cb, 5000);
            YFiHPDeviceCommandProvider.SendCommand("SET_POINTING_XY,X:" + x.ToString(CultureInfo.InvariantCulture) + ",Y:" + y.ToString(CultureInfo.InvariantCulture), sendStream);
        }

        public void SetTimeOverlap(double x, CmdCallback cb)
        {
            // Uses a shorter timeout value (1000) than most requests here.
            sentQueue.Enqueue("SET_TIME_OVERLAP_POSITION,RC:", cb, 1000);
            YFiHPDeviceCommandProvider.SendCommand("SET_TIME_OVERLAP_POSITION,X:" + x.ToString(CultureInfo.InvariantCulture), sendStream);
        }

        [ExportAction]
        public void SetSettingsString([Parameter] string settings)
        {
            // The settings text is sent as the whole command, so it must itself be a complete
            // command line; SendCommand adds the '#' and newline if they are absent. The reply is
            // matched under the SAVE_SETTINGS prefix, and the text is also stored locally through
            // SettingsString.
            sentQueue.Enqueue("SAVE_SETTINGS,RC:", SetSettingsCallback, 10000);
            YFiHPDeviceCommandProvider.SendCommand(settings, sendStream);
            this.SettingsString = settings;
            if (this.DisableContent != null)
            {
                this.DisableContent(1500); //disable the gui for a moment to let it catch up with the laser
            }
        } //SetSettingsString

        internal DisableUntilDelegate DisableContent;

        public void SetCompressorOffset(int offset, CmdCallback cb)
        {
            sentQueue.Enqueue("SET_COMPRESSOR,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SET_COMPRESSOR,STEP_CNT:" + offset.ToString(), sendStream);
        }//SetCompressorOffset    

        public void SetOPAMode(bool is_opa, CmdCallback cb)
        {
            // true sends MODE:255 and false sends MODE:0, both answered under the SET_BYPASS_MODE
            // prefix.
            string cmd = "";
            if (is_opa)
            {
                cmd = "SET_BYPASS_MODE,MODE:255";
            }
            else
            {
                cmd = "SET_BYPASS_MODE,MODE:0";
            }
            sentQueue.Enqueue("SET_BYPASS_MODE,RC:", cb, 7500);
            YFiHPDeviceCommandProvider.SendCommand(cmd, sendStream);
        } //SetOPAMode

        public void SetOscState(bool on, CmdCallback cb)
        {
            // Sends the same state strings as SetPreampState, and all three state setters expect a
            // CHANGE_STATE reply.
            sentQueue.Enqueue("CHANGE_STATE,RC:", cb, 10000);
            if (on)
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:PREAMP_ON_POWER_OFF", sendStream);
            }
            else
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:OFF_IDLE", sendStream);
            }
        } //SetOscState

        public void SetPreampState(bool on, CmdCallback cb)
        {
            sentQueue.Enqueue("CHANGE_STATE,RC:", cb, 10000);
            if (on)
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:PREAMP_ON_POWER_OFF", sendStream);
            }
            else
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:OFF_IDLE", sendStream);
            }
        }
        public void SetPwrampState(bool on, CmdCallback cb)
        {

            sentQueue.Enqueue("CHANGE_STATE,RC:", cb, 10000);
            // Turning this stage off steps back to PREAMP_ON_POWER_OFF rather than OFF_IDLE.
            if (on)
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:ALL_ON", sendStream);
            }
            else
            {
                YFiHPDeviceCommandProvider.SendCommand("CHANGE_STATE,STATE:PREAMP_ON_POWER_OFF", sendStream);
            }
        }

        public void SetRepRate(int div, CmdCallback cb)
        {
            // Divisors below 1 are raised to 1, so a request for 0 or -3 sends DIV:1.
            if (div < 1)
            {
                div = 1;
            }
            sentQueue.Enqueue("SET_REP_RATE,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("SET_REP_RATE,DIV:" + div.ToString(), sendStream);
        } //SetRepRate

        internal VoidVoidDelegate WriteTOReferenceDelegate = null;

        public void WriteTimeOverlapReference()
        {
            // This overload only forwards to WriteTOReferenceDelegate, which must be assigned
            // first or the call throws.
            if (this.WriteTOReferenceDelegate == null)
            {
                throw new Exception("Void write reference deleagte");
            }
            this.WriteTOReferenceDelegate();
        }

        public void WriteTimeOverlapReference(string data, CmdCallback cb)
        {
            // The data text is appended unchanged after a comma to the command name.
            sentQueue.Enqueue("WRITE_TIME_OVERLAP_REFERENCE,RC:", cb, 10000);
            YFiHPDeviceCommandProvider.SendCommand("WRITE_TIME_OVERLAP_REFERENCE," + data, sendStream);
        }

        /// <summary>
        /// Default target of procCmd.
        /// </summary>
        private static void CmdNoOp(string cmd)
        {
        }
        internal ResponseReceiveDelegate procCmd;

        private ConcurrentQueue<string> OpQueue;

        public YFiPOH POH;

        private bool connected;
        private TcpClient client;
        private Thread recvThread;
        private Thread procThread;
        private NetworkStream recvStream;
        private NetworkStream sendStream;

        /// <summary>
        /// Runs until connected is cleared, doing work only while both queues hold entries.
        /// Received frames are taken in order. When sentQueue.Find reports a pending match,
        /// PopFirst removes that entry and its callback is invoked with the received text. Frames
        /// with no match are dropped, and timed-out requests are purged after each frame.
        /// </summary>
        private void ProcessOp()
        {
            while (connected)
            {
                try
                {
                    if (recvQueue.Count > 0 && sentQueue.Count > 0)
                    {
                        while (recvQueue.Count > 0)
                        {
                            Cmd c = recvQueue.Peek();
                            if (sentQueue.Find(c))
                            {
                                c = sentQueue.PopFirst(c.Data);
                                c.Callback(recvQueue.Peek().Data);
                                recvQueue.Pop();
                                // These size checks throw into the catch below, which ends the
                                // current pass and resumes the outer loop.
                                if (recvQueue.Count > 100) throw new Exception("Recive queue is big");
                                if (sentQueue.Count > 100) throw new Exception("Sent queue is big");
                            }
                            else
                            {
                                recvQueue.Pop();

                            }
                            sentQueue.RemoveTimedOutCmds();
                        }
                    }
                }
                catch
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Each pass reads up to 512 bytes, decodes the whole buffer as ASCII and cuts the text at
        /// the first NUL. The buffer is zeroed after every read so that this cut lands at the end
        /// of the bytes just read, since the count Read returns is not used for decoding.
        /// </summary>
        private void ProcessRecv()
        {
            byte[] bytes = new byte[512];
            string incy = "";
            string buffy = "";
            string saved = "";
            int ind = 0;

            while (connected)
            {
                try
                {
                    // A read of zero bytes means the peer closed the connection. Both that case
                    // and any read error stop the client, which clears connected and ends the
                    // loop.
                    if (recvStream.Read(bytes, 0, bytes.Length) == 0) throw new System.IO.IOException("The laser closed the connection");
                    incy = Encoding.ASCII.GetString(bytes);
                    while (incy.Contains('\0')) incy = incy.Remove(incy.IndexOf('\0'));
                    Array.Clear(bytes, 0, bytes.Length);
                }
                catch
                {
                    StopClient();
                }
                try
                {
                    buffy += incy;
                    // A frame runs from a '#' to the next newline, and incomplete frames stay in
                    // buffy until more data arrives. For example, "xx#A,RC:0\n#B" drops "xx",
                    // queues "A,RC:0\n" with the '#' removed but the newline kept, and leaves "#B"
                    // for the next read.
                    while (buffy.Contains('#') && buffy.IndexOf('\n', buffy.IndexOf('#')) >= 0)
                    {
                        ind = buffy.IndexOf("#");
                        if (ind != 0)
                        {
                            buffy = buffy.Remove(0, ind);
                        }

                        saved = buffy.Substring(buffy.IndexOf('#'), buffy.IndexOf('\n') + 1 - buffy.IndexOf('#'));
                        buffy = buffy.Remove(buffy.IndexOf(saved), saved.Length);
                        // Received frames carry no callback of their own; the callback comes from
                        // the matching sentQueue entry.
                        recvQueue.Enqueue(saved.Remove(0, 1), null, 1000);
                    }
                    //Clear buffer, something went wrong
                    if (buffy.Count() > 50000000)
                    {
                        buffy = "";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    //Ditch buffer
                    buffy = "";
                }
            }
        } //ProcessRecv

        /// <summary>
        /// Clearing connected first lets both worker loops end. The client and both streams are
        /// then closed and both threads aborted.
        /// </summary>
        internal void StopClient()
        {
            // Close everything.
            connected = false;
            client.Close();
            recvStream.Close();
            sendStream.Close();
            procThread.Abort();
            recvThread.Abort();
        }

        /// <summary>
        /// Collects every public method of t marked ExportAction, with its name, return type, unit
        /// and parameters, and returns the list as indented JSON. Each parameter is expected to
        /// carry a Parameter attribute, whose Name overrides the parameter's own name when
        /// non-empty; its Max, Min and Unit are copied across.
        /// </summary>
        public static string GetActions(Type t)
        {
            List<DeviceAction> res = new List<DeviceAction>();
            MethodInfo[] actionMethods = t.GetMethods();
            foreach (var method in actionMethods)
            {
                ExportActionAttribute a = (ExportActionAttribute)Attribute.GetCustomAttribute(method, typeof(ExportActionAttribute));
                if (a != null)
                {
                    DeviceAction action = new DeviceAction();
                    action.Name = method.Name;
                    action.ReturnType = ConvertToBaseType(method.ReturnType);
                    action.Unit = a.Unit;
                    action.Parameters = new List<ActionParameter>();
                    ParameterInfo[] parameters = method.GetParameters();
                    foreach (var parameter in parameters)
                    {
                        ParameterAttribute b = (ParameterAttribute)Attribute.GetCustomAttribute(parameter, typeof(ParameterAttribute));
                        Debug.Assert(b != null);
                        ActionParameter ap = new ActionParameter();
                        if (String.IsNullOrEmpty(b.Name))
                            ap.Name = parameter.Name;
                        else
                            ap.Name = b.Name;
                        ap.Max = b.Max;
                        ap.Min = b.Min;
                        ap.Unit = b.Unit;                        
                        ap.ParamType = ConvertToBaseType(parameter.ParameterType);
                        if (ap.ParamType == BaseType.Enum)   //If it is an enum type, then we need to pass the mapping which is 
                                                            // written in format enumname,enumvalue, example--
                                                            //OFF,0,ON,1
                                                            // enum MyEnum {OFF, ON}, System.Enum.GetNames gives OFF | ON

                        {
                            string[] names = System.Enum.GetNames(parameter.ParameterType);
                            for (int i = 0; i < (names.Length); i++)
                            {
                                // For enum MyEnum {OFF, ON} this loop builds "OFF,0,ON,1", with a
                                // comma between pairs but none after the last.
                                ap.EnumDefinition += string.Format("{0},{1}", names[i], Convert.ToInt32(Enum.Parse(parameter.ParameterType, names[i])));
                                if (i != (names.Length - 1))
                                    ap.EnumDefinition += ",";
                            }
                        }
                        action.Parameters.Add(ap);
                    }
                    res.Add(action);
                }
            }
            return JsonConvert.SerializeObject(res, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Only void, int, double, string and enum types map to a BaseType, so any other return or
        /// parameter type on an exported method makes GetActions throw.
        /// </summary>
        private static BaseType ConvertToBaseType(Type t)
        {
            if (t == typeof(void))
                return BaseType.Void;
            if (t == typeof(int))
                return BaseType.Int;
            if (t == typeof(double))
                return BaseType.Double;
            if (t == typeof(string))
                return BaseType.String;
            if (t.IsEnum)
                return BaseType.Enum;

            throw new Exception("Unknown type");
        }
    } //YFiDataService

    /// <summary>
    /// Static helpers for device discovery, connecting, and framing outgoing commands.
    /// </summary>
    public class YFiHPDeviceCommandProvider
    {
        /// <summary>
        /// Builds one entry per address of the local host, each with fixed serial, type and name
        /// fields followed by the address. It copies the text into b and returns 2. The two entries
        /// assigned first are replaced before use.
        /// </summary>
        public static int TempDeviceList(byte[] b, int length)
        {
            string temp_list = "SN123456,v123456&p123456&TempDevice&Thorlabs&COM1&COM,";
            temp_list += "SN654321,v654321&p654321&TempDevice&Thorlabs&COM2&COM,";



            var host = Dns.GetHostName();
            var he = Dns.GetHostEntry(host);
            temp_list = "";
            foreach (var item in he.AddressList)
            {
                Console.WriteLine(item.ToString());
                temp_list += "SNXXXX,xxxxx&fff&YFi HP Laser&YFiHP&" + item.ToString() + ",";
            }

            byte[] temp = Encoding.Default.GetBytes(temp_list);

            System.Array.Copy(temp, b, temp.Length);
            return 2;
        } //TempDeviceList
          //list
        public static int YFiHPDeviceList(byte[] b, int length)
        {
            byte[] incy = new byte[512];
            int success = 0;
            List<string> look_list = new List<string>();
            string temp_list = "";

            byte[] temp;
            string resp;

            look_list.Add("127.0.0.1");
            look_list.Add(Properties.Settings.Default.NetworkAddress);
            foreach (var item in look_list)
            {
                TcpClient client = null;
                try
                {
                    if (item.Contains("127"))
                    {
                        client = YFiHPDeviceOpen(item, 50000);
                    }
                    else
                    {
                        client = YFiHPDeviceOpen(item, 50001);
                    }



                    NetworkStream cmdStream = client.GetStream();
                    // Short timeouts keep a missing device from stalling discovery. A timed-out
                    // read, a refused connection or a reply with too few fields throws and lands
                    // in the catch, which skips that address.
                    cmdStream.ReadTimeout = 200;
                    cmdStream.WriteTimeout = 200;

                    SendCommand("HANDSHAKE", cmdStream);

                    int n = cmdStream.Read(incy, 0, incy.Length);
                    resp = Encoding.ASCII.GetString(incy, 0, n);

                    if (resp.Contains("HANDSHAKE,RC:0"))
                    {
                        temp_list += resp.Split(',')[2].Split(':')[1] + ","; //SN
                        temp_list += "xxxx&fff&" + resp.Split(',')[3].Split(':')[1] + "&"; //DEVICE-TYPE & NAME
                        temp_list += resp.Split(',')[3].Split(':')[1] + "&"; //DEVICE-NAME
                        temp_list += item + "&"; //IP ADDRESS
                        temp_list += resp.Split(',')[4].Split(':')[1] + ","; //STATUS
                        success++;
                    }
                    client.Close();
                }
                catch (System.Exception e)
                {
                    //probably just isn't there
                    client?.Close();
                }
            }
            temp = Encoding.Default.GetBytes(temp_list);
            System.Array.Copy(temp, b, temp.Length);

            return success;
        } //List

        /// <summary>
        /// Waits up to 500 ms for the connection. A connect that fails within that time surfaces as
        /// an exception, and the client is closed before rethrowing. A connect still pending after
        /// 500 ms is returned unconnected, so the caller's GetStream throws instead.
        /// </summary>
        public static TcpClient YFiHPDeviceOpen(string ip_addr, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.ConnectAsync(ip_addr, port).Wait(500);
            }
            catch
            {
                client.Close();
                throw;
            }

            return client;
        } //YFiHPDeviceOpen

        //write                                   
        public static void SendCommand(string cmd, NetworkStream stream)
        {
            // A newline is appended only when the command contains none anywhere, and '#' is
            // prefixed when missing. "GET_SM_STATE" goes out as "#GET_SM_STATE\n", and an empty
            // command as "#\n". The text is sent as ASCII.
            if (!cmd.Contains('\n')) cmd += "\n";
            if (cmd[0] != '#') cmd = cmd.Insert(0, "#");
            byte[] send = System.Text.Encoding.ASCII.GetBytes(cmd);
            stream.Write(send, 0, send.Length);
        }
    } //YFiHPDeviceCommandProvider
}
