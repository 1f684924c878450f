/*
 * Drives a three-phase source through a fixed list of output settings. After each setting it calls
 * one of three helpers with the Modbus object, a register id, a number pattern, the log path and a
 * numeric argument, so the log is built up section by section: active, reactive and apparent
 * power, frequency, current, voltage, power factor, and voltage and current unbalance. Every
 * amplitude comes from Unom and Inom, scaled by MulU and MulI and by Uover and Iover at the top of
 * each range. Each section first writes a header to the console and the log, then alternates
 * source commands with helper calls. The source is switched on before the first call and stays on
 * until the closing switch-off and Dispose.
 */
using System;
using System.Threading;
using System.Resources;
using libModbus;
using libSCPI;
using static libModbus.Modbus;
using System.IO;
using System.Diagnostics.Eventing.Reader;

namespace Automatizator
{
    partial class Program
    {
        /// <summary>
        /// Unom and Inom are the base voltage and current that every setting multiplies. MulU and
        /// MulI scale the amplitudes in the sweep sections but not in the start-up and unbalance
        /// calls. Uover and Iover are fractions used as the highest level of a sweep; they are
        /// printed times 100 with a % sign, so Iover = 1.5 appears as 150%. logFile receives every
        /// header and every helper call that targets it. modbus is passed to every helper call and
        /// has its adresa field changed partway through.
        /// </summary>
        static void Promer_61557_12_Meatest(float Unom, float MulU, float Uover, float Inom, float MulI, float Iover, string logFile, Modbus modbus)
        {
            // The source object is built from an address field defined elsewhere in Program and
            // the POS rotation value. It is used for the whole method and is released only by the
            // Dispose call at the very end.
            Meatest133C meatest = new Meatest133C(MeatestM133CIP, Meatest133C.EPhaseRotation.POS);
            // The start time has an unpadded hour and no date, for example 9:05:07. It is logged
            // beside the end time at the close, so a run that crosses midnight shows an end time
            // earlier than its start.
            string timeS = DateTime.Now.ToString("H:mm:ss");
            // Iover and Uover are multiplied by 100 for display, while Inom, MulI, Unom and MulU
            // are printed as given. Float-to-string conversion here follows the current culture,
            // which decides whether decimals come out with a dot or a comma.
            string tmp = ("Inom = " + Inom
                + "A\nMulI = " + MulI
                + ("\nIover = " + Iover * 100 + "%\n")
                    + ("Unom = " + Unom + "V\n")
                    + ("MulU = " + MulU)
                    + ("\nUover = " + Uover * 100 + "%"));
            // The parameter block reaches the console before the log write, so it is still visible
            // when the file cannot be written.
            Console.WriteLine(tmp);
            // Dots become commas before writing, so decimals in this block use commas whatever the
            // culture produced. Environment.NewLine is added because tmp has no trailing newline.
            // A failed write only prints a console message, and the run goes on without this block
            // in the log.
            try { File.AppendAllText(logFile, tmp.Replace('.', ',') + Environment.NewLine); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // Output is switched off first so that the enables, frequency, amplitudes and phase
            // angles below are all set before the single SwON. The 0 passed to VoltSwON and
            // CurrSwON is the same argument passed to VoltSwOFF and CurrSwOFF at shutdown.
            meatest.SwOFF();
            meatest.VoltSwON(0);
            meatest.CurrSwON(0);
            meatest.Frequency(50);
            // The first three arguments are the voltage amplitudes and the next three their angles
            // 0, -120 and 120. Then come the three currents and their angles in the same order, so
            // each current starts in phase with its voltage. These amplitudes are Unom and Inom
            // without MulU or MulI, as in the unbalance sections at the end. The sweeps in between
            // all scale by MulU and MulI.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            meatest.SwON();
            // A ten-second wait after switching on, before the first setting of the active-power
            // sweep.
            Thread.Sleep(10000);

            
            // Section headers end in \n. Console.WriteLine therefore shows an extra blank line,
            // while the log gets exactly one line break. No dot-to-comma replacement is applied to
            // headers, so text such as 0.5L or 0.1% keeps its dots. If a header write fails, only
            // a console message appears and the section's measurements still run.
            tmp = "Činný výkon 80%, 100%, 120% Unom, 1% 2% 5% 10% 20% 50% 100% 120% Inom, PF 1\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // Active power at current angle 0. Each current level is set once, then the voltage
            // steps through 0.8, 1.0 and 1.2 times Unom*MulU with one Power_P1 call after each.
            // Eight levels (1%, 2%, 5%, 10%, 20%, 50%, 100%, Iover) times three voltages give 24
            // calls. With Inom = 5, MulI = 1, Unom = 230 and MulU = 1, this first level is 0.05 A
            // and the voltages are 184, 230 and 276 V.
            meatest.CurrHarmDegRange(1, 0.01f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            // Every active-power call passes Power_P1.Reg, the "0.000" pattern, the log path and
            // 5000. The only exceptions are the three Iover calls of the 0.5L section, which pass
            // 6000.
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            // The current changes while the voltage is still at 1.2 times Unom from the previous
            // call. The voltage drops back to 0.8 only on the next line, and no helper call
            // happens in between.
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            // 5% level: with Inom = 5 and MulI = 1 this is 0.25 A, held while the three voltages
            // are stepped.
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            // 10% level, 0.5 A for Inom = 5 and MulI = 1. The voltage order 0.8, 1.0, 1.2 repeats
            // unchanged for every level.
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            // 50% level. At 100% below, the factor is simply dropped and the amplitude is Inom *
            // MulI.
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            // The top level multiplies by Iover itself. Iover = 1.2 gives 120% of Inom*MulI, which
            // matches the 120% in the header; the header text is fixed and does not follow Iover.
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);

            // PF 0.5L: current at -60° against voltage at 0°. cos(60°) = 0.5, and the negative
            // angle is the case the header marks L. This section starts at 2% instead of 1%, so
            // seven levels times three voltages give 21 calls.
            tmp = "Činný výkon 80%, 100%, 120% Unom, 2% 5% 10% 20% 50% 100% 120% Inom, PF 0.5L\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // Angle and amplitude change together while the voltage is still at 1.2 Unom from the
            // last active-power call. The first call of this section comes only after the next
            // line sets 0.8.
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -60);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            // Only this Iover level passes 6000 instead of 5000 for its three calls. Every other
            // active-power call passes 5000.
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 6000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 6000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 6000);

            // PF 0.8C: current at +36.87°, whose cosine is about 0.79999. The positive angle is
            // the case the header marks C. The same seven levels and three voltages as the 0.5L
            // section give 21 calls.
            tmp = "Činný výkon 80%, 100%, 120% Unom, 2% 5% 10% 20% 50% 100% 120% Inom, PF 0.8C\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The angle jumps straight from -60 to 36.87 together with the new 2% amplitude, while
            // the voltage is still at 1.2 Unom.
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 36.87f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);

            // Low-current active power at angle 0. The voltage is fixed at Unom*MulU, then the
            // current takes five levels from 0.1% to 0.5%, with one call each. With Inom = 5 and
            // MulI = 1 these are 0.005, 0.01, 0.015, 0.02 and 0.025 A.
            tmp = "Činný výkon 100% Unom, 0.1% 0.2% 0.3% 0.4% 0.5% Inom, PF = 1\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The voltage is set before the first low current. For one command the Iover current
            // at 36.87° from the previous section is therefore applied at Unom*MulU rather than
            // 1.2 Unom.
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.001f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.002f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.003f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.004f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.005f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_P1.Reg, "0.000", logFile, 5000);

            // Reactive power calls now pass Power_Q1.Reg instead of Power_P1.Reg. The current sits
            // at -90° against voltage at 0°. Taking phi as voltage angle minus current angle gives
            // phi = 0 - (-90) = 90° and sin(phi) = +1, the inductive case in the header. Seven
            // levels times three voltages give 21 calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 2% 5% 10% 20% 50% 100% 120% Inom, sin(phi) = +1 (induktivní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The current moves to -90° while the voltage is still at Unom*MulU from the
            // low-current section. The first reactive call follows the switch to 0.8.
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // Mirror of the previous section at +90°, giving phi = -90° and sin(phi) = -1, the
            // capacitive case. It uses the same seven levels and makes 21 calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 2% 5% 10% 20% 50% 100% 120% Inom, sin(phi) = -1 (kapacitní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 90);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // At -30°, phi = 30° and sin(phi) = 0.5, the inductive case. Levels start at 5%, so
            // six levels times three voltages give 18 calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 5% 10% 20% 50% 100% 120% Inom, sin(phi) = +0.5 (induktivní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // +30° gives sin(phi) = -0.5, the capacitive case, with the same six levels and 18
            // calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 5% 10% 20% 50% 100% 120% Inom, sin(phi) = -0.5 (kapacitní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 30);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // -14.48° gives phi = 14.48° and sin(phi) of about 0.2500, inductive. Levels start at
            // 10%, so five levels times three voltages give 15 calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 10% 20% 50% 100% 120% Inom, sin(phi) = +0.25 (induktivní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, -14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, -14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // +14.48° gives sin(phi) of about -0.25, capacitive, with the same five levels and 15
            // calls.
            tmp = "Jalový výkon 80%, 100%, 120% Unom, 10% 20% 50% 100% 120% Inom, sin(phi) = -0.25 (kapacitní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.5f * Inom * MulI, 14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 14.48f);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // Low-current reactive power at fixed Unom*MulU. Each of six current levels from 0.15%
            // to 0.5% gets two calls, first at -90° and then at +90°, giving 12 calls in
            // inductive-then-capacitive pairs. With Inom = 5 and MulI = 1 the first level is
            // 0.0075 A.
            tmp = "Jalový výkon 100% Unom, 0.15% 0.2% 0.3% 0.35% 0.4% 0.5% Inom, sin(phi) = -1 (kapacitní), +1 (induktivní)\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The voltage returns to Unom*MulU while the current is still at Iover and +14.48°.
            // The next line replaces the current before the first call.
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.0015f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.0015f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.002f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.002f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.003f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.003f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.0035f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.0035f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.004f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.004f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.005f * Inom * MulI, -90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.005f * Inom * MulI, 90);
            PrectiCeleEMI(modbus, Power_Q1.Reg, "0.000", logFile, 5000);

            // Apparent power calls pass Power_S1.Reg with the current back at angle 0. Five levels
            // (2%, 5%, 10%, 100%, Iover) times three voltages give 15 calls. The 1.0f factor gives
            // the same amplitude as the 1 used in earlier sections.
            tmp = "Zdánlivý výkon 80%, 100%, 120% Unom, 2% 5% 10% 100% 120% Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.CurrHarmDegRange(1, 0.02f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.0f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.05f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.0f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.0f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.0f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.8f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.0f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMI(modbus, Power_S1.Reg, "0.000", logFile, 5000);

            // Frequency section with four amplitude pairs, each called at 45, 50, 55, 60 and 65 Hz
            // through PrectiJednoCislo with Misc_Freq.Reg and 4000, for 20 calls. The pairs are
            // 0.5 Unom with 0.1 Inom, Uover Unom with 0.1 Inom, 0.5 Unom with Iover Inom, and
            // Uover Unom with Iover Inom, each multiplied by MulU or MulI.
            tmp = "Frekvence 50% Umax Unom, 10% Imax Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The adresa field is set to 1 here and nothing later in this method sets it again.
            // Every remaining helper call, including the voltage and unbalance sections, therefore
            // runs with that value.
            modbus.adresa = 1;
            // This section and the logarithmic voltage sweep set voltage through VoltHarmDegRange.
            // The power sweeps use VoltHarmDeg.
            meatest.VoltHarmDegRange(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            // Each frequency value is applied in a single Frequency call. Only the returns to 45
            // Hz and the final move to 50 Hz use the smooth transition.
            meatest.Frequency(45);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(50);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(55);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(60);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(65);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            // Before the next amplitude pair is applied, the frequency is brought from 65 back to
            // 45 by FrequencySmoothTransition with 3000 rather than one direct jump. The next
            // block still sets 45 directly before its first call.
            meatest.FrequencySmoothTransition(45, 3000);
            meatest.VoltHarmDegRange(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            meatest.Frequency(45);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(50);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(55);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(60);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(65);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            // Same return to 45 Hz, this time before the 0.5 Unom and Iover Inom pair.
            meatest.FrequencySmoothTransition(45, 3000);
            meatest.VoltHarmDegRange(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            meatest.Frequency(45);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(50);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(55);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(60);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(65);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            // Last return to 45 Hz, before the pair with both Uover and Iover.
            meatest.FrequencySmoothTransition(45, 3000);
            meatest.VoltHarmDegRange(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            meatest.Frequency(45);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(50);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(55);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(60);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            meatest.Frequency(65);
            PrectiJednoCislo(modbus, Misc_Freq.Reg, "0.000", logFile, 4000);
            // After the final 65 Hz call, the amplitudes go back to Unom*MulU and Inom*MulI at
            // angle 0. The frequency then moves smoothly to 50, and the 10 s sleep follows before
            // the current section.
            meatest.VoltHarmDegRange(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Inom * MulI, 0);
            meatest.FrequencySmoothTransition(50, 3000);
            Thread.Sleep(10000);

            // Current calls pass Curr_I1.Reg with the six-decimal "0.000000" pattern and 7000. The
            // voltage stays at Unom*MulU while the current takes 10%, 20%, 100% and Iover of
            // Inom*MulI, four calls in all. For Inom = 5 and MulI = 1 these levels are 0.5, 1 and
            // 5 A and then Iover times 5 A.
            tmp = "Proud. Napětí 100% Unom, 10% 20% 100% Imax Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Curr_I1.Reg, "0.000000", logFile, 7000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Curr_I1.Reg, "0.000000", logFile, 7000);
            meatest.CurrHarmDegRange(1, Inom * MulI, 0);
            PrectiCeleEMI(modbus, Curr_I1.Reg, "0.000000", logFile, 7000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Curr_I1.Reg, "0.000000", logFile, 7000);

            // Logarithmic current sweep. The "0,005" line added to the header is the loop's first
            // current, 0.005, written in comma form.
            tmp = "Proud. Napětí 100% Unom, Logaritmicky 5mA (Meatest míň neumí) až Imax Inom\n";
            tmp += "0,005\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            // Each pass multiplies the current by 10000^(1/99), about 1.0975, so 99 steps span a
            // factor of 10000. The bound compares against Inom * Iover without MulI. With Inom = 5
            // and Iover = 1.2 the limit is 6, and the last passing value is about 5.88 after 76
            // steps, giving 77 calls. If Inom * Iover is below 0.005, the body never runs.
            for (double curr = 0.005; curr <= Inom * Iover; curr *= Math.Pow(10000, 1.0 / 99.0))
            {
                // MulI is applied only to the amplitude sent to the source, after the double loop
                // value is cast to float. The loop bound itself ignores MulI.
                meatest.CurrHarmDegRange(1, (float)curr * MulI, 0);
                PrectiCeleEMI(modbus, Curr_I1.Reg, "0.000000", logFile, 7000);
            }

            // Voltage section. Each of four voltages (0.2, 1.0, 1.2 and Uover times Unom*MulU)
            // gets two PrectiCeleEMU calls: one with Volt_ULN1.Reg into logFile and one with
            // Volt_ULL1.Reg into a side file. The side file is appended to the log afterwards, so
            // the two series appear as separate blocks.
            tmp = "Napětí. Napětí 20% 100% Umax Unom, 100% Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The side file path is the log path with .ULL.csv appended, so run.txt becomes
            // run.txt.ULL.csv in the same folder.
            string filenameUll = logFile + ".ULL.csv";
            // Any file left at that path is removed first, so the ULL block copied into the log
            // below holds only what this section produces.
            if (File.Exists(filenameUll)) { File.Delete(filenameUll); }
            // The current is set to 100% Inom*MulI at angle 0 and held for all four voltages.
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);
            meatest.VoltHarmDeg(1, 0.2f * Unom * MulU, 0);
            PrectiCeleEMU(modbus, Volt_ULN1.Reg, "0.000", logFile, 7000);
            // The ULL1 call passes 0 where the matching ULN1 call passes 7000, and it targets
            // filenameUll instead of logFile.
            PrectiCeleEMU(modbus, Volt_ULL1.Reg, "0.000", filenameUll, 0);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            // At 1.0 Unom the ULN1 call passes 10000 instead of 7000.
            PrectiCeleEMU(modbus, Volt_ULN1.Reg, "0.000", logFile, 10000);
            PrectiCeleEMU(modbus, Volt_ULL1.Reg, "0.000", filenameUll, 0);
            meatest.VoltHarmDeg(1, 1.2f * Unom * MulU, 0);
            PrectiCeleEMU(modbus, Volt_ULN1.Reg, "0.000", logFile, 7000);
            PrectiCeleEMU(modbus, Volt_ULL1.Reg, "0.000", filenameUll, 0);
            meatest.VoltHarmDeg(1, Uover * Unom * MulU, 0);
            PrectiCeleEMU(modbus, Volt_ULN1.Reg, "0.000", logFile, 7000);
            PrectiCeleEMU(modbus, Volt_ULL1.Reg, "0.000", filenameUll, 0);
            // Writes a "ULL" marker line and the whole side file to the end of the log, then
            // deletes the side file. These two calls are outside any try, so an I/O exception here
            // propagates out of the method, unlike the guarded header writes.
            File.AppendAllText(logFile, "ULL\n" + File.ReadAllText(filenameUll));
            File.Delete(filenameUll);

            // Logarithmic voltage sweep from 1 V in steps of the fifth root of 2, as the header
            // says. The "1,000" line is the first voltage in comma form.
            tmp = "Napětí. 1V po kvintroot(2) do Umax Unom, 100% Inom\n";
            tmp += "1,000\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The current is held at 100% Inom*MulI at angle 0 for the whole sweep.
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);
            // Each step multiplies the voltage by 2^0.2, about 1.1487, so five steps double it.
            // The bound is strict and leaves out MulU. With Unom = 230 and Uover = 1.2 the limit
            // is 276, the last passing value is 2^8 = 256 V after 40 steps, and the sweep makes 41
            // points.
            for (double volt = 1; volt < Unom * Uover; volt *= Math.Pow(2, 0.2))
            {
                // MulU is applied here to the amplitude only, after converting the double product
                // to float.
                meatest.VoltHarmDegRange(1, (float)(volt * MulU), 0);
                PrectiCeleEMU(modbus, Volt_ULN1.Reg, "0.000", logFile, 7000);
                // ULL1 calls go to the same side-file path again. That file was deleted just
                // above, so this sweep's ULL block starts from no file.
                PrectiCeleEMU(modbus, Volt_ULL1.Reg, "0.000", filenameUll, 0);
            }
            // Appends this sweep's ULL block after a "ULL" marker, and the side file stays on
            // disk. If the loop never ran because Unom * Uover is 1 or less, nothing has recreated
            // the file since the delete above. File.ReadAllText then throws FileNotFoundException,
            // and nothing here catches it.
            File.AppendAllText(logFile, "ULL\n" + File.ReadAllText(filenameUll));

            // Power factor calls pass Power_PF1.Reg. Four current levels (10%, 20%, 100%, Iover)
            // form the outer grouping, three voltages (0.5, 1.0 and Uover times Unom*MulU) the
            // middle, and three current angles the inner one. The angles are -60 (cos 0.5, L), 0
            // (1) and 36.87 (cos about 0.8, C), giving 4 × 3 × 3 = 36 calls.
            tmp = "Účiník 50% 100% Umax Unom, 10% 20% 100% Imax Inom, PF 0.5L, 1, 0.8C\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // The voltage is set once before the three angle calls and stays fixed while only the
            // current angle changes.
            meatest.VoltHarmDeg(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.1f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);

            // The same nine-call pattern at 20% current: 1 A for Inom = 5 and MulI = 1.
            meatest.VoltHarmDeg(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 0.2f * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);

            // The same pattern at 100% current, written as 1 * Inom * MulI.
            meatest.VoltHarmDeg(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);

            // The same pattern at the Iover level, still with voltages 0.5, 1.0 and Uover times
            // Unom*MulU.
            meatest.VoltHarmDeg(1, 0.5f * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, 1 * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.VoltHarmDeg(1, Uover * Unom * MulU, 0);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, -60);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 0);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            meatest.CurrHarmDegRange(1, Iover * Inom * MulI, 36.87f);
            PrectiCeleEMI(modbus, Power_PF1.Reg, "0.000", logFile, 5000);
            // After the last call the current returns to Inom*MulI at angle 0. The voltage stays
            // at Uover*Unom*MulU until the next VoltPhaseCurrPhase call sets all phases.
            meatest.CurrHarmDegRange(1, 1 * Inom * MulI, 0);

            // Voltage unbalance calls use PrectiJednoCislo with Volt_Symu2.Reg and 4000. Each
            // setting is a full VoltPhaseCurrPhase call with raw Unom and Inom, so all six
            // amplitudes and six angles are replaced together. Per call, only one voltage
            // parameter differs from the balanced 0/-120/120 set.
            tmp = "Nesymetrie napětí 100% Unom, 100% Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception ex) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // A balanced reference call first, with all three voltages equal and 120° apart.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // Ten calls lower only the third voltage amplitude. Unom / 230 is float division, so
            // each listed value is the amplitude used when Unom is 230 and is scaled otherwise.
            // For Unom = 100, 223.168 becomes about 97.03.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 223.168f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 216.471f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 209.903f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 203.462f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 197.143f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 190.943f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 184.86f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 178.889f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 173.028f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 167.273f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // Four calls raise the third voltage above Unom, listed from 290 down to 244.082 on
            // the same 230 scale, so this series moves back toward the balanced value.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 290f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 274.043f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 258.75f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 244.082f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // All amplitudes are equal, and only the third voltage angle rises from 120°, by
            // roughly 1.7° per step from 121.719 to 137.083, over ten calls.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 121.719f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 123.437f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 125.154f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 126.869f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 128.581f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 130.29f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 131.995f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 133.696f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 135.392f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 137.083f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // Four calls with the third voltage angle below 120°, rising from 106.304 to 116.563
            // toward the balanced value.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 106.304f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 109.71f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 113.131f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 116.563f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // The same 197.143 reduction is applied to each phase in turn, first, second and
            // third, with the other two at Unom.
            meatest.VoltPhaseCurrPhase(Unom / 230 * 197.143f, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom / 230 * 197.143f, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom / 230 * 197.143f, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // The same +8.581° shift is applied to each voltage angle in turn: 0 becomes 8.581,
            // -120 becomes -111.419 and 120 becomes 128.581. The section makes 35 calls in all: 1
            // + 10 + 4 + 10 + 4 + 3 + 3.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 8.581f, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -111.419f, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 128.581f, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Volt_Symu2.Reg, "0.000", logFile, 4000);

            // Current unbalance mirrors the voltage section with Curr_Symi2.Reg. Only current
            // parameters change while the voltages stay balanced at Unom, and it also makes 35
            // calls.
            tmp = "Nesymetrie proudu 100% Unom, 100% Inom\n";
            Console.WriteLine(tmp);
            try { File.AppendAllText(logFile, tmp); }
            catch (Exception ex) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // This call restores balanced voltages before the reference current call, undoing the
            // 128.581° left on the third voltage angle by the last voltage-unbalance call.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // Inom / 5 is float division, so each listed value is the amplitude used when Inom is
            // 5 and is scaled otherwise. For Inom = 1, 4.852 becomes 0.9704. Ten calls lower only
            // the third current.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.852f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.706f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.563f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.423f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.286f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.151f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.019f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 3.889f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 3.762f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 3.636f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // Four calls raise the third current above Inom, listed from 6.304 down to 5.306 on
            // the same 5 scale.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 6.304f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 5.957f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 5.625f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 5.306f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // The third current angle rises above 120° in ten steps, using the same angle list as
            // the third voltage did.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 121.719f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 123.437f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 125.154f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 126.869f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 128.581f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 130.29f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 131.995f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 133.696f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 135.392f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 137.083f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // The third current angle is set below 120°, using the same four values as the voltage
            // series.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 106.304f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 109.71f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 113.131f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 116.563f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // The 4.286 reduction is applied to each current phase in turn, with the other two at
            // Inom.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom / 5 * 4.286f, Inom, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom / 5 * 4.286f, Inom, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom / 5 * 4.286f, 0, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // +8.581° is applied to each current angle in turn. The last setting leaves the third
            // current at 128.581° when the outputs are switched off below.
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 8.581f, -120, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -111.419f, 120);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);
            meatest.VoltPhaseCurrPhase(Unom, Unom, Unom, 0, -120, 120, Inom, Inom, Inom, 0, -120, 128.581f);
            PrectiJednoCislo(modbus, Curr_Symi2.Reg, "0.000", logFile, 4000);

            // Shutdown order: the voltage and current outputs are switched off with the same 0
            // argument used to enable them, then SwOFF, and only then is the end time taken.
            meatest.VoltSwOFF(0);
            meatest.CurrSwOFF(0);
            meatest.SwOFF();
            // The end time uses the same H:mm:ss form as the start time, without a date.
            string timeF = DateTime.Now.ToString("H:mm:ss");
            tmp = ("Start " + timeS + "\nKonec " + timeF);
            Console.WriteLine(tmp);
            // The times contain no dots, so the replacement leaves this text unchanged. NewLine is
            // added because tmp has no trailing newline.
            try { File.AppendAllText(logFile, tmp.Replace('.', ',') + Environment.NewLine); }
            catch (Exception) { Console.WriteLine("NEJDE ZAPISOVAT DO SOUBORU " + logFile + "!"); }
            // A one-second pause after switching off, before Dispose releases the source object.
            // Dispose is reached only when every earlier step returned normally, since no using or
            // finally wraps the method body.
            Thread.Sleep(1000);
            meatest.Dispose();
        }
    }
}
