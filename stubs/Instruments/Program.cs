// Stand-in for one bench instrument: not a real instrument. It listens on a loopback address,
// prints every command it receives ("> ...") and every reply it sends ("< ..."), keeps each
// setting it is sent and answers a query with the value last set under the same header, else with
// an answer given on its command line as QUERY=ANSWER, else 0. *IDN? names the stand-in and
// SYSTem:ERRor? gets +0,"No error".
//   Instruments INSTRUMENT ADDRESS [PORT] [QUERY=ANSWER ...]
// INSTRUMENT and its port: meatest133c (telnet, 23), fluke6100a (GPIB-LAN adapter, 1234),
// pot (4001), and through the VISA replacement (5025) agilent34460a, rigoldp800, rigoldl3000,
// rigolds4000, siglentsdg2000.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instruments
{
    class Program
    {
        static string instrument;
        static readonly Dictionary<string, string> settings = new Dictionary<string, string>();
        static readonly Dictionary<string, string> answers = new Dictionary<string, string>();
        static readonly Dictionary<string, List<string>> history = new Dictionary<string, List<string>>();
        static readonly object stateLock = new object();

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Použití: Instruments PŘÍSTROJ ADRESA [PORT] [DOTAZ=ODPOVĚĎ ...]");
                return 1;
            }
            instrument = args[0].ToLowerInvariant();
            int port = instrument == "meatest133c" ? 23 : instrument == "fluke6100a" ? 1234 : instrument == "pot" ? 4001 : 5025;
            for (int i = 2; i < args.Length; i++)
            {
                int eq = args[i].IndexOf('=');
                if (eq < 0) port = int.Parse(args[i]);
                else answers[Normalize(args[i].Substring(0, eq))] = args[i].Substring(eq + 1);
            }
            TcpListener listener = new TcpListener(IPAddress.Parse(args[1]), port);
            listener.Start();
            Console.WriteLine($"Instruments: {instrument} připraven na {args[1]}:{port}");
            while (true)
            {
                Socket client = listener.AcceptSocket();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static string Normalize(string s)
        {
            s = s.Trim().TrimStart(':').ToUpperInvariant();
            int space = s.IndexOf(' ');
            return space < 0 ? s : s.Substring(0, space) + " " + s.Substring(space + 1).Trim();
        }

        /// <summary>
        /// Reads lines; telnet negotiation (IAC sequences) is taken out of the text, and each
        /// subnegotiation is confirmed as a telnet server does, with its code raised by 100.
        /// </summary>
        static void Serve(Socket client)
        {
            byte[] buf = new byte[4096];
            StringBuilder line = new StringBuilder();
            List<byte> sub = null;
            int skip = 0;
            try
            {
                while (true)
                {
                    int n = client.Receive(buf);
                    if (n == 0) break;
                    StringBuilder reply = new StringBuilder();
                    List<byte> negotiation = new List<byte>();
                    for (int i = 0; i < n; i++)
                    {
                        byte b = buf[i];
                        if (skip > 0) { skip--; continue; }
                        if (sub != null)
                        {
                            sub.Add(b);
                            if (sub.Count >= 2 && sub[sub.Count - 2] == 255 && b == 240)
                            {
                                negotiation.AddRange(new byte[] { 255, 250, sub[0], (byte)(sub[1] + 100) });
                                negotiation.AddRange(sub.GetRange(2, sub.Count - 2));
                                sub = null;
                            }
                            continue;
                        }
                        if (b == 255 && i + 1 < n && buf[i + 1] == 250) { sub = new List<byte>(); skip = 1; continue; }
                        if (b == 255) { skip = 2; continue; }
                        if (b == '\n')
                        {
                            foreach (string cmd in line.ToString().Split(';'))
                                Handle(cmd.Trim('\r', ' '), reply);
                            line.Clear();
                        }
                        else
                            line.Append((char)b);
                    }
                    if (negotiation.Count > 0) client.Send(negotiation.ToArray());
                    if (reply.Length > 0) client.Send(Encoding.ASCII.GetBytes(reply.ToString()));
                }
            }
            catch (SocketException) { }
            client.Close();
        }

        static void Handle(string cmd, StringBuilder reply)
        {
            if (cmd.Length == 0 || cmd.StartsWith("++")) return;
            Console.WriteLine("> " + cmd);
            string answer;
            lock (stateLock)
                answer = instrument == "pot" ? HandlePot(cmd) : HandleScpi(Normalize(cmd));
            if (answer == null) return;
            Console.WriteLine("< " + answer);
            reply.Append(answer).Append('\n');
        }

        static string HandleScpi(string cmd)
        {
            int space = cmd.IndexOf(' ');
            string header = space < 0 ? cmd : cmd.Substring(0, space);
            string arg = space < 0 ? "" : cmd.Substring(space + 1);
            if (!header.EndsWith("?"))
            {
                if (instrument == "siglentsdg2000" && header.EndsWith(":BSWV"))
                {
                    string[] pairs = arg.Split(',');
                    for (int i = 0; i + 1 < pairs.Length; i += 2)
                        settings[header + ":" + pairs[i].Trim()] = pairs[i + 1].Trim();
                }
                else
                    settings[header] = arg;
                return null;
            }
            if (header == "*IDN?") return "Instruments stand-in," + instrument + ",0,0";
            if (header == "SYST:ERR?" || header == "SYSTEM:ERROR?") return "+0,\"No error\"";
            string setting = header.Substring(0, header.Length - 1);
            if (instrument == "siglentsdg2000" && setting.EndsWith(":BSWV"))
                return SiglentBasicWave(setting);
            string value;
            if (arg == "LOW" || arg == "HIGH")
            {
                if (!settings.TryGetValue(setting, out value) && !answers.TryGetValue(header, out value))
                    return "0";
                string[] pair = value.Split(',');
                return pair[arg == "LOW" ? 0 : pair.Length - 1];
            }
            if (arg == "" && settings.TryGetValue(setting, out value))
                return instrument == "meatest133c" ? value : value == "ON" ? "1" : value == "OFF" ? "0" : value;
            return answers.TryGetValue(cmd, out value) ? value : "0";
        }

        /// <summary>
        /// The generator's basic-wave reply, laid out as the instrument gives it (the amplitude is
        /// the 8th field), from the values last set on that channel.
        /// </summary>
        static string SiglentBasicWave(string setting)
        {
            string Get(string key) => settings.TryGetValue(setting + ":" + key, out string v) ? v : "0";
            double frq = double.Parse(Get("FRQ"), CultureInfo.InvariantCulture);
            string wave = settings.TryGetValue(setting + ":WVTP", out string w) ? w : "SINE";
            return string.Format(CultureInfo.InvariantCulture, "{0} WVTP,{1},FRQ,{2}HZ,PERI,{3}S,AMP,{4}V,OFST,{5}V,PHSE,{6}",
                setting, wave, Get("FRQ"), frq == 0 ? 0 : 1 / frq, Get("AMP"), Get("OFST"), Get("PHSE"));
        }

        /// <summary>
        /// CH:addr:NAME:value sets NAME on every unit whose bit is in addr; CH:addr:NAME:? asks one
        /// unit. HISTORY:? lists the settings that unit was sent.
        /// </summary>
        static string HandlePot(string cmd)
        {
            string[] parts = cmd.ToUpperInvariant().Split(':');
            if (parts.Length != 4 || parts[0] != "CH") return null;
            uint addr = uint.Parse(parts[1]);
            if (parts[3] == "?")
            {
                string key = "CH:" + addr + ":" + parts[2];
                if (parts[2] == "HISTORY")
                    return history.TryGetValue(key, out List<string> h) ? string.Join(",", h) : "0";
                return settings.TryGetValue(key, out string value) ? value : answers.TryGetValue(Normalize(cmd), out value) ? value : "0";
            }
            for (int bit = 0; bit < 32; bit++)
            {
                uint unit = 1u << bit;
                if ((addr & unit) == 0) continue;
                settings["CH:" + unit + ":" + parts[2]] = parts[3];
                string key = "CH:" + unit + ":HISTORY";
                if (!history.ContainsKey(key)) history[key] = new List<string>();
                history[key].Add(parts[2] + ":" + parts[3]);
            }
            return null;
        }
    }
}
