/*
 * Runs one flicker test on a Fluke 6100A source reached at Fluke6100AIP and records the run in
 * logFile. It logs the input values, switches the outputs on at 50 Hz with a voltage and current
 * harmonic-1 setting, and applies nine flicker settings in turn. After each setting it calls
 * SynchronizujAOdecti1 with the same modbus link and log file. It then switches the outputs off
 * and logs the start and end times.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Automatizator
{
    partial class Program
    {
        static void Promer_61557_12_Fluke(float Unom, float MulU, float Uover, float Inom, float MulI, float Iover, string logFile, libModbus.Modbus modbus)
        {
            libSCPI.Fluke6100A K6100A = new libSCPI.Fluke6100A(Fluke6100AIP);

            string sstart = DateTime.Now.ToString("H:mm:ss");
            // Uover and Iover are shown as percent, so Uover = 1.2 prints as 120%.
            string s = string.Format("Unom = {0}V\nMulU = {1}\nUover = {2}%\nInom = {3}A\nMulI = {4}\nIover = {5}%", Unom, MulU, Uover * 100f, Inom, MulI, Iover * 100f);
            Console.WriteLine(s);
            // The logged copy turns dots into commas, so 0.5 becomes 0,5. A write failure only
            // prints a console message, and the test goes on.
            try { System.IO.File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine); } catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }

            K6100A.SwOFF();

            K6100A.VoltSwON();
            K6100A.CurrSwON();


            K6100A.Frequency(50);
            K6100A.VoltHarmON();
            K6100A.VoltHarmClear();
            K6100A.VoltHarmOFF();
            // The voltage setting gets Unom * Uover, so Unom = 230 with Uover = 1.2 gives 276.
            K6100A.VoltHarmDegRange(1, Unom * Uover, 0);
            K6100A.CurrHarmON();
            K6100A.CurrHarmClear();
            K6100A.CurrHarmOFF();
            K6100A.CurrHarmDegRange(1, Inom, 0);
            K6100A.SwON();

            string txt;

            txt = "Flikr. Napětí 80% 100% Umax Unom, 100% Inom, 0.4, 1 a 2 Pst, 1, 2, 7, 39, 110, 1620, 4000 CPM při 50Hz a 4800 CPM při 60Hz\n";
            Console.WriteLine(txt);
            try { System.IO.File.AppendAllText(logFile, txt); } catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }

            // Voltage steps through 0.8, 1.0 and 1.2 × Unom for each of 0.4, 1 and 2, with 4800
            // and 0 passed every time.
            K6100A.FlickerSet(0.8f * Unom, 0.4f, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1f * Unom, 0.4f, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1.2f * Unom, 0.4f, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(0.8f * Unom, 1, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1f * Unom, 1, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1.2f * Unom, 1, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(0.8f * Unom, 2, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1f * Unom, 2, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);
            K6100A.FlickerSet(1.2f * Unom, 2, 4800, 0);
            SynchronizujAOdecti1(modbus, logFile);

            K6100A.VoltSwOFF();
            K6100A.CurrSwOFF();
            K6100A.SwOFF();

            string sstop = DateTime.Now.ToString("H:mm:ss");
            // Times are written as H:mm:ss, so the log shows only the clock time, not the length
            // of the run.
            s = "Start " + sstart + "\nKonec " + sstop;
            Console.WriteLine(s);
            try { System.IO.File.AppendAllText(logFile, s.Replace('.', ',') + Environment.NewLine); } catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }

            Thread.Sleep(1000);

            K6100A.Dispose();
        }
    }
}
