/*
 * Connects to bench instruments and Modbus meters and logs what they read. Main passes the
 * command-line arguments to a parser, which builds either a serial or a TCP Modbus connection.
 * That connection then logs voltage, current, phase and frequency rows to a tab-separated file,
 * either until a set number of seconds has passed or with no end. The other static methods are
 * standalone test routines that each set up their own libSCPI or libModbus objects, plus small
 * read-and-log helpers that work on a connection passed in. Results go to the console and are
 * appended to a log file, and a failed file write only prints a warning before the run goes on.
 */
using NationalInstruments.Visa;
using libModbus;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Ports;

namespace Automatizator
{
    partial class Program
    {
        // IP zdrojů
        const string RigolDP831IP = "10.0.2.40";
        const string RigolDP832IP = "10.0.0.235";
        const string RigolDS4024IP = "10.0.2.41";
        const string RigolDL3031AIP = "10.0.2.42";
        const string SiglentSDG2122XIP = "10.0.2.50";
        const string SiglentSSA3032XIP = "10.0.2.51";
        const string MeatestM133CIP = "10.0.2.60";
        const string Fluke6100AIP = "10.0.2.70";
        const string Agilent34461AIP = "10.0.2.80";

        /// <summary>
        /// POTIP and POTport are passed to the libSCPI.POT constructor in POTtest, and POTport is
        /// also used as the TCP port of the fourth Modbus connection in ModbusSnifferTest.
        /// </summary>
        const string POTIP = "UMD913-SN47";
        const int POTport = 4001;

        const string globalPristroj = "";
        
        /// <summary>
        /// Command-line arguments go to the parser first. The parser either measures and exits,
        /// prints the usage text and exits, or throws when an argument cannot be parsed.
        /// </summary>
        static void Main(string[] args)
        {
            // Every path through this call that does not throw ends in Environment.Exit, so a run
            // driven by arguments finishes inside it.
            ParametrickyVypisovacDoKonzole(args);

            string logFile = @"C:\Users\seldeto\Desktop\Hromada\log.csv";
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

            Device acSource = new Device(230f, 1f, 1.5f, 5f, 1f, 1.5f, logFile, new libModbus.Modbus(1, "10.0.0.166", 502, "0.000000"));
            Promer_U_I_Meatest(acSource);

            Console.WriteLine("Konec. Libovolná klávesa ukončí program.");
            Console.ReadKey();
        }

        /// <summary>
        /// Picks serial or TCP mode from whether the second argument contains "com" in any letter
        /// case, then checks that the mode has enough arguments. Serial mode needs at least 9
        /// arguments and TCP mode needs at least 6. With too few arguments it shows the usage text,
        /// waits for a key and exits with code 1.
        /// </summary>
        static void ParametrickyVypisovacDoKonzole(string[] args)
        {
            Console.WriteLine(VersionInformation.MojeVersionInfo);

            string navod = "" +
                "Použití:" + "\r\n" + "\r\n" +
                "Automatizator.exe 1 10.0.0.164 502 200 60 data.txt" + "\r\n" +
                "                  | |          |   |   |  |" + "\r\n" +
                "                  | |          |   |   |  Název souboru výstupních dat" + "\r\n" +
                "                  | |          |   |   Délka běhu programu v sekundách (0 = ručně)" + "\r\n" +
                "                  | |          |   Delay ms vložený mezi vyčítání sad vzorků" + "\r\n" +
                "                  | |          Port" + "\r\n" +
                "                  | IP adresa" + "\r\n" +
                "                  Modbus adresa" + "\r\n" + "\r\n" +
                "nebo" + "\r\n" + "\r\n" +
                "Automatizator.exe 1 COM19 921600 0 8 1 100 60 data.txt" + "\r\n" +
                "                  | |     |      | | | |   |  |" + "\r\n" +
                "                  | |     |      | | | |   |  Název souboru výstupních dat" + "\r\n" +
                "                  | |     |      | | | |   Délka běhu programu v sekundách (0 = ručně)" + "\r\n" +
                "                  | |     |      | | | Delay ms vložený mezi vyčítání sad vzorků" + "\r\n" +
                "                  | |     |      | | Počet stop bitů (1 = 1, 2 = 2, 3 = 1,5)" + "\r\n" +
                "                  | |     |      | Počet datových bitů" + "\r\n" +
                "                  | |     |      Parita (0 = žádná, 1 = lichá, 2 = sudá)" + "\r\n" +
                "                  | |     Rychlost baud/s" + "\r\n" +
                "                  | COM port" + "\r\n" +
                "                  Modbus adresa" + "\r\n"
                ;

            // Překonverjtování parametrů
            libModbus.Modbus modbus = null;
            // delay and run keep 0 unless parsed. A run of 0 tells VypisujZapisuj to loop without
            // an end time.
            int delay = 0, run = 0;
            string logFile = "data.txt";
            // Three or more arguments are needed before either mode is tried, so the usage path
            // also covers an empty argument list.
            if(args.Length > 2)
            {
                if(args[1].ToLower().Contains("com")) // pokud spustíme přes Ethernet (TCP), tak tam je tam IP adresa => nebude vyjímka, takže budeme spokojeni
                {
                    if(args.Length > 8)
                    {
                        // The Modbus address is parsed as a byte, so a value above 255 or a
                        // non-number throws here, and nothing catches that exception.
                        byte adresa = byte.Parse(args[0]);
                        string comPort = args[1];
                        int baud = int.Parse(args[2]);
                        int parity = int.Parse(args[3]);
                        byte databits = byte.Parse(args[4]);
                        int stopbits = int.Parse(args[5]);

                        delay = int.Parse(args[6]);
                        run = int.Parse(args[7]);
                        logFile = args[8];

                        // The plain casts rely on the System.IO.Ports enum values matching the
                        // usage text: Parity 0, 1, 2 are None, Odd and Even, and StopBits 1, 2, 3
                        // are One, Two and OnePointFive. For example, "1 COM19 921600 0 8 1 100 60
                        // data.txt" gives address 1, Parity.None, 8 data bits, StopBits.One, 100
                        // ms delay and 60 s run.
                        Parity parita = (Parity)parity;
                        StopBits stopbity = (StopBits)stopbits;
                        modbus = new libModbus.Modbus(adresa, comPort, baud, parita, databits, stopbity, "0.000");
                    }
                    else
                    {
                        Console.WriteLine(navod);
                        Console.ReadKey();
                        Environment.Exit(1);
                    }
                }
                else
                {
                    if(args.Length > 5)
                    {
                        byte adresa = byte.Parse(args[0]);
                        string ip = args[1];
                        int port = int.Parse(args[2]);
                        
                        delay = int.Parse(args[3]);
                        run = int.Parse(args[4]);
                        logFile = args[5];

                        // TCP mode has no serial settings, so delay, run and the file name are
                        // taken from positions 3, 4 and 5 instead of 6, 7 and 8.
                        modbus = new libModbus.Modbus(adresa, ip, port, "0.000");
                    }
                    else
                    {
                        Console.WriteLine(navod);
                        Console.ReadKey();
                        Environment.Exit(1);
                    }
                }
            }
            else
            {
                Console.WriteLine(navod);
                Console.ReadKey();
                Environment.Exit(1);
            }

            // Spuštění měření
            if(modbus != null)
                VypisujZapisuj(modbus, logFile, "0.000", delay, run);
            // Exit code 0 is reached after the measurement loop ends, which only happens when run
            // was greater than zero.
            Environment.Exit(0);
        }

        /// <summary>
        /// Puts the source into steady three-phase output first and then sets the DIP parameters
        /// and starts the DIP. Output stays on throughout, from the first SwON until the SwOFF
        /// after DIPStart.
        /// </summary>
        static void TestDIP(string logFile)
        {
            float Uset = 230f; float Iset = 5f;
            libSCPI.Meatest133C ls = new libSCPI.Meatest133C(MeatestM133CIP, libSCPI.Meatest133C.EPhaseRotation.POS);
            ls.SwOFF();
            ls.VoltSwON(0);
            ls.CurrSwON(0);
            ls.Frequency(50f);
            // The argument order is three voltages, their three phase angles, three currents and
            // their three phase angles. Here that means 230 V and 5 A on every phase, with angles
            // 0, -120 and 120 degrees.
            ls.VoltPhaseCurrPhase(Uset, Uset, Uset, 0f, -120f, 120f, Iset, Iset, Iset, 0f, -120f, 120f);
            ls.SwON();
            Thread.Sleep(1000);

            float[,] kterak = new float[,]
            {
                { 100f,100f,100f },
                { 100f,100f,100f },
                {   1f,100f,100f },
                {  10f,100f,100f },
                {  40f,100f,100f },
                {  60f,  1f,100f },
                {  70f, 10f,100f },
                {  80f, 20f,100f },
                {  80f, 20f,  1f },
                { 100f, 30f, 10f },
                { 100f, 40f, 50f },
                { 100f, 50f, 70f },
                { 100f, 60f,100f },
                { 100f, 70f,100f },
                { 100f, 80f,100f },
                { 100f,100f,100f },
                { 100f,100f,100f },
                { 100f,100f,100f },
                { 100f,100f,100f },
                { 105f, 95f,100f },
                { 105f, 95f,100f },
                { 105f, 95f,100f },
                {  80f, 95f,100f },
                {  60f, 95f,100f },
                {  40f, 95f,100f },
                {  30f, 95f,120f },
                {  20f, 95f, 50f },
                {  10f, 95f, 30f },
                {   5f, 50f,  5f },
                {   1f,  1f,  1f },
                {  15f,  1f,  1f },
                {  30f, 10f,  5f },
                {  50f, 10f,  5f },
                {  80f, 40f,  5f },
                { 100f, 70f, 20f },
                { 105f, 90f, 50f },
                { 105f,100f, 70f },
                { 105f,100f, 80f },
                { 105f,100f, 95f }
            };
            
            // The DIP settings are applied while the steady output from above is already running
            // for one second.
            ls.DIPSetFrequency(51f);

            ls.DIPSetVoltage(Uset, 0f, 250f, 0);
            ls.DIPVoltSwON(0);
            ls.DIPSetCurrent(Iset, 0f, 1f, 0);
            ls.DIPCurrSwON(0);
            ls.DIPSetTiming(3f, 1f, 1f, 1f, 3f);

            // SwON is called again before DIPStart, and the output is switched off right after
            // DIPStart returns.
            ls.SwON();
            ls.DIPStart();
            ls.SwOFF();

            ls.Dispose();
        }

        /// <summary>
        /// Compares the device clock register with the PC clock in Unix milliseconds in an endless
        /// loop. Each pass prints and appends the device time, the adjusted PC time, their
        /// difference and the running minimum and maximum difference.
        /// </summary>
        static void testReadTime(string logFile)
        {
            libModbus.Modbus modbus = new libModbus.Modbus(1, "COM19", 921600, Parity.None, 8, StopBits.One, "0.000");

            long minDiff = long.MaxValue;
            long maxDiff = long.MinValue;
            long lastCPUms = 0;
            while(true)
            {
                long timeUTC = (long)modbus.ReadModbusU64(Modbus.Ident_GMTTime.Reg);
                DateTimeOffset dt = DateTimeOffset.UtcNow;
                long UTCmsec = dt.ToUnixTimeMilliseconds();
                // On the first pass lastCPUms is 0, so CPUms is the raw PC time and diffTime is
                // the starting offset, which is then stored in lastCPUms. Later passes subtract
                // that stored offset. For example, a first offset of 500 ms makes later diffTime
                // values show drift away from that 500 ms.
                long CPUms = UTCmsec - lastCPUms;
                long diffTime = CPUms - timeUTC;

                if(lastCPUms == 0)
                {
                    lastCPUms = diffTime;
                }
                else
                {
                    // The first pass only stores the offset and skips min/max tracking, so its
                    // printed row still shows long.MaxValue and long.MinValue.
                    if(diffTime > maxDiff)
                        maxDiff = diffTime;

                    if(diffTime < minDiff)
                        minDiff = diffTime;
                }

                string zprava = string.Format("{0}\t{1}\t{2}\t{3}\t{4}", timeUTC, CPUms, diffTime, minDiff, maxDiff);
                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                // The 37 ms pause sets the polling rate, but each pass also includes the Modbus
                // read time.
                System.Threading.Thread.Sleep(37);
            }
        }

        /// <summary>
        /// Steps the source's phase angle at fixed 230 V and 5 A, and for each angle logs the
        /// expected active and reactive power. After the expected values it logs P1-P3 and Q1-Q3
        /// from two meters, first through the normal power registers and then through the SP14
        /// registers.
        /// </summary>
        static void TestModbusSP14(string logFile)
        {
            // One meter is reached over serial at address 2 and the other over TCP at address 1.
            // Both stay open for the whole sweep and are disposed after the loop.
            libModbus.Modbus rmd11_1025 = new Modbus(2, "COM8", 921600, Parity.None, 8, StopBits.One, "0.000");
            libModbus.Modbus rmd13_2001 = new Modbus(1, "10.0.0.166", 502, "0.000");

            string zprava = "Přístroj 1  UMD 92S X/ 333mV sn 14" + Environment.NewLine +
                            "Přístroj 2  UMD 97CBM sn 20001";
            Console.WriteLine(zprava);
            try
            {
                System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            libSCPI.Meatest133C meatest = new libSCPI.Meatest133C(MeatestM133CIP, libSCPI.Meatest133C.EPhaseRotation.POS);
            // Output values are set before SwON so the source starts at the first point of the
            // sweep.
            meatest.VoltCurPhase3F(230f, 5f, 0f);
            meatest.SwON();

            float U = 230f, I = 5f, fi = 0f;

            bool dokola = true;
            while(dokola)
            {
                meatest.VoltCurPhase3F(U, I, fi);
                // The five-second pause after each new angle gives the meters time to update
                // before their registers are read.
                System.Threading.Thread.Sleep(5000);

                // The expected values come from U·I·cos and U·I·sin with the angle turned into
                // radians. For example, at 60 degrees, P = 230·5·0.5 = 575 W and Q = 1150·0.866 ≈
                // 995.9 var.
                zprava = string.Format("\n\nNapětí {0} V, proud {1} A, úhel {2}°, činný výkon {3} W, jalový výkon {4} var.\n", 
                    U, I, fi, U * I * Math.Cos(Math.PI * fi / 180.0), U * I * Math.Sin(Math.PI * fi / 180.0));

                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                zprava = "P a Q z normálních registrů, první řádek přístroj 1, druhý řádek přístroj 2:" + Environment.NewLine;
                // ReadModbusAndFormat takes the register descriptor itself, not its .Reg number,
                // and returns text. The six values are joined with tabs so each meter gives one
                // row.
                zprava += rmd11_1025.ReadModbusAndFormat(Modbus.Power_P1) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.Power_P2) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.Power_P3);
                zprava +=                                              "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.Power_Q1) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.Power_Q2) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.Power_Q3);
                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                zprava = rmd13_2001.ReadModbusAndFormat(Modbus.Power_P1) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.Power_P2) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.Power_P3);
                zprava +=                                              "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.Power_Q1) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.Power_Q2) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.Power_Q3);
                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                zprava = "\nP a Q z SP14 registrů, první řádek přístroj 1, druhý řádek přístroj 2:" + Environment.NewLine;
                zprava += rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_P1) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_P2) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_P3);
                zprava +=                                                   "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_Q1) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_Q2) + "\t" + rmd11_1025.ReadModbusAndFormat(Modbus.SP14_Power_Q3);
                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                zprava = rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_P1) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_P2) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_P3);
                zprava +=                                                   "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_Q1) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_Q2) + "\t" + rmd13_2001.ReadModbusAndFormat(Modbus.SP14_Power_Q3);
                Console.WriteLine(zprava);
                try
                {
                    System.IO.File.AppendAllText(logFile, zprava + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

                // The angle goes 0, 30, … 330 and stops when it reaches 360, so 12 points are
                // measured.
                fi += 30f;
                if(fi >= 360f)
                    dokola = false;
            }

            rmd11_1025.Dispose();
            rmd13_2001.Dispose();
            meatest.SwOFF();
            meatest.Dispose();
        }

        /// <summary>
        /// Runs a nested sweep of frequency, voltage, current and phase angle on the source. At
        /// each point it polls one meter until every reading matches the computed ideal within
        /// tolerance, or until a retry limit is hit. The requested and observed values are then
        /// logged as two rows.
        /// </summary>
        static void fUIFiPQSTest(string logFile)
        {
            libSCPI.Fluke6100A flk = new libSCPI.Fluke6100A(Fluke6100AIP);
            libModbus.Modbus umd130s = new Modbus(19, "COM9", 921600, Parity.None, 8, StopBits.One, "0.000000");

            flk.SwOFF();
            flk.CurrSwON();
            flk.VoltSwON();
            // The source is set to a known 50 Hz, 50 V, 0.1 A state before the sweep starts.
            flk.VoltHarmDegRange(1, 50f, 0f);
            flk.CurrHarmDegRange(1, 0.1f, 0f);
            flk.FrequencySmoothTransition(50f, 100);
            flk.SwON();

            for(float f = 43.4f; f < 65f; f += 6.6f) // frekvence, 4 kroky
            {
                // Frequency is changed with the output switched off, and only then is the output
                // switched back on.
                flk.SwOFF();
                flk.FrequencySmoothTransition(f, 100);
                flk.SwON();

                for(float U = 30f; U < 331f; U += 100f) // napětí, 4 kroky
                {
                    flk.VoltHarmDegRange(1, U, 0f);

                    for(float I = 0.04f; I < 11f; I *= 2.5f) // proud, 7 kroků
                    {
                        for(float fi = -150f; fi < 181f; fi += 30f) // úhel, 12 kroků
                        {
                            flk.CurrHarmDegRange(1, I, fi);

                            // vypočteme ideal
                            float P = U * I * (float)Math.Cos(-fi / 180f * Math.PI);
                            // The ideal values use the negated angle. For example, U = 230, I =
                            // 1.5625 and fi = -60 give S = 359.375 VA, P ≈ 179.7 W and Q ≈ 311.2
                            // var.
                            float Q = U * I * (float)Math.Sin(-fi / 180f * Math.PI);
                            float S = U * I;

                            bool repeat = false;
                            // TimeOut is decremented after its comparison, so a point is read at
                            // most 21 times before the timeout branch logs it.
                            int TimeOut = 20;

                            do // může nastat případ, že změna na SC je detekována dříve, než se aplikuje požadavek [např. zpoždění]
                            {
                                repeat = false;
                                float f_o = umd130s.ReadModbusFloat(Modbus.Misc_Freq.Reg);
                                float U_o = umd130s.ReadModbusFloat(Modbus.Volt_ULN1.Reg);
                                float I_o = umd130s.ReadModbusFloat(Modbus.Curr_I1.Reg);
                                // The phase register value is turned from radians to degrees and
                                // negated so it can be compared with fi directly.
                                float fi_o = umd130s.ReadModbusFloat(Modbus.Curr_PhiI1.Reg) * 180f / (float)Math.PI * -1f;
                                float P_o = umd130s.ReadModbusFloat(Modbus.Power_P1.Reg);
                                float Q_o = umd130s.ReadModbusFloat(Modbus.Power_Q1.Reg);
                                float S_o = umd130s.ReadModbusFloat(Modbus.Power_S1.Reg);

                                // The limits are 0.01 Hz, 0.3 V, 0.05 A, 1 degree, and 3 units for
                                // P, Q and S. Every reading outside its limit is printed and
                                // forces another read.
                                if (Math.Abs(f - f_o) > 0.01f) { repeat = true; Console.WriteLine(string.Format("f = {0}", f_o)); }
                                if (Math.Abs(U - U_o) > 0.3f) { repeat = true; Console.WriteLine(string.Format("U = {0}", U_o)); }
                                if (Math.Abs(I - I_o) > 0.05f) { repeat = true; Console.WriteLine(string.Format("I = {0}", I_o)); }
                                // Differences of 359 degrees or more count as a match, so 180
                                // requested and -179.5 observed (difference 359.5) pass across the
                                // ±180 wrap.
                                if (Math.Abs(fi - fi_o) > 1f && Math.Abs(fi - fi_o) < 359f) { repeat = true; Console.WriteLine(string.Format("fi = {0}", fi_o)); }
                                if (Math.Abs(P - P_o) > 3f) { repeat = true; Console.WriteLine(string.Format("P = {0}", P_o)); }
                                if (Math.Abs(Q - Q_o) > 3f) { repeat = true; Console.WriteLine(string.Format("Q = {0}", Q_o)); }
                                if (Math.Abs(S - S_o) > 3f) { repeat = true; Console.WriteLine(string.Format("S = {0}", S_o)); }

                                if(repeat == false)
                                {
                                    string zprava = string.Format("{0} Hz\t{1} V\t{2} A\t{3} °\t{4} W\t{5} var\t{6} VA\n", f, U, I, fi, P, Q, S);
                                    zprava += string.Format("{0} Hz\t{1} V\t{2} A\t{3} °\t{4} W\t{5} var\t{6} VA", f_o, U_o, I_o, fi_o, P_o, Q_o, S_o);
                                    Console.WriteLine(zprava);
                                    try
                                    {
                                        System.IO.File.AppendAllText(logFile, zprava.Replace('.', ',') + Environment.NewLine);
                                    }
                                    catch (Exception)
                                    {
                                        Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                                    }
                                    repeat = false;
                                }

                                // Reaching the limit logs both rows under a timeout heading and
                                // clears repeat, so the sweep moves to the next point instead of
                                // stalling.
                                if(TimeOut-- == 0)
                                {
                                    string zprava = "Timeout pri:\n";
                                    zprava += string.Format("{0} Hz\t{1} V\t{2} A\t{3} °\t{4} W\t{5} var\t{6} VA\n", f, U, I, fi, P, Q, S);
                                    zprava += string.Format("{0} Hz\t{1} V\t{2} A\t{3} °\t{4} W\t{5} var\t{6} VA", f_o, U_o, I_o, fi_o, P_o, Q_o, S_o);

                                    Console.WriteLine(zprava);
                                    try
                                    {
                                        System.IO.File.AppendAllText(logFile, zprava.Replace('.', ',') + Environment.NewLine);
                                    }
                                    catch (Exception)
                                    {
                                        Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                                    }
                                    repeat = false;
                                }
                            } while (repeat == true);
                        }
                    }
                }
            }

            flk.Dispose();
            umd130s.Dispose();
        }

        /// <summary>
        /// Sets three-phase output at 50 Hz with phases 0, -120 and 120 degrees. It holds 250 V / 5
        /// A for 10 s, then 80 V / 0.5 A for 10 s, then switches off and disposes the source.
        /// </summary>
        static void FormezTest()
        {
            libSCPI.Meatest133C ls = new libSCPI.Meatest133C(MeatestM133CIP, libSCPI.Meatest133C.EPhaseRotation.POS);
            ls.SwOFF();
            ls.VoltSwON(0);
            ls.CurrSwON(0);
            ls.Frequency(50f);
            ls.SwON();
            float U1 = 250f;
            float I1 = 5f;
            ls.VoltPhaseCurrPhase(U1, U1, U1, 0f, -120f, 120f, I1, I1, I1, 0f, -120f, 120f);
            Thread.Sleep(10000);
            float U2 = 80f;
            float I2 = 0.5f;
            ls.VoltPhaseCurrPhase(U2, U2, U2, 0f, -120f, 120f, I2, I2, I2, 0f, -120f, 120f);
            Thread.Sleep(10000);
            ls.SwOFF();
            ls.Dispose();
        }

        /// <summary>
        /// Reads voltages from the console and applies each one to channels 2, 4 and 8. Any input
        /// that is not an unsigned integer ends the loop, sets channel 14 to 0, switches it off and
        /// disposes the connection.
        /// </summary>
        static void POTtest()
        {
            libSCPI.POT pot = new libSCPI.POT(POTIP, POTport);
            bool prvni = true;
            Console.WriteLine("Pro vypnutí a ukončení zadej nějakou blbost. Pro ukončení bez vypnutí zavři křížkem.");
            while(true)
            {
                Console.Write("Zadej napětí [V]: ");
                string volty = Console.ReadLine();
                uint voltu;
                if(!uint.TryParse(volty, out voltu))
                {
                    break;
                }
                if(prvni == true)
                {
                    prvni = !prvni;
                    // The first value ramps each channel in thirds using integer division, with
                    // 250 ms between steps. For example, 230 gives 76, then 153, then 230. Each
                    // channel is switched on while it is at the first third.
                    pot.SetVoltage(2, voltu / 3);
                    Thread.Sleep(250);
                    pot.SwitchON(2);
                    Thread.Sleep(250);
                    pot.SetVoltage(2, voltu * 2 / 3);
                    Thread.Sleep(250);
                    pot.SetVoltage(2, voltu);
                    Thread.Sleep(250);

                    pot.SetVoltage(4, voltu / 3);
                    Thread.Sleep(250);
                    pot.SwitchON(4);
                    Thread.Sleep(250);
                    pot.SetVoltage(4, voltu * 2 / 3);
                    Thread.Sleep(250);
                    pot.SetVoltage(4, voltu);
                    Thread.Sleep(250);

                    pot.SetVoltage(8, voltu / 3);
                    Thread.Sleep(250);
                    pot.SwitchON(8);
                    Thread.Sleep(250);
                    pot.SetVoltage(8, voltu * 2 / 3);
                    Thread.Sleep(250);
                    pot.SetVoltage(8, voltu);
                    Thread.Sleep(250);
                }
                else
                {
                    // After the first value, the new voltage is applied to each channel in one
                    // step with no ramp.
                    pot.SetVoltage(2, voltu);
                    Thread.Sleep(250);
                    pot.SetVoltage(4, voltu);
                    Thread.Sleep(250);
                    pot.SetVoltage(8, voltu);
                    Thread.Sleep(250);
                }
            }

            pot.SetVoltage(14, 0);
            pot.SwitchOFF(14);
            pot.Dispose();
        }

        /// <summary>
        /// Calls each setter of the source once with fixed values, switches the output on, turns
        /// off current on indexes 2 and 0, then switches off and disposes the source.
        /// </summary>
        static void MeatestM133CTest(string ip)
        {
            libSCPI.Meatest133C ls = new libSCPI.Meatest133C(ip, libSCPI.Meatest133C.EPhaseRotation.POS);

            ls.Volt(123.4f, 0);

            ls.Frequency(51.234f);
            ls.VoltPhase(00.0f, 0);
            ls.VoltPhase(33.0f, 1);
            ls.VoltPhase(44.0f, 2);
            ls.VoltPhase(55.0f, 3);

            ls.VoltSwON(0);
            
            ls.Curr(3f, 3);
            ls.Curr(2f, 2);
            ls.Curr(1f, 1);
            ls.Curr(0.9876f, 0);

            ls.CurrSwON(0);

            ls.SwON();

            ls.CurrSwOFF(2);

            ls.CurrSwOFF(0);

            ls.SwOFF();

            ls.Dispose();
        }

        /// <summary>
        /// Calls the load's measurement, trigger, mode and limit methods in turn. Only the voltage,
        /// current and power readings and the waveform array are printed, because each later
        /// reading overwrites merenyCAP.
        /// </summary>
        static void RigolDL3000Test(string IP)
        {
            libSCPI.RigolDL3000 dl3000 = new libSCPI.RigolDL3000(IP);

            float merenyV = dl3000.MeasV(libSCPI.RigolDL3000.MeasType.DC);
            float merenyA = dl3000.MeasA(libSCPI.RigolDL3000.MeasType.DC);
            float merenyR = dl3000.MeasR();
            float merenyW = dl3000.MeasW();
            float merenyCAP = dl3000.MeasCAP();
            merenyCAP = dl3000.MeasWh();
            merenyCAP = dl3000.MeasDT();
            merenyCAP = dl3000.MeasTime();

            // The bus trigger source is selected before Trigger is sent.
            dl3000.SelectTrigSrc(libSCPI.RigolDL3000.TrigSrc.BUS);
            dl3000.Trigger();
            dl3000.SwON();
            dl3000.SwOFF();
            dl3000.SelectFunction(libSCPI.RigolDL3000.Function.CC);
            dl3000.SelectMode(libSCPI.RigolDL3000.Mode.FIXed);
            dl3000.TransientStart();
            dl3000.TransientStop();

            // After the current is set to 0.9, capacity is read five times in a row.
            dl3000.SetA(0.9f);
            merenyCAP = dl3000.MeasCAP();
            merenyCAP = dl3000.MeasCAP();
            merenyCAP = dl3000.MeasCAP();
            merenyCAP = dl3000.MeasCAP();
            merenyCAP = dl3000.MeasCAP();

            // Every element of the waveform array is printed on its own line at the end.
            float[] WAV = dl3000.MeasWAV();

            dl3000.CCSetCurrentLimit(1.1f);
            dl3000.CCSetVoltageLimit(3f);
            dl3000.SelectMode(libSCPI.RigolDL3000.Mode.FIXed);

            Console.WriteLine(string.Format("{0} {1} {2}", merenyV, merenyA, merenyW));
            for (int i = 0; i < WAV.Length; i++)
            {
                Console.WriteLine(WAV[i]);
            }
            dl3000.Dispose();
        }

        /// <summary>
        /// Polls voltages from several meters in an endless loop and prints one tab-separated row
        /// per pass, numbered by a counter.
        /// </summary>
        static void ModbusSnifferTest(string logFile)
        {
            // Nastavení modbusu
            SnifferDevices vars = new SnifferDevices();
            vars.modbus = new libModbus.Modbus[4];
            vars.modbus[0] = new Modbus(1, "10.0.0.132", 502, "0.000");
            vars.modbus[1] = new Modbus(1, "10.0.0.161", 502, "0.000");
            vars.modbus[2] = new Modbus(1, "10.0.0.163", 502, "0.000");
            // One connection serves three meters: its adresa is switched to 20, 21 and 22 in turn
            // inside the loop.
            vars.modbus[3] = new Modbus(20, "10.0.0.3", POTport, "0.000");

            // The six result slots hold three values each. Slots 3-5 are filled below from the
            // shared connection.
            vars.arr = new float[6][];

            Task[] t = new Task[3];

            int i = 0;
            while (true)
            {
                string povelek = string.Format("{0}\t", i++);

                // The three tasks run together and are each waited for before the slots are read,
                // so the row is built only after all three have finished.
                t[0] = vars.NactiNapeti(0);
                t[1] = vars.NactiNapeti(1);
                t[2] = vars.NactiNapeti(2);

                t[0].Wait();
                t[1].Wait();
                t[2].Wait();

                for(int j = 0; j < 3; j++)
                {
                    // Changing adresa on the shared connection before each read points that single
                    // link at a different meter.
                    vars.modbus[3].adresa = (byte)(20 + j);
                    vars.arr[3 + j] = vars.modbus[3].ReadModbusFloatArray(Modbus.Volt_ULN1.Reg, 3, 4);
                }

                // Slots that are still null are skipped. Each remaining slot adds its first three
                // values, formatted with the first connection's StringFormat.
                for (int j = 0; j < 6; j++)
                {
                    if (vars.arr[j] == null)
                        continue;

                    // Dávám je do stringu
                    povelek = povelek + vars.arr[j][0].ToString(vars.modbus[0].StringFormat) + "\t";
                    povelek = povelek + vars.arr[j][1].ToString(vars.modbus[0].StringFormat) + "\t";
                    povelek = povelek + vars.arr[j][2].ToString(vars.modbus[0].StringFormat) + "\t";
                }

                Console.WriteLine(povelek);
            }
        }

        /// <summary>
        /// Writes a header, then repeatedly waits delay milliseconds, reads voltage, current and
        /// frequency, and appends one timestamped row. With run 0 it loops with no end; otherwise
        /// it stops once run seconds have passed since the start.
        /// </summary>
        private static void VypisujZapisuj(libModbus.Modbus modbus, string logFile, string format, int delay, int run = 0)
        {
            // An existing log file is never appended to. The method waits for a key and returns
            // without measuring.
            if (System.IO.File.Exists(logFile) == true)
            {
                Console.WriteLine("Přejmenuj si logfile a spusť znovu!");
                Console.ReadKey();
                return;
            }

            string dat = "Date Time\t" +
                    "ULN1\tULN2\tULN3\t" +
                    "PhiU1\tPhiU2\tPhiU3\t" +
                    "I1\tI2\tI3\t" +
                    "PhiI1\tPhiI2\tPhiI3\t" +
                    "Frequency";

            Console.WriteLine(dat);
            try
            {
                System.IO.File.AppendAllText(logFile, dat + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // The end time is fixed once before the loop, so time spent on reads and retries also
            // counts against run.
            DateTime endTime = DateTime.Now.AddSeconds(run);
            while (run == 0 || DateTime.Compare(DateTime.Now, endTime) < 0)
            {
                // The sleep comes before the reads, so the first row arrives only after one full
                // delay.
                Thread.Sleep(delay);

                float[] U, I;
                float F;
                try
                {
                    // Twenty-six voltage values and twenty-five current values are read in blocks,
                    // and only some indexes are used below.
                    U = modbus.ReadModbusFloatArray(Modbus.Volt_ULN1.Reg, 26, 4);
                    I = modbus.ReadModbusFloatArray(Modbus.Curr_I1.Reg, 25, 4);
                    F = modbus.ReadModbusFloat(Modbus.Misc_Freq.Reg);
                }
                catch (Exception e)
                {
                    // A failed read prints the message, reconnects and skips this pass, so no row
                    // is written for it.
                    Console.WriteLine(e.Message);
                    modbus.Reconnect();
                    continue;
                }

                dat = "";
                dat = dat + U[0].ToString(format) + "\t";
                dat = dat + U[1].ToString(format) + "\t";
                dat = dat + U[2].ToString(format) + "\t";
                // Indexes 23-25 of the voltage block fill the PhiU1-PhiU3 columns of the header.
                dat = dat + U[23].ToString(format) + "\t";
                dat = dat + U[24].ToString(format) + "\t";
                dat = dat + U[25].ToString(format) + "\t";
                dat = dat + I[0].ToString(format) + "\t";
                dat = dat + I[1].ToString(format) + "\t";
                dat = dat + I[2].ToString(format) + "\t";
                // Indexes 22-24 of the current block fill the PhiI1-PhiI3 columns.
                dat = dat + I[22].ToString(format) + "\t";
                dat = dat + I[23].ToString(format) + "\t";
                dat = dat + I[24].ToString(format) + "\t";
                dat = dat + F.ToString(format);

                // The timestamp uses the invariant culture, so its format stays fixed no matter
                // what the thread culture is.
                string dataTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
                Console.WriteLine(dataTime + "\t" + dat);
                try
                {
                    // Only the data part has its periods replaced by commas, so the timestamp
                    // keeps its dotted date.
                    System.IO.File.AppendAllText(logFile, dataTime + "\t" + dat.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }
            }
        }

        /// <summary>
        /// Waits, reads one float register, prints it, and appends it to the log with commas in
        /// place of periods.
        /// </summary>
        private static void PrectiJednoCislo(libModbus.Modbus modbus, ushort registr, string format, string logFile, int delay = 4000)
        {
            Thread.Sleep(delay);

            string cislo = modbus.ReadModbusFloat(registr).ToString(format);
            Console.WriteLine(cislo);
            try
            {
                System.IO.File.AppendAllText(logFile, cislo.Replace('.', ',') + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
        }

        /// <summary>
        /// Waits, then reads three floats at registr, registr + 2 and registr + 4, and logs them as
        /// one space-separated line with a trailing space.
        /// </summary>
        private static void PrectiCeleEMI(libModbus.Modbus modbus, ushort registr, string format, string logFile, int sleep = 5000)
        {
            string cislo = "";
            Thread.Sleep(sleep);

            // Each float is read two register numbers after the previous one. For example, a
            // registr of 100 reads 100, 102 and 104.
            cislo = modbus.ReadModbusFloat(registr).ToString(format) + " " +
                    modbus.ReadModbusFloat((ushort)(registr + 2)).ToString(format) + " " +
                    modbus.ReadModbusFloat((ushort)(registr + 4)).ToString(format) + " ";

            Console.WriteLine(cislo);
            try
            {
                System.IO.File.AppendAllText(logFile, cislo.Replace('.', ',') + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
        }

        /// <summary>
        /// Waits 3 s, then reads every listed register in order and logs the values on one line. An
        /// empty list prints an empty line and appends a bare newline.
        /// </summary>
        private static void PrectiCeleEMIRegs(libModbus.Modbus modbus, string format, string logFile, params ushort[] regs)
        {
            string cislo = "";
            Thread.Sleep(3000);

            for(int i = 0; i < regs.Length; i++)
            {
                cislo += modbus.ReadModbusFloat(regs[i]).ToString(format) + " ";
            }
            Console.WriteLine(cislo);
            try
            {
                System.IO.File.AppendAllText(logFile, cislo.Replace('.', ',') + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
        }

        /// <summary>
        /// Works like PrectiCeleEMI, but first sets the connection's Modbus address to 1.
        /// </summary>
        private static void PrectiCeleEMU(libModbus.Modbus modbus, ushort registr, string format, string logFile, int sleep = 3000)
        {
            string cislo = "";
            Thread.Sleep(sleep);

            // The address change is made on the caller's object and remains after this method
            // returns.
            modbus.adresa = 1;
            cislo = cislo + modbus.ReadModbusFloat(registr).ToString(format) + " " +
                    modbus.ReadModbusFloat((ushort)(registr + 2)).ToString(format) + " " +
                    modbus.ReadModbusFloat((ushort)(registr + 4)).ToString(format) + " ";

            Console.WriteLine(cislo);
            try
            {
                System.IO.File.AppendAllText(logFile, cislo.Replace('.', ',') + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
        }

        /// <summary>
        /// Works like PrectiCeleEMIRegs, but first sets the caller's connection to Modbus address
        /// 1, which stays set afterwards.
        /// </summary>
        private static void PrectiCeleEMURegs(libModbus.Modbus modbus, string format, string logFile, params ushort[] regs)
        {
            string cislo = "";
            Thread.Sleep(3000);

            modbus.adresa = 1;
            for (int i = 0; i < regs.Length; i++)
            {
                cislo += modbus.ReadModbusFloat(regs[i]).ToString(format) + " ";
            }
            Console.WriteLine(cislo);
            try
            {
                System.IO.File.AppendAllText(logFile, cislo.Replace('.', ',') + Environment.NewLine);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
        }
    }
}
