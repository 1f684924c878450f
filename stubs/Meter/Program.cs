// Stand-in for a power meter: not a real device. It holds one register bank and serves it over
// Modbus TCP (function 3 and 4 reads, function 16 writes), over Modbus RTU on a serial device path
// (a pty made by socat stands for the cable), and answers the QUADETOR reset frame on TCP port
// 2101 and on the serial line. The bank starts from REGISTER=VALUE pairs: a value with a decimal
// point is a float in two registers, high word first; any other value is one 16-bit word.
//   Meter [--tcp ADDRESS:PORT] [--rtu DEVICE] [--slave N] [REGISTER=VALUE ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Meter
{
    class Program
    {
        const int QuadetorPort = 2101;
        static readonly ushort[] bank = new ushort[65536];
        static readonly object bankLock = new object();
        static byte slave = 1;

        static int Main(string[] args)
        {
            string tcp = null, rtu = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--tcp") tcp = args[++i];
                else if (args[i] == "--rtu") rtu = args[++i];
                else if (args[i] == "--slave") slave = byte.Parse(args[++i]);
                else SetRegister(args[i]);
            }
            if (tcp == null && rtu == null)
            {
                Console.WriteLine("Použití: Meter [--tcp ADRESA:PORT] [--rtu ZAŘÍZENÍ] [--slave N] [REGISTR=HODNOTA ...]");
                return 1;
            }
            if (tcp != null)
            {
                int colon = tcp.LastIndexOf(':');
                IPAddress ip = IPAddress.Parse(tcp.Substring(0, colon));
                int port = int.Parse(tcp.Substring(colon + 1));
                Listen(ip, port);
                if (port != QuadetorPort) Listen(ip, QuadetorPort);
            }
            if (rtu != null)
                new Thread(() => ServeRtu(rtu)) { IsBackground = true }.Start();
            Console.WriteLine("Meter: připraven");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static void SetRegister(string pair)
        {
            string[] kv = pair.Split('=');
            ushort reg = kv[0].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ushort.Parse(kv[0].Substring(2), NumberStyles.HexNumber) : ushort.Parse(kv[0]);
            if (kv[1].Contains(".") || kv[1].Contains("e") || kv[1].Contains("E"))
            {
                uint bits = BitConverter.SingleToUInt32Bits(float.Parse(kv[1], CultureInfo.InvariantCulture));
                bank[reg] = (ushort)(bits >> 16);
                bank[(ushort)(reg + 1)] = (ushort)bits;
            }
            else
                bank[reg] = kv[1].StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? ushort.Parse(kv[1].Substring(2), NumberStyles.HexNumber) : ushort.Parse(kv[1]);
        }

        static void Listen(IPAddress ip, int port)
        {
            TcpListener listener = new TcpListener(ip, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    Socket client = listener.AcceptSocket();
                    new Thread(() => ServeTcp(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One frame per request; each reply goes out in one send, as the meter's client reads it
        /// with a single receive.
        /// </summary>
        static void ServeTcp(Socket client)
        {
            byte[] buf = new byte[4096];
            try
            {
                while (true)
                {
                    int n = client.Receive(buf);
                    if (n == 0) break;
                    byte[] frame = new byte[n];
                    Array.Copy(buf, frame, n);
                    byte[] reply = IsQuadetorReset(frame) ? QuadetorConfirmation(frame) : null;
                    if (reply == null && n >= 8)
                    {
                        byte[] pdu = Answer(frame, 7, n - 7);
                        reply = new byte[7 + pdu.Length];
                        Array.Copy(frame, reply, 4);
                        reply[4] = (byte)((pdu.Length + 1) >> 8);
                        reply[5] = (byte)(pdu.Length + 1);
                        reply[6] = frame[6];
                        pdu.CopyTo(reply, 7);
                    }
                    if (reply != null) client.Send(reply);
                }
            }
            catch (SocketException) { }
            client.Close();
        }

        static void ServeRtu(string device)
        {
            using FileStream port = new FileStream(device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            List<byte> pending = new List<byte>();
            byte[] buf = new byte[1024];
            while (true)
            {
                int n = port.Read(buf, 0, buf.Length);
                if (n == 0) { Thread.Sleep(10); continue; }
                for (int i = 0; i < n; i++) pending.Add(buf[i]);
                int length = RtuFrameLength(pending);
                if (length < 0) { pending.Clear(); continue; }
                if (pending.Count < length) continue;
                byte[] frame = pending.GetRange(0, length).ToArray();
                pending.Clear();
                if (frame[0] != slave) continue;
                byte[] reply;
                if (frame[1] == 0)
                    reply = IsQuadetorReset(frame) ? QuadetorConfirmation(frame) : null;
                else if (Crc(frame, length - 2) == (ushort)(frame[length - 2] | frame[length - 1] << 8))
                {
                    byte[] pdu = Answer(frame, 1, length - 3);
                    reply = new byte[pdu.Length + 3];
                    reply[0] = slave;
                    pdu.CopyTo(reply, 1);
                    ushort crc = Crc(reply, reply.Length - 2);
                    reply[reply.Length - 2] = (byte)crc;
                    reply[reply.Length - 1] = (byte)(crc >> 8);
                }
                else
                    reply = null;
                if (reply != null) { port.Write(reply, 0, reply.Length); port.Flush(); }
            }
        }

        /// <summary>
        /// Expected length of the RTU frame that starts the buffer, 0 while unknown, -1 for a
        /// function this meter does not know.
        /// </summary>
        static int RtuFrameLength(List<byte> f)
        {
            if (f.Count < 2) return 0;
            switch (f[1])
            {
                case 0: return 18;
                case 3:
                case 4: return 8;
                case 16: return f.Count < 7 ? 0 : 9 + f[6];
                default: return -1;
            }
        }

        /// <summary>
        /// Answers the PDU at frame[start] (function code first) with the reply PDU.
        /// </summary>
        static byte[] Answer(byte[] frame, int start, int length)
        {
            byte fce = frame[start];
            ushort reg = (ushort)(frame[start + 1] << 8 | frame[start + 2]);
            int count = frame[start + 3] << 8 | frame[start + 4];
            lock (bankLock)
            {
                if (fce == 3 || fce == 4)
                {
                    byte[] pdu = new byte[2 + 2 * count];
                    pdu[0] = fce;
                    pdu[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        ushort v = bank[(ushort)(reg + i)];
                        pdu[2 + 2 * i] = (byte)(v >> 8);
                        pdu[3 + 2 * i] = (byte)v;
                    }
                    return pdu;
                }
                if (fce == 16 && length >= 6 + 2 * count)
                {
                    for (int i = 0; i < count; i++)
                        bank[(ushort)(reg + i)] = (ushort)(frame[start + 6 + 2 * i] << 8 | frame[start + 7 + 2 * i]);
                    return new[] { fce, frame[start + 1], frame[start + 2], frame[start + 3], frame[start + 4] };
                }
            }
            return new byte[] { (byte)(fce | 0x80), 0x01 };
        }

        /// <summary>
        /// The reset frame: 18 bytes, function byte 0, "ser" at 12, ending in its QUADETOR CRC (the
        /// RTU CRC with its bytes swapped).
        /// </summary>
        static bool IsQuadetorReset(byte[] f)
        {
            if (f.Length != 18 || f[1] != 0 || f[12] != 's' || f[13] != 'e' || f[14] != 'r') return false;
            ushort crc = Crc(f, 16);
            return f[16] == (byte)(crc >> 8) && f[17] == (byte)crc;
        }

        /// <summary>
        /// Confirms a reset with the first five bytes of the request and their QUADETOR CRC.
        /// </summary>
        static byte[] QuadetorConfirmation(byte[] request)
        {
            Console.WriteLine("Meter: reset zařízení");
            byte[] reply = new byte[7];
            Array.Copy(request, reply, 5);
            ushort crc = Crc(reply, 5);
            reply[5] = (byte)(crc >> 8);
            reply[6] = (byte)crc;
            return reply;
        }

        static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
