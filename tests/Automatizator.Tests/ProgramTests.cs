using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Automatizator.Tests
{
    /// <summary>
    /// The program as its user starts it: the Modbus logger over TCP and over RTU, against the
    /// meter stand-in.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own empty directory,
        /// deleted again in Dispose.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("automatizator").FullName;

        // ULN1-3, the voltage angles, I1-3, the current angles and the frequency.
        static readonly string[] meterValues = {
            "0x1100=230.5", "0x1102=231.25", "0x1104=229.75", "0x112E=0.125", "0x1130=-2.5", "0x1132=2.0625",
            "0x1200=4.5", "0x1202=5.25", "0x1204=6.75", "0x122C=-0.5", "0x122E=1.5", "0x1230=2.25", "0x1004=49.875" };
        /// <summary>
        /// The program writes three decimals with a comma separator, so 2.0625 becomes 2,063 and
        /// 49.875 stays 49,875.
        /// </summary>
        const string expectedRow = "230,500\t231,250\t229,750\t0,125\t-2,500\t2,063\t4,500\t5,250\t6,750\t-0,500\t1,500\t2,250\t49,875";

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// The three sets have 0, 3 and 8 arguments, fewer than the 6 of the TCP form and the 9 of
        /// the serial form shown in the usage text.
        /// </summary>
        [Theory]
        [InlineData()]
        [InlineData("1", "127.0.0.1", "502")]
        [InlineData("1", "COM5", "9600", "0", "8", "1", "200", "1")]
        public void TooFewArguments_PrintUsageWithBothForms(params string[] args)
        {
            using StandIn program = new StandIn("Automatizator", dir, args);
            // Printing the usage ends with a non-zero exit code.
            Assert.NotEqual(0, program.WaitForExit(20000));
            Assert.StartsWith("Automatizator 1.0.0.12411D\n", program.Output);
            Assert.Contains("Automatizator.exe 1 10.0.0.164 502 200 60 data.txt", program.Output);
            Assert.Contains("Automatizator.exe 1 COM19 921600 0 8 1 100 60 data.txt", program.Output);
            // The ReadKey after the usage text throws, as standard input is redirected here.
            Assert.Contains("Cannot read keys", program.Errors);
        }

        [Fact]
        public void TcpForm_LogsEverySampleWithDecimalCommas()
        {
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", new[] { "--tcp", address + ":1502" }.Concat(meterValues).ToArray());
            Stopwatch watch = Stopwatch.StartNew();
            using StandIn program = new StandIn("Automatizator", dir, "1", address, "1502", "200", "2", "log.txt");

            Assert.Equal(0, program.WaitForExit(20000));
            // With the fifth argument 2, the run is expected to last at least 2000 ms and to
            // finish within 10 s.
            Assert.InRange(watch.ElapsedMilliseconds, 2000, 10000);
            // At least five data rows must appear in that time.
            AssertLog(Path.Combine(dir, "log.txt"), 5);
        }

        [Fact]
        public void SerialForm_LogsThroughRtu()
        {
            using Process socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/com1 pty,raw,echo=0,link={dir}/meter");
            try
            {
                for (int i = 0; i < 100 && !File.Exists(dir + "/meter"); i++) System.Threading.Thread.Sleep(50);
                using StandIn meter = StandIn.Start("Meter", new[] { "--rtu", dir + "/meter" }.Concat(meterValues).ToArray());
                using StandIn program = new StandIn("Automatizator", dir, "1", dir + "/com1", "921600", "0", "8", "1", "200", "2", "log2.txt");

                Assert.Equal(0, program.WaitForExit(20000));
                // Only two rows are required over RTU, a looser bound than over TCP.
                AssertLog(Path.Combine(dir, "log2.txt"), 2);
            }
            finally { socat.Kill(); }
        }

        [Fact]
        public void ExistingLogFile_IsRefusedAndKept()
        {
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Meter", "--tcp", address + ":1502");
            File.WriteAllText(Path.Combine(dir, "log.txt"), "earlier run\n");
            using StandIn program = new StandIn("Automatizator", dir, "1", address, "1502", "200", "1", "log.txt");

            // The exit code is not checked; only the message and the untouched file are.
            program.WaitForExit(20000);
            Assert.Contains("Přejmenuj si logfile a spusť znovu!", program.Output);
            Assert.Equal("earlier run\n", File.ReadAllText(Path.Combine(dir, "log.txt")));
        }

        /// <summary>
        /// Each data row must start with a dd.MM.yyyy HH:mm:ss.fff timestamp and a tab, followed by
        /// the fixed values of expectedRow.
        /// </summary>
        static void AssertLog(string file, int minRows)
        {
            string[] log = File.ReadAllLines(file);
            Assert.Equal("Date Time\tULN1\tULN2\tULN3\tPhiU1\tPhiU2\tPhiU3\tI1\tI2\tI3\tPhiI1\tPhiI2\tPhiI3\tFrequency", log[0]);
            // The row count must lie between minRows and 20, so a log with too many rows fails as
            // well.
            Assert.InRange(log.Length - 1, minRows, 20);
            foreach (string row in log.Skip(1))
                Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d{3}\t" + expectedRow + "$", row);
        }
    }
}
