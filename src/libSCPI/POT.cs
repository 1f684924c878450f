/*
 * Drives a unit over a plain TCP socket with newline-terminated ASCII commands of the form
 * CH:addr:.... The constructor connects and performs one query, and every later method writes to
 * that same socket. Queries that expect a reply first require addr to have exactly one bit set,
 * then wait 500 ms and check Socket.Available before reading, so a missing reply becomes an
 * exception rather than a blocking read. Setters send and return without reading anything back.
 */
using System;
using System.Text;

using System.Net;
using System.Net.Sockets;

namespace libSCPI
{
    class POT : IDisposable
    {
        private Socket ETH;

        public POT(string ip, int port)
        {
            // Only the first resolved address is used, and the socket takes its address family.
            IPEndPoint server = new IPEndPoint(Dns.GetHostAddresses(ip)[0], port);

            ETH = new Socket(server.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // This timeout applies to every later Receive, including the one just below, which
            // then throws instead of waiting indefinitely.
            ETH.ReceiveTimeout = 1000;
            byte[] data = new byte[100];
            // If connecting, sending or receiving fails, the socket is closed before the exception
            // is rethrown, so a failed constructor leaves no open socket.
            try
            {
                ETH.Connect(server);
                ETH.Send(Encoding.ASCII.GetBytes("CH:2:OUT:?\n"));

                ETH.Receive(data);
            }
            catch { ETH.Close(); throw; }

            Console.WriteLine(Encoding.ASCII.GetString(data));
        }

        public void Dispose()
        {
            ETH.Close();
        }

        /// <summary>
        /// Test zdali addr není jen jedna jednotka
        /// </summary>
        public bool TestAddressErrorForQuery(uint addr)
        {
            // Counts set bits over all 32 positions, and any count other than one is an error.
            // Example: 4 (binary 100) gives 1 and returns false, while 6 gives 2 and 0 gives 0,
            // both returning true.
            int count = 0;
            for (int i = 0; i < 32; i++)
            {
                uint mask = ((uint)1 << i);
                if ((addr & mask) != 0)
                    count++;
            }
            if (count == 1) return false;
            else return true;
        }

        /// <summary>
        /// Pokud je zařízení pod danou adresou zapnuto, vrací true, jinak false
        /// </summary>
        public bool GetSwitchState(uint addr)
        {
            if (TestAddressErrorForQuery(addr))
                throw (new Exception("Odeslán dotaz více jednotkám najednou - došlo by ke kolizi odpovědí!"));
            byte[] data = new byte[100];
            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:OUT:?\n", addr)));

            // Available is checked only once, so a reply arriving after these 500 ms is treated as
            // no reply.
            System.Threading.Thread.Sleep(500);

            if (ETH.Available == 0)
                throw (new Exception("Žádná odpověď."));

            ETH.Receive(data);
            // Encoding.ASCII decodes a byte above 127 as '?', which uint.Parse rejects, so a
            // leading 255 becomes a space that the parse skips as whitespace.
            if(data[0]==255)
                data[0] = 32;
            Console.WriteLine(Encoding.ASCII.GetString(data));

            // Only 1 and 0 are accepted; any other number, or text uint.Parse cannot read, ends in
            // an exception.
            if (uint.Parse(Encoding.ASCII.GetString(data)) == 1) return true;
            else if (uint.Parse(Encoding.ASCII.GetString(data)) == 0) return false;
            else throw new Exception("Nesmyslná odpověď.");
        }

        public void SwitchON(uint addr)
        {
            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:OUT:1\n", addr)));
        }

        public void SwitchOFF(uint addr)
        {
            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:OUT:0\n", addr)));
        }

        public void SetVoltage(uint addr, uint voltage)
        {
            // Values 0 to 510 are sent, and 511 throws before anything goes out. Unlike the
            // queries, addr is not checked here.
            if (voltage > 510)
                throw (new Exception("Požadováno napětí mimo rozsah."));

            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:VOLT:{1}\n", addr, voltage)));
        }

        public uint GetVoltage(uint addr)
        {
            if (TestAddressErrorForQuery(addr))
                throw (new Exception("Odeslán dotaz více jednotkám najednou - došlo by ke kolizi odpovědí!"));
            byte[] data = new byte[100];
            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:VOLT:?\n", addr)));

            System.Threading.Thread.Sleep(500);

            if (ETH.Available == 0)
                throw (new Exception("Žádná odpověď."));
            ETH.Receive(data);
            if (data[0] == 255)
                data[0] = 32;
            Console.WriteLine(Encoding.ASCII.GetString(data));
            uint ret = uint.Parse(Encoding.ASCII.GetString(data));
            Console.WriteLine(ret.ToString() + " V");
            return ret;
        }

        public void GetHistory(uint addr)
        {
            if (TestAddressErrorForQuery(addr))
                throw (new Exception("Odeslán dotaz více jednotkám najednou - došlo by ke kolizi odpovědí!"));
            // A 1000-byte buffer is used for history, compared with 100 for the other queries. A
            // longer reply is read in several Receive calls, until nothing more is waiting.
            byte[] data = new byte[1000];

            System.Threading.Thread.Sleep(500);

            ETH.Send(Encoding.ASCII.GetBytes(string.Format("CH:{0}:HISTORY:?\n", addr)));

            System.Threading.Thread.Sleep(500);

            if (ETH.Available == 0)
                throw (new Exception("Žádná odpověď."));

            do
            {
                // Each pass prints only the n bytes just received, then pauses 100 ms so more data
                // can arrive; the loop ends the first time nothing is waiting.
                int n = ETH.Receive(data);
                Console.Write(Encoding.ASCII.GetString(data, 0, n));
                System.Threading.Thread.Sleep(100);
            } while (ETH.Available > 0);
            Console.WriteLine();
        }
    }
}
