using System;
using System.Diagnostics;
using System.IO;
using libModbus;
using Xunit;

namespace Automatizator.Tests
{
    /// <summary>
    /// libModbus register access and the QUADETOR reset against the meter stand-in.
    /// </summary>
    public class ModbusTests
    {
        [Fact]
        public void ReadModbusAndFormat_FormatsEachRegisterKind()
        {
            // A fresh loopback address lets this meter bind port 1502 while other tests run their
            // own meters on the same port.
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", "--tcp", address + ":1502",
                "0x1004=49.5", "0x209=0x1A2B", "0x210=0x0012", "0x211=0x3456",
                "0x212=0x0102", "0x213=0x0304", "0x214=0x0506", "0x215=0x0708",
                // 86 400 000 ms since 2000-01-01: one day.
                "0x204=0", "0x205=0", "0x206=0x0526", "0x207=0x5C00",
                "0x2000=0x3FF8", "0x5500=0x85", "0x113E=1.25", "0x123E=9.5");
            using Modbus modbus = new Modbus(1, address, 1502, "0.00");

            // The client was built with the format "0.00", so the preset 49.5 prints as 49.50
            // followed by the unit.
            Assert.Equal("49.50 Hz", modbus.ReadModbusAndFormat(Modbus.Misc_Freq));
            Assert.Equal("1.50 Wh", modbus.ReadModbusAndFormat(Modbus.Energy_3EPplus));
            Assert.Equal("0x1A2B", modbus.ReadModbusAndFormat(Modbus.Ident_DeviceType));
            // Registers 0x210 and 0x211 hold 0x0012 and 0x3456, which join high word first into
            // 0x00123456, printed in hex without leading zeros.
            Assert.Equal("0x123456", modbus.ReadModbusAndFormat(Modbus.Ident_DeviceNumber));
            // The four registers 0x0102, 0x0304, 0x0506 and 0x0708 join into 0x0102030405060708,
            // and the leading zero is again dropped from the printed text.
            Assert.Equal("0x102030405060708", modbus.ReadModbusAndFormat(Modbus.Ident_FirmVer));
            // DateTime.ToString depends on the current culture, so the expected text is built the
            // same way instead of being written out.
            Assert.Equal(new DateTime(2000, 1, 2).ToString(), modbus.ReadModbusAndFormat(Modbus.Ident_GMTTime));
            Assert.Equal("3p L1 L3 ", modbus.ReadModbusAndFormat(Modbus.PQVELE_Phase));
            Assert.Equal("1.25 %", modbus.ReadModbusAndFormat(Modbus.Volt_TDDU1));
            Assert.Equal("9.50 %", modbus.ReadModbusAndFormat(Modbus.Curr_TDDI1));
        }

        [Fact]
        public void TcpReads_TakeAnExceptionReplyForNoValue()
        {
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", "--tcp", address + ":1502", "0x1100=230.5");
            using Modbus modbus = new Modbus(1, address, 1502);

            // The meter knows no function 2 and answers with an exception reply.
            Assert.True(float.IsNaN(modbus.ReadModbusFloat(Modbus.Volt_ULN1.Reg, 2)));
            Assert.True(double.IsNaN(modbus.ReadModbusDouble(Modbus.Energy_3EPplus.Reg, 2)));
            // Integer reads have no NaN, so an exception reply is expected to come back as the
            // type's all-ones value: 65535, uint.MaxValue and ulong.MaxValue.
            Assert.Equal(65535, modbus.ReadModbusU16(Modbus.Ident_DeviceType.Reg, 2));
            Assert.Equal(uint.MaxValue, modbus.ReadModbusU32(Modbus.Ident_DeviceNumber.Reg, 2));
            Assert.Equal(ulong.MaxValue, modbus.ReadModbusU64(Modbus.Ident_FirmVer.Reg, 2));
            // Array reads do not return a sentinel for the same exception reply; they throw.
            Assert.Throws<Exception>(() => modbus.ReadModbusFloatArray(Modbus.Volt_ULN1.Reg, 3, 2));
            // A plain read afterwards still succeeds, so an exception reply must leave the
            // connection usable.
            Assert.Equal(230.5f, modbus.ReadModbusFloat(Modbus.Volt_ULN1.Reg));
        }

        [Fact]
        public void WriteThenRead_AndArraysReadInBlocksOfFifty()
        {
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", "--tcp", address + ":1502");
            using Modbus modbus = new Modbus(1, address, 1502);

            // The write returns 0 on success, and the read back with function 3 must give the
            // exact float.
            Assert.Equal(0, modbus.WriteModbusFloat(Modbus.Config_Unom.Reg, 230.25f));
            Assert.Equal(230.25f, modbus.ReadModbusFloat(Modbus.Config_Unom.Reg, 3));

            // Each float takes two registers, so the 120 values go to start, start+2, and so on up
            // to start+238.
            ushort start = Modbus.Harm_U1[0].Reg;
            for (int i = 0; i < 120; i++)
                Assert.Equal(0, modbus.WriteModbusFloat((ushort)(start + 2 * i), i + 0.5f));
            // A single array call must return all 120 floats, in order.
            float[] all = modbus.ReadModbusFloatArray(start, 120, 4);
            Assert.Equal(120, all.Length);
            for (int i = 0; i < 120; i++)
                Assert.Equal(i + 0.5f, all[i]);
            // start+4 is index 2, which holds 2.5, so the expected average equals that one stored
            // value.
            Assert.Equal(2.5f, modbus.ReadModbusFloatAvg((ushort)(start + 4), 3));
        }

        [Fact]
        public void Rtu_ReadsItsSlaveAndGetsNoAnswerFromAnother()
        {
            string dir = Directory.CreateTempSubdirectory("modbus").FullName;
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/com1 pty,raw,echo=0,link={dir}/meter");
            try
            {
                // The links appear asynchronously, so this polls for up to 100 × 50 ms = 5 s
                // before the meter opens its end.
                for (int i = 0; i < 100 && !File.Exists(dir + "/meter"); i++) System.Threading.Thread.Sleep(50);
                using StandIn meter = StandIn.Start("Meter", "--rtu", dir + "/meter", "--slave", "7", "0x1100=231.5");
                using Modbus modbus = new Modbus(7, dir + "/com1", 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

                Assert.Equal(231.5f, modbus.ReadModbusFloat(Modbus.Volt_ULN1.Reg));
                // A 16-bit write and its read back exercise the RTU write path with slave 7.
                Assert.Equal(0, modbus.WriteModbusU16(Modbus.Config_VTpri.Reg, 400));
                Assert.Equal(400, modbus.ReadModbusU16(Modbus.Config_VTpri.Reg));

                // The meter serves only slave 7, so requests to address 8 get no answer: the
                // scalar read yields NaN and the array read throws.
                modbus.adresa = 8;
                Assert.True(float.IsNaN(modbus.ReadModbusFloat(Modbus.Volt_ULN1.Reg)));
                Assert.Throws<Exception>(() => modbus.ReadModbusFloatArray(Modbus.Volt_ULN1.Reg, 3, 4));
            }
            finally { socat.Kill(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void RtuWrite_RetriesAReplyWithABadCrcThenFails()
        {
            string dir = Directory.CreateTempSubdirectory("modbus").FullName;
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/com1 pty,raw,echo=0,link={dir}/meter");
            try
            {
                for (int i = 0; i < 100 && !File.Exists(dir + "/meter"); i++) System.Threading.Thread.Sleep(50);
                using FileStream line = new FileStream(dir + "/meter", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                int requests = 0;
                // A slave that echoes each 11-byte write request with a CRC of zeros.
                new System.Threading.Thread(() =>
                {
                    // The reader waits for exactly 11 bytes per request, so the test depends on
                    // WriteModbusU16 sending a frame of that length.
                    byte[] request = new byte[11];
                    try
                    {
                        while (true)
                        {
                            for (int got = 0; got < request.Length;)
                            {
                                int n = line.Read(request, got, request.Length - got);
                                // Read may return 0 on the pty; sleeping here avoids a busy loop
                                // until more bytes come.
                                if (n == 0) System.Threading.Thread.Sleep(10);
                                got += n;
                            }
                            System.Threading.Interlocked.Increment(ref requests);
                            // The first six request bytes are echoed, followed by two zero bytes
                            // in place of the CRC, so every reply fails its check.
                            line.Write(request, 0, 6);
                            line.Write(new byte[2], 0, 2);
                            line.Flush();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
                using Modbus modbus = new Modbus(7, dir + "/com1", 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One);

                // After the corrupt replies, the write gives up and returns -1.
                Assert.Equal(-1, modbus.WriteModbusU16(Modbus.Config_VTpri.Reg, 400));
                // Three requests reached the slave, so the write is sent three times in all before
                // failing.
                Assert.Equal(3, requests);
            }
            finally { socat.Kill(); Directory.Delete(dir, true); }
        }

        [Fact]
        public void QuadetorReset_IsConfirmedOnPort2101()
        {
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", "--tcp", address + ":1502");
            using Modbus modbus = new Modbus(1, address, 1502);

            // The reset must return 0, and the meter must then print its Czech line for a device
            // reset.
            Assert.Equal(0, modbus.QUADETORLongResetDevice());
            Assert.NotNull(meter.Next(l => l == "Meter: reset zařízení"));
        }
    }
}
