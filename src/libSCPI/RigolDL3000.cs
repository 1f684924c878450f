using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Visa;
using Ivi.Visa;

namespace libSCPI
{
    /// <summary>
    /// Wraps one VISA message-based session to an electronic load over TCP/IP. Every method writes
    /// a SCPI string and, for queries, reads the reply on the same session. So calls must not
    /// overlap from several threads, or replies could be paired with the wrong query.
    /// </summary>
    class RigolDL3000 : IDisposable
    {
        /// <summary>
        /// Owned by this instance and disposed in Dispose after the session it opened.
        /// </summary>
        ResourceManager rs;
        MessageBasedSession mbSession;
        /// <summary>
        /// Vytvoření session a Otevření interface
        /// </summary>
        /// <param name="ip">IP adresa</param>
        public RigolDL3000(string ip)
        {
            rs = new ResourceManager();
            // The resource string is built as TCPIP0::<ip>::INSTR. A host name or IP that the VISA
            // layer cannot resolve makes Open throw here, before any field beyond rs is set.
            mbSession = (MessageBasedSession)rs.Open("TCPIP0::" + ip + "::INSTR");
            IMessageBasedRawIO raw = mbSession.RawIO;

            // The *IDN? exchange checks at construction that the instrument answers. A missing
            // reply surfaces as an exception from the constructor rather than on a later call.
            raw.Write("*IDN?");
            string r = raw.ReadString();
            Console.WriteLine(r);
        }

        /// <summary>
        /// Zavření session a uzavření interface (probíhá zde zároveň i uvolnění z paměti)
        /// </summary>
        public void Dispose()
        {
            mbSession.Dispose();
            rs.Dispose();
        }

        /// <summary>
        /// Zjištění stavu bitu Reliability Summary v bitovém shluku QUEStionable Event Register
        /// </summary>
        /// <param name="sb">Bit Reliability Summary</param>
        /// <returns>true - Bit je v log. 1, false - Bit je v log. 0</returns>
        public bool CheckBit(StatusBit sb)
        {
            // The query is written outside the try block, so only a timeout on the read is caught.
            // A failing write still throws to the caller.
            IMessageBasedRawIO raw = mbSession.RawIO;

            // Zjištění stavu QUEStionable Event Registeru
            raw.Write(":STATus:QUEStionable?");
            string r = null;
            try
            {
                r = raw.ReadString();

                // Convert.ToUInt16 throws FormatException or OverflowException on a non-numeric
                // reply or one above 65535. Only IOTimeoutException is caught, so those propagate.
                ushort regcontent = Convert.ToUInt16(r);

                // The enum value is the bit position, not a mask. For RS = 2 the mask is 1 << 2 =
                // 4, so a register reading of 6 gives true and 3 gives false.
                bool b = (regcontent & (1 << (int)sb)) != 0;
                return b;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                // A timeout is reported as false, the same as a cleared bit. The caller cannot
                // tell "no reply" from "bit is 0".
                return false;
            }
        }

        #region Mereni
        /// <summary>
        /// Zjištění i aktuální napětí na výstupu
        /// </summary>
        /// <param name="mt">Typ měření DC, MIN, MAX</param>
        /// <returns>Změřené napětí - DC, FLOAT.NAN pokud chyba</returns>
        public float MeasV(MeasType mt = MeasType.DC)
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            // Only DC, MAX and MIN write a query. Any other value of mt sends nothing, and the
            // following read then waits for a reply that may never come and ends in the timeout
            // path.
            switch (mt)
            {
                case MeasType.DC:
                    raw.Write("MEASure:VOLTage?");
                    break;
                case MeasType.MAX:
                    raw.Write("MEASure:VOLTage:MAX?");
                    break;
                case MeasType.MIN:
                    raw.Write("MEASure:VOLTage:MIN?");
                    break;
                default:
                    break;
            }

            string r = null;
            try
            {
                r = raw.ReadString();

                // The reply is parsed with the invariant culture, so "1.5" reads the same on a
                // decimal-comma machine. An unparsable reply ends up as NaN.
                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                // NaN marks both an unparsable reply and a timeout. Callers must test with
                // float.IsNaN, since NaN never compares equal to itself.
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění i aktuální proud odebíraný na výstupu
        /// </summary>
        /// <param name="mt">Typ měření DC, MIN, MAX</param>
        /// <returns>Změřený proud - DC, FLOAT.NAN pokud chyba</returns>
        public float MeasA(MeasType mt = MeasType.DC)
        {
            IMessageBasedRawIO raw = mbSession.RawIO;
            // Same dispatch as MeasV. An unlisted MeasType sends no query, and the read that
            // follows ends in the timeout path.
            switch (mt)
            {
                case MeasType.DC:
                    raw.Write("MEASure:CURRent?");
                    break;
                case MeasType.MAX:
                    raw.Write("MEASure:CURRent:MAX?");
                    break;
                case MeasType.MIN:
                    raw.Write("MEASure:CURRent:MIN?");
                    break;
                default:
                    break;
            }

            string r = null;
            try
            {
                r = raw.ReadString();

                // Parsed with the invariant culture, as in MeasV.
                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění i aktuální odporu na výstupu
        /// </summary>
        /// <returns>Změřený odpor - FLOAT.NAN pokud chyba</returns>
        public float MeasR()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            // Unlike the other queries here, this one carries a leading colon. Both forms start at
            // the root of the SCPI tree.
            raw.Write(":MEASure:RESistance?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění výkonu na výstupu
        /// </summary>
        /// <returns>Výkon - FLOAT.NAN pokud chyba</returns>
        public float MeasW()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("MEASure:POWEr?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění přepočteného proudu na kapacitu (v Ah). Počítá, že proud je konstantní. Hodnota se resetuje na 0, pokud se změní ampérturn, wava, working mode, když je stisknuto tlačítko "Load On/Off", nebo pokud je měření RESET.
        /// </summary>
        /// <returns>Přepočtený proud - FLOAT.NAN pokud chyba</returns>
        public float MeasCAP()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("MEASure:CAPability?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění výkonu na výstupu (v Wh). Hodnota se resetuje na 0, když se změní ampérturn, když se stiskne tlačítko Load on/Off a když se změní működí mód.
        /// </summary>
        /// <returns>Výkon - FLOAT.NAN pokud chyba</returns>
        public float MeasWh()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("MEASure:WATThours?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění doby vybíjení (v hodinách).
        /// Hodnota se resetuje na 0, když se změní ampérturn, wava, když je stisknuto tlačítko Load On/Off, když se změní működú mód nebo když je při měření RESET.
        /// </summary>
        /// <returns>Doba vybíjení - FLOAT.NAN pokud chyba</returns>
        public float MeasDT()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("MEASure:DISChargingTime?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění doby zatížení (v sekundách)
        /// </summary>
        /// <returns>Doba zatížení - FLOAT.NAN pokud chyba</returns>
        public float MeasTime()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            raw.Write("MEASure:TIME?");

            string r = null;
            try
            {
                r = raw.ReadString();

                if (float.TryParse(r, NumberStyles.Float, CultureInfo.InvariantCulture, out float m))
                {
                    return m;
                }
                return float.NaN;
            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }

        /// <summary>
        /// Zjištění naměřených dat
        /// </summary>
        /// <returns>Data - NULL pokud chyba</returns>
        public float[] MeasWAV()
        {
            IMessageBasedRawIO raw = mbSession.RawIO;

            // The waveform reply can be long, so the read below passes 20000, a larger bound than
            // the plain ReadString calls.
            raw.Write("MEASure:WAVedata?");
            string r = null;
            float[] data;
            try
            {
                r = raw.ReadString(20000);
                // The reply is taken as one comma-separated list. Each field that fails to parse
                // becomes NaN in place, so the array length always equals the field count. An
                // empty reply yields a single NaN.
                string[] splited = r.Split(',');

                data = splited.Select(a => float.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out float m) ? m : float.NaN).ToArray();

            }
            catch (IOTimeoutException)
            {
                Console.WriteLine("Pristroj neodpovedel!");
                data = null;
            }
            // null is returned only on a read timeout. Callers must check for null before
            // indexing.
            return data;
        }
        #endregion

        #region Obecne
        /// <summary>
        /// Okamžitý trigger
        /// </summary>
        public void Trigger()
        {
            // All setters go through Common.SCPIcmd with ECmdType.Write and read no reply. An
            // instrument that rejects a value gives no sign of it here.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":TRIGger");
        }

        /// <summary>
        /// Typ triggeru
        /// </summary>
        public enum TrigSrc
        {
            BUS,
            EXTernal,
            MANUal,
        }

        /// <summary>
        /// Výběr typu (zdroje) triggeru
        /// </summary>
        /// <param name="t">Zdroj triggeru</param>
        public void SelectTrigSrc(TrigSrc t)
        {
            // An enum value outside the listed cases sends nothing and returns silently. The same
            // holds for every switch-based setter below.
            switch (t)
            {
                case TrigSrc.BUS:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":TRIG:SOUR BUS");
                    break;
                case TrigSrc.EXTernal:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":TRIG:SOUR EXT");
                    break;
                case TrigSrc.MANUal:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":TRIG:SOUR MANU");
                    break;
            }
        }

        /// <summary>
        /// Zapnutí výstupu zátěže
        /// </summary>
        public void SwON()
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:INP:STAT 1");
        }

        /// <summary>
        /// Vypnutí výstupu zátěže
        /// </summary>
        public void SwOFF()
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:INP:STAT 0");
        }

        /// <summary>
        /// Enum s module funkcemi
        /// </summary>
        public enum Function
        {
            CC,
            CR,
            CV,
            CP,
        }
        /// <summary>
        /// Výběr typu funkce
        /// </summary>
        /// <param name="f">Funkce (Constant current, constant resistance, constant voltage, constant power)</param>
        public void SelectFunction(Function f)
        {
            switch (f)
            {
                case Function.CC:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC CURR");
                    break;
                case Function.CR:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC RES");
                    break;
                case Function.CV:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC VOLT");
                    break;
                case Function.CP:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC POW");
                    break;
            }
        }

        public enum Mode
        {
            FIXed,
            LIST,
            WAVe,
            BATTery,
        }

        /// <summary>
        /// Výběr typu módu fixed, list, wave, battery
        /// </summary>
        /// <param name="m">Mody</param>
        public void SelectMode(Mode m)
        {
            switch (m)
            {
                case Mode.FIXed:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC:MODE FIX");
                    break;
                case Mode.LIST:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC:MODE LIST");
                    break;
                case Mode.WAVe:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC:MODE WAV");
                    break;
                case Mode.BATTery:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:FUNC:MODE BATT");
                    break;
            }
        }

        /// <summary>
        /// Start transientního módu
        /// </summary>
        public void TransientStart()
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:TRAN:STAT 1");
        }

        /// <summary>
        /// Stop transientního módu
        /// </summary>
        public void TransientStop()
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:TRAN:STAT 0");
        }
        #endregion

        #region Specificke

        #region Proud
        /// <summary>
        /// Nastavení proudu (Ampéry)
        /// </summary>
        /// <param name="value">Požadovaný proud</param>
        public void SetA(float value)
        {
            // ToString uses the current culture, so a decimal comma is turned into the point that
            // SCPI expects. For example, 1,5 becomes "1.5". No range check is made; out-of-range
            // values go to the instrument as they are. The same conversion is used by every
            // numeric setter below.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, "SOUR:CURR:LEV:IMM " + value.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Výběr rozsahu proudu minimální nebo maximální.
        /// </summary>
        /// <param name="r">Rozsah</param>
        public void SelectRangeA(Range r)
        {
            switch (r)
            {
                case Range.Min:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:RANG MIN");
                    break;
                case Range.Max:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:RANG MAX");
                    break;
            }
        }

        /// <summary>
        /// Nastavení proudového slew rate (Slope) (A/us)
        /// </summary>
        /// <param name="rise">Náběh</param>
        /// <param name="fall">Pád</param>
        public void SetCurrSlew(float rise, float fall)
        {
            // Rise and fall are sent as two separate commands, POS first and then NEG. If the
            // second write fails, only the rise slope has changed.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:SLEW:POS " + rise.ToString().Replace(',', '.'));
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:SLEW:NEG " + fall.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení proudového slew rate (Slope) (A/us)
        /// </summary>
        /// <param name="both">Náběh a pád</param>
        public void SetCurrSlew(float both)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:SLEW:BOTH " + both.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení napětí, kterým modul začne protékat proud
        /// </summary>
        /// <param name="von">Napětí</param>
        public void SetStartingVoltage(float von)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:VON " + von.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení napětí na výstupu zátěže v Constant current mode
        /// </summary>
        public void CCSetVoltageLimit(float vlim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:VLIM " + vlim.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení proudového limitu v Constant current mode
        /// </summary>
        /// <param name="ilim">Proud do kterého se zátěž nemůže dostat</param>
        public void CCSetCurrentLimit(float ilim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:ILIM " + ilim.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Enum s typy transientních módu
        /// </summary>
        public enum TransMode
        {
            CONTinuous,
            PULSe,
            TOGGle,
        }
        /// <summary>
        /// Nastavení typu transientního módu v Constant current mode
        /// </summary>
        /// <param name="tm">Transientní mód</param>
        public void SetTransientMode(TransMode tm)
        {
            switch (tm)
            {
                case TransMode.CONTinuous:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:MODE CONT");
                    break;
                case TransMode.PULSe:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:MODE PULS");
                    break;
                case TransMode.TOGGle:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:MODE TOGG");
                    break;
            }
        }

        /// <summary>
        /// Nastavení úrovně proudu transientního módu v Constant current mode
        /// </summary>
        /// <param name="a">A úroveň proudu Constantniho proudu</param>
        /// <param name="b">B úroveň proudu Constantniho proudu</param>
        public void SetTransientLevels(float a, float b)
        {
            // A and B levels are sent one after another. A failure between the two leaves the
            // levels mismatched.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:ALEV " + a.ToString().Replace(',', '.'));
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:BLEV " + b.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastaví trvání proudu na A a B (TWd je používáno jen v Transientním módu pro Pulse a Toggle)
        /// </summary>
        /// <param name="a">A úroveň trvání proudu Constantniho proudu</param>
        /// <param name="b">B úroveň trvání proudu Constantniho proudu</param>
        public void SetTransientWidths(float a, float b)
        {
            // Widths are written in the same A-then-B order as the levels, with the same
            // partial-update risk.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:AWID " + a.ToString().Replace(',', '.'));
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:BWID " + b.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení frekvence pro Constant current pro Pulse nebo Toggle Transient mód v Hz (Setting value = 1 / pulse width)
        /// </summary>
        /// <param name="freq">Frekvence Hz</param>
        public void SetTransientFrequency(float freq)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:FREQ " + freq.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení cyklu v (s) pro Constant current pro Pulse nebo Toggle Transient mód
        /// </summary>
        /// <param name="per">Perioda v sekundách</param>
        public void SetTransientPeriod(float per)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:PER " + per.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení cyklu v (%) pro Constant current pro A Pulse nebo Toggle Transient mód
        /// </summary>
        /// <param name="dut">Střída v procentech</param>
        public void SetTransientDuty(float dut)
        {
            // Only the A duty (ADUT) is set. B is left to whatever the instrument derives.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:CURR:TRAN:ADUT " + dut.ToString().Replace(',', '.'));
        }
        #endregion

        #region Napeti

        /// <summary>
        /// Nastavení napětí v Constant voltage režimu
        /// </summary>
        /// <param name="value">Nižádané napětí (V)</param>
        public void SetV(float value)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:VOLT:LEV:IMM " + value.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Výběr rozsahu napětí minimální nebo maximální.
        /// </summary>
        /// <param name="r">Rozsah</param>
        public void SelectRangeV(Range r)
        {
            switch (r)
            {
                case Range.Min:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:VOLT:RANG MIN");
                    break;
                case Range.Max:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:VOLT:RANG MAX");
                    break;
            }
        }

        /// <summary>
        /// Nastavení napětí limitu, pokud je výstup v režimu Constant voltage
        /// </summary>
        /// <param name="vlim">Napětí, do kterého se může dostat</param>
        public void CVSetVoltageLimit(float vlim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:VOLT:VLIM " + vlim.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení proudu limitu, pokud je výstup v režimu Constant voltage
        /// </summary>
        /// <param name="ilim">Limitní proud (v Constant voltage režimu vždy na modulu protéká dostatečný proud na to, aby tam bylo nastavené napětí)</param>
        public void CVSetCurrentLimit(float ilim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:VOLT:ILIM " + ilim.ToString().Replace(',', '.'));
        }
        #endregion

        #region Odpor
        /// <summary>
        /// nastavení odporu v Constant resistance režimu
        /// </summary>
        /// <param name="value">Nižádaný odpor (Ohm)</param>
        public void SetR(float value)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:RES:LEV:IMM " + value.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Výběr rozsahu odporu minimální nebo maximální.
        /// </summary>
        /// <param name="r">Rozsah</param>
        public void SelectRangeR(Range r)
        {
            switch (r)
            {
                case Range.Min:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:RES:RANG MIN");
                    break;
                case Range.Max:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:RES:RANG MAX");
                    break;
            }
        }

        /// <summary>
        /// Nastavení napěťového limitu, do jakého může výstup modulu jet
        /// </summary>
        /// <param name="vlim">Napětí (V)</param>
        public void CRSetVoltageLimit(float vlim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:RES:VLIM " + vlim.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení proudového limitu, do jakého může výstup modulu jet (Ampéry)
        /// </summary>
        /// <param name="ilim">Proudový limit</param>
        public void CRSetCurrentLimit(float ilim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:RES:ILIM " + ilim.ToString().Replace(',', '.'));
        }
        #endregion

        #region Vykony
        /// <summary>
        /// Nastavení výkonu v Constant power režimu
        /// </summary>
        /// <param name="value">Nižádaný výkon (W)</param>
        public void SetP(float value)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:POW:LEV:IMM " + value.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení napěťového limitu, do jakého může výstup modulu jet (Volty)
        /// </summary>
        /// <param name="vlim">Napěťový limit</param>
        public void CPSetVoltageLimit(float vlim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:POW:VLIM " + vlim.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení proudového limitu, do jakého může výstup modulu jet (Ampéry)
        /// </summary>
        /// <param name="ilim">Proudový limit</param>
        public void CPSetCurrentLimit(float ilim)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:POW:ILIM " + ilim.ToString().Replace(',', '.'));
        }
        #endregion

        /// <summary>
        /// Výběr typu typu funkce pro List mód
        /// </summary>
        /// <param name="f">Typ funkce</param>
        public void SetListMode(Function f)
        {
            switch (f)
            {
                case Function.CC:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:MODE CC");
                    break;
                case Function.CR:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:MODE CR");
                    break;
                case Function.CV:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:MODE CV");
                    break;
                case Function.CP:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:MODE CP");
                    break;
            }
        }

        /// <summary>
        /// Vybrání rozsahu pro List konfigurování. Toto nastavení je používáno jen pokud bylo nastaveno CC nebo CC Low mode v List mode.
        /// </summary>
        /// <param name="val">Hodnota proudu</param>
        public void SelectListRange(float val)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:RANG " + val.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení počtu opakování (0 - NEKONEČNO)
        /// </summary>
        /// <param name="cnt">Počet opakování</param>
        public void SetListCount(int cnt)
        {
            // The bounds 0 and 99999 are both allowed, and 0 is documented above as repeat
            // forever. Values outside that range throw before anything is sent.
            if (cnt < 0 || cnt > 99999)
                throw (new Exception("cnt musí být v rozsahu 0 až 99999!"));
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:COUN " + cnt.ToString());
        }

        /// <summary>
        /// Nastavení počtu kroků (2-512)
        /// </summary>
        /// <param name="cnt">Počet kroků</param>
        public void SetNumOfStepExec(int cnt)
        {
            // Checked before sending: fewer than 2 or more than 512 steps throws, and the
            // instrument is left unchanged.
            if (cnt < 2 || cnt > 512)
                throw (new Exception("cnt musí být v rozsahu 2 až 512!"));
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:STEP " + cnt.ToString());
        }

        /// <summary>
        /// Nastavení výstupní hodnota v kroku (A/W)
        /// </summary>
        /// <param name="step">Krok (1-512)</param>
        /// <param name="val">Výstupní hodnota</param>
        public void SetListStepValue(int step, float val)
        {
            // The step index is formatted without a range check. Unlike SetNumOfStepExec, an index
            // outside 1-512 is passed straight to the instrument.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, string.Format(":SOUR:LIST:LEV {0},",step) + val.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení trvání v kroku (s)
        /// </summary>
        /// <param name="step">Krok (1-512)</param>
        /// <param name="width">Trvání (s)</param>
        public void SetListStepWidth(int step, float width)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, string.Format(":SOUR:LIST:WID {0},", step) + width.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Nastavení vzestupu a sestupu (A/uS)
        /// </summary>
        /// <param name="step">Krok (1-512)</param>
        /// <param name="slew">Vzestup a sestup</param>
        public void SetListStepSlew(int step, float slew)
        {
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, string.Format(":SOUR:LIST:SLEW {0},", step) + slew.ToString().Replace(',', '.'));
        }

        /// <summary>
        /// Výběr koncového chování
        /// </summary>
        public enum EndState
        {
            LAST,
            OFF,
        }
        /// <summary>
        /// Nastaví chování po dokončení seznamu
        /// </summary>
        /// <param name="st">OFF/LAST</param>
        public void SetListEndState(EndState st)
        {
            switch (st)
            {
                case EndState.LAST:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:END LAST");
                    break;
                case EndState.OFF:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:LIST:END OFF");
                    break;
            }
        }

        /// <summary>
        /// The values map to the ADD and SUB arguments of :SOUR:WAV:TIM.
        /// </summary>
        public enum TimeChange
        {
            ADD,
            SUB,
        }
        /// <summary>
        /// Mód nastavení času
        /// </summary>
        /// <param name="tch">ADD/SUB</param>
        public void SetListEndState(TimeChange tch)
        {
            // This overload writes the :SOUR:WAV:TIM command, not a list end state. Overload
            // resolution picks it by the TimeChange argument type.
            switch (tch)
            {
                case TimeChange.ADD:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:WAV:TIM ADD");
                    break;
                case TimeChange.SUB:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:WAV:TIM SUB");
                    break;
            }
        }

        /// <summary>
        /// The members stand for the arguments 1 and 10 of :SOUR:WAV:TST.
        /// </summary>
        public enum TimeStep
        {
            x1,
            x10,
        }
        /// <summary>
        /// Výběr kroku (1x, 10x)
        /// </summary>
        /// <param name="ts">1x/10x</param>
        public void SetListEndState(TimeStep ts)
        {
            // Selected by the TimeStep argument type, this overload writes :SOUR:WAV:TST.
            switch (ts)
            {
                case TimeStep.x1:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:WAV:TST 1");
                    break;
                case TimeStep.x10:
                    Common.SCPIcmd(mbSession, Common.ECmdType.Write, ":SOUR:WAV:TST 10");
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Rozsahy ("min" a "max")
        /// </summary>
        public enum Range
        {
            Min,
            Max,
        }

        /// <summary>
        /// Typ měření + MAX a MIN
        /// </summary>
        public enum MeasType
        {
            DC,
            MAX,
            MIN,
        }

        /// <summary>
        /// Bity Questionable Event Register
        /// </summary>
        public enum StatusBit
        {
            /// <summary>
            /// The value is a bit position within the Questionable register, used by CheckBit as 1
            /// &lt;&lt; value.
            /// </summary>
            RS = 2,
        }
    }
}
