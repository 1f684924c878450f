/*
 * Drives a three-phase calibrator over a raw TCP connection to port 23, sending newline-terminated
 * SCPI text and polling the socket for replies. The constructor connects, exchanges a fixed byte
 * sequence, switches the unit to remote, prints its identity and sets the phase rotation; Dispose
 * closes the socket. Setters build one multi-line command string and send it through Command,
 * which first discards unread input, while queries pair SendCmd with GetData. Phase arguments are
 * multiplied by PhaseRotation, and several setters query the output state first so they can append
 * OUTP:STAT ON to the same send.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace libSCPI
{
    public class Meatest133C : IDisposable
    {
        /// <summary>
        /// The one connection that all sends and reads use; TelnetSetupCon replaces it, and Dispose
        /// closes whichever one is current.
        /// </summary>
        private Socket TELNET;
        /// <summary>
        /// Address text kept so that TelnetSetupCon can parse it again on every reconnect.
        /// </summary>
        private string mIP;

        public enum EPhaseRotation { POS = 1, NEG = -1 }
        /// <summary>
        /// Public sign multiplier for every rotated phase: with NEG, VoltPhase(30) sends -30.
        /// Changing it after construction only changes the sign; it does not resend OUTP:PHR.
        /// </summary>
        public EPhaseRotation PhaseRotation;
        /// <summary>
        /// Largest first-reply poll count that GetData has seen, at most 201.
        /// </summary>
        private int cntmax;

        /// <summary>
        /// Connects first, because SendCmd and GetData need the socket. It then sends the
        /// remote-and-identify query and prints the reply, which prints an empty line when GetData
        /// returns null.
        /// </summary>
        public Meatest133C(string ip, EPhaseRotation rot = EPhaseRotation.POS)
        {
            mIP = ip;
            TelnetSetupCon();

            SendCmd("SYST:REM;*IDN?");
            Console.WriteLine(GetData());
            PhaseRotation = rot;
            // OUTP:PHR is set to match rot, so the device and the sign multiplier start out
            // consistent.
            if (rot == EPhaseRotation.POS) { SendCmd("OUTP:PHR POS"); }
            else SendCmd("OUTP:PHR NEG");
        }

        public void Dispose()
        {
            TELNET.Close();
        }


        /// <summary>
        /// Opens a fresh connection, disconnecting and closing the old one first. FlickerSet calls
        /// this again, so any other caller's pending replies are lost.
        /// </summary>
        private void TelnetSetupCon()
        {
            if (TELNET != null) if (TELNET.Connected) TELNET.Disconnect(true);
            TELNET?.Close();
            IPAddress IP = IPAddress.Parse(mIP);
            // The port is fixed at 23, and the InterNetwork socket limits the address to IPv4.
            IPEndPoint EP = new IPEndPoint(IP, 23);
            TELNET = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            TELNET.Connect(EP);

            //TELNET setup
            Byte[] byteDatas = new Byte[] {
            255, 250, 44, 1, 0, 0, 0, 0, 255, 240,
            255, 250, 44, 2, 0, 255, 240};
            TELNET.Send(byteDatas);
            // Each GetData after a block takes up the device's answer to that block, so the answer
            // is not later read as a command reply.
            GetData();
            Byte[] byteDatas1 = new Byte[]{
            255, 250, 44, 2, 0, 255, 240,
            255, 250, 44, 3, 0, 255, 240,
            255, 250, 44, 4, 0, 255, 240,
            255, 250, 44, 5, 0, 255, 240};
            TELNET.Send(byteDatas1);
            GetData();
        }
        /// <summary>
        /// Adds one newline, so several commands joined by newlines go out in a single send; it
        /// then echoes the text to the console and pauses 200 ms before the next step. Null or
        /// empty text sends nothing. Any exception, such as one from a closed socket, is swallowed,
        /// so callers never see a send fail.
        /// </summary>
        private void SendCmd(string Cmd)
        {
            try
            {
                if (string.IsNullOrEmpty(Cmd)) return;
                Cmd = Cmd + "\n";
                TELNET.Send(Encoding.ASCII.GetBytes(Cmd));
                Console.WriteLine(Cmd);
                Thread.Sleep(200);
            }
            catch { }
        }
        /// <summary>
        /// Reads and discards pending input in blocks of up to 1000 bytes, pausing 100 ms between
        /// reads, until Available is 0. Bytes that arrive during a pause are discarded as well.
        /// </summary>
        private void FlushData()
        {
            while (TELNET.Available != 0)
            {
                Byte[] buff = new Byte[1000];
                TELNET.Receive(buff);
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Waits up to about 2 s (200 polls of 10 ms) for at least 3 bytes, then keeps waiting
        /// while more bytes keep arriving. It returns null when nothing arrived or Receive throws.
        /// </summary>
        private string GetData()
        {
            int cnt = 0;
            while (TELNET.Available < 3)
            {
                cnt++;
                Thread.Sleep(10);
                if (cnt > 200){                   
                    break;
                }
            }
            // cnt reaches 201 only when the wait timed out.
            if (cntmax < cnt) cntmax = cnt;

            try
            {
                // Settling loop: each 10 ms poll takes one from mycnt, and each rise in Available
                // adds five. With 10 bytes already waiting, the first poll takes mycnt from 5 to
                // 9, and nine quiet polls follow, about 100 ms in all. With nothing waiting, the
                // loop ends after five polls and null is returned.
                int old = 0;
                int mycnt = 5;
                while (mycnt>0)
                {
                    if (TELNET.Available > old)
                    {
                        old = TELNET.Available;
                        mycnt = mycnt + 5;
                    }
                    mycnt--;
                    Thread.Sleep(10);
                }
                if (TELNET.Available == 0) return null;
                // One Receive of at most 1000 bytes; anything beyond that stays queued for a later
                // read or for FlushData.
                Byte[] buff = new Byte[1000];
                TELNET.Receive(buff);
                return Encoding.ASCII.GetString(buff);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Setters send through here, so any late reply to an earlier command is cleared and a
        /// following GetData sees only the answer to this one.
        /// </summary>
        public void Command(string cmd)
        {
            FlushData();
            SendCmd(cmd);
        }

        /// <summary>
        /// Uses SendCmd rather than Command, so nothing queued is discarded before the reply is
        /// read. A null, empty or timed-out reply, or any text containing neither OFF nor ON,
        /// counts as off.
        /// </summary>
        public bool GetSwitchState()
        {
            SendCmd("OUTP:STAT?");
            string ret = GetData();
            if (string.IsNullOrEmpty(ret)) return false;
            if (ret.Contains("OFF")) return false;
            if (ret.Contains("ON")) return true;
            return false;
        }
        /// <summary>
        /// Always returns true, since SendCmd swallows send errors; the other setters that return
        /// true behave the same way.
        /// </summary>
        public bool SwON(){
            Command("OUTP:STAT ON");
            return true;
        }
        public bool SwOFF(){
            Command("OUTP:STAT OFF");
            return true;
        }

        /// <summary>
        /// Queries until the parsed value lies between 15 and 1000 inclusive, so a reply of 5 makes
        /// it ask again. Parsing uses the invariant culture, so the decimal separator is a period.
        /// </summary>
        public float GetFrequency(){
            float f;
            do
            {
                Command("PACE:FREQ?");
                String s = GetData();
                f = float.Parse(s, CultureInfo.InvariantCulture);
            }
            while (f < 15 || f > 1000);

            return f;
        }
       
        /// <summary>
        /// The output state is read before the send, so that when output is on, the same send ends
        /// with OUTP:STAT ON. For example, 50 with output on sends PACE:FREQ 50 and then OUTP:STAT
        /// ON.
        /// </summary>
        public bool Frequency(float freq){
            string cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:FREQ {0}", freq);
            cmd2ex += GetSwitchState() ? "\nOUTP:STAT ON" : "";
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Walks from the current frequency toward freq in steps of 1, sending each step through
        /// Frequency and waiting stepDelay ms after it, then sends freq exactly. From 50 to 52.5 it
        /// sends 51 and 52, stops at a gap of 0.5, then sends 52.5. Only one of the two loops runs.
        /// </summary>
        public bool FrequencySmoothTransition(float freq,int stepDelay=3000)
        {
           
           float f= GetFrequency();
            while (freq-f>1)
            {
                f = f + 1;
                Frequency(f);
                Thread.Sleep(stepDelay);
            }
            while (freq - f <-1)
            {
                f = f -1;
                Frequency(f);
                Thread.Sleep(stepDelay);
            }
            Frequency(freq);
            return true;
        }
        /// <summary>
        /// Channel 0 selects all three phases, and 1 to 3 select one. enter becomes a newline only
        /// after a line is added, so the text never starts with one. Any other channel leaves the
        /// text empty, and SendCmd then sends nothing. The other per-channel setters below use the
        /// same selection.
        /// </summary>
        public bool VoltSwON(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PACE:VOLT1:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PACE:VOLT2:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PACE:VOLT3:ENAB ON"; }
            Command(cmd2ex);
            return true;
        }
        public bool VoltSwOFF(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PACE:VOLT1:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PACE:VOLT2:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PACE:VOLT3:ENAB OFF"; }
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Sends the same amplitude to each selected channel, formatted with the invariant culture;
        /// for example, 230.5 gives PACE:VOLT1 230.5. The output state is not read or re-sent.
        /// </summary>
        public bool Volt(float amp,int channel=0) {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:VOLT1 {0}", amp); enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex+ string.Format(CultureInfo.InvariantCulture, "{0}PACE:VOLT2 {1}", enter,amp); enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + string.Format(CultureInfo.InvariantCulture, "{0}PACE:VOLT3 {1}", enter, amp); }
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// OUTP:UNIT DEG leads the text, so the phases that follow are sent in degrees; with NEG,
        /// 120 goes out as -120. A channel outside 0 to 3 sends the unit command alone.
        /// </summary>
        public bool VoltPhase(float phase,int channel=0)
        {
            phase *= (int)PhaseRotation;
            string cmd2ex = "OUTP:UNIT DEG";
            if (channel == 0 || channel == 1)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:VOLT1:PHAS {0}", phase);
            if (channel == 0 || channel == 2)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:VOLT2:PHAS {0}", phase);
            if (channel == 0 || channel == 3)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:VOLT3:PHAS {0}", phase);
            Command(cmd2ex);
            return true;
        }

        public bool CurrSwON(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PACE:CURR1:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PACE:CURR2:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PACE:CURR3:ENAB ON"; }
            Command(cmd2ex);
            return true;
        }
        public bool CurrSwOFF(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PACE:CURR1:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PACE:CURR2:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PACE:CURR3:ENAB OFF"; }
            Command(cmd2ex);
            return true;
        }
        public bool Curr(float amp, int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:CURR1 {0}", amp); enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + string.Format(CultureInfo.InvariantCulture, "{0}PACE:CURR2 {1}", enter, amp); enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + string.Format(CultureInfo.InvariantCulture, "{0}PACE:CURR3 {1}", enter, amp); }
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Mirrors VoltPhase for the current channels, including the leading unit command and the
        /// sign flip.
        /// </summary>
        public bool CurrPhase(float phase, int channel = 0)
        {
            phase *= (int)PhaseRotation;
            string cmd2ex = "OUTP:UNIT DEG";
            if (channel == 0 || channel == 1)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:CURR1:PHAS {0}", phase);
            if (channel == 0 || channel == 2)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:CURR2:PHAS {0}", phase);
            if (channel == 0 || channel == 3)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:CURR3:PHAS {0}", phase);
            Command(cmd2ex);
            return true;
        }

        /// <summary>
        /// Builds one send of all three voltages with rotated phases, then OUTP:STAT ON if output
        /// was on, then all three currents with rotated phases. GetSwitchState runs while the text
        /// is built, before Command flushes, so its reply is read first.
        /// </summary>
        public  bool VoltPhaseCurrPhase(float u1, float u2, float u3, float up1,float up2,float up3,float i1,float i2,float i3,float ip1,float ip2,float ip3) {
            up1 *= (int)PhaseRotation;
            up2 *= (int)PhaseRotation;
            up3 *= (int)PhaseRotation;
            ip1 *= (int)PhaseRotation;
            ip2 *= (int)PhaseRotation;
            ip3 *= (int)PhaseRotation;
            string cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:VOLT1 {0}\nPACE:VOLT1:PHAS {1}\nPACE:VOLT2 {2}\nPACE:VOLT2:PHAS {3}\nPACE:VOLT3 {4}\nPACE:VOLT3:PHAS {5}",u1,up1,u2,up2,u3,up3);
            cmd2ex += GetSwitchState() ? "\nOUTP:STAT ON" : "";
            cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPACE:CURR1 {0}\nPACE:CURR1:PHAS {1}\nPACE:CURR2 {2}\nPACE:CURR2:PHAS {3}\nPACE:CURR3 {4}\nPACE:CURR3:PHAS {5}",i1,ip1,i2,ip2,i3,ip3);
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Sends three separate amplitudes without phases, with the same output-state re-send as
        /// Frequency.
        /// </summary>
        public bool Volt3F(float u1,float u2,float u3) {
            string cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:VOLT1 {0}\nPACE:VOLT2 {1}\nPACE:VOLT3 {2}", u1, u2, u3);
            cmd2ex += GetSwitchState() ? "\nOUTP:STAT ON" : "";
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// The harm argument does not reach the command: the symmetric set of 0, -120 and 120
        /// degrees is sent, offset by phase as in CurrHarmDeg.
        /// </summary>
        public bool VoltHarmDeg(int harm,float amp, float phase)
        {
            // With NEG and a phase of 10, phase becomes -10, and the three phases sent are -10,
            // -130 and 110.
            phase *= (int)PhaseRotation;
            string cmd2ex = string.Format(CultureInfo.InvariantCulture, "PACE:VOLT1 {0}\nPACE:VOLT1:PHAS {1}\nPACE:VOLT2 {2}\nPACE:VOLT2:PHAS {3}\nPACE:VOLT3 {4}\nPACE:VOLT3:PHAS {5}",amp,0 + phase, amp,  -120 + phase,amp,  120 + phase);
            cmd2ex += GetSwitchState() ? "\nOUTP:STAT ON" : "";
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Sets up a rectangular amplitude modulation with 50 percent duty, of equal size on all
        /// three voltages, and turns output on. fre is CPM divided by 120, so CPM 120 gives 1.
        /// </summary>
        public bool FlickerSet(float amp,float flicker,float CPM,float fluct=0) {
            float frequency = 50;
            float fre;
            fre = CPM / 60 / 2;
            // A fluct of 0 means a depth is looked up by exact CPM match and scaled by flicker;
            // for example, CPM 110 and flicker 1 give 0.722. A CPM not in the table leaves fluct
            // at 0. A nonzero fluct skips both the table and flicker.
            if (fluct==0)
            {
                switch (CPM)
                {
                    case 1f:
                        fluct = 2.715f;
                        break;

                    case 2f:
                        fluct = 2.191f;
                        break;

                    case 7f:
                        fluct = 1.45f;
                        break;

                    case 39f:
                        fluct = 0.894f;
                        break;

                    case 110f:
                        fluct = 0.722f;
                        break;

                    case 1620f:
                        fluct = 0.407f;
                        break;

                    case 4000f:
                        fluct = 2.343f;
                        break;

                    case 4800f:
                        fluct = 3.263f;
                        // Only this case changes the base frequency sent as PHAR:FREQ, from 50 to
                        // 60.
                        frequency = 60;
                        break;
                }
                fluct *= flicker;
            }

            // Every depth is halved before sending, so 0.722 goes out as 0.361.
            fluct = fluct / 2;
            TelnetSetupCon();
            string help = string.Format(CultureInfo.InvariantCulture, "PHAR:VOLT1 {0}\nPHAR:VOLT2 {0}\nPHAR:VOLT3 {0}",amp);
            // These phases are fixed at 0, -120 and 120, and PhaseRotation is not applied to them.
            help += string.Format(CultureInfo.InvariantCulture, "\nPHAR:VOLT1:PHAS {0}\nPHAR:VOLT2:PHAS {1}\nPHAR:VOLT3:PHAS {2}", 0, -120, 120);
            help += "\nPHAR:VOLT1:ENAB ON\nPHAR:VOLT2:ENAB ON\nPHAR:VOLT3:ENAB ON";
            help += string.Format(CultureInfo.InvariantCulture, "\nPHAR:VOLT1:MOD {0}\nPHAR:VOLT2:MOD {0}\nPHAR:VOLT3:MOD {0}",fluct);
            help += "\nPHAR:VOLT1:MOD:SHAP RECT\nPHAR:VOLT2:MOD:SHAP RECT\nPHAR:VOLT3:MOD:SHAP RECT";
            help += "\nPHAR:VOLT1:MOD:DUTY 50\nPHAR:VOLT2:MOD:DUTY 50\nPHAR:VOLT3:MOD:DUTY 50";
            help += string.Format(CultureInfo.InvariantCulture, "\nPHAR:FREQ {0}\nPHAR:FREQ:MOD {1}",frequency,fre);
            help += "\nOUTP:STAT ON";
            Command(help);
            return true;
        }

        /// <summary>
        /// This calibrator has no range to switch, so the Range forms send what the plain forms
        /// send; the phase rotation is applied once, inside VoltHarmDeg and CurrHarmDeg.
        /// </summary>
        public bool VoltHarmDegRange(int harm, float amp, float phase)
        {
            VoltHarmDeg(harm, amp, phase);
            return true;
        }
        /// <summary>
        /// Current counterpart of VoltHarmDeg, with the same rotated set of 0, -120 and 120. harm
        /// does not enter the command, and the output state is not read or re-sent.
        /// </summary>
        public bool CurrHarmDeg(int harm, float amp, float phase)
        {
            phase *= (int)PhaseRotation;
            Command(string.Format(CultureInfo.InvariantCulture, "PACE:CURR1 {0}\nPACE:CURR1:PHAS {1}\nPACE:CURR2 {2}\nPACE:CURR2:PHAS {3}\nPACE:CURR3 {4}\nPACE:CURR3:PHAS {5}", amp, 0 + phase, amp, -120 + phase, amp, 120 + phase));
            return true;
        }
        public bool CurrHarmDegRange(int harm, float amp, float phase)
        {
            CurrHarmDeg(harm, amp, phase);
            return true;
        }

        /// <summary>
        /// Sends one voltage, one current and one rotated phase through the PAC commands in a
        /// single Command call.
        /// </summary>
        public bool VoltCurPhase3F(float volt, float amp,float phase)
        {
            phase *= (int)PhaseRotation;
            Command(string.Format(CultureInfo.InvariantCulture, "PAC:VOLT {0}\nPAC:CURR {1}\nPAC:PHAS {2}\n", volt, amp, phase));
            return true;
        }




        /// <summary>
        /// PDIP counterpart of VoltSwON: channel 0 enables all three voltages, and 1 to 3 enable
        /// one of them.
        /// </summary>
        public bool DIPVoltSwON(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PDIP:VOLT1:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PDIP:VOLT2:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PDIP:VOLT3:ENAB ON"; }
            Command(cmd2ex);
            return true;
        }
        public bool DIPVoltSwOFF(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PDIP:VOLT1:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PDIP:VOLT2:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PDIP:VOLT3:ENAB OFF"; }
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// PDIP current counterpart of DIPVoltSwON, with the same channel rule.
        /// </summary>
        public bool DIPCurrSwON(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PDIP:CURR1:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PDIP:CURR2:ENAB ON"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PDIP:CURR3:ENAB ON"; }
            Command(cmd2ex);
            return true;
        }
        public bool DIPCurrSwOFF(int channel = 0)
        {
            string cmd2ex = "";
            string enter = "";
            if (channel == 0 || channel == 1) { cmd2ex = "PDIP:CURR1:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 2) { cmd2ex = cmd2ex + enter + "PDIP:CURR2:ENAB OFF"; enter = "\n"; }
            if (channel == 0 || channel == 3) { cmd2ex = cmd2ex + enter + "PDIP:CURR3:ENAB OFF"; }
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// After OUTP:UNIT DEG, each chosen channel gets its amplitude, rotated phase, enable and
        /// CHAN value, in that order. channel has no default, and 0 covers all three. For example,
        /// channel 2, amp 100 and phase 30 with POS send PDIP:VOLT2 100, PDIP:VOLT2:PHAS 30,
        /// PDIP:VOLT2:ENAB ON, then PDIP:VOLT2:CHAN with change.
        /// </summary>
        public bool DIPSetVoltage(float amp,float phase,float change,int channel)  {
            phase *= (int)PhaseRotation;
            string cmd2ex = "OUTP:UNIT DEG";
            if (channel == 0 || channel == 1)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:VOLT1 {0}\nPDIP:VOLT1:PHAS {1}\nPDIP:VOLT1:ENAB ON\nPDIP:VOLT1:CHAN {2}\n",amp,phase,change);
            if (channel == 0 || channel == 2)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:VOLT2 {0}\nPDIP:VOLT2:PHAS {1}\nPDIP:VOLT2:ENAB ON\nPDIP:VOLT2:CHAN {2}",amp,phase,change);
            if (channel == 0 || channel == 3)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:VOLT3 {0}\nPDIP:VOLT3:PHAS {1}\nPDIP:VOLT3:ENAB ON\nPDIP:VOLT3:CHAN {2}",amp,phase,change);
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Same sequence as DIPSetVoltage for the PDIP currents, and it also enables each chosen
        /// channel.
        /// </summary>
        public bool DIPSetCurrent(float amp, float phase, float change,int channel)
        {
            phase *= (int)PhaseRotation;
            string cmd2ex = "OUTP:UNIT DEG";
            if (channel == 0 || channel == 1)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:CURR1 {0}\nPDIP:CURR1:PHAS {1}\nPDIP:CURR1:ENAB ON\nPDIP:CURR1:CHAN {2}", amp, phase, change);
            if (channel == 0 || channel == 2)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:CURR2 {0}\nPDIP:CURR2:PHAS {1}\nPDIP:CURR2:ENAB ON\nPDIP:CURR2:CHAN {2}", amp, phase, change);
            if (channel == 0 || channel == 3)
                cmd2ex += string.Format(CultureInfo.InvariantCulture, "\nPDIP:CURR3 {0}\nPDIP:CURR3:PHAS {1}\nPDIP:CURR3:ENAB ON\nPDIP:CURR3:CHAN {2}", amp, phase, change);
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Sends the five times in argument order as one comma-separated PDIP:TIME list, formatted
        /// with the invariant culture.
        /// </summary>
        public bool DIPSetTiming(float t1,float t2,float t3,float t4,float t5)
        {
            string cmd2ex=string.Format(CultureInfo.InvariantCulture, "PDIP:TIME {0}, {1}, {2}, {3}, {4}\n",t1,t2,t3,t4,t5);
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Formats freq with the invariant culture, so 50.5 goes out with a period.
        /// </summary>
        public bool DIPSetFrequency(float freq)
        {
            string cmd2ex = string.Format(CultureInfo.InvariantCulture, "PDIP:FREQ {0}\n", freq);
            Command(cmd2ex);
            return true;
        }
        /// <summary>
        /// Sends only the start trigger; the run uses whatever the earlier DIP calls left set on
        /// the device.
        /// </summary>
        public bool DIPStart()
        {
            string cmd2ex = "PDIP:TRIG:STAR\n";
            Command(cmd2ex);
            return true;
        }

    }
}
