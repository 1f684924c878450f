/*
 * Drives a source instrument through a GPIB adapter reached by raw TCP on port 1234, sending
 * newline-terminated SCPI text and reading ASCII replies. The constructor connects, configures the
 * adapter and then prints the *IDN? reply. Setter methods only send commands and return true. The
 * state and frequency queries parse the next reply. VoltHarmDegRange and CurrHarmDegRange compare
 * a table range with the one the instrument reports, change the range only when they differ and
 * switch saved states back on afterward. FlickerSet builds on VoltHarmDegRange and
 * FrequencySmoothTransition.
 */
using System.Net.Sockets;
using System.Net;
using System.Text;
using System;
using System.Threading;
using System.Globalization;
namespace libSCPI
{
    public class Fluke6100A:IDisposable
    {
        /// <summary>
        /// One TCP socket is shared by every send and receive. Replies are matched to queries only
        /// by their order, so each query must be followed by exactly one GetData.
        /// </summary>
        Socket GPIB;

        #region INIT
        public Fluke6100A(string ip)
        {
            IPEndPoint ipep = new IPEndPoint(IPAddress.Parse(ip), 1234);
            GPIB = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // On a failed connect the socket is closed before the exception is rethrown, so the
            // constructor leaves no open socket behind.
            try { GPIB.Connect(ipep); } catch { GPIB.Close(); throw; }
            // Nastaveni GPIB adapteru
            SendSetUpCommands();
            // Abeceda testu pro raw tcp port
            SendCmd("*IDN?");
            Console.WriteLine(GetData());
        }

        public void Dispose()
        {
            GPIB.Close();
        }
        #endregion INIT

        #region Basic Com
        void SendCmd(string Cmd)
        {
            try
            {
                // Null or empty commands are skipped. Send errors are swallowed, so callers get no
                // signal that a command was lost.
                if (string.IsNullOrEmpty(Cmd)) return;
                Cmd += "\n";
                GPIB.Send(Encoding.ASCII.GetBytes(Cmd));
            }
            catch
            {
            }
        }
        string GetData()
        {
            try {
                // Makes one Receive call into a 1000-byte buffer and decodes the whole buffer as
                // ASCII.
                byte[] data = new byte[1000];
                GPIB.Receive(data);
                return Encoding.ASCII.GetString(data);
            }
            catch {
                // Any socket error during the receive gives null instead of an exception.
                return null;
            }
        }
        /// <summary>
        /// These adapter ++ commands, for address 18, mode 1 and EOI read termination, go out
        /// before any SCPI query, in the constructor.
        /// </summary>
        void SendSetUpCommands(){
            SendCmd("++addr 18");
            SendCmd("++mode 1"); // for Fluke5720 use "++mode 0"
            SendCmd("++read eoi");
        }
        #endregion Basic Com

        #region Teleso
        /// <summary>
        /// Public pass-through to SendCmd. Every setter below goes through it and returns true
        /// whether or not the send succeeded.
        /// </summary>
        public void Command(string cmd)
        {
            SendCmd(cmd);
        }

        public bool SwON()
        {
            Command("OUTPut:STATe ON");
            return true;
        }
        public bool SwOFF()
        {
            Command("OUTPut:STATe OFF");
            return true;
        }
        public bool GetSwitchState() {
            SendCmd("OUTPut:STATe?");
            string data = GetData();
            // The reply is parsed as an integer: 1 means on and any other integer means off. A
            // non-integer or null reply makes int.Parse throw.
            bool output = int.Parse(data) == 1 ? true : false;
            return output;
        }
        public bool GetVoltState() {
            SendCmd("SOURce:PHASe1:VOLTage:STATe?");
            string data = GetData();
            bool output = int.Parse(data) == 1 ? true : false;
            return output;
        }
        public bool GetCurrState() {
            SendCmd("SOURce:PHASe1:CURRent:STATe?");
            string data = GetData();
            bool output = int.Parse(data) == 1 ? true : false;
            return output;
        }
        public float GetFrequency()
        {
            SendCmd("SOURce:FREQuency?");
            string data = GetData();
            // Parsed with the invariant culture, so a reply with a decimal point reads correctly
            // on any locale.
            float freq = float.Parse(data, CultureInfo.InvariantCulture);
            return freq;
        }
        public bool Frequency(float freq)
        {
            // FormattableString.Invariant writes the float with a decimal point whatever the
            // current culture is.
            Command(FormattableString.Invariant($"SOURce:FREQuency {freq}"));
            return true;
        }
        /// <summary>
        /// Ramps the frequency in 1 Hz steps, pausing stepDelay ms after each, then sets the exact
        /// target and waits 3000 ms. For example, from 50 to 53.5 it sets 51, 52 and 53, stops
        /// because the gap is now 0.5, then sets 53.5. Each loop needs a gap over 1 Hz in its own
        /// direction, so at most one of them runs.
        /// </summary>
        public bool FrequencySmoothTransition(float freq, int stepDelay = 100)
        {
            float act = GetFrequency();
            while (freq - act > 1)
            {
                act += 1;
                Frequency(act);
                System.Threading.Thread.Sleep(stepDelay);
            }
            while (freq - act < -1)
            {
                act -= 1;
                Frequency(act);
                System.Threading.Thread.Sleep(stepDelay);
            }
            Frequency(freq);
            System.Threading.Thread.Sleep(3000);
            return true;
        }

        public bool VoltSwON()
        {
            Command("SOURce:PHASe1:VOLTage:STATe ON");
            return true;
        }
        public bool VoltSwOFF()
        {
            Command("SOURce:PHASe1:VOLTage:STATe OFF");
            return true;
        }
        public bool VoltHarmON()
        {
            Command("SOURce:PHASe1:VOLTage:MHARmonics:STATe ON");
            return true;
        }
        public bool VoltHarmOFF()
        {
            Command("SOURce:PHASe1:VOLTage:MHARmonics:STATe OFF");
            return true;
        }
        public bool VoltInterharmON()
        {
            Command("SOURce:PHASe1:VOLTage:IHARmonics:STATe ON");
            return true;
        }
        public bool VoltInterharmOFF()
        {
            Command("SOURce:PHASe1:VOLTage:IHARmonics:STATe OFF");
            return true;
        }
        public bool VoltHarmClear()
        {
            Command("SOURce:PHASe1:VOLTage:MHARmonics:CLEar");
            return true;
        }
        public bool VoltInterharmClear()
        {
            // Writes both interharmonic signals as OFF with fixed amplitude and frequency values.
            Command($"SOURce:PHASe1:VOLTage:IHARmonics:SIGNal1 OFF,0,375");
            Command("SOURce:PHASe1:VOLTage:IHARmonics:SIGNal2 OFF,0,375");
            return true;
        }
        public bool VoltInterharmA(float freq, float amp)
        {
            // The parameters come in freq, amp order, but the command carries amp before freq.
            // VoltInterharmB sends the same order from its amp, freq parameters.
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:IHARmonics:SIGNal1 ON,{amp},{freq}"));
            return true;
        }
        public bool VoltInterharmB(float amp, float freq)
        {
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:IHARmonics:SIGNal2 ON,{amp},{freq}"));
            return true;
        }
        public bool VoltRange(string range)
        {
            Command("SOURce:PHASe1:VOLTage:RANGe " + range);
            return true;
        }
        /// <summary>
        /// Nastaveni a zapnuti harmonicke pro napeti
        /// </summary>
        /// <param name="harm">Harmonicka 1 až 50</param>
        /// <param name="amp">0.0 až 500.0</param>
        /// <param name="phase">0.0 až 360.0</param>
        /// <returns>Vratí true</returns>
        public bool VoltHarmDeg(int harm, float amp, float phase)
        {
            // The angle unit is written before each harmonic, so phase is taken as degrees even
            // after VoltHarmRad set radians. The unit is not restored afterward.
            Command("UNIT:ANGLe DEG");
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:MHARmonics:HARMonic{harm} {amp},{phase}"));
            return true;
        }
        public bool VoltHarmRad(int harm, float amp, float phase)
        {
            Command("UNIT:ANGLe RAD");
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:MHARmonics:HARMonic{harm} {amp},{phase}"));
            return true;
        }
        /// <summary>
        /// Picks a table range for volt and compares it with the instrument's current range; for
        /// example, volt 20 gives "2.3,33.0" and volt 400 gives "56.0,1008.0". When they differ, it
        /// saves the voltage and output states, switches voltage off and requests a range with both
        /// limits equal to volt, or 1.0 for volt up to 1. It then prints the low and high limits
        /// read back. The harmonic is set in degrees afterward, and any saved state that was on is
        /// switched on again.
        /// </summary>
        public bool VoltHarmDegRange(int harm, float volt, float phase)
        {
            string range = "1.0,16.0";
            if (volt <= 16) range = "1.0,16.0";
            else if (volt <= 33) range = "2.3,33.0";
            else if (volt <= 78) range = "5.6,78.0";
            else if (volt <= 168) range = "11.0,168.0";
            else if (volt <= 336) range = "23.0,336.0";
            else range = "56.0,1008.0";
            SendCmd("SOURce:PHASe1:VOLTage:RANGe?");
            string data1 = GetData();
            // Splitting on both comma and newline leaves the low limit in s1[0] and the high limit
            // in s1[1] without the terminator.
            string[] s1 = data1.Split((new char[] { ',', '\n' }));
            // Both reported limits are reformatted to one decimal so they can be compared as text
            // with the table entry. Both steps use the invariant culture, as the instrument and the
            // table write a decimal point.
            string range2 = float.Parse(s1[0], CultureInfo.InvariantCulture).ToString("0.0", CultureInfo.InvariantCulture) + "," + float.Parse(s1[1], CultureInfo.InvariantCulture).ToString("0.0", CultureInfo.InvariantCulture);
            bool hrmstate = false, Output = false;
            // The previous states are read only when the range changes. Otherwise both flags stay
            // false, and the two ifs after VoltHarmDeg leave the outputs as they are.
            if (range2 != range)
            {
                SendCmd("SOURce:PHASe1:VOLTage:STATe?");
                data1 = GetData();
                hrmstate = int.Parse(data1) == 1 ? true : false;
                SendCmd("OUTPut:STATe?");
                data1 = GetData();
                Output = int.Parse(data1) == 1 ? true : false;
                // Only the voltage is switched off before the range write. The overall output
                // state was only read, and it is switched on again at the end if it was on.
                VoltSwOFF();
                if (volt <= 1) VoltRange($"1.0,1.0");
                else VoltRange(volt.ToString(CultureInfo.InvariantCulture) + "," + volt.ToString(CultureInfo.InvariantCulture));
                SendCmd("SOURce:PHASe1:VOLTage:RANGe? LOW");
                float range1 = float.Parse(GetData(), CultureInfo.InvariantCulture);
                SendCmd("SOURce:PHASe1:VOLTage:RANGe? HIGH");
                float range3 = float.Parse(GetData(), CultureInfo.InvariantCulture);
                Console.WriteLine("Prepinam rozsah pro " + volt.ToString("0.000") + "V: " + range1.ToString("0.00") + "-" + range3.ToString("0.00") + "V");
            }
            // The volt argument is used directly as the harmonic amplitude; FlickerSet passes harm
            // 1 with phase 0.
            bool setUp = VoltHarmDeg(harm, volt, phase);
            if(hrmstate) VoltSwON();
            if (Output) SwON();
            return setUp;
        }

        /// <summary>
        /// Sets up rectangular voltage flicker at 50 percent duty. When fluct is 0, the depth is
        /// looked up by CPM and scaled by flicker; for example, CPM 7 with flicker 2 gives 1.45 × 2
        /// = 2.9. An unlisted CPM leaves the depth at 0, and a nonzero fluct is sent unscaled. CPM
        /// 4800 also moves the target frequency to 60 Hz; every other case keeps 50 Hz.
        /// </summary>
        public bool FlickerSet(float amp, float flicker, float CPM, float fluct = 0)
        {
            float freq = 50.0f;
            if (fluct == 0)
            {
                switch (CPM)
                {
                    case 1:
                        fluct = 2.715f;
                        break;
                    case 2:
                        fluct = 2.191f;
                        break;
                    case 7:
                        fluct = 1.45f;
                        break;
                    case 39:
                        fluct = 0.894f;
                        break;
                    case 110:
                        fluct = 0.722f;
                        break;
                    case 1620:
                        fluct = 0.407f;
                        break;
                    case 4000:
                        fluct = 2.343f;
                        break;
                    case 4800:
                        fluct = 3.263f;
                        freq = 60;
                        break;
                    default:
                        break;
                }
            fluct *= flicker;
            }
            // Order: set the amplitude with range handling, switch voltage on and ramp the
            // frequency. Flicker is then turned off while its shape, duty, depth and rate are
            // written, and only at the end are flicker and the output switched on.
            VoltHarmDegRange(1, amp, 0);
            VoltSwON();
            FrequencySmoothTransition(freq);
            Command("SOURce:PHASe1:VOLTage:FLICker:STATe OFF");
            Command("SOURce:PHASe1:VOLTage:FLICker:SHAPe RECTangular");
            Command("SOURce:PHASe1:VOLTage:FLICker:DUTY 50");
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:FLICker:DEPTh {fluct}"));
            // The frequency unit is set to CPM before the frequency value, so the CPM number that
            // follows is given in that unit.
            Command("SOURce:PHASe1:VOLTage:FLICker:FREQuency:UNIT CPM");
            Command(FormattableString.Invariant($"SOURce:PHASe1:VOLTage:FLICker:FREQuency {CPM}"));
            Command("SOURce:PHASe1:VOLTage:FLICker:STATe ON");
            SwON();
            return true;
        }

        public bool CurrSwON()
        {
            Command("SOURce:PHASe1:CURRent:STATe ON");
            return true;
        }
        public bool CurrSwOFF()
        {
            Command("SOURce:PHASe1:CURRent:STATe OFF");
            return true;
        }
        public bool CurrHarmON()
        {
            Command("SOURce:PHASe1:CURRent:MHARmonics:STATe ON");
            return true;
        }
        public bool CurrHarmOFF()
        {
            Command("SOURce:PHASe1:CURRent:MHARmonics:STATe OFF");
            return true;
        }
        public bool CurrHarmClear()
        {
            Command("SOURce:PHASe1:CURRent:MHARmonics:CLEar");
            return true;
        }
        public bool CurrRange(string range)
        {
            Command("SOURce:PHASe1:CURRent:RANGe " + range);
            return true;
        }
        /// <summary>
        /// Nastaveni a zapnuti harmonicke pro proud
        /// </summary>
        /// <param name="harm">Harmonicka 1 až 50</param>
        /// <param name="amp">0.0 až 500.0</param>
        /// <param name="phase">0.0 až 360.0</param>
        /// <returns>Vratí true</returns>
        public bool CurrHarmDeg(int harm, float amp, float phase)
        {
            Command("UNIT:ANGLe DEG");
            Command(FormattableString.Invariant($"SOURce:PHASe1:CURRent:MHARmonics:HARMonic{harm} {amp},{phase}"));
            return true;
        }
        public bool CurrHarmRad(int harm, float amp, float phase)
        {
            Command("UNIT:ANGLe RAD");
            Command(FormattableString.Invariant($"SOURce:PHASe1:CURRent:MHARmonics:HARMonic{harm} {amp},{phase}"));
            return true;

        }
        /// <summary>
        /// Same flow as VoltHarmDegRange but for current, with two-decimal range text. For example,
        /// amp 3 gives "0.50,5.00" and amp 12 gives "2.00,21.00". Amps below 0.05 request
        /// "0.05,0.05". Only the current state is saved and restored; the overall output state is
        /// neither read nor changed.
        /// </summary>
        public bool CurrHarmDegRange(int harm, float amp, float phase)
        {
            string range = "0.05,0.25";
            if (amp <= 0.25) range = "0.05,0.25";
            else if (amp <= 0.5) range = "0.05,0.50";
            else if (amp <= 1) range = "0.10,1.00";
            else if (amp <= 2) range = "0.20,2.00";
            else if (amp <= 5) range = "0.50,5.00";
            else if (amp <= 10) range = "1.00,10.00";
            else range = "2.00,21.00";
            SendCmd("SOURce:PHASe1:CURRent:RANGe?");
            string data1 = GetData();
            string[] s1 = data1.Split((new char[] { ',', '\n' }));
            // Two decimals match the table strings such as "0.05,0.25", which the text comparison
            // below needs.
            string range2 = float.Parse(s1[0], CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture) + "," + float.Parse(s1[1], CultureInfo.InvariantCulture).ToString("0.00", CultureInfo.InvariantCulture);
            bool hrmstate = false;
            if (range2 != range)
            {
                SendCmd("SOURce:PHASe1:CURRent:STATe?");
                data1 = GetData();
                hrmstate = int.Parse(data1) == 1 ? true : false;
                CurrSwOFF();
                if (amp < 0.05) CurrRange($"0.05,0.05");
                else CurrRange(amp.ToString(CultureInfo.InvariantCulture) + "," + amp.ToString(CultureInfo.InvariantCulture));
                SendCmd("SOURce:PHASe1:CURRent:RANGe? LOW");
                float range1 = float.Parse(GetData(), CultureInfo.InvariantCulture);
                SendCmd("SOURce:PHASe1:CURRent:RANGe? HIGH");
                float range3 = float.Parse(GetData(), CultureInfo.InvariantCulture);
                Console.WriteLine("Prepinam rozsah pro " + amp.ToString("0.000") + "A: " + range1.ToString("0.00") + "-" + range3.ToString("0.00") + "A");
            }
            bool setUp = CurrHarmDeg(harm, amp, phase);
            if (hrmstate) CurrSwON();
            return setUp;
        }
        #endregion Teleso
    }
}
