// Replacement for NI's VISA library (NationalInstruments.Visa, Ivi.Visa), which no registry serves
// and whose runtime is not on these machines. It holds only the members that libSCPI and
// Automatizator call, and does the real work over the network: a "TCPIP0::host::INSTR" resource
// is a TCP connection to the instrument's raw SCPI port 5025. USB and GPIB resources are not
// reachable here.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Ivi.Visa
{
    public interface IMessageBasedRawIO
    {
        void Write(string message);
        string ReadString();
        string ReadString(long count);
    }

    public class IOTimeoutException : Exception
    {
        public IOTimeoutException(string message) : base(message) { }
    }
}

namespace NationalInstruments.Visa
{
    using Ivi.Visa;

    public class ResourceManager : IDisposable
    {
        public const int RawSocketPort = 5025;

        /// <summary>
        /// Opens a TCPIP0::host::INSTR resource; anything else cannot be reached here.
        /// </summary>
        public MessageBasedSession Open(string resourceName)
        {
            string[] parts = resourceName.Split(new[] { "::" }, StringSplitOptions.None);
            if (parts.Length != 3 || !parts[0].StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase) || !parts[2].Equals("INSTR", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Nepodporovaný VISA zdroj: " + resourceName);
            TcpClient client = new TcpClient();
            client.Connect(parts[1], RawSocketPort);
            return new MessageBasedSession(client);
        }

        /// <summary>
        /// Only network instruments opened through Open exist here, and they are not listed by a
        /// search, so no USB or GPIB resource is ever found.
        /// </summary>
        public IEnumerable<string> Find(string pattern)
        {
            return new string[0];
        }

        public void Dispose() { }
    }

    public class MessageBasedSession : IDisposable
    {
        readonly RawIOChannel channel;

        internal MessageBasedSession(TcpClient client)
        {
            channel = new RawIOChannel(client);
        }

        public IMessageBasedRawIO RawIO => channel;

        public void Dispose()
        {
            channel.Close();
        }

        /// <summary>
        /// Text goes out with a newline; a reply is read up to and including its newline, as VISA
        /// leaves the termination character in.
        /// </summary>
        class RawIOChannel : IMessageBasedRawIO
        {
            const int TimeoutMs = 2000;
            readonly TcpClient client;
            readonly List<byte> pending = new List<byte>();

            public RawIOChannel(TcpClient client)
            {
                this.client = client;
                client.ReceiveTimeout = TimeoutMs;
            }

            public void Write(string message)
            {
                byte[] data = Encoding.ASCII.GetBytes(message.EndsWith("\n") ? message : message + "\n");
                client.GetStream().Write(data, 0, data.Length);
            }

            public string ReadString() => ReadString(long.MaxValue);

            public string ReadString(long count)
            {
                byte[] buffer = new byte[4096];
                while (true)
                {
                    int end = pending.IndexOf((byte)'\n');
                    if (end >= 0 || pending.Count >= count)
                    {
                        int take = (int)Math.Min(end >= 0 ? end + 1 : pending.Count, count);
                        string reply = Encoding.ASCII.GetString(pending.GetRange(0, take).ToArray());
                        pending.RemoveRange(0, take);
                        return reply;
                    }
                    int n;
                    try
                    {
                        n = client.GetStream().Read(buffer, 0, buffer.Length);
                    }
                    catch (System.IO.IOException e) when (e.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
                    {
                        throw new IOTimeoutException("VISA: časový limit čtení vypršel.");
                    }
                    if (n == 0)
                        throw new IOTimeoutException("VISA: přístroj ukončil spojení.");
                    for (int i = 0; i < n; i++) pending.Add(buffer[i]);
                }
            }

            public void Close()
            {
                client.Close();
            }
        }
    }
}
