using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using libSCPI;
using NationalInstruments.Visa;
using Xunit;

namespace Automatizator.Tests
{
    /// <summary>
    /// Each libSCPI driver's public calls against the instrument stand-in: what the instrument
    /// received and what the driver returned.
    /// </summary>
    public class InstrumentTests
    {
        /// <summary>
        /// Runs a case under the lab's Czech culture, which writes a decimal comma.
        /// </summary>
        static void UnderCommaCulture(Action test)
        {
            // The culture is saved before it changes and restored in finally, so a failing
            // assertion inside test cannot leave later cases running under cs-CZ.
            CultureInfo before = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("cs-CZ");
            // test runs synchronously on this thread, so every call it makes sees the comma
            // culture.
            try { test(); }
            finally { CultureInfo.CurrentCulture = before; }
        }

        [Fact]
        public void Meatest133C_SendsSettingsAndReadsThemBack()
        {
            string address = StandIn.NewAddress();
            using StandIn calibrator = StandIn.Start("Instruments", "meatest133c", address);
            using Meatest133C m = new Meatest133C(address);
            // The constructor alone is expected to send these, with phase rotation POS when none
            // is passed (compare the NEG case below).
            calibrator.Received("SYST:REM", "*IDN?", "OUTP:PHR POS");

            Assert.False(m.GetSwitchState());
            m.SwON();
            Assert.True(m.GetSwitchState());
            m.Frequency(50);
            // Frequency is expected to follow PACE:FREQ 50 with another OUTP:STAT ON.
            calibrator.Received("OUTP:STAT ON", "OUTP:STAT?", "PACE:FREQ 50", "OUTP:STAT ON");
            Assert.Equal(50f, m.GetFrequency());
            m.FrequencySmoothTransition(52.5f, 10);
            calibrator.Received("PACE:FREQ 51", "PACE:FREQ 52", "PACE:FREQ 52.5");
            Assert.Equal(52.5f, m.GetFrequency());

            m.Volt(230, 2);
            m.VoltPhase(30);
            m.Curr(5);
            m.CurrPhase(-30, 3);
            m.VoltSwON();
            m.CurrSwOFF(1);
            // Volt(230, 2) touches only phase 2, VoltPhase and Curr without a phase set all three
            // phases, and the last arguments of CurrPhase and CurrSwOFF pick phases 3 and 1.
            calibrator.Received("PACE:VOLT2 230", "OUTP:UNIT DEG", "PACE:VOLT1:PHAS 30", "PACE:VOLT2:PHAS 30", "PACE:VOLT3:PHAS 30",
                "PACE:CURR1 5", "PACE:CURR2 5", "PACE:CURR3 5", "PACE:CURR3:PHAS -30",
                "PACE:VOLT1:ENAB ON", "PACE:VOLT2:ENAB ON", "PACE:VOLT3:ENAB ON", "PACE:CURR1:ENAB OFF");
            // Only a sample of the commands is checked; current 4 and phase 60 show that the
            // second six arguments go to the current outputs.
            m.VoltPhaseCurrPhase(1, 2, 3, 10, 20, 30, 4, 5, 6, 40, 50, 60);
            calibrator.Received("PACE:VOLT3:PHAS 30", "OUTP:STAT ON", "PACE:CURR1 4", "PACE:CURR3:PHAS 60");
            m.Volt3F(220, 225, 230);
            calibrator.Received("PACE:VOLT1 220", "PACE:VOLT2 225", "PACE:VOLT3 230");
            m.VoltCurPhase3F(230, 5, 60);
            calibrator.Received("PAC:VOLT 230", "PAC:CURR 5", "PAC:PHAS 60");

            m.DIPSetVoltage(115, 0, 50, 0);
            m.DIPSetCurrent(2, 10, 20, 2);
            m.DIPSetTiming(1, 2, 3, 4, 5);
            m.DIPSetFrequency(50);
            m.DIPVoltSwOFF(3);
            m.DIPCurrSwON();
            m.DIPStart();
            calibrator.Received("PDIP:VOLT1 115", "PDIP:VOLT1:CHAN 50", "PDIP:VOLT3:CHAN 50", "PDIP:CURR2 2", "PDIP:CURR2:PHAS 10",
                "PDIP:TIME 1, 2, 3, 4, 5", "PDIP:FREQ 50", "PDIP:VOLT3:ENAB OFF", "PDIP:CURR3:ENAB ON", "PDIP:TRIG:STAR");

            m.FlickerSet(230, 1, 110);
            // FlickerSet is expected to switch the output on itself; 0.9166667 is 110 divided by
            // 120.
            calibrator.Received("PHAR:VOLT1 230", "PHAR:VOLT3:MOD 0.361", "PHAR:FREQ 50", "PHAR:FREQ:MOD 0.9166667", "OUTP:STAT ON");
            Assert.True(m.GetSwitchState());

            UnderCommaCulture(() =>
            {
                // Under cs-CZ the driver first queries PACE:FREQ?, gets "52.5" with a decimal
                // point, and must step down through 51.5 to 50.5, writing points rather than
                // commas.
                m.FrequencySmoothTransition(50.5f, 10);
                calibrator.Received("PACE:FREQ?", "PACE:FREQ 51.5", "PACE:FREQ 50.5");
            });
        }

        [Fact]
        public void Meatest133C_SilentInstrumentDoesNotHang()
        {
            string address = StandIn.NewAddress();
            TcpListener listener = new TcpListener(IPAddress.Parse(address), 23);
            listener.Start();
            try
            {
                // The constructor runs on a task so that a driver waiting without end fails the
                // assertion after 20 s instead of hanging the test run.
                Task<Meatest133C> connect = Task.Run(() => new Meatest133C(address));
                using Socket instrument = listener.AcceptSocket();
                Assert.True(connect.Wait(20000), "no reply was waited for without end");
                using Meatest133C m = connect.Result;
                // With no reply at all, the switch state is expected to read as off.
                Assert.False(m.GetSwitchState());
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void Meatest133C_HarmonicSetsAreOffsetByPhaseAndRotatedOnce()
        {
            string address = StandIn.NewAddress();
            using StandIn calibrator = StandIn.Start("Instruments", "meatest133c", address);
            using Meatest133C m = new Meatest133C(address, Meatest133C.EPhaseRotation.NEG);
            calibrator.Received("OUTP:PHR NEG");

            m.VoltHarmDeg(1, 230, 10);
            // Worked numbers for phase 10 under NEG: phase 1 gets -10, phase 2 gets -10 - 120 =
            // -130, phase 3 gets -10 - 240 = -250, written as 110; the Range variant must send the
            // same commands.
            calibrator.Received("PACE:VOLT1 230", "PACE:VOLT1:PHAS -10", "PACE:VOLT2:PHAS -130", "PACE:VOLT3:PHAS 110");
            m.VoltHarmDegRange(1, 230, 10);
            calibrator.Received("PACE:VOLT1 230", "PACE:VOLT1:PHAS -10", "PACE:VOLT2:PHAS -130", "PACE:VOLT3:PHAS 110");
            m.CurrHarmDeg(1, 5, 30);
            // The same pattern for currents at 30 degrees: -30, -150, and -270 written as 90.
            calibrator.Received("PACE:CURR1 5", "PACE:CURR1:PHAS -30", "PACE:CURR2:PHAS -150", "PACE:CURR3:PHAS 90");
            m.CurrHarmDegRange(1, 5, 30);
            calibrator.Received("PACE:CURR1 5", "PACE:CURR1:PHAS -30", "PACE:CURR2:PHAS -150", "PACE:CURR3:PHAS 90");
        }

        [Fact]
        public void Fluke6100A_SwitchesRangeOnlyWhenNeeded()
        {
            string address = StandIn.NewAddress();
            using StandIn calibrator = StandIn.Start("Instruments", "fluke6100a", address,
                "SOURce:PHASe1:VOLTage:RANGe?=2.3,33.0", "SOURce:PHASe1:CURRent:RANGe?=0.5,5.0", "SOURce:FREQuency?=50");
            using Fluke6100A f = new Fluke6100A(address);
            calibrator.Received("*IDN?");

            f.VoltSwON();
            f.SwON();
            Assert.True(f.GetSwitchState());
            // 20 V lies inside 2.3 to 33, so only the range query precedes the harmonic and no
            // range is set.
            f.VoltHarmDegRange(1, 20, 0);
            calibrator.Received("SOURce:PHASe1:VOLTage:RANGe?", "UNIT:ANGLe DEG", "SOURce:PHASe1:VOLTage:MHARmonics:HARMonic1 20,0");
            f.VoltHarmDegRange(3, 100, 45);
            calibrator.Received("SOURce:PHASe1:VOLTage:RANGe?", "SOURce:PHASe1:VOLTage:STATe?", "OUTPut:STATe?",
                "SOURce:PHASe1:VOLTage:STATe OFF", "SOURce:PHASe1:VOLTage:RANGe 100,100",
                "SOURce:PHASe1:VOLTage:RANGe? LOW", "SOURce:PHASe1:VOLTage:RANGe? HIGH",
                "SOURce:PHASe1:VOLTage:MHARmonics:HARMonic3 100,45", "SOURce:PHASe1:VOLTage:STATe ON", "OUTPut:STATe ON");

            UnderCommaCulture(() =>
            {
                // 2.5 A lies inside 0.5 to 5 and must be written as 2.5 even under the comma
                // culture.
                f.CurrHarmDegRange(1, 2.5f, 0);
                calibrator.Received("SOURce:PHASe1:CURRent:RANGe?", "SOURce:PHASe1:CURRent:MHARmonics:HARMonic1 2.5,0");
            });
            // 0.01 A lies below 0.5, so the range becomes 0.05,0.05; current was never switched
            // on, so its STATe? answer was "0" and it stays off.
            f.CurrHarmDegRange(1, 0.01f, 90);
            calibrator.Received("SOURce:PHASe1:CURRent:STATe?", "SOURce:PHASe1:CURRent:STATe OFF", "SOURce:PHASe1:CURRent:RANGe 0.05,0.05",
                "SOURce:PHASe1:CURRent:MHARmonics:HARMonic1 0.01,90");
            Assert.False(f.GetCurrState());

            Assert.Equal(50f, f.GetFrequency());
            f.FrequencySmoothTransition(52.5f, 10);
            calibrator.Received("SOURce:FREQuency 51", "SOURce:FREQuency 52", "SOURce:FREQuency 52.5");
            UnderCommaCulture(() => Assert.Equal(52.5f, f.GetFrequency()));

            // FlickerSet is expected to set the voltage range to the amplitude before writing the
            // flicker and switching the output on.
            f.FlickerSet(230, 2, 4800);
            calibrator.Received("SOURce:PHASe1:VOLTage:RANGe 230,230", "SOURce:PHASe1:VOLTage:MHARmonics:HARMonic1 230,0",
                "SOURce:FREQuency 60", "SOURce:PHASe1:VOLTage:FLICker:DEPTh 6.526", "SOURce:PHASe1:VOLTage:FLICker:FREQuency 4800",
                "SOURce:PHASe1:VOLTage:FLICker:STATe ON", "OUTPut:STATe ON");

            f.VoltInterharmA(375, 2.5f);
            f.VoltInterharmClear();
            f.VoltHarmRad(5, 10, 1.5f);
            f.CurrHarmRad(5, 1, 0.5f);
            f.SwOFF();
            calibrator.Received("SOURce:PHASe1:VOLTage:IHARmonics:SIGNal1 ON,2.5,375", "SOURce:PHASe1:VOLTage:IHARmonics:SIGNal2 OFF,0,375",
                "UNIT:ANGLe RAD", "SOURce:PHASe1:VOLTage:MHARmonics:HARMonic5 10,1.5", "SOURce:PHASe1:CURRent:MHARmonics:HARMonic5 1,0.5");
            Assert.False(f.GetSwitchState());
            Assert.True(f.GetVoltState());
        }

        [Fact]
        public void Agilent34460A_ConfiguresEachReading()
        {
            // The canned READ? reply is in exponent form: +2.30125000E+02 is 230.125.
            string address = StandIn.NewAddress();
            using StandIn meter = StandIn.Start("Instruments", "agilent34460a", address, "READ?=+2.30125000E+02");
            using Agilent34460A a = new Agilent34460A(address);
            meter.Received("*IDN?", "SYSTem:ERRor?");

            // Each reading must send its own CONF line before READ?; with no range argument the
            // range goes out as AUTO.
            Assert.Equal(230.125f, a.GetDCV());
            meter.Received("CONF:VOLT:DC AUTO", "SAMP:COUN 1", "READ?");
            Assert.Equal(230.125f, a.GetDCA("10"));
            meter.Received("CONF:CURR:DC 10", "READ?");
            Assert.Equal(230.125f, a.GetACV("100"));
            Assert.Equal(230.125f, a.GetACA());
            Assert.Equal(230.125f, a.GetTemp());
            Assert.Equal(230.125f, a.GetRES());
            meter.Received("CONF:VOLT:AC 100", "CONF:CURR:AC AUTO", "CONF:TEMP FTH", "TEMP:TRAN:FTH:TYPE 5000", "TEMP:NPLC 10", "CONF:RES");
            // GetERROR returns the raw reply with its newline, since the VISA replacement leaves
            // the termination character in.
            Assert.Equal("+0,\"No error\"\n", a.GetERROR());
            UnderCommaCulture(() => Assert.Equal(230.125f, a.GetDCV()));
        }

        [Fact]
        public void RigolDP800_PairsChannelsTwoAndThreeAsChannelFive()
        {
            // Measure answers for channels 2 and 3 are canned; setting queries are not, so GetV
            // reads back what SetV wrote.
            string address = StandIn.NewAddress();
            using StandIn supply = StandIn.Start("Instruments", "rigoldp800", address,
                "MEASure:VOLTage? CH2=5", "MEASure:VOLTage? CH3=5", "MEASure:CURRent? CH2=1.5", "MEASure:CURRent? CH3=0.5",
                "MEASure:POWEr? CH2=7.5", "MEASure:POWEr? CH3=2.5", "MEASure:ALL? CH1=12.000,1.000,12.000");
            using RigolDP800 dp = new RigolDP800(address);

            dp.SetV(1, 12.5f);
            Assert.Equal(12.5f, dp.GetV(1));
            UnderCommaCulture(() => Assert.Equal(12.5f, dp.GetV(1)));
            // Channel 5 stands for channels 2 and 3 together: 10 V is split as 5 V on each, and
            // the same current goes to both.
            dp.SetV(5, 10);
            supply.Received("SOUR1:VOLT 12.5", "SOUR1:VOLT?", "SOUR2:VOLT 5", "SOUR3:VOLT 5");
            // GetV(5) adds the two stored voltages, 5 + 5 = 10, and MeasV adds the canned 5 and 5.
            Assert.Equal(10f, dp.GetV(5));
            Assert.Equal(10f, dp.MeasV(5));
            dp.SetA(5, 2);
            supply.Received("SOUR2:CURR 2", "SOUR3:CURR 2");
            Assert.Equal(2f, dp.GetA(5));
            // 1 is the mean of the canned 1.5 and 0.5, while MeasW adds 7.5 and 2.5 to 10.
            Assert.Equal(1f, dp.MeasA(5));
            Assert.Equal(10f, dp.MeasW(5));
            // MeasVAW returns the raw reply, newline included.
            Assert.Equal("12.000,1.000,12.000\n", dp.MeasVAW(1));
            dp.SwON(5);
            dp.SwOFF(1);
            supply.Received(":OUTP CH2,ON", ":OUTP CH3,ON", ":OUTP CH1,OFF");

            // Channels 4 and 0 give NaN, and MeasVAW(5) gives an empty string.
            Assert.True(float.IsNaN(dp.GetV(4)));
            Assert.True(float.IsNaN(dp.MeasV(0)));
            Assert.Equal("", dp.MeasVAW(5));
        }

        [Fact]
        public void RigolDL3000_MeasuresSetsAndChecksListBounds()
        {
            string address = StandIn.NewAddress();
            using StandIn load = StandIn.Start("Instruments", "rigoldl3000", address,
                "MEASure:VOLTage?=12.5", "MEASure:CURRent:MAX?=3.25", "MEASure:RESistance?=4.5", "MEASure:POWEr?=40.5",
                "MEASure:WATThours?=1.75", "MEASure:WAVedata?=1.5,2.5,x", "STATus:QUEStionable?=4");
            using RigolDL3000 dl = new RigolDL3000(address);

            Assert.Equal(12.5f, dl.MeasV());
            UnderCommaCulture(() => Assert.Equal(12.5f, dl.MeasV()));
            Assert.Equal(3.25f, dl.MeasA(RigolDL3000.MeasType.MAX));
            Assert.Equal(4.5f, dl.MeasR());
            Assert.Equal(40.5f, dl.MeasW());
            Assert.Equal(1.75f, dl.MeasWh());
            Assert.Equal(0f, dl.MeasTime());
            // The unparsable "x" becomes NaN without failing the rest of the list.
            Assert.Equal(new[] { 1.5f, 2.5f, float.NaN }, dl.MeasWAV());
            Assert.True(dl.CheckBit(RigolDL3000.StatusBit.RS));

            dl.SelectFunction(RigolDL3000.Function.CC);
            dl.SelectMode(RigolDL3000.Mode.LIST);
            dl.SetA(2.5f);
            dl.CCSetVoltageLimit(3);
            dl.SetListCount(10);
            dl.SetNumOfStepExec(2);
            dl.SetListStepValue(1, 0.5f);
            dl.SwON();
            dl.Trigger();
            load.Received(":SOUR:FUNC CURR", ":SOUR:FUNC:MODE LIST", "SOUR:CURR:LEV:IMM 2.5", ":SOUR:CURR:VLIM 3",
                ":SOUR:LIST:COUN 10", ":SOUR:LIST:STEP 2", ":SOUR:LIST:LEV 1,0.5", ":SOUR:INP:STAT 1", ":TRIGger");

            // The driver throws on these values; 2 steps was accepted above, 1 and 513 are not.
            Assert.Throws<Exception>(() => dl.SetListCount(100000));
            Assert.Throws<Exception>(() => dl.SetNumOfStepExec(1));
            Assert.Throws<Exception>(() => dl.SetNumOfStepExec(513));
        }

        [Fact]
        public void RigolDS4000_PhaseFromCounterAndDelay()
        {
            string address = StandIn.NewAddress();
            using StandIn scope = StandIn.Start("Instruments", "rigolds4000", address,
                ":MEASure:COUNter:VALue?=1.000000E+03", ":MEASure:RDELay:SAVerage? CHAN1,CHAN2=2.5E-04", ":MEASure:RTIMe? CHAN3=1.5E-06");
            using RigolDS4000 ds = new RigolDS4000(address);

            // Worked numbers: a delay of 2.5E-04 s at 1000 Hz is 2.5E-04 × 1000 × 360 = 90
            // degrees, compared to three decimal places.
            Assert.Equal(90f, ds.GetPhase(1, 2), 3);
            scope.Received(":MEASure:COUNter:VALue?", ":MEASure:STATistic:RESet", ":MEASure:RDELay:SAVerage? CHAN1,CHAN2");
            Assert.Equal(1.5e-6f, ds.ReadRiseTime(3));
            UnderCommaCulture(() => Assert.Equal(1.5e-6f, ds.ReadRiseTime(3)));

            // Channel 0, channel 5 and a channel paired with itself each give NaN.
            Assert.True(float.IsNaN(ds.GetPhase(0, 2)));
            Assert.True(float.IsNaN(ds.GetPhase(1, 5)));
            Assert.True(float.IsNaN(ds.GetPhase(2, 2)));
            Assert.True(float.IsNaN(ds.ReadRiseTime(5)));
        }

        [Fact]
        public void SiglentSDG2000_ReadsBackTheAmplitudeItSet()
        {
            // The culture the program sets.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // Set on this thread only, and restored in finally like UnderCommaCulture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                string address = StandIn.NewAddress();
                using StandIn generator = StandIn.Start("Instruments", "siglentsdg2000", address);
                using SiglentSDG2000 sdg = new SiglentSDG2000(address);

                sdg.SetAmplitude(1, 11.31f);
                generator.Received("C1:BSWV AMP,11.31", "C1:BSWV?");
                Assert.Equal(11.31f, sdg.GetAmplitude(1));
                // SetFreq must query the basic wave before and after writing FRQ; with FRQ 1000
                // the reply carries PERI 0.001S, and the amplitude must still read 11.31.
                sdg.SetFreq(1, 1000);
                sdg.SetAMMod(2, 0.5f, 80);
                sdg.SwitchON(2);
                sdg.SwitchOFF(2);
                sdg.WaveCombineON(1);
                sdg.WaveCombineOFF(1);
                generator.Received("C1:BSWV?", "C1:BSWV FRQ,1000", "C1:BSWV?", "C2:MDWV AM,STATE,ON,SRC,INT,MDSP,SINE,FRQ,0.5,DEPTH,80",
                    "C2:OUTP ON", "C2:OUTP OFF", "C1:CMBN ON", "C1:CMBN OFF");
                Assert.Equal(11.31f, sdg.GetAmplitude(1));

                Assert.True(float.IsNaN(sdg.GetAmplitude(3)));
                sdg.SetAmplitude(0, 1);
                sdg.SwitchON(3);
                Assert.Null(generator.Next(l => l.StartsWith("> C0") || l.StartsWith("> C3"), 500));
            }
            finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void POT_SwitchesAndSetsUnitsByAddressBit()
        {
            string address = StandIn.NewAddress();
            using StandIn unit = StandIn.Start("Instruments", "pot", address, "4001");
            using POT pot = new POT(address, 4001);
            unit.Received("CH:2:OUT:?");

            pot.SwitchON(6);
            Assert.True(pot.GetSwitchState(4));
            pot.SwitchOFF(2);
            Assert.False(pot.GetSwitchState(2));
            pot.SetVoltage(4, 230);
            Assert.Equal(230u, pot.GetVoltage(4));
            pot.GetHistory(4);
            unit.Received("CH:6:OUT:1", "CH:4:OUT:?", "CH:2:OUT:0", "CH:2:OUT:?", "CH:4:VOLT:230", "CH:4:VOLT:?", "CH:4:HISTORY:?");
            // Unit 4 was sent OUT:1 through address 6 and VOLT:230 directly, so its history reply
            // is exactly that list.
            Assert.NotNull(unit.Next(l => l == "< OUT:1,VOLT:230"));
            // A history longer than one receive is read whole, so the next query gets its own answer.
            for (uint v = 0; v < 150; v++) pot.SetVoltage(8, v);
            pot.GetHistory(8);
            // 149 is the last of the 150 voltages set.
            Assert.Equal(149u, pot.GetVoltage(8));

            // Address 6 names two units while a query asks one, so the driver throws.
            Assert.Throws<Exception>(() => pot.GetSwitchState(6));
            Assert.Throws<Exception>(() => pot.GetVoltage(0));
            Assert.Throws<Exception>(() => pot.SetVoltage(1, 511));
            // The refused SetVoltage sends nothing: no CH:1:VOLT line may appear within 500 ms.
            Assert.Null(unit.Next(l => l.StartsWith("> CH:1:VOLT"), 500));
        }

        [Fact]
        public void SCPIcmd_WritesAndPrintsRepliesInItsForms()
        {
            string address = StandIn.NewAddress();
            using StandIn supply = StandIn.Start("Instruments", "rigoldp800", address);
            using ResourceManager rm = new ResourceManager();
            using MessageBasedSession session = rm.Open("TCPIP0::" + address + "::INSTR");

            Common.SCPIcmd(session, Common.ECmdType.Write, "SOUR1:VOLT 3.5");
            Common.SCPIcmd(session, Common.ECmdType.WriteRead, 100, "SOUR1:VOLT?");
            Common.SCPIcmd(session, "*IDN?");
            supply.Received("SOUR1:VOLT 3.5", "SOUR1:VOLT?", "*IDN?");
            // Each reply was read by the call that asked for it, so none is left over.
            Assert.Throws<Ivi.Visa.IOTimeoutException>(() => session.RawIO.ReadString());
        }
    }
}
