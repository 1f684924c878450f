/*
 * Runs bench measurement sequences. Each routine builds its instrument objects from the shared
 * address fields, configures outputs, and then either steps a setting or polls in a loop. Each
 * reading is written as a tab- or space-separated line to the console and appended to logFile.
 * Several routines have no exit condition, so they end only when a call throws or the process
 * stops. The measurement routines with bounded loops switch their outputs off and dispose their
 * objects after the loop, so new steps belong before that shutdown. Some routines turn decimal
 * points into commas in the file copy only, either inline or through logConsoleAndFile, and the
 * rest cover Modbus polling, current unbalance, clock-aligned reads, single-command VISA checks
 * and two small holder classes.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NationalInstruments.Visa;
using libSCPI;
using static libSCPI.Common;

namespace Automatizator
{
    internal partial class Program
    {
        /// <summary>
        /// Writes a header, then every 200 ms appends a row with the step index, a long-time stamp
        /// and an AC voltage read with the "1 V" argument, formatted to six decimals. The loop has
        /// no condition, so the method returns only if a call throws.
        /// </summary>
        private static void SamplujACV(string logFile)
        {

            var Agilent34461A = new libSCPI.Agilent34460A(Agilent34461AIP);
            string fmt = "0.000000";
            Thread.Sleep(500);
            /* --- vytvoreni hlavicky tabulky na monitor a do souboru ---*/
            string s = $"Krok\tTime\tMeas voltage";
            Console.WriteLine(s);
            // The header is appended to the same file as the rows, so a reused logFile gets a
            // second header after its earlier data instead of being overwritten.
            File.AppendAllText(logFile, s + Environment.NewLine);

            for (int i = 0; ; i++)
            {
                Thread.Sleep(200);

                s = $"{i}\t{DateTime.Now.ToString("T")}\t{Agilent34461A.GetACV("1 V").ToString(fmt)} Vac";
                Console.WriteLine(s);
                File.AppendAllText(logFile, s + Environment.NewLine);
            }
        }

        /// <summary>
        /// Switches channel 2 on at 30 and waits 5 s. It then lowers the setting in 0.1 steps while
        /// it stays above 8.9, which gives 30, 29.9 and so on down to roughly 9.0, about 211 rows.
        /// Each row is read 500 ms after its change, and channel 2 is switched off and both objects
        /// disposed after the sweep.
        /// </summary>
        private static void PromerSpotrebu(string logFile)
        {
            var DP800 = new RigolDP800(RigolDP831IP);
            var Agilent34461A = new Agilent34460A(Agilent34461AIP);
            string fmt = "0.000000 ";
            DP800.SetV(2, 30);
            DP800.SwON(2);
            Thread.Sleep(5000);

            /* --- vytvoreni hlavicky tabulky na monitor a do souboru ---*/
            string s = $"Set voltage\tMeas voltage\tMeas current\tMeas power\tMeas Vcap";
            Console.WriteLine(s);
            File.AppendAllText(logFile, s + Environment.NewLine);


            // The float step accumulates rounding, so after many steps the printed set value can
            // carry drift digits. The 8.9 bound, rather than 9, keeps the step near 9.0 inside the
            // sweep.
            for (float i = 30f; i > 8.9f; i -= 0.1f)
            {
                DP800.SetV(2, i);
                Thread.Sleep(500);

                // Each row queries channel 2 for voltage, current and power, in that order, then
                // takes a DC voltage from the meter object with the "100" argument.
                s = $"{i} Vdcset\t{DP800.MeasV(2)} Vdc\t{DP800.MeasA(2)} Adc\t{DP800.MeasW(2)} W\t{Agilent34461A.GetDCV("100")} Vdc2";
                Console.WriteLine(s);
                File.AppendAllText(logFile, s + Environment.NewLine);
            }

            DP800.SwOFF(2);
            DP800.Dispose();
            Agilent34461A.Dispose();
        }

        /// <summary>
        /// Logs the meter object's temperature reading every 5 s, with the full local date and time
        /// and three decimals. The loop has no exit condition.
        /// </summary>
        private static void PromerTeplotu(string logFile)
        {
            var Agilent34461A = new Agilent34460A(Agilent34461AIP);
            string fmt = "0.000 ";
            Thread.Sleep(500);

            /* --- vytvoreni hlavicky tabulky na monitor a do souboru ---*/
            string s = $"Čas\tTeplota [°C]";
            Console.WriteLine(s);
            File.AppendAllText(logFile, s + Environment.NewLine);

            while (true)
            {
                Thread.Sleep(5000);
                s = $"{DateTime.Now.ToString()}\t{Agilent34461A.GetTemp().ToString(fmt)}";
                Console.WriteLine(s);
                File.AppendAllText(logFile, s + Environment.NewLine);
            }
        }

        /// <summary>
        /// Runs 100 cycles of a channel-3 ramp, first from 10 down toward 6 and then back up toward
        /// 10, in 0.01 steps with a 10 ms settle. The round-trip ("o") timestamp keeps fractions of
        /// a second, so the real spacing between rows can be read from the log.
        /// </summary>
        private static void TestujVypadkyNapajeni(string logFile)
        {
            var DP830 = new RigolDP800(RigolDP831IP);
            string fmt = "0.000000 ";
            DP830.SetV(3, 30);
            DP830.SwON(3);
            Thread.Sleep(5000);

            /* --- vytvoreni hlavicky tabulky na monitor a do souboru ---*/
            string s = $"Čas\tSet voltage\tMeas voltage\tMeas current\tMeas power";
            Console.WriteLine(s);
            File.AppendAllText(logFile, s + Environment.NewLine);

            for (int j = 0; j < 100; j++)
            {
                // Each ramp has about 400 steps, so one cycle gives about 800 rows and the whole
                // test about 80,000. Each step costs 10 ms plus three measurement queries.
                for (float i = 10f; i > 6f; i -= 0.01f)
                {
                    DP830.SetV(3, i);
                    Thread.Sleep(10);

                    s = $"{DateTime.Now.ToString("o")}\t{i} Vdcset\t{DP830.MeasV(3)} Vdc\t{DP830.MeasA(3)} Adc\t{DP830.MeasW(3)} W\t";
                    Console.WriteLine(s);
                    File.AppendAllText(logFile, s + Environment.NewLine);
                }

                // The up-ramp restarts at exactly 6 instead of continuing from wherever the float
                // down-ramp stopped.
                for (float i = 6f; i < 10; i += 0.01f)
                {
                    DP830.SetV(3, i);
                    Thread.Sleep(10);

                    s = $"{DateTime.Now.ToString("o")}\t{i} Vdcset\t{DP830.MeasV(3)} Vdc\t{DP830.MeasA(3)} Adc\t{DP830.MeasW(3)} W\t";
                    Console.WriteLine(s);
                    File.AppendAllText(logFile, s + Environment.NewLine);
                }

            }

            DP830.SwOFF(3);
            DP830.Dispose();
        }

        /// <summary>
        /// Holds channel 2 at 30 and steps channel 3 from 0 to 32 in whole units, which gives 33
        /// rows. Both channels get SetA 0.2f before switching on, and the columns report the two
        /// channels against each other.
        /// </summary>
        private static void PromerVaristor(string logFile)
        {
            //Konfigurace zdroju pro promer VARistoru

            var DP800 = new RigolDP800(RigolDP831IP);
            var Agilent34461A = new Agilent34460A(Agilent34461AIP);
            string fmt = "0.000000 ";
            DP800.SetV(2, 30);
            DP800.SetV(3, 0);
            DP800.SetA(2, 0.2f);
            DP800.SetA(3, 0.2f);

            DP800.SwON(2);
            DP800.SwON(3);
            // Gives both outputs one second to come up before the first step changes channel 3.
            Thread.Sleep(1000);

            /* --- vytvoreni hlavicky tabulky na monitor a do souboru ---*/
            string s = $"Set voltage\tMeas voltage\tMeas current\tMeas power\tMeas A";
            Console.WriteLine(s);
            File.AppendAllText(logFile, s + Environment.NewLine);

            //CYKLUS PRO MERENI

            for (float i = 0f; i <= 32f; i+=1)
            {
                DP800.SetV(3, i);
                Thread.Sleep(200);

                // The set column is GetV(2) - GetV(3), so i = 5 gives 30 - 5 = 25 and i = 32 gives
                // -2. The measured column subtracts the same way and power is the sum of both
                // channels. Current is taken from channel 3 alone, and the last column is the
                // meter object's DC current with the "1" argument.
                s = $"{DP800.GetV(2) - DP800.GetV(3)} Vdcset\t{DP800.MeasV(2) - DP800.MeasV(3)} Vdc\t{DP800.MeasA(3)} Adc\t{DP800.MeasW(2) + DP800.MeasW(3)} W\t{Agilent34461A.GetDCA("1")} Adc";
                Console.WriteLine(s);
                File.AppendAllText(logFile, s + Environment.NewLine);
            }

                DP800.SwOFF(2);
            DP800.SwOFF(3);
            DP800.Dispose();
            Agilent34461A.Dispose();
        }

        /// <summary>
        /// Configures FL, then steps the value passed to CurrHarmDegRange downward from 20 by
        /// dividing by 1.2 while it stays at or above 0.2. The meter object's AC voltage (AUTO) is
        /// read 2 s after each change.
        /// </summary>
        private static void PromerCT(string logFile)
        {
            var FL = new Fluke6100A(Fluke6100AIP);

            var Agilent34461A = new Agilent34460A(Agilent34461AIP);

            //konfigurace FLUKE A

            FL.SwOFF();
            FL.VoltHarmDegRange(1, 230, 0);
            FL.CurrSwON();
            FL.VoltSwON();
            FL.Frequency(50);
            FL.CurrHarmON();
            FL.CurrHarmClear();
            FL.CurrRange("2.00,21.00");
            FL.CurrHarmDeg(1, 1, 0);

            FL.SwON();

            // The steps are geometric: 20, 16.667, 13.889 and so on. The 26th and last is 20 /
            // 1.2^25 ≈ 0.2097, and the next value, ≈ 0.1748, ends the loop.
            for (float i = 20; i >= 0.2f; i/=1.2f)
            {
                FL.CurrHarmDegRange(1, i, 0);
                FL.SwON();
                System.Threading.Thread.Sleep(2000);
                string s = $"Fluke:\t{i.ToString("0.000000")}\tA\tUsec:\t{Agilent34461A.GetACV("AUTO").ToString("0.000000")}\tV";
                Console.WriteLine(s);
                try
                {
                    // Replace acts on the whole line, so every point in the file copy becomes a
                    // comma while the console line keeps its points. A failed write only prints a
                    // message, and the sweep continues.
                    File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"NEJDE ZAPISOVAT DO SOUBORU {logFile}!");
                }
            }

            FL.VoltSwOFF();
            FL.CurrSwOFF();

            //Fluke vypnout
            FL.SwOFF();
            System.Threading.Thread.Sleep(1000);

            FL.Dispose();
            Agilent34461A.Dispose();
        }

        /// <summary>
        /// Sets up FL with voltage and current harmonics cleared. It then sets orders 2 through 25
        /// one at a time, every 2 s, with third argument 0, holds for 5 s, and sets the same 24
        /// orders again with third argument s * 3. This routine takes no readings.
        /// </summary>
        private static void PromerFazeHarmonickych(string logFile)
        {
            var FL = new Fluke6100A(Fluke6100AIP);
            //konfigurace FLUKE B
            FL.SwOFF();
            FL.VoltHarmON();
            FL.VoltHarmClear();

            FL.VoltHarmDegRange(1, 230, 0);
            FL.CurrSwON();
            FL.VoltSwON();
            FL.Frequency(50);
            FL.CurrHarmON();
            FL.CurrHarmClear();
            FL.CurrRange("2.00,21.00");

            FL.CurrHarmDeg(1, 1, 0);

            FL.SwON();

            /* ------- Uhel harmonickich je 0 deg ve vsech fazich*/
            for (int s = 2; s < 26; s++)
            {
                // For every order, current gets 0.05f and voltage gets 5 as the second argument.
                // Only the third argument differs between the two loops.
                FL.CurrHarmDeg(s, 0.05f, 0);
                FL.VoltHarmDeg(s, 5, 0);

                System.Threading.Thread.Sleep(2000);
            }

            System.Threading.Thread.Sleep(5000);

            /* ---- Uhel harmonickych ve vsech fazich je s*3 ----*/
            for (int s = 2; s < 26; s++)
            {
                // The third argument grows with the order, for example 6 for order 2 and 75 for
                // order 25.
                FL.CurrHarmDeg(s, 0.05f, s * 3);
                FL.VoltHarmDeg(s, 5, s * 3);
                System.Threading.Thread.Sleep(2000);
            }

            System.Threading.Thread.Sleep(5000);

            FL.VoltSwOFF();
            FL.CurrSwOFF();

            //Fluke vypnout
            FL.SwOFF();
            System.Threading.Thread.Sleep(1000);

            FL.Dispose();
        }

        /// <summary>
        /// Starts FL with 20 in the first VoltHarmDegRange call and voltage harmonics cleared. It
        /// then steps that value from 250 to 299 in whole units, 50 rows, and reads the meter
        /// object's AC voltage (AUTO) 2 s after each change.
        /// </summary>
        private static void PromerVT(string logFile)
        {
            var FL = new Fluke6100A(Fluke6100AIP);
            var Agilent34461A = new Agilent34460A(Agilent34461AIP);
            //konfigurace FLUKE A
            FL.SwOFF();
            FL.VoltSwON();
            FL.Frequency(50);
            FL.VoltHarmON();
            FL.VoltHarmClear();

            FL.VoltHarmDegRange(1, 20, 0);

            FL.SwON();

            for (float i = 250; i < 300; i++)
            {
                FL.VoltHarmDegRange(1, i, 0);

                System.Threading.Thread.Sleep(2000);
                string s = $"Fluke:\t{i.ToString("0.000")}\tV\tUsec:\t{Agilent34461A.GetACV("AUTO").ToString("0.000000")}\tV";
                Console.WriteLine(s);
                try
                {
                    File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"NEJDE ZAPISOVAT DO SOUBORU {logFile}!");
                }
            }

            FL.VoltSwOFF();
            FL.CurrSwOFF();

            //Fluke vypnout
            FL.SwOFF();
            System.Threading.Thread.Sleep(1000);

            FL.Dispose();
            Agilent34461A.Dispose();
        }

        /// <summary>
        /// The console gets the string unchanged; only the file copy has points turned into commas
        /// when dotToComma is true. A failed write prints a message and is not thrown further.
        /// </summary>
        private static void logConsoleAndFile (string logFile, string s, bool dotToComma = true)
        {
            Console.WriteLine(s);
            if (dotToComma) s = s.Replace('.', ',');
            try
            {
                File.AppendAllText(logFile, s + Environment.NewLine);
            }
            catch (Exception e)
            {
                Console.WriteLine($"NEJDE ZAPISOVAT DO SOUBORU {logFile}!");
            }
        }

        private static void PromerDCDC(string logFile)
        {
            /* -------------------------
            Promer DC/DC utlumu se vstupem z Rigol DP800, vystupem z Rigol DL3000 a merenim vystupu Multimetrem Agilent34
            argument logFile je cesta k souboru pro logovani
            -------------------------- */

            var DP800 = new RigolDP800(RigolDP831IP);
            var Agilent34461A = new Agilent34460A(Agilent34461AIP);
            var DL3000 = new RigolDL3000(RigolDL3031AIP);

            // The grid has UinSteps + 1 = 20 source voltages from 1.5 to 4.0, with a step of
            // 2.5/19 ≈ 0.1316. It has IinSteps + 1 = 15 current points from 0 to 4.7, with a step
            // of ≈ 0.3357. The loops use <=, so both ends are included.
            float Iin_min = 0f;
            float Iin_max = 4.7f;
            int IinSteps = 14;
            float Uin_min = 1.5f;
            float Uin_max = 4f;
            int UinSteps = 19;
            // Each current point is divided by Uin_A to give the load setting, so the top point
            // becomes 4.7 / 4.8 ≈ 0.979.
            float Uin_A = 4.8f;

            // The load starts in CC function at 0, and source channel 5 starts at Uin_min with
            // SetA 2f. The first voltage step therefore begins unloaded.
            DL3000.SelectFunction(RigolDL3000.Function.CC);
            DL3000.SetA(0);
            DL3000.SwON();

            DP800.SetV(5, Uin_min);
            DP800.SetA(5, 2f);
            DP800.SwON(5);

            // The arrays are sized steps + 1 so they hold both ends of each range. arrUin and
            // arrIin are refilled with the same values on every pass and are read only for the
            // tables printed after the instruments are closed.
            float[] arrUin = new float[UinSteps + 1];
            float[] arrIin = new float[IinSteps + 1];

            float[,] arrUout = new float[UinSteps + 1, IinSteps + 1];
            float[,] arrUtlum = new float[UinSteps + 1, IinSteps + 1];

            string s;

            for (int i = 0; i <= UinSteps; i++)
            {
                // For example, i = 1 gives 1.5 + 2.5 / 19 ≈ 1.632, and i = 19 gives exactly
                // Uin_max.
                float Uin = Uin_min + (Uin_max - Uin_min) / UinSteps * i;
                arrUin[i] = Uin;
                DP800.SetV(5, Uin);
                while (Math.Abs(DP800.MeasV(5) - Uin) > 0.05f) ;
                Thread.Sleep(1000);
                // The block header contains an embedded \n, so it prints as two lines: the
                // source-voltage line and then the column titles.
                s = $"Uin\t{Uin.ToString("0.000")}\tV\n";
                s += $"Vin[V]\tPin[W]\tUsec[V]\tIsec[A]\tPout[W]\tEff[%]";
                logConsoleAndFile(logFile, s, true);

                for (int j = 0; j <= IinSteps; j++)
                {
                    float Iin = Iin_min + (Iin_max - Iin_min) / IinSteps * j;
                    float loadA = Iin / Uin_A;
                    arrIin[j] = Iin;
                    DL3000.SetA(loadA);
                    Thread.Sleep(1000);
                    float Usec = Agilent34461A.GetDCV("100 V");
                    float Psource = DP800.MeasW(5);
                    float Pload = DL3000.MeasW();
                    // Efficency is load power as a percentage of source power; for example, 1.6 /
                    // 2.0 * 100 = 80. A source power of 0 gives Infinity or NaN in float
                    // arithmetic rather than an exception.
                    float Efficency = Pload / Psource * 100;
                    arrUout[i, j] = Usec;
                    arrUtlum[i, j] = Efficency;
                    // The source voltage and load current columns come from fresh queries at log
                    // time. They are therefore read slightly later than Psource and Pload.
                    s = $"{DP800.MeasV(5).ToString("0.000")}\t{Psource.ToString("0.000")}\t{Usec.ToString("0.000000")}\t{DL3000.MeasA(libSCPI.RigolDL3000.MeasType.DC).ToString("0.000")}\t{Pload.ToString("0.000")}\t{Efficency.ToString("0.000")}";
                    logConsoleAndFile(logFile, s, true);
                }

                // Drops the load to 0 before the next, higher source voltage is set and waited
                // for.
                DL3000.SetA(0);
            }

            DP800.SwOFF(5);
            DL3000.SwOFF();

            DP800.Dispose();
            Agilent34461A.Dispose();
            DL3000.Dispose();

            //zde nize vypise csv zapis naplneneho pole s namerenymi hodnotami vystupniho napeti. Jednotlive sloupce jsou Napeti vstupu, radky jsou proudy vstupu

            s = "";
            // The header row starts each label with a tab, so the labels sit over the data columns
            // and the first cell is left for the current labels. With "0.0", the 1.632 point shows
            // as 1.6, or 1,6 in the file.
            for (int i = 0; i < UinSteps + 1; i++)
            {
                s += $"\t{arrUin[i].ToString("0.0")}V";
            }
            logConsoleAndFile(logFile, s, true);
            for (int j = 0; j < IinSteps + 1; j++)
            {
                s = "";
                s += $"{arrIin[j].ToString("0.000")}";
                // Within a row fixed by current index j, the columns run over voltage index i.
                // arrUout[i, j] is therefore read transposed relative to the order in which the
                // sweep filled it.
                for (int i = 0; i < UinSteps + 1; i++)
                {
                    s += $"\t{arrUout[i, j].ToString("0.000000")}";
                }
                logConsoleAndFile(logFile, s, true);
            }


            //tabulka Utlumu

            s = "";
            // Prints the same layout again, this time from arrUtlum, which holds the Efficency
            // values.
            for (int i = 0; i < UinSteps + 1; i++)
            {
                s += $"\t{arrUin[i].ToString("0.0")}V";
            }
            logConsoleAndFile(logFile, s, true);
            for (int j = 0; j < IinSteps + 1; j++)
            {
                s = "";
                s += $"{arrIin[j].ToString("0.000")}";
                for (int i = 0; i < UinSteps + 1; i++)
                {
                    s += $"\t{arrUtlum[i, j].ToString("0.000000")}";
                }
                logConsoleAndFile(logFile, s, true);
            }
        }

        /// <summary>
        /// Polls in an endless loop with no pause. It reads three voltage registers with adresa 1,
        /// then the three current registers with each adresa from 200 to 207. That gives 3 + 8 × 3
        /// = 27 values per space-separated line, which ends with a trailing space.
        /// </summary>
        private static void PromerEMUI(string[] args, string COMport, int COMspeed, string logFile)
        {


            var Modbus = new libModbus.Modbus(1, COMport, COMspeed, Parity.None, 8, StopBits.One, "0.000");
            while (true)
            {

                string s = "";

                /* U[1-3], I[1-3*8] */

                Modbus.adresa = 1;
                // adresa has to be set before each group, because every current group reads the
                // same register constants and only the adresa value tells the groups apart.
                s = (Modbus.ReadModbusFloat(libModbus.Modbus.Volt_ULN1.Reg)).ToString("0.0") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Volt_ULN2.Reg)).ToString("0.0") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Volt_ULN3.Reg)).ToString("0.0") + " ";

                Modbus.adresa = 200;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 201;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 202;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 203;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 204;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 205;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 206;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Modbus.adresa = 207;
                s = s + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I1.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I2.Reg)).ToString("0.000") + " " + (Modbus.ReadModbusFloat(libModbus.Modbus.Curr_I3.Reg)).ToString("0.000") + " ";
                Console.WriteLine(s);
                try
                {
                    // Only the file copy has its points replaced by commas. A write failure is
                    // printed, and polling goes on.
                    File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"NEJDE ZAPISOVAT DO SOUBORU {logFile}!");
                }
            }
        }

        /// <summary>
        /// Reads three current magnitudes and three angles through a Modbus object built with 200
        /// as its first argument. It computes positive- and negative-sequence magnitudes as
        /// symmetrical components and prints their ratio in percent with the inputs. There is no
        /// file output, and it runs about once per millisecond plus read time.
        /// </summary>
        private static void PromerujUnbalanciProudu(string COMport, int COMspeed)
        {
            var m = new libModbus.Modbus(200, COMport, COMspeed, Parity.None, 8, StopBits.One, "0.000");

            float i1;
            float i2;
            float i3;
            float fi1;
            float fi2;
            float fi3;
            float iu;
            float iemupx;
            float iemunx;

            while (true)
            {
                Thread.Sleep(1);

                i1 = m.ReadModbusFloat(libModbus.Modbus.Curr_Ifh1.Reg); //proud I1
                i2 = m.ReadModbusFloat(libModbus.Modbus.Curr_Ifh2.Reg);
                i3 = m.ReadModbusFloat(libModbus.Modbus.Curr_Ifh3.Reg);
                fi1 = m.ReadModbusFloat(libModbus.Modbus.Curr_PhiI1.Reg); //fi 1
                fi2 = m.ReadModbusFloat(libModbus.Modbus.Curr_PhiI2.Reg);
                fi3 = m.ReadModbusFloat(libModbus.Modbus.Curr_PhiI3.Reg);

                // Math.Cos and Math.Sin take radians, so the read angles are used as radians. a
                // and a2 are the real and imaginary parts of phase 1. The d-prefixed values rotate
                // each phasor by 2π/3, and the e-prefixed values rotate it by 4π/3.
                var a = i1 * Math.Cos(fi1);
                var b = i2 * Math.Cos(fi2);
                var c = i3 * Math.Cos(fi3);
                var a2 = i1 * Math.Sin(fi1);
                var b2 = i2 * Math.Sin(fi2);
                var c2 = i3 * Math.Sin(fi3);

                var da = i1 * Math.Cos(fi1 + 2 * Math.PI / 3);
                var db = i2 * Math.Cos(fi2 + 2 * Math.PI / 3);
                var dc = i3 * Math.Cos(fi3 + 2 * Math.PI / 3);
                var da2 = i1 * Math.Sin(fi1 + 2 * Math.PI / 3);
                var db2 = i2 * Math.Sin(fi2 + 2 * Math.PI / 3);
                var dc2 = i3 * Math.Sin(fi3 + 2 * Math.PI / 3);

                var ea = i1 * Math.Cos(fi1 + 4 * Math.PI / 3);
                var eb = i2 * Math.Cos(fi2 + 4 * Math.PI / 3);
                var ec = i3 * Math.Cos(fi3 + 4 * Math.PI / 3);
                var ea2 = i1 * Math.Sin(fi1 + 4 * Math.PI / 3);
                var eb2 = i2 * Math.Sin(fi2 + 4 * Math.PI / 3);
                var ec2 = i3 * Math.Sin(fi3 + 4 * Math.PI / 3);

                // The positive sequence is I1 plus I2 rotated by 2π/3 plus I3 rotated by 4π/3,
                // with the magnitude divided by 3. With magnitudes of 1 and angles 0, -2π/3 and
                // 2π/3, all three terms land at 0, so iemupx is 1.
                var posRe = a + db + ec;
                var posIm = a2 + db2 + ec2;

                iemupx = (float)Math.Sqrt(posRe * posRe + posIm * posIm) / 3;

                // The negative sequence swaps the two rotations. For the same example the terms
                // sit at 0, 2π/3 and 4π/3, which sum to 0, so iemunx and iu are 0.
                var negRe = a + eb + dc;
                var negIm = a2 + eb2 + dc2;

                iemunx = (float)Math.Sqrt(negRe * negRe + negIm * negIm) / 3;

                // iu is the negative-sequence magnitude over the positive one, times 100. If
                // iemupx is 0, float division gives Infinity or NaN.
                iu = iemunx / iemupx * 100;

                Console.WriteLine($"{iu.ToString("0.000")} {i1.ToString("0.000")} {i2.ToString("0.000")} {i3.ToString("0.000")} {fi1.ToString("0.000")} {fi2.ToString("0.000")} {fi3.ToString("0.000")}");
            }
        }

        /// <summary>
        /// Opens a VISA TCP/IP session and prints the *IDN? reply. It then sets the channel 2
        /// waveform, switches channel 2 on, steps FRQ, switches it off, and waits 5 s before
        /// releasing the session and then the resource manager.
        /// </summary>
        static void SiglentTest(string ip)
        {
            var resourceManager = new ResourceManager();
            var session = (MessageBasedSession)resourceManager.Open($"TCPIP0::{ip}::INSTR");

            // Write/Read raw data to the session
            var rawIO = session.RawIO;

            rawIO.Write("*IDN?");
            string idn = rawIO.ReadString();
            Console.WriteLine(idn);
            /*
              * This code demonstrates sending synchronous read & write commands
              * to an instrument
              */
            /*
             C[CH#]BSWV WVTP,SINE,FRQ,100KHZ, AMP,3.09V,OFST,0.1V,PHSE,88
             */
            SCPIcmd(session, "C1:BSWV?\n");
            SCPIcmd(session, "C2:BSWV WVTP,SINE,FRQ,100,AMP,2.8284271247,OFST,0,PHSE,0");
            SCPIcmd(session, "C2:OUTP ON");
            // Sends FRQ values from 100 to 8900 in steps of 200, which is 45 commands, each
            // through the SCPIcmd overload with 2000.
            for (int i = 100; i < 9000; i += 200)
            {
                SCPIcmd(session, 2000, "C2:BSWV FRQ," + i);
            }
            SCPIcmd(session, "C2:OUTP OFF");
            Thread.Sleep(5000);
            session.Dispose();
            resourceManager.Dispose();
        }

        /// <summary>
        /// Uses the same session pattern. It configures a DC voltage measurement with AUTO range
        /// and a sample count of 1, then issues READ? as a WriteRead command.
        /// </summary>
        static void AgilentTest(string ip)
        {
            var resourceManager = new ResourceManager();
            var session = (MessageBasedSession)resourceManager.Open($"TCPIP0::{ip}::INSTR");

            // Write/Read raw data to the session
            var rawIO = session.RawIO;

            rawIO.Write("*IDN?");
            string idn = rawIO.ReadString();
            Console.WriteLine(idn);
            /*
              * This code demonstrates sending synchronous read & write commands
              * to an instrument
              */
            SCPIcmd(session, ECmdType.Write, "CONF:VOLT:DC AUTO");
            SCPIcmd(session, ECmdType.Write, "SAMP:COUN 1");
            SCPIcmd(session, ECmdType.WriteRead, "READ?");
            session.Dispose();
            resourceManager.Dispose();
        }

        /// <summary>
        /// After printing the *IDN? reply, switches CH2 output on and then off, sending both
        /// commands through SCPIcmd with the 1000 argument.
        /// </summary>
        static void RigolTest(string ip)
        {
            var resourceManager = new ResourceManager();
            var session = (MessageBasedSession)resourceManager.Open($"TCPIP0::{ip}::INSTR");

            // Write/Read raw data to the session
            var rawIO = session.RawIO;

            rawIO.Write("*IDN?");
            string idn = rawIO.ReadString();
            Console.WriteLine(idn);
            /*
              * This code demonstrates sending synchronous read & write commands
              * to an instrument
              */
            SCPIcmd(session, ECmdType.Write, 1000, ":OUTP CH2,ON");
            SCPIcmd(session, ECmdType.Write, 1000, ":OUTP CH2,OFF");
            session.Dispose();
            resourceManager.Dispose();
        }

        /// <summary>
        /// Sends a fixed list of queries and settings, then ends with :STOP and waveform mode NORM
        /// before releasing the session.
        /// </summary>
        static void RigolOscTest(string ip)
        {
            var resourceManager = new ResourceManager();
            var session = (MessageBasedSession)resourceManager.Open($"TCPIP0::{ip}::INSTR");

            // Write/Read raw data to the session
            var rawIO = session.RawIO;

            rawIO.Write("*IDN?");
            string idn = rawIO.ReadString();
            Console.WriteLine(idn);
            /*
              * This code demonstrates sending synchronous read & write commands
              * to an instrument
              */

            SCPIcmd(session, ECmdType.WriteRead, "*IDN?");
            SCPIcmd(session, ECmdType.WriteRead, ":MEASure:VAMP? CHAN1");
            SCPIcmd(session, ECmdType.WriteRead, ":MEASure:VAMP? CHAN2");
            SCPIcmd(session, ECmdType.WriteRead, ":SYSTem:TIME?");
            SCPIcmd(session, ECmdType.Write, ":MEASure:COUNter:SOURce CHAN1");
            SCPIcmd(session, ECmdType.WriteRead, ":MEASure:COUNter:VALue?");
            // The RDELay source pair is set and the statistics reset before the RDELay query, so
            // the query runs after a fresh statistics start.
            SCPIcmd(session, ECmdType.Write, ":MEASure:RDELay:SAVerage CHAN1,CHAN2");
            SCPIcmd(session, ECmdType.Write, ":MEASure:STATistic:RESet");
            SCPIcmd(session, ECmdType.WriteRead, ":MEASure:RDELay:SAVerage? CHAN1,CHAN2");

            SCPIcmd(session, ECmdType.Write, ":STOP");
            SCPIcmd(session, ECmdType.Write, ":WAV:MODE NORM");

            session.Dispose();
            resourceManager.Dispose();
        }

        /// <summary>
        /// Waits for the next wall-clock moment whose minute is divisible by 10 and whose second is
        /// 30 or later. It then sleeps 1000 × (40 × 60 − 1) = 2,399,000 ms, which is 39 min 59 s,
        /// reconnects, and calls PrectiCeleEMU with the Pst1 register.
        /// </summary>
        private static void SynchronizujAOdecti1(libModbus.Modbus modbus, string logFile)
        {
            Console.WriteLine("Přenastavení " + DateTime.Now.ToString("H:mm:ss"));
            DateTime n = DateTime.Now;
            // Started at 12:07:45, the loop exits around 12:10:30–12:10:31, because n is sampled
            // before each 1 s sleep. The read then happens near 12:50:29. Started at 12:10:45, it
            // exits at once.
            while (n.Minute % 10 != 0 || n.Second < 30)
            {
                n = DateTime.Now;
                System.Threading.Thread.Sleep(1000);
            }
            Console.WriteLine("Synchronizace " + DateTime.Now.ToString("H:mm:ss"));
            // The sleep blocks the calling thread for the whole interval.
            System.Threading.Thread.Sleep(1000 * (40 * 60 - 1));
            Console.WriteLine("Odečet " + DateTime.Now.ToString("H:mm:ss"));
            modbus.Reconnect();
            PrectiCeleEMU(modbus, libModbus.Modbus.Pst1.Reg, "0.000000", logFile, 0);
        }

        /// <summary>
        /// Has the same body as SynchronizujAOdecti1, including the register and format passed to
        /// PrectiCeleEMU.
        /// </summary>
        private static void SynchronizujAOdecti2(libModbus.Modbus modbus, string logFile)
        {
            Console.WriteLine("Přenastavení " + DateTime.Now.ToString("H:mm:ss"));
            DateTime n = DateTime.Now;
            while (n.Minute % 10 != 0 || n.Second < 30)
            {
                n = DateTime.Now;
                System.Threading.Thread.Sleep(1000);
            }
            Console.WriteLine("Synchronizace " + DateTime.Now.ToString("H:mm:ss"));
            System.Threading.Thread.Sleep(1000 * (40 * 60 - 1));
            Console.WriteLine("Odečet " + DateTime.Now.ToString("H:mm:ss"));
            modbus.Reconnect();
            PrectiCeleEMU(modbus, libModbus.Modbus.Pst1.Reg, "0.000000", logFile, 0);
        }

        /// <summary>
        /// Runs the blocking ReadModbusFloatArray on the thread pool and stores its result in
        /// arr[id]. Each call touches only index id of both arrays, so calls for different ids
        /// write to different slots.
        /// </summary>
        private static async Task NactiNapetiAsync(float[][] arr, libModbus.Modbus[] modbus, int id)
        {
            await Task.Run(() => arr[id] = modbus[id].ReadModbusFloatArray(libModbus.Modbus.Volt_ULN1.Reg, 3, 4));
        }

        /// <summary>
        /// Přístroje a jejich poslední načtená napětí pro ModbusSnifferTest; NactiNapeti(id) načte přístroj id.
        /// </summary>
        class SnifferDevices
        {
            /// <summary>
            /// These are parallel arrays indexed by the same id. Both must be assigned and long
            /// enough before NactiNapeti runs, because it indexes them directly.
            /// </summary>
            public libModbus.Modbus[] modbus;
            public float[][] arr;

            public Task NactiNapeti(int id)
            {
                return NactiNapetiAsync(arr, modbus, id);
            }
        }

        /// <summary>
        /// Holds per-device values, a log path and m, all set once through the constructor. Log
        /// writes the line to the console and appends it to logFile with points turned into commas,
        /// and it reports a failed write instead of throwing.
        /// </summary>
        public class Device
        {
            public float Unom;
            public float MulU;
            public float Uover;
            public float Inom;
            public float MulI;
            public float Iover;

            public string logFile;

            public libModbus.Modbus m;

            public Device(float Unom, float MulU, float Uover, float Inom, float MulI, float Iover, string logFile, libModbus.Modbus m)
            {
                this.Unom = Unom;
                this.MulU = MulU;
                this.Uover = Uover;
                this.Inom = Inom;
                this.MulI = MulI;
                this.Iover = Iover;
                this.logFile = logFile;
                this.m = m;
            }

            public void Log(string s)
            {
                Console.WriteLine(s);
                try
                {
                    File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"NEJDE ZAPISOVAT DO SOUBORU {logFile}!");
                }
            }
        }
    }
}
