/*
 * Sends text commands over a VISA message-based session and can read one reply, printing it to the
 * console. Every SCPIcmd overload forwards to the four-argument form, with the type defaulting to
 * WriteRead and the pause to zero. A private routine lists the USB instrument resources that a
 * ResourceManager finds.
 */
using NationalInstruments.Visa;
using System;
using System.Linq;

namespace libSCPI
{
    static class Common
    {
        public enum ECmdType : byte { Write = 0, Read = 1, WriteRead = 2 }

        /// <summary>
        /// Writes when ect is Write or WriteRead, then reads one string when ect is Read or
        /// WriteRead. A read timeout prints a fixed message instead of throwing. A nonzero sleep
        /// pauses the thread for that many milliseconds after both steps.
        /// </summary>
        public static void SCPIcmd(MessageBasedSession mbs, ECmdType ect, int sleep, string cmd)
        {
            Ivi.Visa.IMessageBasedRawIO irr = mbs.RawIO;
            if (ect == ECmdType.Write || ect == ECmdType.WriteRead) irr.Write(cmd);
            if (ect == ECmdType.Read || ect == ECmdType.WriteRead)
            {
                try
                {
                    string res = irr.ReadString();
                    System.Console.WriteLine(res);
                }
                catch (Ivi.Visa.IOTimeoutException)
                {
                    System.Console.WriteLine("Pristroj neodpovedel! Nemel byt prikaz typu Write?");
                }
            }
            if (sleep != 0) System.Threading.Thread.Sleep(sleep);
        }

        public static void SCPIcmd(MessageBasedSession mbs, ECmdType ect, string cmd) { SCPIcmd(mbs, ect, 0, cmd); }

        public static void SCPIcmd(MessageBasedSession mbs, int sleep, string cmd) { SCPIcmd(mbs, ECmdType.WriteRead, sleep, cmd); }

        public static void SCPIcmd(MessageBasedSession mbs, string cmd) { SCPIcmd(mbs, ECmdType.WriteRead, 0, cmd); }

        static void USBLocator()
        {
            ResourceManager r = new ResourceManager();
            string[] resources = r.Find("USB?*INSTR").ToArray();
            if (resources.Length == 0)
            {
                System.Console.WriteLine("Can not find any device!");
            }
            else
            {
                foreach (string s in resources)
                {
                    System.Console.WriteLine(s);
                }
                r.Dispose();
            }
        }
    }
}
