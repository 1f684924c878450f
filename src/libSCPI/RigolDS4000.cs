/*
 * Talks to an oscilloscope through a VISA TCPIP session and derives values from SCPI measurement
 * queries. The constructor opens the session and prints the *IDN? reply, GetPhase and ReadRiseTime
 * reuse that session, and Dispose closes the session and then the resource manager. Bad channel
 * numbers, unreadable replies and timeouts come back as NaN, with a console message for the
 * channel, timeout and GetPhase parse cases.
 */
using System;
using System.Threading;
using NationalInstruments.Visa;
using Ivi.Visa;

namespace libSCPI
{
    class RigolDS4000 : IDisposable
    {
        ResourceManager rs;
        /// <summary>
        /// Opened through rs in the constructor and disposed before rs in Dispose.
        /// </summary>
        MessageBasedSession mbSession;

        public RigolDS4000(string ip)
        {
            rs = new ResourceManager();
            // A connection or read failure here propagates out of the constructor, and no cleanup
            // of rs or the session happens before it does.
            mbSession = (MessageBasedSession)rs.Open("TCPIP0::" + ip + "::INSTR");
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("*IDN?");
            string r = raw.ReadString();
            Console.WriteLine(r);
        }

        /// <summary>
        /// Zavření session a uzavření interface (probíhá zde zároveň i uvolnění z paměti)
        /// </summary>
        public void Dispose()
        {
            mbSession.Dispose();
            rs.Dispose();
        }

        /// <summary>
        /// Zjištění natočení vzhledem k 0 bodu
        /// </summary>
        /// <param name="channelA">Referenční kanál</param>
        /// <param name="channelB">Kanál, na kterém se sleduje změna natočení</param>
        public float GetPhase(int channelA, int channelB)
        {
            // Each channel must be 1 to 4 and the two must differ; otherwise NaN is returned
            // without contacting the instrument.
            if (channelA != 1 && channelA != 2 && channelA != 3 && channelA != 4)
            {
                Console.WriteLine("ChannelA musi byt 1, 2, 3 nebo 4!");
                return float.NaN;
            }
            if (channelB != 1 && channelB != 2 && channelB != 3 && channelB != 4)
            {
                Console.WriteLine("channelB musi byt 1, 2, 3 nebo 4!");
                return float.NaN;
            }
            if (channelA == channelB)
            {
                Console.WriteLine("ChannelA nemuze byt stejny jako channelB!");
                return float.NaN;
            }

            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write(":MEASure:COUNter:VALue?");

            string r = null;
            float f = 0;
            try
            {
                r = raw.ReadString();
                // float.TryParse uses the current culture, so the instrument's '.' is swapped for
                // that culture's separator. On a comma culture "1.5E+03" becomes "1,5E+03".
                r = r.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                float m;
                f = float.TryParse(r, out m) ? m : float.NaN;
                if (float.IsNaN(f))
                {
                    Console.WriteLine("Prisel NaN frekvence!");
                    return float.NaN;
                }
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }

            // Statistics are reset and then given 3 s to accumulate, so the averaged delay read
            // next covers only measurements taken after the reset.
            raw.Write(":MEASure:STATistic:RESet");
            System.Threading.Thread.Sleep(3000);

            raw.Write(String.Format(":MEASure:RDELay:SAVerage? CHAN{0},CHAN{1}",channelA,channelB));

            float a = 0;
            try
            {
                r = raw.ReadString();
                r = r.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                float m;
                a = float.TryParse(r, out m) ? m : float.NaN;
                if (float.IsNaN(a))
                {
                    Console.WriteLine("Prisel NaN delay!");
                    return float.NaN;
                }
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
            // Delay times frequency is the fraction of a period, and times 360 gives degrees.
            // Example: 1000 Hz and 0.00025 s give 0.25 × 360 = 90.
            return a * f * 360;
        }

        /// <summary>
        /// Čtení náběhového času
        /// </summary>
        /// <param name="channel">Kanál na kterém se čte</param>
        /// <returns>Náběhový čas</returns>
        public float ReadRiseTime(int channel)
        {
            // Out-of-range channels return NaN before any query is sent.
            if (channel != 1 && channel != 2 && channel != 3 && channel != 4)
            {
                Console.WriteLine("Channel musi byt 1, 2, 3 nebo 4!");
                return float.NaN;
            }

            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write(String.Format(":MEASure:RTIMe? CHAN{0}", channel));

            string r = null;
            try
            {
                r = raw.ReadString();

                // The separator is normalised as in GetPhase.
                r = r.Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (float.TryParse(r, out float m))
                {
                    return m;
                }
                // An unparsable reply yields NaN without any console message, unlike the timeout
                // and channel cases.
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }
    }
}
