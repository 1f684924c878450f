/*
 * Wraps a bench multimeter reached over VISA at a TCPIP0 resource address built from the given IP.
 * The constructor opens the session, prints the *IDN? reply and drains the error queue. Each Get
 * method then writes a configure command, usually a sample count, and READ?, and parses the single
 * reply into a float. A timeout or an unparsable reply comes back as float.NaN, and GetERROR
 * returns null on timeout. Dispose closes the session before the resource manager that opened it.
 */
using System;
using System.Globalization;
using NationalInstruments.Visa;
using Ivi.Visa;


namespace libSCPI
{
    class Agilent34460A:IDisposable
    {
        #region init
        /// <summary>
        /// Resource manager that opens the session. It is kept in a field so Dispose can release it
        /// after the session.
        /// </summary>
        private NationalInstruments.Visa.ResourceManager rs;
        private MessageBasedSession mbSession;

        public Agilent34460A(string ip)
        {
            rs = new NationalInstruments.Visa.ResourceManager();
            // The cast to MessageBasedSession throws if the address does not open as a
            // message-based resource. Every method below shares this one session.
            mbSession = (MessageBasedSession)rs.Open("TCPIP0::" + ip + "::INSTR");
            IMessageBasedRawIO rawIO = mbSession.RawIO;

            rawIO.Write("*IDN?");
            string s2 = rawIO.ReadString();
            Console.WriteLine(s2);
            // Reads SYSTem:ERRor? repeatedly, one queued entry per read, and prints each entry. It
            // stops when the reply is exactly +0,"No error" with its trailing newline, or when a
            // timeout makes GetERROR return null.
            while (true)
            {
                string error = GetERROR();
                if (error == null) break;
                if (error == "+0,\"No error\"\n") break;
                else Console.WriteLine(error);
            }
        }

        #endregion init



        #region methods

        /// <summary>
        /// The range string is sent as is, for example "AUTO" or a number. Replies such as 1.23E+00
        /// are parsed with the invariant culture, whatever the machine's locale.
        /// </summary>
        public float GetDCV(string range = "AUTO")
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            // Configuration, sample count and READ? go out as three separate writes before one
            // read. With SAMP:COUN 1 the READ? reply holds a single value for TryParse.
            rawIO.Write("CONF:VOLT:DC " + range);
            rawIO.Write("SAMP:COUN 1");
            rawIO.Write("READ?");
            string s2 = null;
            try
            {
                s2 = rawIO.ReadString();
                // A reply that TryParse rejects also yields NaN. Only the timeout path prints a
                // message, so that message is the one way to tell the two cases apart.
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                // Only IOTimeoutException is caught here. Any other VISA exception reaches the
                // caller.
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Same sequence as GetDCV with a DC current configuration. The range string is appended to
        /// the command verbatim.
        /// </summary>
        public float GetDCA(string range = "AUTO")
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write("CONF:CURR:DC " + range);
            rawIO.Write("SAMP:COUN 1");
            rawIO.Write("READ?");
            string s2 = null;
            try
            {
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// AC voltage counterpart of GetDCV, with the same NaN results on timeout or an unparsable
        /// reply.
        /// </summary>
        public float GetACV(string range = "AUTO")
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write("CONF:VOLT:AC " + range);
            rawIO.Write("SAMP:COUN 1");
            rawIO.Write("READ?");
            string s2=null;
            try
            {
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
                    
            
        }

        /// <summary>
        /// AC current counterpart of GetDCV. The range is passed through unchanged, as "AUTO" by
        /// default.
        /// </summary>
        public float GetACA(string range = "AUTO")
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write("CONF:CURR:AC " + range);
            rawIO.Write("SAMP:COUN 1");
            rawIO.Write("READ?");
            string s2=null;
            try
            {
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        public float GetTemp()
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            // Sets up a temperature reading with the FTH setting, transducer type 5000 and an
            // integration time of 10 power-line cycles. Unlike the other readings, it sends no
            // SAMP:COUN before READ?.
            rawIO.Write("CONF:TEMP FTH");
            rawIO.Write("TEMP:TRAN:FTH:TYPE 5000");
            rawIO.Write("TEMP:NPLC 10");
            rawIO.Write("READ?");
            string s2=null;
            try
            {
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Resistance reading with no range argument, so the range stays whatever CONF:RES selects
        /// by itself.
        /// </summary>
        public float GetRES()
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write("CONF:RES");
            rawIO.Write("SAMP:COUN 1");
            rawIO.Write("READ?");
            string s2=null;
            try
            {
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }            
        }

        /// <summary>
        /// Returns the raw reply string including its line terminator, or null on timeout. The
        /// constructor's drain loop depends on both of these.
        /// </summary>
        public string GetERROR()
        {
            IMessageBasedRawIO rawIO = mbSession.RawIO;
            rawIO.Write("SYSTem:ERRor?");
            string s2 = null;
            try
            {
                s2 = rawIO.ReadString();
                return s2;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return null;
            }
        }

        #endregion methods


        #region dtor
        public void Dispose()
        {
            // The session is disposed first, then the resource manager that created it.
            mbSession.Dispose();
            rs.Dispose();
        }

        #endregion dtor

    }
}
