/*
 * Drives test procedures for a meter under test. Each procedure sets a programmable source or
 * signal generator to chosen amplitudes, harmonics or frequencies, pauses, and in most cases reads
 * the meter's measured values over Modbus. Results are written to the console and appended to a
 * log file. Every procedure builds its own source object from a static address field, configures
 * it with the output switched off, switches it on, and switches it off and disposes it at the end.
 * Some procedures take an open Modbus connection (or a Device bundling one) from the caller and
 * leave it open; others open and dispose their own. A failed log write is caught and reported on
 * the console, and the procedure carries on.
 */
using Ivi.Visa;
using NationalInstruments.Visa;
using System;
using System.Threading;
using System.IO.Ports;
using System.IO;

namespace Automatizator
{
    partial class Program
    {
        /// <summary>
        /// Sets a 230 V and 5 A fundamental plus a fixed set of odd voltage and current harmonics.
        /// It then reads the crest-factor registers and both harmonic tables for all three phases
        /// and logs them as one text block. The caller owns m and it stays open here; U is created
        /// and disposed inside.
        /// </summary>
        static void Promer_62586_2_cl_A6_1_5(libModbus.Modbus m, string logFile)
        {
            // class S3P1
            // Uclamp 100%
            // Iclamp 100%
            libSCPI.Fluke6100A U = new libSCPI.Fluke6100A(Fluke6100AIP);

            // Unom holds the 5 A current fundamental, not a voltage; every CurrHarmDeg amplitude
            // below is a fraction of it.
            float Unom = 5f; // MODBUS je v A
            float mulI = 1;
            float CFU = 2f; // CFU i CFI
            float Uin = 230f;
            float Mul_Uin = 1f;
            float nEN50160 = 1.5f;

            // Setup starts with the output off and enables the voltage and current channels,
            // frequency, cleared harmonic tables, ranges and fundamentals. SwON comes only after
            // all of that, so the output is first energised already fully configured.
            U.SwOFF();
            U.VoltSwON();
            U.CurrSwON();
            U.Frequency(50);
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltRange("23,336");

            U.VoltHarmDeg(1, Uin, 0f);
            U.CurrHarmON();
            U.CurrHarmClear();
            U.CurrRange("1,10");
            U.CurrHarmDeg(1, Unom, 0f);

            U.SwON();

            // The 10 s pause after SwON lies between energising the output and writing the section
            // header.
            Thread.Sleep(10000);

            string log = "";

            log = "A6.1.5 Crest factor, 100% Unom, 100% Inom, Harmonické Testing state S1 pro CF = 2\n";
            Console.WriteLine(log);
            // A write failure such as a missing directory or a locked file is only reported on the
            // console. The run continues, and that text is then found only in the console output.
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // Harmonic test ranges and tolerances to be applied during testing CF2, state S1

            U.VoltHarmDeg(1, 1f * Uin * Mul_Uin, 0);
            // Each harmonic is a fraction of the 230 V fundamental, scaled by Mul_Uin, at 180
            // degrees. For example, 0.1 × 230 × 1 = 23 V for orders 3, 7 and 11.
            U.VoltHarmDeg(3, 0.1f * Uin * Mul_Uin, 180);
            U.VoltHarmDeg(7, 0.1f * Uin * Mul_Uin, 180);
            U.VoltHarmDeg(11, 0.1f * Uin * Mul_Uin, 180);
            // 0.04 × 230 = 9.2 V for order 15; orders 19 and 23 get 0.05 × 230 = 11.5 V.
            U.VoltHarmDeg(15, 0.04f * Uin * Mul_Uin, 180);
            U.VoltHarmDeg(19, 0.05f * Uin * Mul_Uin, 180);
            U.VoltHarmDeg(23, 0.05f * Uin * Mul_Uin, 180);

            // Current harmonics use the same ratios on the 5 A fundamental: 0.5 A for orders 3, 7
            // and 11, 0.2 A for order 15, and 0.25 A for orders 19 and 23.
            U.CurrHarmDeg(1, 1f * Unom * mulI, 0);
            U.CurrHarmDeg(3, 0.1f * Unom * mulI, 180);
            U.CurrHarmDeg(7, 0.1f * Unom * mulI, 180);
            U.CurrHarmDeg(11, 0.1f * Unom * mulI, 180);
            U.CurrHarmDeg(15, 0.04f * Unom * mulI, 180);
            U.CurrHarmDeg(19, 0.05f * Unom * mulI, 180);
            U.CurrHarmDeg(23, 0.05f * Unom * mulI, 180);

            // The 15 s pause separates the last harmonic change from the register reads below.
            Thread.Sleep(15000);

            // Reads three consecutive floats from each crest-factor register, one value per phase
            // row in the log. Every read in this file passes 4 as the last argument.
            float[] fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Volt_CFU1.Reg, 3, 4);
            float[] fresultI = m.ReadModbusFloatArray(libModbus.Modbus.Curr_CFI1.Reg, 3, 4);

            // Reads 150 consecutive floats as three blocks of 50 harmonic values. Element 50*i+j
            // is row i, column j; for example, row 2, column 0 is index 100.
            float[] harrU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);

            string output;
            // Crest factors use default ToString, while harmonic values below use m.StringFormat,
            // so their decimal places can differ.
            output = fresultU[0].ToString() + " " + fresultU[1].ToString() + " " + fresultU[2].ToString() + "\n";
            output += fresultI[0].ToString() + " " + fresultI[1].ToString() + " " + fresultI[2].ToString() + "\n";
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 50; j++)
                {
                    output += harrU[50 * i + j].ToString(m.StringFormat) + "\t";
                }
                output += "\n";
            }
            // Current harmonics are read only after the voltage rows have been built, so the two
            // tables come from slightly different moments.
            float[] harrI = m.ReadModbusFloatArray(libModbus.Modbus.Harm_I1[0].Reg, 50 * 3, 4);
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 50; j++)
                {
                    output += harrI[50 * i + j].ToString(m.StringFormat) + "\t";
                }
                // Every phase row ends with a newline, so what is logged next starts on its own
                // line.
                output += "\n";
            }

            // The whole result block goes to console and file in one append, so a failed write
            // loses this entire block from the file.
            Console.WriteLine(output);
            try
            {
                File.AppendAllText(logFile, output);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // Teardown enables, clears and disables both harmonic tables, then switches the output
            // off. Dispose releases U only; m is left for the caller.
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltHarmOFF();
            U.CurrHarmON();
            U.CurrHarmClear();
            U.CurrHarmOFF();
            U.SwOFF();
            U.Dispose();
        }

        /// <summary>
        /// Keeps generator channel 1 at a fixed 50 Hz and steps channel 2 from 50 Hz upward in 50
        /// Hz steps. After each step it reads the 150-value harmonic table and logs three rows
        /// tagged with the step index and frequency.
        /// </summary>
        static void Promer_62586_2_cl_A6_1_6(libModbus.Modbus m, string logFile)
        {
            // class S3P1
            // Uclamp 100%
            // Iclamp 200%
            // Sweep of anti-aliasing control signal from 50Hz to 100kHz
            string log = "A6.1.6 Anti aliasing, 100% Unom\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // The generator object is created only after the header has been logged.
            libSCPI.SiglentSDG2000 gen = new libSCPI.SiglentSDG2000(SiglentSDG2122XIP); // MODBUS je v Vdiv a Adiv

            // Both channels are switched off before frequency and amplitude are changed, and
            // switched on only after all settings are made.
            gen.SwitchOFF(1);
            gen.SwitchOFF(2);

            gen.SetFreq(1, 50f);
            // 2 × √2 × 2 ≈ 5.657 for channel 1; channel 2 below gets 2 × √2 × 5 ≈ 14.142.
            gen.SetAmplitude(1, (float)(2d * Math.Sqrt(2) * 2d));

            gen.SetFreq(2, 50f);
            gen.SetAmplitude(2, (float)(2d * Math.Sqrt(2) * 5d));

            // Waveform combining is enabled on channel 1 only and explicitly disabled on channel
            // 2.
            gen.WaveCombineON(1);
            gen.WaveCombineOFF(2);

            gen.SwitchON(1);
            gen.SwitchON(2);

            // i runs from 1 to 1999, so f goes from 50 Hz to 99 950 Hz. With a 1 s pause per step,
            // the sweep takes over 33 minutes.
            for (int i = 1; i < 2000; i++)
            {
                float f = 50f * i;

                gen.SetFreq(2, f);

                // Each frequency is held for 1 s before the harmonic table is read.
                Thread.Sleep(1000);

                float[] fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);

                log = "";
                for (int j = 0; j < 3; j++)
                {
                    // Each phase row is prefixed with step and frequency; for example, step 3
                    // gives "3:150" followed by a tab.
                    log += string.Format("{0}:{1}\t", i, f);
                    for (int k = 0; k < 50; k++)
                    {
                        log += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                    }
                    log += "\n";
                }
                Console.WriteLine(log);

                // Appending inside the loop keeps every finished step in the file if the sweep is
                // stopped part-way.
                try
                {
                    File.AppendAllText(logFile, log);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }

            }

            // Channels are switched off before Dispose releases the generator.
            gen.SwitchOFF(1);
            gen.SwitchOFF(2);

            gen.Dispose();
        }

        /// <summary>
        /// Runs a sequence of sections, each opened by a header line. A section clears the voltage
        /// harmonic table, sets the 230 V fundamental plus one harmonic or a weighted set of all
        /// orders 2 to 50, sometimes shifts the frequency, waits, then reads and logs the 150-value
        /// harmonic table. The caller owns m; U is created, switched off, waited on and disposed
        /// here.
        /// </summary>
        static void Promer_62586_2_kap_6_6_2(libModbus.Modbus m, string logFile)
        {
            // class S3P5
            // Iclamp 0% protoze pouze Uyh
            // state P1
            // Uchar = 100% a jednotlive harmonicke podle tabulky 2 CF2
            libSCPI.Fluke6100A U = new libSCPI.Fluke6100A(Fluke6100AIP);

            // Unom holds the 5 A current amplitude, while Uin is the 230 V fundamental.
            float Unom = 5f; // MODBUS je v A
            float mulI = 1;
            float Uin = 230f;
            float mulU = 1f;

            U.SwOFF();
            U.VoltSwON();
            U.CurrSwON();
            U.Frequency(50);
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltRange("23,336");

            U.VoltHarmDeg(1, Uin, 0f);
            U.CurrHarmON();
            U.CurrHarmClear();
            U.CurrRange("1,10");
            U.CurrHarmDeg(1, Unom, 0f);

            // No pause follows SwON; the first section's 10 s pause comes after its harmonic
            // setting.
            U.SwON();

            string log = "";
            // log carries section headers and log2 carries the numeric rows of each section.
            string log2 = "";

            log = "62586-2 Kapitola 6.6.2, 100% Unom, 0% Inom, Testing state P1 až P5 pro harmonické, S1 a S3 pro voltage magnitude\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // class S3P5 (usual but not testing state)
            log = "A6.2.1 P1\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // Every section starts with VoltHarmClear so harmonics from the previous section do
            // not stay on the output alongside the new one.
            U.VoltHarmClear();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);
            // 0.05 × 230 = 11.5 V on the 2nd harmonic.
            U.VoltHarmDeg(2, 0.05f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            // Same layout as elsewhere: three rows of 50, element 50*j+k.
            float[] fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }
            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // class S3P3
            log = "A6.2.2 P2\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);
            // 0.1 × 230 = 23 V on the 3rd harmonic.
            U.VoltHarmDeg(3, 0.1f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }
            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // class S3P3
            log = "A6.2.3 P3\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);
            // 0.01 × 230 = 2.3 V on the 50th harmonic.
            U.VoltHarmDeg(50, 0.01f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }
            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // class S3P4
            log = "A6.2.4 P4\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            // The current channel is switched on before the harmonics are set and switched off
            // again before the reads.
            U.CurrSwON();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);

            // log2 starts with the fundamental and gains one amplitude per order from 2 to 50,
            // giving a 50-column row that matches the layout of the measured rows appended after
            // it.
            log2 = string.Format("{0}\t", Uin * mulU);

            for (int i = 2; i <= 50; i++)
            {
                float f = 1;
                // Weight table per harmonic order; any order not listed falls to the default of 1.
                switch (i)
                {
                    case 2:
                        f = 2;
                        break;
                    case 3:
                        f = 6;
                        break;
                    case 4:
                        f = 1.5f;
                        break;
                    case 5:
                        f = 8;
                        break;
                    case 7:
                        f = 7;
                        break;
                    case 9:
                        f = 2.5f;
                        break;
                    case 11:
                        f = 5;
                        break;
                    case 13:
                        f = 4.5f;
                        break;
                    case 15:
                        f = 2;
                        break;
                    case 17:
                        f = 4;
                        break;
                    case 19:
                        f = 3.53f;
                        break;
                    case 21:
                        f = 1.75f;
                        break;
                    case 23:
                        f = 2.83f;
                        break;
                    case 25:
                        f = 2.56f;
                        break;
                    case 29:
                        f = 2.14f;
                        break;
                    case 31:
                        f = 1.97f;
                        break;
                    case 35:
                        f = 1.69f;
                        break;
                    case 37:
                        f = 1.57f;
                        break;
                    case 41:
                        f = 1.37f;
                        break;
                    case 43:
                        f = 1.28f;
                        break;
                    case 47:
                        f = 1.13f;
                        break;
                    case 49:
                        f = 1.06f;
                        break;
                    default:
                        f = 1f;
                        break;
                }
                // amp = 0.1 × f / 100 × 230. For i = 5 (f = 8) this gives 1.84 V; for i = 6
                // (default f = 1) it gives 0.23 V.
                float amp = 0.1f * f / 100 * Uin * mulU;
                U.VoltHarmDeg(i, amp, 0f);
                log2 += string.Format("{0}\t", amp);
                // At 500 ms per order, the 49 orders take about 24.5 s to load.
                Thread.Sleep(500);
            }
            U.CurrSwOFF();
            // Polls GetCurrState every second until it returns false, then waits a further 10 s
            // before reading.
            while (U.GetCurrState())
                Thread.Sleep(1000);
            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 += "\n";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }
            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }


            // class S3P2
            log = "A6.2.5 P5\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // P5 repeats the P4 steps with the same weight table and only a different scale
            // factor.
            U.VoltHarmClear();
            U.CurrSwON();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);

            log2 = string.Format("{0}\t", Uin * mulU);

            for (int i = 2; i <= 50; i++)
            {
                float f = 1;
                switch (i)
                {
                    case 2:
                        f = 2;
                        break;
                    case 3:
                        f = 6;
                        break;
                    case 4:
                        f = 1.5f;
                        break;
                    case 5:
                        f = 8;
                        break;
                    case 7:
                        f = 7;
                        break;
                    case 9:
                        f = 2.5f;
                        break;
                    case 11:
                        f = 5;
                        break;
                    case 13:
                        f = 4.5f;
                        break;
                    case 15:
                        f = 2;
                        break;
                    case 17:
                        f = 4;
                        break;
                    case 19:
                        f = 3.53f;
                        break;
                    case 21:
                        f = 1.75f;
                        break;
                    case 23:
                        f = 2.83f;
                        break;
                    case 25:
                        f = 2.56f;
                        break;
                    case 29:
                        f = 2.14f;
                        break;
                    case 31:
                        f = 1.97f;
                        break;
                    case 35:
                        f = 1.69f;
                        break;
                    case 37:
                        f = 1.57f;
                        break;
                    case 41:
                        f = 1.37f;
                        break;
                    case 43:
                        f = 1.28f;
                        break;
                    case 47:
                        f = 1.13f;
                        break;
                    case 49:
                        f = 1.06f;
                        break;
                    default:
                        f = 1f;
                        break;
                }
                // The factor 2 instead of 0.1 makes every amplitude 20 times the P4 value. For
                // example, i = 5 gives 2 × 8 / 100 × 230 = 36.8 V, i = 3 gives 27.6 V, and
                // unlisted orders get 4.6 V.
                float amp = 2f * f / 100 * Uin * mulU;
                U.VoltHarmDeg(i, amp, 0f);
                log2 += string.Format("{0}\t", amp);
                Thread.Sleep(500);
            }
            U.CurrSwOFF();
            while (U.GetCurrState())
                Thread.Sleep(1000);
            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 += "\n";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }
            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // # NEW class S3P1 
            // testing state S3 (static frequency low and high bands)
            log = "A6.3.1 P1 S1\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);
            U.VoltHarmDeg(2, 0.05f * Uin * mulU, 0f);
            // The frequency is moved to 42.5 Hz after the harmonics are set and restored to 50 Hz
            // once this section is logged.
            U.Frequency(42.5f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }

            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // Restoring 50 Hz here keeps the following sections from running at 42.5 Hz.
            U.Frequency(50f);

            log = "A6.3.1 P3 S3\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            U.VoltHarmDeg(1, 1f * Uin * mulU, 0f);
            U.VoltHarmDeg(50, 0.01f * Uin * mulU, 0f);
            // 57.5 Hz for this section; restored to 50 Hz after logging.
            U.Frequency(57.5f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }

            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.Frequency(50);

            // # NEW class S3P3
            // 6.1.2 + testing state S1 or S3
            // 'P2'
            // 3 new cases testing U_har at state S1 and S3

            log = "A6.3.2 P2 S1\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            // The fundamental is set through VoltHarmDegRange here, giving 0.1 × 230 = 23 V. The
            // 3rd harmonic is 0.1 × 0.1 × 230 = 2.3 V, which is 10 % of that fundamental.
            U.VoltHarmDegRange(1, 0.1f * Uin * mulU, 0f);
            U.VoltHarmDeg(3, 0.1f * 0.1f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }

            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            log = "A6.3.2 P2 S3 class A (200% Udin)\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            // 2 × 230 = 460 V fundamental with a 46 V 3rd harmonic, again 10 %.
            U.VoltHarmDegRange(1, 2f * Uin * mulU, 0f);
            U.VoltHarmDeg(3, 0.2f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }

            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            log = "A6.3.2 P2 S3 class S (150% Udin)\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            U.VoltHarmClear();
            // 1.5 × 230 = 345 V fundamental with a 34.5 V 3rd harmonic.
            U.VoltHarmDegRange(1, 1.5f * Uin * mulU, 0f);
            U.VoltHarmDeg(3, 0.15f * Uin * mulU, 0f);

            Thread.Sleep(10000);

            fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Harm_U1[0].Reg, 50 * 3, 4);
            log2 = "";
            for (int j = 0; j < 3; j++)
            {
                for (int k = 0; k < 50; k++)
                {
                    log2 += fresultU[50 * j + k].ToString(m.StringFormat) + "\t";
                }
                log2 += "\n";
            }

            Console.WriteLine(log2);
            try
            {
                File.AppendAllText(logFile, log2);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // After clearing the harmonic table and switching off, GetSwitchState is polled every
            // 100 ms until it returns false, and only then is U disposed.
            U.VoltHarmClear();
            U.VoltHarmOFF();
            U.SwOFF();
            while (U.GetSwitchState())
                Thread.Sleep(100);
            U.Dispose();
        }

        /// <summary>
        /// Opens its own source and Modbus connection. It first sweeps the current geometrically at
        /// fixed 230 V, then sweeps the voltage geometrically at fixed 5 A, logging set value and
        /// three measured phase values per step.
        /// </summary>
        static void Promer_U_I(string logFile)
        {
            // class S3P5
            // Uclamp 0..106%
            // Iclamp 0.01..106%
            libSCPI.Fluke6100A U = new libSCPI.Fluke6100A(Fluke6100AIP);
            // This Modbus connection belongs to the method and is disposed at the end; "0.000000"
            // becomes m.StringFormat for the readings.
            libModbus.Modbus m = new libModbus.Modbus(1, "COM11", 921600, Parity.None, 8, StopBits.One, "0.000000");

            U.SwOFF();
            U.VoltSwON();
            U.CurrSwON();
            U.Frequency(50);
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltHarmOFF();
            U.VoltRange("23,336");

            U.VoltHarmDeg(1, 230f, 0f);
            U.CurrHarmON();
            U.CurrHarmClear();
            U.CurrHarmOFF();
            U.CurrRange("1,10");
            U.CurrHarmDeg(1, 5f, 0f);

            U.SwON();

            Thread.Sleep(10000);

            string log = "";

            // maxI turns the sweep fraction into amps, Iover is the upper bound of that fraction,
            // and Umax is 380/230 ≈ 1.652 times Unom.
            float maxI = 5f;
            float mulI = 1;

            float Iover = 4.2f;

            float Unom = 230f;
            float mulU = 1f;

            float Umax = 380f / 230f;

            log = "Napětí 100% Unom, 1mA (0.02% Inom) až 10A (200% Inom) ve 100 krocích\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }
            U.VoltHarmDeg(1, 1f * Unom * mulU, 0f);

            double bottomI = 0.00002;
            // The fraction starts at 0.00002 and is multiplied by 10000^(1/99) ≈ 1.0975 each step,
            // so 99 steps span a factor of 10000. It reaches 0.2 (1 A) after 99 steps and
            // continues to about 3.93 (about 19.6 A), giving about 132 points.
            for (double i = bottomI; i <= Iover; i = i * Math.Pow(10000d, 1d / 99))
            {
                // curI = fraction × 5; for example, the first step gives 0.0001 A.
                float curI = (float)(i * maxI);

                U.CurrHarmDegRange(1, curI * mulI, 0.0f);
                Thread.Sleep(3000);

                // Three consecutive current values, one per logged column.
                float[] fresultI = m.ReadModbusFloatArray(libModbus.Modbus.Curr_I1.Reg, 3, 4);

                string output;
                output = fresultI[0].ToString(m.StringFormat) + "\t";
                output += fresultI[1].ToString(m.StringFormat) + "\t";
                output += fresultI[2].ToString(m.StringFormat);

                Console.WriteLine(curI.ToString() + "\t" + output);
                try
                {
                    // In the file, every '.' in the set value and readings becomes ','; the
                    // console line keeps the original text.
                    File.AppendAllText(logFile, curI.ToString().Replace('.', ',') + "\t" + output.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }
            }

            log = "Napětí 0.01% po cuberoot(2) do 100%, Unom a Umax Unom, 100% Inom\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
            }

            // Current is fixed at 5 A while the voltage sweeps.
            U.CurrHarmDegRange(1, 1f * maxI * mulI, 0.0f);

            double bottomU = 0.0001;
            // The fraction starts at 0.0001 and is multiplied by the cube root of 2 each step, so
            // it doubles every three steps. It stays below 1.652 up to 0.0001 × 2^14 = 1.6384
            // (about 376.8 V), giving about 43 points starting at 0.023 V.
            for (double i = bottomU; i < Umax; i = i * Math.Pow(2d, 1 / 3d))
            {
                float curU = (float)(i * Unom * mulU);

                U.VoltHarmDegRange(1, curU, 0.0f);
                Thread.Sleep(3000);

                float[] fresultU = m.ReadModbusFloatArray(libModbus.Modbus.Volt_ULN1.Reg, 3, 4);

                string output;
                output = fresultU[0].ToString(m.StringFormat) + "\t";
                output += fresultU[1].ToString(m.StringFormat) + "\t";
                output += fresultU[2].ToString(m.StringFormat);

                Console.WriteLine(curU.ToString() + "\t" + output);
                try
                {
                    File.AppendAllText(logFile, curU.ToString().Replace('.', ',') + "\t" + output.Replace('.', ',') + Environment.NewLine);
                }
                catch (Exception)
                {
                    Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                }
            }


            // Both channels and the output are switched off, with a 1 s pause before both
            // connections are released.
            U.VoltSwOFF();
            U.CurrSwOFF();
            U.SwOFF();
            Thread.Sleep(1000);
            U.Dispose();
            m.Dispose();
        }

        /// <summary>
        /// Sets d.Unom and d.Inom, then sweeps current geometrically from 5 mA to d.Inom × d.Iover
        /// at fixed voltage. Each step logs the set current, three measured currents and three
        /// phase angles through d.Log; d supplies the Modbus connection, scaling factors and log
        /// target.
        /// </summary>
        static void Promer_U_I_Meatest(Device d)
        {
            // class S3P5
            // Uclamp 0..110%
            // Iclamp 0.01..110%
            libSCPI.Meatest133C U = new libSCPI.Meatest133C(MeatestM133CIP, libSCPI.Meatest133C.EPhaseRotation.POS);

            U.SwOFF();
            U.VoltSwON(0);
            U.CurrSwON(0);
            U.Frequency(50);

            // Fundamentals are set before SwON so the output first appears at nominal values.
            U.VoltHarmDeg(1, d.Unom, 0f);
            U.CurrHarmDeg(1, d.Inom, 0f);

            U.SwON();

            Thread.Sleep(10000);

            string log = "";

            log = "Napětí 100% Unom, 1mA (0.02% Inom) až 10A (200% Inom) ve 100 krocích\n";
            Console.WriteLine(log);
            try
            {
                File.AppendAllText(d.logFile, log);
            }
            catch (Exception)
            {
                Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + d.logFile + "!");
            }
            // Voltage is set again with d.MulU applied; the earlier call used d.Unom unscaled.
            U.VoltHarmDeg(1, 1f * d.Unom * d.MulU, 0f);

            // i is in amps and is multiplied by about 1.0975 per step. For example, with Inom 5
            // and Iover 2 it runs from 0.005 A to just under 10 A in about 82 steps.
            for (double i = 0.005; i <= d.Inom * d.Iover; i = i * Math.Pow(10000d, 1d / 99))
            {
                // The set current is i scaled by d.MulI; the logged value is the unscaled i.
                U.CurrHarmDegRange(1, (float)i * d.MulI, 0.0f);
                Thread.Sleep(4000);

                float[] fresultI = d.m.ReadModbusFloatArray(libModbus.Modbus.Curr_I1.Reg, 3, 4);

                string output;
                output = fresultI[0].ToString(d.m.StringFormat) + "\t";
                output += fresultI[1].ToString(d.m.StringFormat) + "\t";
                output += fresultI[2].ToString(d.m.StringFormat) + "\t";
                float[] fresultIphi = d.m.ReadModbusFloatArray(libModbus.Modbus.Curr_PhiI1.Reg, 3, 4);
                // Phase values are converted from radians to degrees; for example, π/2 becomes 90.
                output += (fresultIphi[0] / Math.PI * 180d).ToString(d.m.StringFormat) + "\t";
                output += (fresultIphi[1] / Math.PI * 180d).ToString(d.m.StringFormat) + "\t";
                output += (fresultIphi[2] / Math.PI * 180d).ToString(d.m.StringFormat);

                // d.Log receives the default-formatted i and the readings with no
                // decimal-separator replacement.
                d.Log(i.ToString() + "\t" + output);
            }

            U.VoltSwOFF(0);
            U.CurrSwOFF(0);
            U.SwOFF();
            Thread.Sleep(1000);
            U.Dispose();
        }

        /// <summary>
        /// Sets AM modulation on generator channel 1 at a fixed amplitude, then sweeps the carrier
        /// from 150 kHz up in 1 % steps while it stays below 80 MHz, holding each step 1 s and
        /// printing the frequency.
        /// </summary>
        static void Promer_61000_4_6(string logFile)
        {
            libSCPI.SiglentSDG2000 gen = new libSCPI.SiglentSDG2000(SiglentSDG2122XIP); // MODBUS je v Vdiv a Adiv

            gen.SwitchOFF(1);

            float uOver = 16;
            gen.SetAMMod(1, 1000f, 80f);
            // This 15.4 MHz setting is replaced by 150 kHz on the first loop step.
            gen.SetFreq(1, 15.4e06f);
            gen.SetAmplitude(1, uOver);
            gen.SwitchON(1);

            // 150000 × 1.01^k stays below 80 MHz up to about k = 630, so the sweep has about 631
            // steps and runs for roughly 10.5 minutes.
            for (float i = 150000; i < 80000000f; i = i * 1.01f)
            {
                gen.SetFreq(1, i);
                // The frequency is printed as a rounded integer; nothing is read from the meter
                // here.
                Console.WriteLine(Convert.ToInt32(i));
                Thread.Sleep(1000);
            }

            gen.SwitchOFF(1);
            gen.Dispose();
        }

        /// <summary>
        /// Configures the source for 230 V and 5 A, switches it on and then straight off. It takes
        /// no readings and disposes the Modbus connection it opened.
        /// </summary>
        static void PromerHarmonicke(string logFile)
        {
            libSCPI.Fluke6100A U = new libSCPI.Fluke6100A(Fluke6100AIP);
            libModbus.Modbus m = new libModbus.Modbus(1, "COM11", 921600, Parity.None, 8, StopBits.One, "0.000");

            U.SwOFF();
            U.VoltSwON();
            U.CurrSwON();
            U.Frequency(50);
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltRange("23,336");

            U.VoltHarmDeg(1, 230f, 0f);
            U.CurrHarmON();
            U.CurrHarmClear();
            U.CurrRange("1,10");
            U.CurrHarmDeg(1, 5f, 0f);

            U.SwON();

            U.VoltSwOFF();
            U.CurrSwOFF();
            U.SwOFF();
            Thread.Sleep(1000);
            U.Dispose();
            m.Dispose();
        }

        /// <summary>
        /// With voltage fixed at 230 V, places 4 A on one current harmonic order at a time, from 1
        /// to 100. For each order it logs ten timestamped readings of the RCM1 register together
        /// with the corresponding frequency.
        /// </summary>
        static void PromerRCMFrekvChar(string logFile)
        {
            // Fluke
            // Frequency, Voltage, Current
            // Sample.Freq
            libSCPI.Fluke6100A U = new libSCPI.Fluke6100A(Fluke6100AIP);
            libModbus.Modbus m = new libModbus.Modbus(1, "COM11", 921600, Parity.None, 8, StopBits.One, "0.000");

            U.SwOFF();
            U.VoltSwON();
            U.CurrSwON();
            U.Frequency(50);
            U.VoltHarmON();
            U.VoltHarmClear();
            U.VoltRange("23,336");

            U.VoltHarmDeg(1, 230f, 0f);
            U.CurrHarmON();
            U.CurrHarmClear();
            // The current fundamental starts at 0 A, so during the run the only current present is
            // the single order set in the loop.
            U.CurrHarmDeg(1, 0f, 0f);
            U.CurrRange("2,21");

            U.SwON();

            Thread.Sleep(5000);

            // Order i is logged as 50 × i Hz, so the sweep covers 50 Hz to 5000 Hz.
            for (int i = 1; i <= 100; i++)
            {
                U.CurrHarmDeg(i, 4f, 0f);
                Console.WriteLine(string.Format("Harmonická {0}", i));
                // A 2 s pause after each change, then ten reads 200 ms apart, make each order take
                // at least 4 s, or about 400 s for the whole sweep.
                Thread.Sleep(2000);
                for (int j = 0; j < 10; j++)
                {
                    float rcm = m.ReadModbusFloat(libModbus.Modbus.RCM1.Reg);
                    // Each line holds the local time with milliseconds, the frequency in Hz and
                    // the reading with six decimals followed by " A".
                    string log = string.Format("{0:HH:mm:ss.fff}\t{1} Hz\t{2:0.000000} A", DateTime.Now, 50 * i, rcm);
                    Console.WriteLine(log);
                    try
                    {
                        File.AppendAllText(logFile, log + Environment.NewLine);
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!");
                    }
                    Thread.Sleep(200);
                }
                // Zeroing this order before the next iteration keeps only one harmonic on the
                // output at a time.
                U.CurrHarmDeg(i, 0f, 0f);
            }

            // Teardown switches both channels and the output off and waits 1 s before releasing
            // the source and the Modbus connection.
            U.VoltSwOFF();
            U.CurrSwOFF();
            U.SwOFF();
            Thread.Sleep(1000);
            U.Dispose();
            m.Dispose();
        }

    }


}
