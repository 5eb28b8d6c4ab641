// Stand-in for the laser controller (a device on TCP), not the real firmware: one simulated laser on loopback.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace LaserController
{
    /// <summary>
    /// One laser: listens on 127.0.0.1:port and answers "#COMMAND,ARG...\n" with
    /// "#COMMAND,RC:code,KEY:VALUE...\n", computed from its own simulated state.
    /// </summary>
    public class LaserControllerHost : IDisposable
    {
        private const int InvalidArgs = 9000;     // ErrorLUT.SRV_INVALID_ARGS
        private const int InvalidLogFile = 9007;  // ErrorLUT.SRV_INVALID_LOGFILE
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // The settings names the client's YFiSettings / OPASettings parse, with this laser's values.
        private const string HpSettings = "PREAMP_DEBUG_MODE:0,PWRAMP_DEBUG_MODE:0,COMPRESSOR_OFFSET:0,COMPRESSOR_SETPOINT:12000," +
            "DDG_DIVISION:1,DDG_DEBUG_MODE:0,PWR_DIODE_ENABLE:1,DDG_PULSE_WIDTH:5,DDG_DELAY:20,DDG_TRIGGER_LEVEL:1.2," +
            "EXP_SCALE_US_MHZ:100,OSCILLATOR_VOLTS:5,PD_MAX_CURRENT_SLOPE:0.5,PD_MAX_CURRENT_OFFSET:2,PD_PWR_OFFSET:0," +
            "PD_HF_REF_VOLTS:1.5,PD_LF_REF_VOLTS:0.5,PREAMP_CROSSOVER_FREQ:5,PREAMP_DIODE_CURRENT:1.5,PD_PWR_SCALE:1," +
            "PWRAMP_MAX_CURRENT:12,PRIMITIVE_FREQUENCY:40,RF_REF_VOLTS:1,TEC_SETPOINT:25,PWR_SPECTROMETER_SN:SP0001";
        private const string OpaSettings = ",BYPASS_MOTOR_DEBUG:0,BYPASS_MOTOR_SETPOINT_HP:0,BYPASS_MOTOR_SETPOINT_OPA:17910," +
            "OPA_SPECTROMETER_EXPOSURE_US_MHZ:100,OPA_POWER_OFFSET:0,OPA_POWER_SCALE:1,OPA_MAX_REPRATE:10,PIEZO_X_MAX:5," +
            "PIEZO_X_MIN:0,PIEZO_Y_MAX:5,PIEZO_Y_MIN:0,PIEZO_X_SETPOINT:2.5,PIEZO_Y_SETPOINT:2.5,TIME_OVERLAP_MAX:10," +
            "TIME_OVERLAP_MIN:0,TIME_OVERLAP_SETPOINT:4,OPA_SPECTROMETER_SN:SP0002";
        private const string Tables = ",REP_RATE_DIVISORS:1`2`4`8`16`40,PWR_CURRENTS:10`8.5`7`5.5`4.5`3.5," +
            "DISPERSION_OFFSETS:12000`12150`12300`12450`12600`12750";
        private static readonly string[] IntNames = { "PREAMP_DEBUG_MODE", "PWRAMP_DEBUG_MODE", "COMPRESSOR_OFFSET",
            "COMPRESSOR_SETPOINT", "DDG_DIVISION", "DDG_DEBUG_MODE", "PWR_DIODE_ENABLE", "BYPASS_MOTOR_DEBUG",
            "BYPASS_MOTOR_SETPOINT_HP", "BYPASS_MOTOR_SETPOINT_OPA", "OPA_SPECTROMETER_EXPOSURE_US_MHZ" };
        private static readonly string[] ListNames = { "REP_RATE_DIVISORS", "PWR_CURRENTS", "DISPERSION_OFFSETS" };
        private static readonly string[] TextNames = { "PWR_SPECTROMETER_SN", "OPA_SPECTROMETER_SN" };
        private static readonly string[] Unlogged = { "HANDSHAKE", "GET_SM_STATE", "GET_PWR_SPECTRUM", "GET_OPA_SPECTRUM",
            "QUERY_SETTINGS", "GET_LOG_FILE" };
        // Where the OPA gives most light: piezo X / Y and time-overlap position.
        private const double BestX = 2.8, BestY = 2.2, BestOverlap = 4.3;

        private readonly string product, serial;
        private readonly int port;
        private readonly bool opa;
        private readonly object sync = new object();
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly List<string> names;
        private Dictionary<string, string> set = new Dictionary<string, string>();
        private readonly Dictionary<DateTime, List<string>> logs = new Dictionary<DateTime, List<string>>();
        private TcpListener listener;

        private int onState;               // 0 off, 2 oscillator + preamp, 3 all on
        private int cmpr, bypass;          // compressor and bypass motor, in steps / counts
        private double current, px, py, overlap;
        private bool opaMode;
        private double oscSec = 1200 * 3600.0, preSec = 1100 * 3600.0, pwrSec = 1000 * 3600.0; // factory hours
        private DateTime lastAccrue = DateTime.UtcNow;
        private TimeSpan clockOffset = TimeSpan.Zero;
        private List<double[]> overlapReference = new List<double[]>(); // wavelength, power

        public LaserControllerHost(string product, string serial, int port)
        {
            this.product = product;
            this.serial = serial;
            this.port = port;
            opa = product.Contains("OPA");
            foreach (string kv in (HpSettings + (opa ? OpaSettings : "") + Tables).Split(','))
                set[kv.Split(':')[0]] = kv.Split(':')[1];
            names = set.Keys.ToList();
            int i = DivIndex;
            current = List("PWR_CURRENTS")[i];
            cmpr = (int)List("DISPERSION_OFFSETS")[i];
            if (opa)
            {
                bypass = (int)Num("BYPASS_MOTOR_SETPOINT_HP");
                px = Num("PIEZO_X_SETPOINT");
                py = Num("PIEZO_Y_SETPOINT");
                overlap = Num("TIME_OVERLAP_SETPOINT");
            }
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (sync) Log("controller started: " + product + " " + serial);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            CloseClients();
        }

        public void Dispose() => Stop();

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient c = listener.AcceptTcpClient();
                    c.NoDelay = true;
                    lock (clients) clients.Add(c);
                    new Thread(() => Serve(c)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        private void CloseClients()
        {
            lock (clients)
            {
                foreach (TcpClient c in clients) c.Close();
                clients.Clear();
            }
        }

        private void Serve(TcpClient c)
        {
            var pending = "";
            var buf = new byte[4096];
            try
            {
                NetworkStream s = c.GetStream();
                int n;
                while ((n = s.Read(buf, 0, buf.Length)) > 0)
                {
                    pending += Encoding.ASCII.GetString(buf, 0, n);
                    int nl;
                    while ((nl = pending.IndexOf('\n')) >= 0)
                    {
                        string frame = pending.Substring(0, nl);
                        pending = pending.Substring(nl + 1);
                        string cmd = frame.Substring(frame.LastIndexOf('#') + 1).TrimEnd('\r');
                        if (!frame.Contains('#') || cmd.Length == 0) continue;
                        string reply = Handle(cmd);
                        if (reply == null)
                        {
                            CloseClients(); // powered down
                            return;
                        }
                        byte[] bytes = Encoding.ASCII.GetBytes("#" + reply + "\n"); // one write: the discovery reads once
                        s.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception) { } // the client went away
            lock (clients) clients.Remove(c);
            c.Close();
        }

        /// <summary>Runs one command; returns the reply without '#' and newline, or null for no reply.</summary>
        private string Handle(string line)
        {
            string[] parts = line.Split(',');
            string name = parts[0], reply;
            lock (sync)
            {
                Accrue();
                try
                {
                    reply = Execute(name, parts);
                }
                catch (Exception)
                {
                    reply = name + ",RC:" + InvalidArgs;
                }
                if (!Unlogged.Contains(name))
                    Log(line.Replace('\t', ' ') + " -> " + (reply == null ? "powered down" : reply.Split(',')[1]));
            }
            return reply;
        }

        private string Execute(string name, string[] p)
        {
            switch (name)
            {
                case "HANDSHAKE":
                    return Ok(name, "SN:" + serial, "TYPE:" + product, "STATUS:1.0-standin");
                case "GET_SM_STATE":
                    var r = new List<string> { "ON_STATE:" + onState, "OUTPUT_PWR:" + F(HpPower()), "OUTPUT_ENG:" + F(HpPower() / RepRate),
                        "DISPERSION_OFFSET:" + cmpr, "DDG_DIVISOR:" + Div, "REPETITION_RATE:" + F(RepRate), "PWR_DIODE_CURRENT:" + F(current),
                        "OSC_POH:" + (int)oscSec, "PREAMP_POH:" + (int)preSec, "PWRAMP_POH:" + (int)pwrSec };
                    if (opa)
                        r.AddRange(new[] { "OPA_STATE:" + (opaMode ? 1 : 0), "OPA_ENG:" + F(OpaPower() / RepRate), "OPA_PWR:" + F(OpaPower()),
                            "BYPASS_POSITION:" + bypass, "PIEZO_X:" + F(px), "PIEZO_Y:" + F(py), "TIME_OVERLAP_POSITION:" + F(overlap) });
                    return Ok(name, r.ToArray());
                case "GET_PWR_SPECTRUM": // peak at 1030 nm: height the output power, width grows off the compressor optimum
                    double off = Math.Abs(cmpr - List("DISPERSION_OFFSETS")[DivIndex]);
                    return Spectrum(name, 1000, 1070, 0.25, 1030, 6 + off * 0.004, HpPower());
                case "SET_TIME":
                    clockOffset = new DateTime(1970, 1, 1).AddSeconds(Int(p, "SEC")).AddTicks(Int(p, "USEC") * 10L) - DateTime.Now;
                    return Ok(name);
                case "CHANGE_STATE":
                    switch (Arg(p, "STATE"))
                    {
                        case "OFF_IDLE": onState = 0; break;
                        case "PREAMP_ON_POWER_OFF": onState = 2; break;
                        case "ALL_ON": onState = 3; break;
                        default: throw new ArgumentException();
                    }
                    return Ok(name);
                case "SET_REP_RATE":
                    int div = Int(p, "DIV");
                    if (!Allowed(div)) throw new ArgumentException();
                    SetDivisor(div);
                    return Ok(name, "DIV:" + div, "PWR_DIODE_CURRENT:" + F(current));
                case "SET_COMPRESSOR":
                    cmpr = (int)InRange(Int(p, "STEP_CNT"), 0, 65535);
                    return Ok(name, "STEP_CNT:" + cmpr);
                case "SET_POWERAMP_DIODE_CURRENT":
                    current = InRange(Dbl(p, "CURRENT"), 0, Num("PWRAMP_MAX_CURRENT"));
                    return Ok(name, "CURRENT:" + F(current));
                case "SOFT_RESET": // the state machine restarts with the light off
                    onState = 0;
                    return Ok(name);
                case "MC_RESET": // the motors go back to their set points
                    cmpr = (int)List("DISPERSION_OFFSETS")[DivIndex];
                    if (opa) bypass = (int)Num(opaMode ? "BYPASS_MOTOR_SETPOINT_OPA" : "BYPASS_MOTOR_SETPOINT_HP");
                    return Ok(name);
                case "QUIT":
                    if (p.Length != 2 || p[1] != "SHUTDOWN") throw new ArgumentException();
                    onState = 0;
                    return null;
                case "QUERY_SETTINGS":
                    return Ok(name, names.Select(n => n + ":" + set[n]).ToArray());
                case "SAVE_SETTINGS":
                    SaveSettings(p);
                    return Ok(name);
                case "GET_LOG_FILE":
                    DateTime date = DateTime.ParseExact(Arg(p, "DATE"), "yyyy-MM-dd", Inv);
                    if (!logs.TryGetValue(date, out List<string> lines)) return name + ",RC:" + InvalidLogFile;
                    return Ok(name, "DATA:" + string.Join("\t", lines));
            }
            if (!opa) throw new ArgumentException("unknown command");
            switch (name)
            {
                case "GET_OPA_SPECTRUM": // the OPA's second harmonic near 820 nm, height the OPA power
                    return Spectrum(name, 750, 900, 0.5, 820, 12, OpaPower());
                case "SET_BYPASS_MODE":
                    int mode = Int(p, "MODE");
                    if (mode != 0 && mode != 255) throw new ArgumentException();
                    if (mode == 255 && !Allowed(Div, true)) SetDivisor((int)List("REP_RATE_DIVISORS").First(d => Allowed((int)d, true)));
                    opaMode = mode == 255;
                    bypass = (int)Num(opaMode ? "BYPASS_MOTOR_SETPOINT_OPA" : "BYPASS_MOTOR_SETPOINT_HP");
                    return Ok(name);
                case "SET_BYPASS_MOTOR_POSITION":
                    bypass = Int(p, "POSITION");
                    return Ok(name);
                case "SET_POINTING_XY":
                    double x = Piezo(p, "X"), y = Piezo(p, "Y");
                    px = x; py = y;
                    return Ok(name);
                case "SET_TIME_OVERLAP_POSITION":
                    overlap = InRange(Dbl(p, "X"), Num("TIME_OVERLAP_MIN"), Num("TIME_OVERLAP_MAX"));
                    return Ok(name);
                case "SAVE_HP_BYPASS_POSITION":
                case "SAVE_OPA_BYPASS_POSITION":
                    set[name.Contains("HP") ? "BYPASS_MOTOR_SETPOINT_HP" : "BYPASS_MOTOR_SETPOINT_OPA"] = Int(p, "X").ToString(Inv);
                    return Ok(name);
                case "SAVE_POINTING_XY":
                    double sx = Piezo(p, "X"), sy = Piezo(p, "Y");
                    set["PIEZO_X_SETPOINT"] = F(sx);
                    set["PIEZO_Y_SETPOINT"] = F(sy);
                    return Ok(name);
                case "RUN_POINTING_OPTI":
                    double[] xy = { Piezo(p, "X"), Piezo(p, "Y") };
                    if (onState != 3 || !opaMode) throw new InvalidOperationException("no OPA light");
                    Climb(q => Efficiency(q[0], q[1], overlap), xy, new[] { Num("PIEZO_X_MIN"), Num("PIEZO_Y_MIN") },
                        new[] { Num("PIEZO_X_MAX"), Num("PIEZO_Y_MAX") });
                    px = xy[0]; py = xy[1];
                    return Ok(name, "X:" + F(px), "Y:" + F(py), "OPA_PWR:" + F(OpaPower()));
                case "RUN_TIME_OVERLAP_OPTI":
                    if (onState != 3 || !opaMode) throw new InvalidOperationException("no OPA light");
                    double[] t = { overlap };
                    Climb(q => Efficiency(px, py, q[0]), t, new[] { Num("TIME_OVERLAP_MIN") }, new[] { Num("TIME_OVERLAP_MAX") });
                    overlap = t[0];
                    return Ok(name, "X:" + F(overlap), "OPA_PWR:" + F(OpaPower()));
                case "WRITE_TIME_OVERLAP_REFERENCE":
                    var points = p.Skip(1).Select(s => s.Split(':').Select(v => double.Parse(v, NumberStyles.Float, Inv)).ToArray()).ToList();
                    if (points.Count == 0 || points.Any(a => a.Length != 2)) throw new ArgumentException();
                    overlapReference = points;
                    return Ok(name);
            }
            throw new ArgumentException("unknown command");
        }

        private void SaveSettings(string[] p)
        {
            var old = set;
            set = new Dictionary<string, string>(old);
            try
            {
                foreach (string[] kv in p.Skip(1).Select(s => s.Split(':')))
                {
                    if (kv[0] == "RC") continue; // a settings line as QUERY_SETTINGS gave it
                    if (kv.Length != 2 || !set.ContainsKey(kv[0])) throw new ArgumentException();
                    string v = kv[1].Trim();
                    if (ListNames.Contains(kv[0])) v.Split('`').Select(e => double.Parse(e, NumberStyles.Float, Inv)).ToList();
                    else if (IntNames.Contains(kv[0])) int.Parse(v, Inv);
                    else if (!TextNames.Contains(kv[0])) double.Parse(v, NumberStyles.Float, Inv);
                    if (v.Length == 0) throw new ArgumentException();
                    set[kv[0]] = v;
                }
                int count = List("REP_RATE_DIVISORS").Count;
                if (List("PWR_CURRENTS").Count != count || List("DISPERSION_OFFSETS").Count != count ||
                    List("REP_RATE_DIVISORS").Any(d => d < 1 || d != Math.Floor(d)) || !Allowed(Div))
                    throw new ArgumentException();
            }
            catch (Exception)
            {
                set = old;
                throw;
            }
        }

        private static void Climb(Func<double[], double> f, double[] at, double[] lo, double[] hi)
        {
            for (double step = 0.5; step > 0.0005;)
            {
                bool moved = false;
                for (int i = 0; i < at.Length; i++)
                    foreach (double s in new[] { step, -step })
                    {
                        var q = (double[])at.Clone();
                        q[i] = Math.Max(lo[i], Math.Min(hi[i], q[i] + s));
                        if (f(q) > f(at)) { q.CopyTo(at, 0); moved = true; }
                    }
                if (!moved) step /= 2;
            }
        }

        private void Accrue()
        {
            DateTime now = DateTime.UtcNow;
            double dt = (now - lastAccrue).TotalSeconds;
            lastAccrue = now;
            if (onState >= 1) oscSec += dt;
            if (onState >= 2) preSec += dt;
            if (onState >= 3) pwrSec += dt;
        }

        private void Log(string text)
        {
            DateTime t = DateTime.Now + clockOffset;
            if (!logs.TryGetValue(t.Date, out List<string> lines)) logs[t.Date] = lines = new List<string>();
            lines.Add(t.ToString("HH:mm:ss", Inv) + " " + text);
        }

        private void SetDivisor(int div)
        {
            int from = DivIndex, to = List("REP_RATE_DIVISORS").IndexOf(div);
            cmpr += (int)(List("DISPERSION_OFFSETS")[to] - List("DISPERSION_OFFSETS")[from]);
            current = List("PWR_CURRENTS")[to];
            set["DDG_DIVISION"] = div.ToString(Inv);
        }

        private bool Allowed(int div, bool inOpaMode = false) => List("REP_RATE_DIVISORS").Contains(div) &&
            (!(opaMode || inOpaMode) || Num("PRIMITIVE_FREQUENCY") / div <= Num("OPA_MAX_REPRATE"));

        private double HpPower()
        {
            if (onState == 0) return 0;
            double w = onState < 2 ? 0.02 : onState == 2 ? 0.15 : 0.15 + 1.2 * Math.Max(0, current - 2);
            return w * Num("PD_PWR_SCALE");
        }

        private double OpaPower() => opaMode && onState == 3 ? 0.25 * HpPower() * Efficiency(px, py, overlap) * Num("OPA_POWER_SCALE") : 0;

        private double Efficiency(double x, double y, double t)
        {
            double dx = x - BestX, dy = y - BestY, dt = t - BestOverlap;
            double db = (bypass - Num("BYPASS_MOTOR_SETPOINT_OPA")) / 398.0; // degrees off the OPA position
            return Math.Exp(-(dx * dx + dy * dy) / 0.72 - dt * dt / 0.5 - db * db / 2);
        }

        private string Spectrum(string name, double from, double to, double step, double centre, double fwhm, double height)
        {
            var pairs = new List<string>();
            for (double x = from; x <= to + 1e-9; x += step)
                pairs.Add(x.ToString("0.00", Inv) + ":" + (height * Math.Exp(-4 * Math.Log(2) * Math.Pow((x - centre) / fwhm, 2))).ToString("0.00000", Inv));
            return Ok(name, pairs.ToArray());
        }

        private int Div => int.Parse(set["DDG_DIVISION"], Inv);
        private int DivIndex => List("REP_RATE_DIVISORS").IndexOf(Div);
        private double RepRate => Num("PRIMITIVE_FREQUENCY") / Div;
        private double Num(string n) => double.Parse(set[n], NumberStyles.Float, Inv);
        private List<double> List(string n) => set[n].Split('`').Select(s => double.Parse(s, NumberStyles.Float, Inv)).ToList();
        private double Piezo(string[] p, string axis) => InRange(Dbl(p, axis), Num("PIEZO_" + axis + "_MIN"), Num("PIEZO_" + axis + "_MAX"));

        private static string Ok(string name, params string[] values) => name + ",RC:0" + string.Concat(values.Select(v => "," + v));
        private static string F(double v) => v.ToString("0.####", Inv);
        private static double InRange(double v, double lo, double hi) => v >= lo && v <= hi ? v : throw new ArgumentOutOfRangeException();
        private static int Int(string[] p, string key) => int.Parse(Arg(p, key), Inv);
        private static double Dbl(string[] p, string key) => double.Parse(Arg(p, key), NumberStyles.Float, Inv);

        private static string Arg(string[] p, string key)
        {
            foreach (string[] kv in p.Skip(1).Select(s => s.Split(':')))
                if (kv.Length == 2 && kv[0] == key) return kv[1];
            throw new ArgumentException("missing " + key);
        }
    }
}
