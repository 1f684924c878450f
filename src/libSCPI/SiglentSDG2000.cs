/*
 * Controls a two-channel waveform generator over VISA at a TCPIP0 address built from the IP.
 * Channels other than 1 and 2 print a message and return NaN or nothing. Setters send basic-wave,
 * modulation, output and combine commands through Common.SCPIcmd. SetAmplitude and SetFreq then
 * read the amplitude back with GetAmplitude and print a warning when it does not match.
 */
using System;
using NationalInstruments.Visa;
using Ivi.Visa;


namespace libSCPI
{
    class SiglentSDG2000 : IDisposable
    {
        public SiglentSDG2000(string ip)
        {

            rs = new NationalInstruments.Visa.ResourceManager();
            // The cast requires a message-based resource. The session stays open until Dispose.
            mbSession = (MessageBasedSession)rs.Open("TCPIP0::" + ip + "::INSTR");
            IMessageBasedRawIO rawIO = mbSession.RawIO;

            rawIO.Write("*IDN?");
            string s2 = rawIO.ReadString();
            Console.WriteLine(s2);
        }


        #region Destructor

        public void Dispose()
        {
            mbSession.Dispose();
            rs.Dispose();
        }

        #endregion Destructor



        #region Class_Implementation

        public float GetAmplitude(int channel)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return float.NaN;
            }

            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write($"C{channel}:BSWV?");
            string s2 = null;
            try
            {
                s2 = rawIO.ReadString();
                // Takes the eighth comma-separated field of the basic-wave reply as the amplitude
                // and strips its V unit. The point is replaced with the current culture's decimal
                // separator before parsing, as in RigolDS4000.GetPhase.
                string[] sa = s2.Split(',');
                string sa8 = sa[7];
                sa8 = sa8.TrimEnd('V');
                sa8 = sa8.Replace(".", System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                // Parsed with the current culture after the separator swap, and an unparsable
                // field gives NaN. A reply with fewer than eight fields throws
                // IndexOutOfRangeException, which this catch does not handle.
                float result = float.TryParse(sa8, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        public void SetAmplitude(int channel, float amplitude)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }
            // The amplitude is formatted with the current culture and commas are replaced by
            // points, so "1,25" is sent as 1.25.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:BSWV AMP,{amplitude.ToString().Replace(',', '.')}");
            float vysl = GetAmplitude(channel);
            // The read-back tolerance is 0.001 V. A NaN read-back fails the > comparison, so no
            // warning is printed in that case.
            if (Math.Abs(vysl - amplitude) > 0.001) Console.WriteLine($"Pozor! Místo žádané amplitudy {amplitude}V je nastavena amplituda {vysl}V");

        }

        public void SetFreq(int channel, float freq)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }
            // The amplitude is read before and after the frequency write and compared exactly. Any
            // difference is reported as a side effect of the frequency change.
            float before = GetAmplitude(channel);
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:BSWV FRQ,{freq.ToString().Replace(',', '.')}");
            float after = GetAmplitude(channel);
            if (before != after) Console.WriteLine($"Pozor! Při frekvenci {freq} se změnila amplituda z {before}V na {after}V!");
        }

        public void SetAMMod(int channel, float modFreq, float modDepth)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }

            // Turns on AM from an internal sine source at modFreq with depth modDepth. Both
            // numbers are written with a point as the decimal separator.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:MDWV AM,STATE,ON,SRC,INT,MDSP,SINE,"
                                                                        + $"FRQ,{modFreq.ToString().Replace(',', '.')},DEPTH,{modDepth.ToString().Replace(',', '.')}");
        }

        public void SwitchON(int channel)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }

            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:OUTP ON");
        }

        public void SwitchOFF(int channel)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }

            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:OUTP OFF");
        }

        public void WaveCombineON(int channel)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }

            // Only the channel's CMBN setting is written. Output and waveform settings are left
            // unchanged.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:CMBN ON");
        }

        public void WaveCombineOFF(int channel)
        {
            if (channel != 1 && channel != 2)
            {
                Console.WriteLine("Channel musi byt 1 nebo 2!");
                return;
            }

            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"C{channel}:CMBN OFF");
        }
        #endregion Class_Implementation

        #region privates
        /// <summary>
        /// Created in the constructor and disposed in Dispose, the session first.
        /// </summary>
        private NationalInstruments.Visa.ResourceManager rs;
        private MessageBasedSession mbSession;
        #endregion privates
    }
}
