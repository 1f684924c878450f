/*
 * Talks to a metering device over Modbus, either TCP through a socket or RTU through a serial
 * port, depending on which constructor built the instance. Static ModRegistr entries map named
 * quantities to a data type, a unit and a start register. ReadModbusAndFormat reads one entry with
 * the matching typed read and turns it into text. Every read and write builds a request frame,
 * sends it with SendCmd and collects the reply with GetData. It then checks the reply length, and
 * on RTU the CRC, before the get* helpers decode the big-endian bytes. Most failures come back as
 * NaN, all-ones values or -1 instead of exceptions, and all calls share one socket or port with no
 * locking, so each request must finish before the next one starts.
 */
using System;
using System.Text;

namespace libModbus
{
    /// <summary>
    /// Each instance owns one link. The TCP constructor sets ETH and leaves UART null, and the
    /// serial constructor does the reverse. Every I/O method tests ETH first, then UART, and throws
    /// "No connection available!" when neither is set.
    /// </summary>
    public class Modbus : IDisposable
    {
        /// <summary>
        /// Socket for Modbus TCP. It is null on serial instances, and that null is how methods
        /// choose the RTU path.
        /// </summary>
        System.Net.Sockets.Socket ETH;
        /// <summary>
        /// The host and port are kept so that Reconnect and QUADETORLongResetDevice can open new
        /// sockets to the same device.
        /// </summary>
        public string mbIP;
        public int mbPort;
        /// <summary>
        /// Serial port for Modbus RTU, opened in the serial constructor and null on TCP instances.
        /// </summary>
        System.IO.Ports.SerialPort UART;
        /// <summary>
        /// Set only by the serial constructor and used by GetData to size the pause that ends a
        /// frame. It stays 0 on TCP instances, which never reach that code.
        /// </summary>
        int baudrate;


        /// <summary>
        /// Unit or slave address, placed in byte 6 of every TCP request and byte 0 of every RTU
        /// request.
        /// </summary>
        public byte adresa;

        /// <summary>
        /// Resolves ip through DNS, takes only the first address returned and connects at once, so
        /// an unreachable host throws here and not on the first read. The 1000 ms receive timeout
        /// limits how long GetData waits for a reply. format becomes StringFormat, which
        /// ReadModbusAndFormat uses for Dbl and Flt values.
        /// </summary>
        public Modbus(byte addr,string ip, int port, string format = "0.000")
        {
            adresa = addr;
            mbIP = ip;  
            mbPort = port;
            System.Net.IPEndPoint ipEndPoint = new System.Net.IPEndPoint(System.Net.Dns.GetHostAddresses(ip)[0], port);
            ETH = new System.Net.Sockets.Socket(ipEndPoint.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            ETH.ReceiveTimeout = 1000;
            ETH.Connect(ipEndPoint);
            StringFormat = format;
        }

        /// <summary>
        /// Does nothing on a serial instance. Otherwise it closes the old socket and builds a new
        /// one the same way as the TCP constructor, resolving mbIP again, and Connect throws if the
        /// device still cannot be reached.
        /// </summary>
        public void Reconnect()
        {
            if (ETH == null)
                return;
            ETH.Close();
            System.Net.IPEndPoint ipEndPoint = new System.Net.IPEndPoint(System.Net.Dns.GetHostAddresses(mbIP)[0], mbPort);
            ETH = new System.Net.Sockets.Socket(ipEndPoint.AddressFamily, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            ETH.ReceiveTimeout = 1000;
            ETH.Connect(ipEndPoint);
        }

        /// <summary>
        /// Opens the port immediately and throws if it cannot. Both buffers are emptied so that
        /// stale bytes from earlier traffic are not read as the first reply. speed is also kept in
        /// baudrate for GetData timing.
        /// </summary>
        public Modbus(byte addr, string com, int speed, System.IO.Ports.Parity parity, byte dataBits, System.IO.Ports.StopBits stopBits, string format = "0.000")
        {
            baudrate = speed;
            adresa = addr;
            UART = new System.IO.Ports.SerialPort(com, speed, parity, dataBits, stopBits);
            UART.Open();
            UART.DiscardInBuffer();
            UART.DiscardOutBuffer();
            StringFormat = format;
        }

        /// <summary>
        /// Closes whichever link exists. The fields are not set back to null, so later calls still
        /// take the closed link's path.
        /// </summary>
        public void Dispose()
        {
            if (ETH != null)
                ETH.Close();

            if (UART != null)
                UART.Close();
        }

        /// <summary>
        /// Register widths: Dbl and U64 take four registers, Flt and U32 take two, and U16 takes
        /// one. KT32 is read as U32 and shown as seconds after 2000-01-01, and KT64 is read as U64
        /// and shown as milliseconds after that date, unless the entry has its own formatter.
        /// </summary>
        public enum ETyp : byte
        {
            Dbl,
            Flt,
            U16,
            U32,
            U64,
            KT32,
            KT64,
        };

        /// <summary>
        /// Builds 50 entries from one template, each two registers after the previous one. For
        /// example, a base of 0x1400 gives 0x1400, 0x1402 and so on up to 0x1462 at index 49. Only
        /// the type, unit and register are copied; the template's formatter is not.
        /// </summary>
        public static ModRegistr[] InitHarmArray(ModRegistr mr)
        {
            ModRegistr[] arr = new ModRegistr[50];
            for (int i = 0; i < 50; i++)
            {
                arr[i] = new ModRegistr(mr.Typ, mr.Unit, (ushort)(mr.Reg + 2 * i));
            }

            return arr;
        }

        /// <summary>
        /// Describes one device quantity: how to decode it (Typ), the unit text appended after the
        /// number, and its first register. When del is set, it replaces the default text that
        /// ReadModbusAndFormat would build.
        /// </summary>
        public class ModRegistr
        {
            public ETyp Typ;
            public string Unit;
            public UInt16 Reg;
            /// <summary>
            /// The formatter receives the decoded value boxed as the exact type that was read:
            /// double, float, UInt16, UInt32 or UInt64, with KT32 and KT64 arriving as UInt32 and
            /// UInt64. It also receives the entry itself, so it can use Unit.
            /// </summary>
            public delegate string DelegateToString(object o, ModRegistr mr);
            public DelegateToString del = null;
            public ModRegistr(ETyp typ, string unit, ushort reg, DelegateToString del = null)
            {
                Typ = typ;
                Unit = unit;
                Reg = reg;
                this.del = del;
            }
        };

        //настройки конфигурации

        public static ModRegistr Config_ConType = new ModRegistr(ETyp.U16, "", 0x700);
        /// <summary>
        /// Addresses in each table advance by the width of the previous entry. The U16 at 0x700
        /// takes one register and this U32 takes 0x701 and 0x702, so the Flt after it starts at
        /// 0x703. Keep that spacing when adding entries.
        /// </summary>
        public static ModRegistr Config_ConMode = new ModRegistr(ETyp.U32, "", 0x701);
        public static ModRegistr Config_Fnom = new ModRegistr(ETyp.Flt, "", 0x703);
        public static ModRegistr Config_Unom = new ModRegistr(ETyp.Flt, "", 0x705);
        public static ModRegistr Config_Pnom = new ModRegistr(ETyp.Flt, "", 0x707);
        public static ModRegistr Config_VTpri = new ModRegistr(ETyp.U16, "", 0x709);
        public static ModRegistr Config_VTsec = new ModRegistr(ETyp.U16, "", 0x70a);
        public static ModRegistr Config_VTmul = new ModRegistr(ETyp.Flt, "", 0x70b);
        public static ModRegistr Config_VTNpri = new ModRegistr(ETyp.U16, "", 0x70d);
        public static ModRegistr Config_VTNsec = new ModRegistr(ETyp.U16, "", 0x70e);
        public static ModRegistr Config_VTNmul = new ModRegistr(ETyp.Flt, "", 0x70f);
        public static ModRegistr Config_CTpri = new ModRegistr(ETyp.U16, "", 0x711);
        public static ModRegistr Config_CTsec = new ModRegistr(ETyp.U16, "", 0x712);
        public static ModRegistr Config_CTmul = new ModRegistr(ETyp.Flt, "", 0x713);
        public static ModRegistr Config_CTNpri = new ModRegistr(ETyp.U16, "", 0x715);
        public static ModRegistr Config_CTNsec = new ModRegistr(ETyp.U16, "", 0x716);
        public static ModRegistr Config_CTNmul = new ModRegistr(ETyp.Flt, "", 0x717);
        public static ModRegistr Config_Inom = new ModRegistr(ETyp.Flt, "", 0x719);


        //sériová komunikace
        public static ModRegistr COM_MM = new ModRegistr(ETyp.U16, "", 0x800);
        /// <summary>
        /// COM2 repeats the COM1 fields in the same order and widths, starting at 0x820.
        /// </summary>
        public static ModRegistr COM1_Address = new ModRegistr(ETyp.U16, "", 0x801);
        public static ModRegistr COM1_Baudrate = new ModRegistr(ETyp.U32, "", 0x802);
        public static ModRegistr COM1_Parity = new ModRegistr(ETyp.U16, "", 0x804);
        public static ModRegistr COM1_DataBits = new ModRegistr(ETyp.U16, "", 0x805);
        public static ModRegistr COM1_StopBits = new ModRegistr(ETyp.U16, "", 0x806);
        public static ModRegistr COM2_Address = new ModRegistr(ETyp.U16, "", 0x820);
        public static ModRegistr COM2_Baudrate = new ModRegistr(ETyp.U32, "", 0x821);
        public static ModRegistr COM2_Parity = new ModRegistr(ETyp.U16, "", 0x823);
        public static ModRegistr COM2_DataBits = new ModRegistr(ETyp.U16, "", 0x824);
        public static ModRegistr COM2_StopBits = new ModRegistr(ETyp.U16, "", 0x825);

        //Ethernet
        public static ModRegistr ETH_DHCP = new ModRegistr(ETyp.U16, "", 0x840);
        /// <summary>
        /// U32 fields are read with the first register as the high word. An address held in two
        /// registers therefore comes back as one number, which the default formatting prints in
        /// hex.
        /// </summary>
        public static ModRegistr ETH_IP = new ModRegistr(ETyp.U32, "", 0x841);
        public static ModRegistr ETH_Mask = new ModRegistr(ETyp.U32, "", 0x843);
        public static ModRegistr ETH_Gateway = new ModRegistr(ETyp.U32, "", 0x845);
        public static ModRegistr ETH_PortQUADETOR = new ModRegistr(ETyp.U16, "", 0x847);
        public static ModRegistr ETH_PortModbus = new ModRegistr(ETyp.U16, "", 0x848);
        public static ModRegistr ETH_PortWeb = new ModRegistr(ETyp.U16, "", 0x849);
        /// <summary>
        /// Four registers, read through ReadModbusU64 and printed as a single hex number when
        /// formatted.
        /// </summary>
        public static ModRegistr ETH_MAC = new ModRegistr(ETyp.U64, "", 0x84A);

        //identifikace
        public static ModRegistr Ident_RunTime = new ModRegistr(ETyp.KT64, "", 0x200);
        /// <summary>
        /// KT64 entries take four registers each, so the next one starts four registers later.
        /// Without a formatter they are shown as a date counted in milliseconds from 2000-01-01.
        /// </summary>
        public static ModRegistr Ident_GMTTime = new ModRegistr(ETyp.KT64, "", 0x204);
        public static ModRegistr Ident_PropsType = new ModRegistr(ETyp.U16, "", 0x208);
        public static ModRegistr Ident_DeviceType = new ModRegistr(ETyp.U16, "", 0x209);
        public static ModRegistr Ident_SubDevTyp1 = new ModRegistr(ETyp.U16, "", 0x20A);
        public static ModRegistr Ident_SubDevTyp2 = new ModRegistr(ETyp.U16, "", 0x20B);
        public static ModRegistr Ident_SubDevTyp3 = new ModRegistr(ETyp.U16, "", 0x20C);
        public static ModRegistr Ident_SubDevTyp4 = new ModRegistr(ETyp.U16, "", 0x20D);
        public static ModRegistr Ident_SubDevTyp5 = new ModRegistr(ETyp.U16, "", 0x20E);
        public static ModRegistr Ident_SubDevTyp6 = new ModRegistr(ETyp.U16, "", 0x20F);
        public static ModRegistr Ident_DeviceNumber = new ModRegistr(ETyp.U32, "", 0x210);
        /// <summary>
        /// Version fields are U64 and by default appear as one hex number; showing them as separate
        /// parts would need a del formatter.
        /// </summary>
        public static ModRegistr Ident_FirmVer = new ModRegistr(ETyp.U64, "", 0x212);
        public static ModRegistr Ident_HardVer = new ModRegistr(ETyp.U64, "", 0x216);
        public static ModRegistr Ident_BootVer = new ModRegistr(ETyp.U64, "", 0x21A);
        public static ModRegistr Ident_ActFwModules = new ModRegistr(ETyp.U32, "", 0x21E);

        //ostatní
        public static ModRegistr Misc_ConfChangeCtr = new ModRegistr(ETyp.U16, "", 0x1000);
        public static ModRegistr Misc_ErrCode = new ModRegistr(ETyp.U32, "", 0x1001);
        public static ModRegistr Misc_PhaseOrder = new ModRegistr(ETyp.U16, "", 0x1003);
        /// <summary>
        /// Flt entries take two registers, so float addresses step by 2 through this table and the
        /// measurement tables that follow.
        /// </summary>
        public static ModRegistr Misc_Freq = new ModRegistr(ETyp.Flt, "Hz", 0x1004);
        public static ModRegistr Misc_Freq10s = new ModRegistr(ETyp.Flt, "Hz", 0x1006);
        public static ModRegistr Misc_OverUnder = new ModRegistr(ETyp.U16, "", 0x1008);
        public static ModRegistr Misc_Flags = new ModRegistr(ETyp.U32, "", 0x1009);

        //napětí

        public static ModRegistr Volt_ULN1 = new ModRegistr(ETyp.Flt, "V", 0x1100);
        public static ModRegistr Volt_ULN2 = new ModRegistr(ETyp.Flt, "V", 0x1102);
        public static ModRegistr Volt_ULN3 = new ModRegistr(ETyp.Flt, "V", 0x1104);

        public static ModRegistr Volt_UN = new ModRegistr(ETyp.Flt, "V", 0x1106);

        public static ModRegistr Volt_ULL1 = new ModRegistr(ETyp.Flt, "V", 0x1108);
        public static ModRegistr Volt_ULL2 = new ModRegistr(ETyp.Flt, "V", 0x110A);
        public static ModRegistr Volt_ULL3 = new ModRegistr(ETyp.Flt, "V", 0x110C);

        public static ModRegistr Volt_THDU1 = new ModRegistr(ETyp.Flt, "%", 0x110E);
        public static ModRegistr Volt_THDU2 = new ModRegistr(ETyp.Flt, "%", 0x1110);
        public static ModRegistr Volt_THDU3 = new ModRegistr(ETyp.Flt, "%", 0x1112);
        public static ModRegistr Volt_THDUN = new ModRegistr(ETyp.Flt, "%", 0x1114);

        public static ModRegistr Volt_TIDU1 = new ModRegistr(ETyp.Flt, "%", 0x1116);
        public static ModRegistr Volt_TIDU2 = new ModRegistr(ETyp.Flt, "%", 0x1118);
        public static ModRegistr Volt_TIDU3 = new ModRegistr(ETyp.Flt, "%", 0x111A);
        public static ModRegistr Volt_TIDUN = new ModRegistr(ETyp.Flt, "%", 0x111C);

        public static ModRegistr Volt_CFU1 = new ModRegistr(ETyp.Flt, "", 0x111E);
        public static ModRegistr Volt_CFU2 = new ModRegistr(ETyp.Flt, "", 0x1120);
        public static ModRegistr Volt_CFU3 = new ModRegistr(ETyp.Flt, "", 0x1122);
        public static ModRegistr Volt_CFUN = new ModRegistr(ETyp.Flt, "", 0x1124);

        public static ModRegistr Volt_Ufh1 = new ModRegistr(ETyp.Flt, "V", 0x1126);
        public static ModRegistr Volt_Ufh2 = new ModRegistr(ETyp.Flt, "V", 0x1128);
        public static ModRegistr Volt_Ufh3 = new ModRegistr(ETyp.Flt, "V", 0x112A);
        public static ModRegistr Volt_UfhN = new ModRegistr(ETyp.Flt, "V", 0x112C);

        public static ModRegistr Volt_PHIU1 = new ModRegistr(ETyp.Flt, "rad", 0x112E);
        public static ModRegistr Volt_PHIU2 = new ModRegistr(ETyp.Flt, "rad", 0x1130);
        public static ModRegistr Volt_PHIU3 = new ModRegistr(ETyp.Flt, "rad", 0x1132);
        public static ModRegistr Volt_PHIUN = new ModRegistr(ETyp.Flt, "rad", 0x1134);

        public static ModRegistr Volt_Symu2 = new ModRegistr(ETyp.Flt, "%", 0x1136);
        /// <summary>
        /// Symu2 (percent) and SymU2 (volts) differ only in letter case and are separate fields at
        /// different registers.
        /// </summary>
        public static ModRegistr Volt_SymU1 = new ModRegistr(ETyp.Flt, "V", 0x1138);
        public static ModRegistr Volt_SymU2 = new ModRegistr(ETyp.Flt, "V", 0x113A);
        public static ModRegistr Volt_SymU0 = new ModRegistr(ETyp.Flt, "V", 0x113C);

        public static ModRegistr Volt_TDDU1 = new ModRegistr(ETyp.Flt, "%", 0x113E);
        public static ModRegistr Volt_TDDU2 = new ModRegistr(ETyp.Flt, "%", 0x1140);
        public static ModRegistr Volt_TDDU3 = new ModRegistr(ETyp.Flt, "%", 0x1142);
        public static ModRegistr Volt_TDDU4 = new ModRegistr(ETyp.Flt, "%", 0x1144);

        //proudy
        public static ModRegistr Curr_I1 = new ModRegistr(ETyp.Flt, "A", 0x1200);
        public static ModRegistr Curr_I2 = new ModRegistr(ETyp.Flt, "A", 0x1202);
        public static ModRegistr Curr_I3 = new ModRegistr(ETyp.Flt, "A", 0x1204);
        public static ModRegistr Curr_IN = new ModRegistr(ETyp.Flt, "A", 0x1206);
        public static ModRegistr Curr_INc = new ModRegistr(ETyp.Flt, "A", 0x1208);
        public static ModRegistr Curr_IPEc = new ModRegistr(ETyp.Flt, "A", 0x120A);

        public static ModRegistr Curr_THDI1 = new ModRegistr(ETyp.Flt, "%", 0x120C);
        public static ModRegistr Curr_THDI2 = new ModRegistr(ETyp.Flt, "%", 0x120E);
        public static ModRegistr Curr_THDI3 = new ModRegistr(ETyp.Flt, "%", 0x1210);
        public static ModRegistr Curr_THDIN = new ModRegistr(ETyp.Flt, "%", 0x1212);

        public static ModRegistr Curr_TIDI1 = new ModRegistr(ETyp.Flt, "%", 0x1214);
        public static ModRegistr Curr_TIDI2 = new ModRegistr(ETyp.Flt, "%", 0x1216);
        public static ModRegistr Curr_TIDI3 = new ModRegistr(ETyp.Flt, "%", 0x1218);
        public static ModRegistr Curr_TIDIN = new ModRegistr(ETyp.Flt, "%", 0x121A);

        public static ModRegistr Curr_CFI1 = new ModRegistr(ETyp.Flt, "", 0x121C);
        public static ModRegistr Curr_CFI2 = new ModRegistr(ETyp.Flt, "", 0x121E);
        public static ModRegistr Curr_CFI3 = new ModRegistr(ETyp.Flt, "", 0x1220);
        public static ModRegistr Curr_CFIN = new ModRegistr(ETyp.Flt, "", 0x1222);

        public static ModRegistr Curr_Ifh1 = new ModRegistr(ETyp.Flt, "A", 0x1224);
        public static ModRegistr Curr_Ifh2 = new ModRegistr(ETyp.Flt, "A", 0x1226);
        public static ModRegistr Curr_Ifh3 = new ModRegistr(ETyp.Flt, "A", 0x1228);
        public static ModRegistr Curr_IfhN = new ModRegistr(ETyp.Flt, "A", 0x122A);

        public static ModRegistr Curr_PhiI1 = new ModRegistr(ETyp.Flt, "rad", 0x122C);
        public static ModRegistr Curr_PhiI2 = new ModRegistr(ETyp.Flt, "rad", 0x122E);
        public static ModRegistr Curr_PhiI3 = new ModRegistr(ETyp.Flt, "rad", 0x1230);
        public static ModRegistr Curr_PhiIN = new ModRegistr(ETyp.Flt, "rad", 0x1232);

        public static ModRegistr Curr_Symi2 = new ModRegistr(ETyp.Flt, "%", 0x1234);
        public static ModRegistr Curr_SymI1 = new ModRegistr(ETyp.Flt, "A", 0x1236);
        public static ModRegistr Curr_SymI2 = new ModRegistr(ETyp.Flt, "A", 0x1238);
        public static ModRegistr Curr_SymI0 = new ModRegistr(ETyp.Flt, "A", 0x123A);
        public static ModRegistr Curr_3I = new ModRegistr(ETyp.Flt, "A", 0x123C);

        public static ModRegistr Curr_TDDI1 = new ModRegistr(ETyp.Flt, "%", 0x123E);
        public static ModRegistr Curr_TDDI2 = new ModRegistr(ETyp.Flt, "%", 0x1240);
        public static ModRegistr Curr_TDDI3 = new ModRegistr(ETyp.Flt, "%", 0x1242);
        public static ModRegistr Curr_TDDI4 = new ModRegistr(ETyp.Flt, "%", 0x1244);

        //výkony
        public static ModRegistr Power_3PF = new ModRegistr(ETyp.Flt, "", 0x1300);
        public static ModRegistr Power_3cosPhi = new ModRegistr(ETyp.Flt, "", 0x1302);

        public static ModRegistr Power_PF1 = new ModRegistr(ETyp.Flt, "", 0x1304);
        public static ModRegistr Power_PF2 = new ModRegistr(ETyp.Flt, "", 0x1306);
        public static ModRegistr Power_PF3 = new ModRegistr(ETyp.Flt, "", 0x1308);
        public static ModRegistr Power_PFN = new ModRegistr(ETyp.Flt, "", 0x130A);

        public static ModRegistr Power_cosPhi1 = new ModRegistr(ETyp.Flt, "", 0x130C);
        public static ModRegistr Power_cosPhi2 = new ModRegistr(ETyp.Flt, "", 0x130E);
        public static ModRegistr Power_cosPhi3 = new ModRegistr(ETyp.Flt, "", 0x1310);
        public static ModRegistr Power_cosPhiN = new ModRegistr(ETyp.Flt, "", 0x1312);

        public static ModRegistr Power_3P = new ModRegistr(ETyp.Flt, "W", 0x1314);
        public static ModRegistr Power_3Q = new ModRegistr(ETyp.Flt, "var", 0x1316);
        public static ModRegistr Power_3S = new ModRegistr(ETyp.Flt, "VA", 0x1318);
        public static ModRegistr Power_3Pfh = new ModRegistr(ETyp.Flt, "W", 0x131A);
        public static ModRegistr Power_3Qfh = new ModRegistr(ETyp.Flt, "var", 0x131C);
        public static ModRegistr Power_3D = new ModRegistr(ETyp.Flt, "var", 0x131E);

        public static ModRegistr Power_P1 = new ModRegistr(ETyp.Flt, "W", 0x1320);
        public static ModRegistr Power_P2 = new ModRegistr(ETyp.Flt, "W", 0x1322);
        public static ModRegistr Power_P3 = new ModRegistr(ETyp.Flt, "W", 0x1324);
        public static ModRegistr Power_PN = new ModRegistr(ETyp.Flt, "W", 0x1326);

        public static ModRegistr Power_Q1 = new ModRegistr(ETyp.Flt, "var", 0x1328);
        public static ModRegistr Power_Q2 = new ModRegistr(ETyp.Flt, "var", 0x132A);
        public static ModRegistr Power_Q3 = new ModRegistr(ETyp.Flt, "var", 0x132C);
        public static ModRegistr Power_QN = new ModRegistr(ETyp.Flt, "var", 0x132E);

        public static ModRegistr Power_S1 = new ModRegistr(ETyp.Flt, "VA", 0x1330);
        public static ModRegistr Power_S2 = new ModRegistr(ETyp.Flt, "VA", 0x1332);
        public static ModRegistr Power_S3 = new ModRegistr(ETyp.Flt, "VA", 0x1334);
        public static ModRegistr Power_SN = new ModRegistr(ETyp.Flt, "VA", 0x1336);

        public static ModRegistr Power_Pfh1 = new ModRegistr(ETyp.Flt, "W", 0x1338);
        public static ModRegistr Power_Pfh2 = new ModRegistr(ETyp.Flt, "W", 0x133A);
        public static ModRegistr Power_Pfh3 = new ModRegistr(ETyp.Flt, "W", 0x133C);
        public static ModRegistr Power_PfhN = new ModRegistr(ETyp.Flt, "W", 0x133E);

        public static ModRegistr Power_Qfh1 = new ModRegistr(ETyp.Flt, "var", 0x1340);
        public static ModRegistr Power_Qfh2 = new ModRegistr(ETyp.Flt, "var", 0x1342);
        public static ModRegistr Power_Qfh3 = new ModRegistr(ETyp.Flt, "var", 0x1344);
        public static ModRegistr Power_QfhN = new ModRegistr(ETyp.Flt, "var", 0x1346);

        public static ModRegistr Power_D1 = new ModRegistr(ETyp.Flt, "var", 0x1348);
        public static ModRegistr Power_D2 = new ModRegistr(ETyp.Flt, "var", 0x134A);
        public static ModRegistr Power_D3 = new ModRegistr(ETyp.Flt, "var", 0x134C);
        public static ModRegistr Power_DN = new ModRegistr(ETyp.Flt, "var", 0x134E);

        //spektra

        public static ModRegistr[] Harm_U1 = InitHarmArray(new ModRegistr(ETyp.Flt, "V", 0x1400));
        /// <summary>
        /// Each per-phase spectrum starts 0x64 = 100 registers after the previous one. That is
        /// exactly the span of the 50 two-register entries InitHarmArray creates, so the arrays
        /// neither overlap nor leave gaps.
        /// </summary>
        public static ModRegistr[] Harm_U2 = InitHarmArray(new ModRegistr(ETyp.Flt, "V", 0x1464));
        public static ModRegistr[] Harm_U3 = InitHarmArray(new ModRegistr(ETyp.Flt, "V", 0x14C8));
        public static ModRegistr[] Harm_UN = InitHarmArray(new ModRegistr(ETyp.Flt, "V", 0x152C));

        public static ModRegistr[] Harm_PhiU1 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x1590));
        public static ModRegistr[] Harm_PhiU2 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x15F4));
        public static ModRegistr[] Harm_PhiU3 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x1658));
        public static ModRegistr[] Harm_PhiUN = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x16BC));

        public static ModRegistr[] Harm_I1 = InitHarmArray(new ModRegistr(ETyp.Flt, "A", 0x1720));
        public static ModRegistr[] Harm_I2 = InitHarmArray(new ModRegistr(ETyp.Flt, "A", 0x1784));
        public static ModRegistr[] Harm_I3 = InitHarmArray(new ModRegistr(ETyp.Flt, "A", 0x17E8));
        public static ModRegistr[] Harm_IN = InitHarmArray(new ModRegistr(ETyp.Flt, "A", 0x184C));

        public static ModRegistr[] Harm_PhiI1 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x18B0));
        public static ModRegistr[] Harm_PhiI2 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x1914));
        public static ModRegistr[] Harm_PhiI3 = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x1978));
        public static ModRegistr[] Harm_PhiIN = InitHarmArray(new ModRegistr(ETyp.Flt, "rad", 0x19DC));


        //сумарная энергия
        public static ModRegistr Energy_3EPplus = new ModRegistr(ETyp.Dbl, "Wh", 0x2000);
        /// <summary>
        /// Dbl entries take four registers, so energy addresses step by 4.
        /// </summary>
        public static ModRegistr Energy_3EPminus = new ModRegistr(ETyp.Dbl, "Wh", 0x2004);

        public static ModRegistr Energy_3EQL = new ModRegistr(ETyp.Dbl, "varh", 0x2008);
        public static ModRegistr Energy_3EQC = new ModRegistr(ETyp.Dbl, "varh", 0x200C);

        //sumcna energie tarify

        public static ModRegistr Energy_3EP1plus = new ModRegistr(ETyp.Dbl, "Wh", 0x2010);
        public static ModRegistr Energy_3EP2plus = new ModRegistr(ETyp.Dbl, "Wh", 0x2014);
        public static ModRegistr Energy_3EP3plus = new ModRegistr(ETyp.Dbl, "Wh", 0x2018);
        public static ModRegistr Energy_3EP4plus = new ModRegistr(ETyp.Dbl, "Wh", 0x201C);

        public static ModRegistr Energy_3EP1minus = new ModRegistr(ETyp.Dbl, "Wh", 0x2020);
        public static ModRegistr Energy_3EP2minus = new ModRegistr(ETyp.Dbl, "Wh", 0x2024);
        public static ModRegistr Energy_3EP3minus = new ModRegistr(ETyp.Dbl, "Wh", 0x2028);
        public static ModRegistr Energy_3EP4minus = new ModRegistr(ETyp.Dbl, "Wh", 0x202C);

        public static ModRegistr Energy_EQL1 = new ModRegistr(ETyp.Dbl, "varh", 0x2030);
        public static ModRegistr Energy_EQL2 = new ModRegistr(ETyp.Dbl, "varh", 0x2034);
        public static ModRegistr Energy_EQL3 = new ModRegistr(ETyp.Dbl, "varh", 0x2038);
        public static ModRegistr Energy_EQL4 = new ModRegistr(ETyp.Dbl, "varh", 0x203C);

        public static ModRegistr Energy_EQC1 = new ModRegistr(ETyp.Dbl, "varh", 0x2040);
        public static ModRegistr Energy_EQC2 = new ModRegistr(ETyp.Dbl, "varh", 0x2044);
        public static ModRegistr Energy_EQC3 = new ModRegistr(ETyp.Dbl, "varh", 0x2048);
        public static ModRegistr Energy_EQC4 = new ModRegistr(ETyp.Dbl, "varh", 0x204C);

        //ponovna kalkulace energie

        //sumcna energie
        public static ModRegistr Energy_3EQLplus = new ModRegistr(ETyp.Dbl, "varh", 0x2400);
        public static ModRegistr Energy_3EQLminus = new ModRegistr(ETyp.Dbl, "varh", 0x2404);
        public static ModRegistr Energy_3EQCplus = new ModRegistr(ETyp.Dbl, "varh", 0x2408);
        public static ModRegistr Energy_3EQCminus = new ModRegistr(ETyp.Dbl, "varh", 0x240c);

        //sumcna energie tarify
        public static ModRegistr Energy_3EQL1plus = new ModRegistr(ETyp.Dbl, "varh", 0x2410);
        public static ModRegistr Energy_3EQL2plus = new ModRegistr(ETyp.Dbl, "varh", 0x2414);
        public static ModRegistr Energy_3EQL3plus = new ModRegistr(ETyp.Dbl, "varh", 0x2418);
        public static ModRegistr Energy_3EQL4plus = new ModRegistr(ETyp.Dbl, "varh", 0x241c);

        public static ModRegistr Energy_3EQL1minus = new ModRegistr(ETyp.Dbl, "varh", 0x2420);
        public static ModRegistr Energy_3EQL2minus = new ModRegistr(ETyp.Dbl, "varh", 0x2424);
        public static ModRegistr Energy_3EQL3minus = new ModRegistr(ETyp.Dbl, "varh", 0x2428);
        public static ModRegistr Energy_3EQL4minus = new ModRegistr(ETyp.Dbl, "varh", 0x242c);

        public static ModRegistr Energy_3EQC1plus = new ModRegistr(ETyp.Dbl, "varh", 0x2430);
        public static ModRegistr Energy_3EQC2plus = new ModRegistr(ETyp.Dbl, "varh", 0x2434);
        public static ModRegistr Energy_3EQC3plus = new ModRegistr(ETyp.Dbl, "varh", 0x2438);
        public static ModRegistr Energy_3EQC4plus = new ModRegistr(ETyp.Dbl, "varh", 0x243c);

        public static ModRegistr Energy_3EQC1minus = new ModRegistr(ETyp.Dbl, "varh", 0x2440);
        public static ModRegistr Energy_3EQC2minus = new ModRegistr(ETyp.Dbl, "varh", 0x2444);
        public static ModRegistr Energy_3EQC3minus = new ModRegistr(ETyp.Dbl, "varh", 0x2448);
        public static ModRegistr Energy_3EQC4minus = new ModRegistr(ETyp.Dbl, "varh", 0x244c);

        //proud v payovém odporu
        public static ModRegistr RCM_resetTime = new ModRegistr(ETyp.KT32, "s", 0x4d0e);
        /// <summary>
        /// KT32 entries take two registers. Without a formatter they are shown as a date that many
        /// seconds after 2000-01-01, and the "s" unit is not appended on that path.
        /// </summary>
        public static ModRegistr RCM1_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d10);
        public static ModRegistr RCM2_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d12);
        public static ModRegistr RCM3_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d14);
        public static ModRegistr RCM4_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d16);
        public static ModRegistr RCM5_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d18);
        public static ModRegistr RCM6_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d1a);
        public static ModRegistr RCM7_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d1c);
        public static ModRegistr RCM8_maxTime = new ModRegistr(ETyp.KT32, "s", 0x4d1e);

        public static ModRegistr RCM1_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d20);
        public static ModRegistr RCM2_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d22);
        public static ModRegistr RCM3_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d24);
        public static ModRegistr RCM4_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d26);
        public static ModRegistr RCM5_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d28);
        public static ModRegistr RCM6_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d2a);
        public static ModRegistr RCM7_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d2c);
        public static ModRegistr RCM8_minTime = new ModRegistr(ETyp.KT32, "s", 0x4d2e);

        public static ModRegistr RCM1_max = new ModRegistr(ETyp.Flt, "A", 0x4d30);
        public static ModRegistr RCM2_max = new ModRegistr(ETyp.Flt, "A", 0x4d32);
        public static ModRegistr RCM3_max = new ModRegistr(ETyp.Flt, "A", 0x4d34);
        public static ModRegistr RCM4_max = new ModRegistr(ETyp.Flt, "A", 0x4d36);
        public static ModRegistr RCM5_max = new ModRegistr(ETyp.Flt, "A", 0x4d38);
        public static ModRegistr RCM6_max = new ModRegistr(ETyp.Flt, "A", 0x4d3a);
        public static ModRegistr RCM7_max = new ModRegistr(ETyp.Flt, "A", 0x4d3c);
        public static ModRegistr RCM8_max = new ModRegistr(ETyp.Flt, "A", 0x4d3e);

        public static ModRegistr RCM1_min = new ModRegistr(ETyp.Flt, "A", 0x4d40);
        public static ModRegistr RCM2_min = new ModRegistr(ETyp.Flt, "A", 0x4d42);
        public static ModRegistr RCM3_min = new ModRegistr(ETyp.Flt, "A", 0x4d44);
        public static ModRegistr RCM4_min = new ModRegistr(ETyp.Flt, "A", 0x4d46);
        public static ModRegistr RCM5_min = new ModRegistr(ETyp.Flt, "A", 0x4d48);
        public static ModRegistr RCM6_min = new ModRegistr(ETyp.Flt, "A", 0x4d4a);
        public static ModRegistr RCM7_min = new ModRegistr(ETyp.Flt, "A", 0x4d4c);
        public static ModRegistr RCM8_min = new ModRegistr(ETyp.Flt, "A", 0x4d4e);

        public static ModRegistr RCM1 = new ModRegistr(ETyp.Flt, "A", 0x4d50);
        public static ModRegistr RCM2 = new ModRegistr(ETyp.Flt, "A", 0x4d52);
        public static ModRegistr RCM3 = new ModRegistr(ETyp.Flt, "A", 0x4d54);
        public static ModRegistr RCM4 = new ModRegistr(ETyp.Flt, "A", 0x4d56);
        public static ModRegistr RCM5 = new ModRegistr(ETyp.Flt, "A", 0x4d58);
        public static ModRegistr RCM6 = new ModRegistr(ETyp.Flt, "A", 0x4d5a);
        public static ModRegistr RCM7 = new ModRegistr(ETyp.Flt, "A", 0x4d5c);
        public static ModRegistr RCM8 = new ModRegistr(ETyp.Flt, "A", 0x4d5e);

        //kvalita elnergie
        public static ModRegistr Pst1 = new ModRegistr(ETyp.Flt, "", 0x5100);
        public static ModRegistr Pst2 = new ModRegistr(ETyp.Flt, "", 0x5102);
        public static ModRegistr Pst3 = new ModRegistr(ETyp.Flt, "", 0x5104);
        public static ModRegistr Pst4 = new ModRegistr(ETyp.Flt, "", 0x5106);
        public static ModRegistr Plt1 = new ModRegistr(ETyp.Flt, "", 0x5108);
        public static ModRegistr Plt2 = new ModRegistr(ETyp.Flt, "", 0x510A);
        public static ModRegistr Plt3 = new ModRegistr(ETyp.Flt, "", 0x510C);
        public static ModRegistr Plt4 = new ModRegistr(ETyp.Flt, "", 0x510E);
        public static ModRegistr Pinst1 = new ModRegistr(ETyp.Flt, "", 0x5110);
        public static ModRegistr Pinst2 = new ModRegistr(ETyp.Flt, "", 0x5112);
        public static ModRegistr Pinst3 = new ModRegistr(ETyp.Flt, "", 0x5114);
        public static ModRegistr Pinst4 = new ModRegistr(ETyp.Flt, "", 0x5116);

        //sp14
        public static ModRegistr SP14_Power_P1 = new ModRegistr(ETyp.Flt, "kW", 0x8fd8);
        /// <summary>
        /// The kW and kvar unit text is only appended to the number; reading applies no scaling.
        /// </summary>
        public static ModRegistr SP14_Power_P2 = new ModRegistr(ETyp.Flt, "kW", 0x8fda);
        public static ModRegistr SP14_Power_P3 = new ModRegistr(ETyp.Flt, "kW", 0x8fdc);

        public static ModRegistr SP14_Power_Q1 = new ModRegistr(ETyp.Flt, "kvar", 0x8fde);
        public static ModRegistr SP14_Power_Q2 = new ModRegistr(ETyp.Flt, "kvar", 0x8fe0);
        public static ModRegistr SP14_Power_Q3 = new ModRegistr(ETyp.Flt, "kvar", 0x8fe2);




        //PQ VELE

        public static ModRegistr PQVELE_Phase = new ModRegistr(ETyp.U16, "", 0x5500, (object val, ModRegistr reg) => {
            // The formatter unboxes straight to ushort, which works because U16 entries arrive as
            // UInt16; with any other entry type the unboxing would throw InvalidCastException.
            // When bit 0x80 is set, bits 0 to 2 each add a phase label, so 0x85 gives "3p L1 L3 ".
            // Otherwise only the exact values 0 to 3 add a label, so 0x02 gives "3*1p L3 " and
            // 0x10 gives just "3*1p ". Every label ends with a space.
            ushort o = (ushort)val;
            string s = "";
            if ((o & 0x80) != 0)
                {
                    s += "3p ";
                    if ((o & 0x01) != 0)
                        s += "L1 ";
                    if ((o & 0x02) != 0)
                        s += "L2 ";
                    if ((o & 0x04) != 0)
                        s += "L3 ";
                }
                else
                {
                    s += "3*1p ";
                    if (o == 0)
                        s += "L1 ";
                    if (o == 1)
                        s += "L2 ";
                    if (o == 2)
                        s += "L3 ";
                    if (o == 3)
                        s += "L4 ";
                }
            return s;
        });

        public static ModRegistr PQVELE_Type = new ModRegistr(ETyp.U16, "", 0x5501);
        /// <summary>
        /// No formatter, so this uses the default KT64 conversion to a date.
        /// </summary>
        public static ModRegistr PQVELE_Time = new ModRegistr(ETyp.KT64, "", 0x5502);
        /// <summary>
        /// KT32 values reach this formatter as UInt32, so the duration is printed as a plain number
        /// followed by " ms" instead of the default date.
        /// </summary>
        public static ModRegistr PQVELE_Duration = new ModRegistr(ETyp.KT32, "ms", 0x5506, (object val, ModRegistr reg) => val.ToString() + " " + reg.Unit);
        public static ModRegistr PQVELE_Value = new ModRegistr(ETyp.Flt, "V", 0x5508);



        /// <summary>
        /// Calls ReadModbusFloat avgs times on the same register and averages the results in
        /// double. A single failed read returns NaN, which makes the whole average NaN. An avgs of
        /// 0 gives 0.0 / 0.0, also NaN.
        /// </summary>
        public float ReadModbusFloatAvg(UInt16 register, int avgs)
        {
            double rt = 0.0;
            for (int i = 0; i < avgs; i++)
            {
                rt += ReadModbusFloat(register);
            }
            return (float)(rt / (double)avgs);
        }

        /// <summary>
        /// Uses Modbus function code 4, read input registers. The overloads that take fce allow
        /// other read codes such as 3.
        /// </summary>
        public float ReadModbusFloat(UInt16 register)
        {
            return ReadModbusFloat(register, 4);
        }

        /// <summary>
        /// Reads two consecutive registers as a big-endian IEEE float. Over TCP NaN is returned
        /// when the reply is not 13 bytes long, as for a timeout or an exception reply. Over RTU, 3
        /// attempts are made, and NaN is returned when the length or CRC is wrong every time.
        /// </summary>
        public float ReadModbusFloat(UInt16 register, byte fce)
        {

            // The start address is split into high and low bytes because Modbus sends addresses
            // big-endian; for example, 0x1004 becomes 0x10, 0x04.
            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // MBAP header: transaction id 1, protocol id 0, then a length of 6 covering the
                // unit id, function code, two address bytes and two count bytes. The count asks
                // for 2 registers. The reply header is never compared with the request; only the
                // reply length is checked.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], 0x00, 0x02 };

                SendCmd(dotaz);

                // The reply is 7 header bytes, the function code, a byte count and 4 data bytes,
                // 13 in total, with data at offset 9. An exception reply is 9 bytes and a timeout
                // gives 0, so both end in NaN.
                byte[] buffer = new byte[1000];
                int len = GetData(buffer);
                if (len != 13)
                    return float.NaN;

                float x = getFloatBE(buffer, 9);
                return x;
            }
            if (UART != null)
            {
                // Makes up to three attempts. Each attempt rebuilds the frame and empties both
                // serial buffers, so leftovers from a failed attempt cannot be mistaken for this
                // reply. It returns on the first reply that has the right length and a matching
                // CRC.
                int retrycount = 3;
                do
                {
                    byte[] dotaz = { adresa, fce, reg[0], reg[1], 0x00, 0x02, 0x00, 0x00 };
                    // The CRC covers the first six bytes and is written into the last two, low
                    // byte first, as Modbus RTU requires.
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    // The RTU reply is address, function, byte count, 4 data bytes and 2 CRC
                    // bytes, 9 in total, with data starting at offset 3.
                    int len = GetData(buffer);

                    if (len != 9)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return float.NaN;
                        continue;
                    }

                    float x = getFloatBE(buffer, 3);
                    // The received CRC is read little-endian, matching how it is sent, and
                    // compared with one computed over all bytes except the last two.
                    UInt16 incrc = getU16LE(buffer, 7);
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return float.NaN;
                        continue;
                    }

                    return x;
                } while (true);
            }

            throw new Exception("No connection available!");

        }

        /// <summary>
        /// Reads num consecutive floats of two registers each. Requests for more than 50 floats are
        /// split into 50-float blocks plus a final block for the rest; for example, num = 120 reads
        /// 50 at register, 50 at register + 100 and 20 at register + 200. Unlike the single reads,
        /// failures here throw instead of returning NaN, and a failed block aborts the whole call.
        /// </summary>
        public float[] ReadModbusFloatArray(UInt16 register, int num, byte fce)
        {
            if (num > 50)
            {
                float[] retval2 = new float[num];
                int arrptr = 0;
                while (num > 50)
                {
                    num -= 50;
                    float[] read = ReadModbusFloatArray(register, 50, fce);
                    // The address moves on by 100 registers, two per float, so consecutive blocks
                    // follow each other without gaps.
                    register += 50 * 2;
                    Array.Copy(read, 0, retval2, arrptr, 50);
                    arrptr += 50;
                }
                float[] onemore = ReadModbusFloatArray(register, num, fce);
                Array.Copy(onemore, 0, retval2, arrptr, onemore.Length);

                return retval2;
            }
            float[] retval = new float[num];

            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // The register count is 2 * num, split into high and low bytes. Because of the
                // splitting above, a single request asks for at most 100 registers.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], (byte)((2 *num) / 256), (byte)((2 * num) % 256) };

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                // The expected TCP reply is 9 + 4 * num bytes, at most 209, which fits in the
                // 1000-byte buffer.
                int len = GetData(buffer);

                // A reply that does not hold all num floats is rejected, like an empty one.
                if (len != 9 + num * 4)
                    throw new Exception("Nefunkční TCP spojení!");

                for (int i = 0; i < num; i++)
                {
                    retval[i] = getFloatBE(buffer, 9 + (i * 4));
                }

                return retval;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {
                    byte[] dotaz = { adresa, fce, reg[0], reg[1], (byte)((2 * num) / 256), (byte)((2 * num) % 256), 0x00, 0x00 };
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);
                    // The RTU reply is 3 header bytes, 4 * num data bytes and 2 CRC bytes, so 5 +
                    // 4 * num; for example, 20 floats give 85 bytes.
                    if (len != 5 + num * 4)
                    {
                        retrycount--;
                        if (retrycount == 0)
                        {
                            throw new Exception("Opakující se chyba v komunikaci. Přijato neočekávané množství dat!");
                        }
                        continue;
                    }

                    // Values are decoded before the CRC check. If the CRC then fails, the loop
                    // retries and the next attempt overwrites retval.
                    for (int i = 0; i < num; i++)
                    {
                        retval[i] = getFloatBE(buffer, 3 + (i * 4));
                    }
                    UInt16 incrc = getU16LE(buffer, 3 + (num * 4));
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                        {
                            throw new Exception("Opakující se chyba v komunikaci. Neprošlo CRC!");
                        }
                        continue;
                    }

                    return retval;
                } while (true);
            }

            throw new Exception("No connection available!");

        }


        /// <summary>
        /// BitConverter reads bytes in host order, so these helpers copy the bytes into a temporary
        /// array, reversed for the BE forms and unchanged for the LE forms. On a little-endian host
        /// the BE forms decode Modbus data; for example, 0x12 0x34 gives 0x1234.
        /// </summary>
        private ushort getU16BE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos + 1], pole[pos] };
            UInt16 val = BitConverter.ToUInt16(reg, 0);
            return val;
        }

        /// <summary>
        /// Used for the RTU CRC, which is sent low byte first.
        /// </summary>
        private ushort getU16LE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos], pole[pos + 1] };
            UInt16 val = BitConverter.ToUInt16(reg, 0);
            return val;
        }

        /// <summary>
        /// For Modbus data, the first register becomes the high word; for example, bytes 0x00 0x01
        /// 0x00 0x02 give 0x00010002.
        /// </summary>
        private uint getU32BE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos + 3], pole[pos + 2], pole[pos + 1], pole[pos] };
            UInt32 val = BitConverter.ToUInt32(reg, 0);
            return val;
        }
        /// <summary>
        /// Decodes four bytes in order and returns the 32-bit result widened to UInt64.
        /// </summary>
        private UInt64 getU32LE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos], pole[pos + 1], pole[pos + 2], pole[pos + 3] };
            UInt32 val = BitConverter.ToUInt32(reg, 0);
            return val;
        }
        /// <summary>
        /// All eight bytes are reversed, so the first register holds the most significant 16 bits
        /// of the result.
        /// </summary>
        private UInt64 getU64BE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos + 7], pole[pos + 6], pole[pos + 5], pole[pos + 4], pole[pos + 3], pole[pos + 2], pole[pos + 1], pole[pos] };
            UInt64 val = BitConverter.ToUInt64(reg, 0);
            return val;
        }
        private UInt64 getU64LE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos], pole[pos + 1], pole[pos + 2], pole[pos + 3], pole[pos + 4], pole[pos + 5], pole[pos + 6], pole[pos + 7] };
            UInt64 val = BitConverter.ToUInt64(reg, 0);
            return val;
        }

        /// <summary>
        /// The four bytes are reversed before ToSingle; for example, 0x3F 0x80 0x00 0x00 gives
        /// 1.0f.
        /// </summary>
        private float getFloatBE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos + 3], pole[pos + 2], pole[pos + 1], pole[pos] };
            float val = BitConverter.ToSingle(reg, 0);
            return val;
        }

        private float getFloatLE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos], pole[pos + 1], pole[pos + 2], pole[pos + 3] };
            float val = BitConverter.ToSingle(reg, 0);
            return val;
        }
        private double getDoubleBE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos + 7], pole[pos + 6], pole[pos + 5], pole[pos + 4], pole[pos + 3], pole[pos + 2], pole[pos + 1], pole[pos] };
            double val = BitConverter.ToDouble(reg, 0);
            return val;
        }
        private double getDoubleLE(byte[] pole, int pos)
        {
            byte[] reg = { pole[pos], pole[pos + 1], pole[pos + 2], pole[pos + 3], pole[pos + 4], pole[pos + 5], pole[pos + 6], pole[pos + 7] };
            double val = BitConverter.ToDouble(reg, 0);
            return val;
        }



        /// <summary>
        /// Default function code 4, as for the other single reads.
        /// </summary>
        public double ReadModbusDouble(UInt16 register)
        {
            return ReadModbusDouble(register, 4);
        }


        /// <summary>
        /// Reads four registers as a big-endian IEEE double. Over RTU the expected reply is 3 + 8 +
        /// 2 = 13 bytes, and NaN is returned after 3 failed attempts or for a TCP reply that is not 17
        /// bytes long.
        /// </summary>
        public double ReadModbusDouble(UInt16 register, byte fce)
        {

            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // Asks for 4 registers, the 8 bytes of a double. The TCP reply is 7 header bytes,
                // the function code, a byte count and 8 data bytes, 17 in total, with data at
                // offset 9.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], 0x00, 0x04 };

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                int len = GetData(buffer);
                if (len != 17)
                    return Double.NaN;

                double x = getDoubleBE(buffer, 9);
                return x;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {

                    byte[] dotaz = { adresa, fce, reg[0], reg[1], 0x00, 0x04, 0x00, 0x00 };
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);

                    if (len != 13)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return Double.NaN;
                        continue;
                    }

                    double x = getDoubleBE(buffer, 3);
                    // The CRC follows the 8 data bytes, at offset 11.
                    UInt16 incrc = getU16LE(buffer, 11);
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return Double.NaN;
                        continue;
                    }

                    return x;

                } while (true);
            }

            throw new Exception("No connection available!");

        }

        public UInt16 ReadModbusU16(UInt16 register)
        {
            return ReadModbusU16(register, 4);
        }

        /// <summary>
        /// Reads one register. Over RTU the expected reply is 7 bytes. After 3 failed attempts, or
        /// for a TCP reply that is not 11 bytes long, 65535 is returned, which cannot be told apart
        /// from a register that really holds 0xFFFF.
        /// </summary>
        public UInt16 ReadModbusU16(UInt16 register, byte fce)
        {

            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // Asks for one register. The TCP reply is 9 header and function bytes plus 2 data
                // bytes, 11 in total.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], 0x00, 0x01 };

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                int len = GetData(buffer);
                // ReadModbusAndFormat prints this failure value as 0xFFFF, the same as any real
                // register value.
                if (len != 11)
                    return 65535;

                UInt16 x = getU16BE(buffer, 9);
                return x;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {
                    byte[] dotaz = { adresa, fce, reg[0], reg[1], 0x00, 0x01, 0x00, 0x00 };
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);

                    if (len != 7)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return 65535;
                        continue;
                    }

                    UInt16 x = getU16BE(buffer, 3);
                    // The CRC sits right after the single data word, at offset 5.
                    UInt16 incrc = getU16LE(buffer, 5);
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return 65535;
                        continue;
                    }

                    return x;

                } while (true);
            }

            throw new Exception("No connection available!");
        }

        public UInt32 ReadModbusU32(UInt16 register)
        {
            return ReadModbusU32(register, 4);
        }

        /// <summary>
        /// Reads two registers as one big-endian 32-bit value, with the first register as the high
        /// word. UInt32.MaxValue signals 3 failed RTU attempts or a TCP reply that is not 13 bytes.
        /// </summary>
        public UInt32 ReadModbusU32(UInt16 register, byte fce)
        {


            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // Asks for two registers. The 13-byte reply carries the high word first, starting
                // at offset 9.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], 0x00, 0x02 };

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                int len = GetData(buffer);
                if (len != 13)
                    return UInt32.MaxValue;

                UInt32 x = getU32BE(buffer, 9);
                return x;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {
                    byte[] dotaz = { adresa, fce, reg[0], reg[1], 0x00, 0x02, 0x00, 0x00 };
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);

                    if (len != 9)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return UInt32.MaxValue;
                        continue;
                    }

                    // Data starts at offset 3 and the CRC follows 4 bytes later, at offset 7.
                    UInt32 x = getU32BE(buffer, 3);
                    UInt16 incrc = getU16LE(buffer, 7);
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return UInt32.MaxValue;
                        continue;
                    }

                    return x;
                } while (true);
            }

            throw new Exception("No connection available!");
        }

        public UInt64 ReadModbusU64(UInt16 register)
        {
            return ReadModbusU64(register, 4);
        }

        /// <summary>
        /// Reads four registers as one big-endian 64-bit value, with the first register as the most
        /// significant. UInt64.MaxValue signals 3 failed RTU attempts or a TCP reply that is not 17
        /// bytes.
        /// </summary>
        public UInt64 ReadModbusU64(UInt16 register, byte fce)
        {

            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // Asks for four registers, which gives a 17-byte TCP reply with data at offset 9.
                byte[] dotaz = { 0x00, 0x01, 0x00, 0x00, 0x00, 0x06, adresa, fce, reg[0], reg[1], 0x00, 0x04 };

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                int len = GetData(buffer);
                if (len != 17)
                    return UInt64.MaxValue;

                UInt64 x = getU64BE(buffer, 9);
                return x;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {
                    byte[] dotaz = { adresa, fce, reg[0], reg[1], 0x00, 0x04, 0x00, 0x00 };
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 2);
                    dotaz[dotaz.Length - 2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);

                    if (len != 13)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return UInt64.MaxValue;
                        continue;
                    }

                    // On RTU the 8 data bytes start at offset 3 and the CRC follows them, at
                    // offset 11.
                    UInt64 x = getU64BE(buffer, 3);
                    UInt16 incrc = getU16LE(buffer, 3 + 8);
                    if (ModRTU_CRC(buffer, len - 2) != incrc)
                    {
                        retrycount--;
                        if (retrycount == 0)
                            return UInt64.MaxValue;
                        continue;
                    }

                    return x;
                } while (true);
            }

            throw new Exception("No connection available!");

        }

        /// <summary>
        /// Sends the float as two registers, high word first, to match getFloatBE.
        /// BitConverter.GetBytes uses host order, so on a little-endian host data[3] is the top
        /// byte. For example, 1.0f is 0x3F800000 and is written as the registers {0x3F80, 0x0000}.
        /// The return value is whatever WriteModbusU16 returns.
        /// </summary>
        public int WriteModbusFloat(UInt16 registr, float val)
        {

            byte[] data = BitConverter.GetBytes(val);

            UInt16[] reg = {
                (UInt16)((data[3] << 8) | data[2]),
                (UInt16)((data[1] << 8) | data[0])
            };

            return WriteModbusU16(registr, reg);

        }
        /// <summary>
        /// Wraps the single value in an array so that both overloads share the
        /// write-multiple-registers frame.
        /// </summary>
        public int WriteModbusU16(UInt16 register, UInt16 val)
        {

            UInt16[] data = { val };
            return WriteModbusU16(register, data);

        }
        /// <summary>
        /// Always uses function code 16, write multiple registers, for val.Length registers
        /// starting at register. It returns 0 on success and -1 on failure. Over RTU it can also
        /// return the device's exception code, when the last attempt receives a valid exception
        /// reply.
        /// </summary>
        public int WriteModbusU16(UInt16 register, UInt16[] val)
        {
            byte[] reg = new byte[2];

            reg[0] = (byte)(register >> 8);
            reg[1] = (byte)(register & 0xFF);

            if (ETH != null)
            {
                // The TCP frame is 7 header bytes, the function code, address (2), register count
                // (2), byte count (1), and 2 bytes per value. The length field counts everything
                // after the first 6 bytes; for one value that is 15 - 6 = 9.
                byte[] dotaz = new byte[13 + (2 * val.Length)];
                dotaz[0] = 0x00;
                dotaz[1] = 0x01;
                dotaz[2] = 0x00;
                dotaz[3] = 0x00;
                dotaz[4] = (byte)((dotaz.Length - 6) / 256);
                dotaz[5] = (byte)((dotaz.Length - 6) % 256);
                dotaz[6] = adresa;
                dotaz[7] = 16;
                dotaz[8] = reg[0];
                dotaz[9] = reg[1];
                dotaz[10] = (byte)((UInt16)val.Length >> 8);
                dotaz[11] = (byte)((UInt16)val.Length & 0xff);
                dotaz[12] = (byte)(2 * val.Length);

                // Each value is sent high byte first.
                for (int i = 0; i < val.Length; i++)
                {
                    dotaz[13 + (i * 2)] = (byte)(val[i] >> 8);
                    dotaz[13 + (i * 2) + 1] = (byte)(val[i] & 0xff);
                }

                SendCmd(dotaz);

                byte[] buffer = new byte[1000];
                int len = GetData(buffer);

                // A normal reply echoes the function, address and count after the header: 7 + 1 +
                // 2 + 2 = 12 bytes. Any 12-byte reply counts as success. An exception reply, 9
                // bytes, and a timeout, 0 bytes, both give -1.
                if (len == 12)
                    return 0;

                return -1;
            }
            if (UART != null)
            {
                int retrycount = 3;
                do
                {
                    // The RTU frame is the same request without the TCP header, plus two CRC
                    // bytes: 9 + 2 * n bytes, so 11 for a single register.
                    byte[] dotaz = new byte[9 + (2 * val.Length)];
                    dotaz[0] = adresa;
                    dotaz[1] = 16;
                    dotaz[2] = reg[0];
                    dotaz[3] = reg[1];
                    dotaz[4] = (byte)((UInt16)val.Length >> 8);
                    dotaz[5] = (byte)((UInt16)val.Length & 0xff);
                    dotaz[6] = (byte)(2 * val.Length);

                    for (int i = 0; i < val.Length; i++)
                    {
                        dotaz[7 + (i * 2)] = (byte)(val[i] >> 8);
                        dotaz[7 + (i * 2) + 1] = (byte)(val[i] & 0xff);
                    }

                    // The two trailing bytes are left out of the CRC and then replaced by it, low
                    // byte first.
                    UInt16 crc = ModRTU_CRC(dotaz, dotaz.Length - 0x2);
                    dotaz[dotaz.Length - 0x2] = (byte)(crc & 0xFF);
                    dotaz[dotaz.Length - 0x1] = (byte)(crc >> 8);

                    UART.DiscardInBuffer();
                    UART.DiscardOutBuffer();
                    SendCmd(dotaz);

                    byte[] buffer = new byte[1000];
                    int len = GetData(buffer);

                    // A normal RTU reply echoes address, function, register and count (6 bytes),
                    // then the CRC. One with a wrong CRC counts as a failed attempt.
                    if (len == 8)
                    {
                        crc = ModRTU_CRC(buffer, 6);
                        if ((buffer[6] == (byte)(crc & 0xFF)) && (buffer[7] == (byte)(crc >> 8)))
                            return 0;
                    }

                    // Every failed attempt reaches this point, whether the length was wrong, the
                    // CRC did not match or nothing arrived.
                    retrycount--;
                    if (retrycount == 0)
                    {
                        // A 5-byte exception reply is recognised only on the last attempt. It
                        // holds the address, the function code with 0x80 set, the exception code
                        // and the CRC. A valid one returns its code, for example 2 instead of -1,
                        // when the device rejects the write three times.
                        if (len == 5)
                        {
                            crc = ModRTU_CRC(buffer, 3);
                            if ((buffer[3] == (byte)(crc & 0xFF)) && (buffer[4] == (byte)(crc >> 8)) && ((buffer[1] & 0x80) == 0x80))
                                return buffer[2];
                        }
                        return -1;
                    }

                    continue;

                } while (true);
            }

            throw new Exception("No connection available!");
        }

        /// <summary>
        /// Writes the whole frame to whichever link exists and swallows any exception. A failed
        /// send therefore shows up only as a missing reply in GetData.
        /// </summary>
        public void SendCmd(byte[] Cmd)
        {
            try
            {
                if (ETH != null)
                    ETH.Send(Cmd);
                if (UART != null)
                    UART.Write(Cmd, 0, Cmd.Length);
            }
            catch
            {
            }

        }
        /// <summary>
        /// Returns the number of reply bytes placed in buf, or 0 when nothing arrived.
        /// </summary>
        public int GetData(byte[] buf)
        {
            if (ETH != null)
            {
                try
                {
                    // One Receive call returns whatever the socket holds, up to buf.Length bytes.
                    // When the 1000 ms ReceiveTimeout expires, a SocketException is thrown, logged
                    // to the console and reported as 0 bytes.
                    return ETH.Receive(buf);
                }
                catch (System.Net.Sockets.SocketException sEx)
                {
                    System.Console.WriteLine(sEx.Message);
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
            else if (UART != null)
            {
                int len = 0;
                // The wait loop polls every 20 ms. timeout counts from 10 down to -1, so after 11
                // empty polls, about 220 ms, the call gives up and returns 0.
                int timeout = 10; //10 opakovani bez prichozich dat;
                // The silence that ends a frame once bytes are flowing is 50000 / baud ms, with a
                // minimum of 20. For example, 9600 baud gives 5, raised to 20, and 1200 baud gives
                // 41.
                int delay = (int)(50000 / baudrate);
                if (delay < 20)
                    delay = 20;
                while (true)
                {
                    if (timeout < 0)
                        break;

                    if (UART.BytesToRead > 0)
                        break;

                    System.Threading.Thread.Sleep(20);
                    timeout--;
                }
                if (timeout < 0)
                    return len;

                // Reads one byte at a time while data is pending. When the port is empty it sleeps
                // delay ms once, and if nothing more has arrived the loop ends and treats that gap
                // as the end of the frame. It also stops when buf is full.
                while ((UART.BytesToRead > 0))
                {
                    if (len == buf.Length)
                        break;
                    buf[len++] = (byte)UART.ReadByte();
                    if (UART.BytesToRead == 0)
                        System.Threading.Thread.Sleep(delay);
                }
                return len;
            }
            throw new Exception("No connection available!");
        }


        /// <summary>
        /// Numeric format for Dbl and Flt values. Both constructors set it, and the default is
        /// "0.000".
        /// </summary>
        public string StringFormat = null;

        /// <summary>
        /// Reads the entry with the typed read that matches its Typ, using the default function
        /// code 4, and passes the value to del when one is set. Without del, doubles and floats
        /// become StringFormat text in the current culture, then a space and the unit. Integer
        /// types become "0x" plus upper-case hex, with no unit. A failed read still yields text,
        /// such as the culture's NaN symbol or 0xFFFF.
        /// </summary>
        public string ReadModbusAndFormat(ModRegistr modreg)
        {
            string val = null;
            switch (modreg.Typ)
            {
                case ETyp.Dbl:
                    {
                        double v = ReadModbusDouble(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                            val = v.ToString(StringFormat) + " " + modreg.Unit;
                        break;
                    }
                case ETyp.Flt:
                    {
                        float v = ReadModbusFloat(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                            val = v.ToString(StringFormat) + " " + modreg.Unit;
                        break;
                    }
                case ETyp.U16:
                    {
                        UInt16 v = ReadModbusU16(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                            val = "0x" + v.ToString("X");
                        break;
                    }
                case ETyp.U32:
                    {
                        UInt32 v = ReadModbusU32(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                            val = "0x" + v.ToString("X");
                        break;
                    }
                case ETyp.U64:
                    {
                        UInt64 v = ReadModbusU64(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                            val = "0x" + v.ToString("X");
                        break;
                    }
                case ETyp.KT32:
                    {
                        UInt32 v = ReadModbusU32(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                        {
                            // Multiplying seconds by 10,000,000 gives DateTime ticks of 100 ns.
                            // For example, v = 86400 gives 864,000,000,000 ticks, which is one
                            // day, so the result is 2000-01-02 00:00:00. It is printed with
                            // DateTime.ToString in the current culture, with no unit.
                            UInt64 qtsec = v * 10000000ul; //hundreds of nanoseconds in one second!!!
                            // The epoch has DateTime Kind Unspecified, so no time zone conversion
                            // is applied.
                            DateTime Converted = new DateTime(2000, 1, 1);
                            Converted = new DateTime((Int64)qtsec + Converted.Ticks);
                            val = Converted.ToString();
                        }
                        break;
                    }
                case ETyp.KT64:
                    {
                        UInt64 v = ReadModbusU64(modreg.Reg);
                        if (modreg.del != null)
                            val = modreg.del(v, modreg);
                        else
                        {
                            // Multiplying milliseconds by 10,000 gives ticks; for example, v =
                            // 3,600,000 shows as one hour after midnight on 2000-01-01.
                            UInt64 qtsec = v * 10000; //hundreds of nanoseconds in one millisecond!!!
                            DateTime Converted = new DateTime(2000, 1, 1, 0, 0, 0);
                            Converted = new DateTime((Int64)qtsec + Converted.Ticks);
                            val = Converted.ToString();
                        }
                        break;
                    }
            }
            return val;
        }

        /// <summary>
        /// The Modbus RTU CRC-16 over buf[0] to buf[len - 1]. It starts at 0xFFFF, XORs each byte
        /// into the low byte, then shifts right eight times, XORing 0xA001 each time a 1 bit is
        /// shifted out. Callers send and compare the result low byte first.
        /// </summary>
        private UInt16 ModRTU_CRC(byte[] buf, int len)
        {
            UInt16 crc = 0xFFFF;

            for (int pos = 0; pos < len; pos++)
            {
                crc ^= (UInt16)buf[pos];          // XOR byte into least sig. byte of crc

                for (int i = 8; i != 0; i--)      // Loop over each bit
                {
                    if ((crc & 0x0001) != 0)      // If the LSB is set
                    {
                        crc >>= 1;                    // Shift right and XOR 0xA001
                        crc ^= 0xA001;
                    }
                    else                            // Else LSB is not set
                        crc >>= 1;                    // Just shift right
                }
            }

            // Note, this number has low and high bytes swapped, so use it accordingly (or swap bytes)
            return crc;
        }

        /// <summary>
        /// The same CRC with its two bytes swapped. Callers still store the low byte of this result
        /// first, so on the wire the standard CRC appears high byte first. For example, a
        /// ModRTU_CRC of 0x1234 becomes 0x3412 and is sent as 0x12, 0x34.
        /// </summary>
        private UInt16 QUADETORLong_CRC(byte[] buf, int len)
        {
            UInt16 tmp = ModRTU_CRC(buf, len);
            UInt16 ret = (UInt16)(((tmp & 0xFF) << 8) | (tmp >> 8));

            return ret;

        }

        /// <summary>
        /// Sends the reset frame and returns 0 only when a 7-byte reply arrives whose last two
        /// bytes match QUADETORLong_CRC over its first 5 bytes. Any other reply length, or a CRC
        /// mismatch, returns -1.
        /// </summary>
        public int QUADETORLongResetDevice()
        {
            // An 18-byte frame that starts with the unit address. Its last two bytes are
            // placeholders that are overwritten with the CRC below.
            byte[] request = {
                adresa, 0x00, 0x0C, 0x00, 0x00, 0x00,
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                0x73, 0x65, 0x72,
                0xFF, 0xFF, 0xFF
            };

            // The CRC covers the first 16 bytes.
            UInt16 crc = QUADETORLong_CRC(request, request.Length - 2);

            request[request.Length - 2] = (byte)(crc & 0xFF);
            request[request.Length - 1] = (byte)(crc >> 8);

            if (ETH != null)
            {
                byte[] buffer = new byte[1000];
                int len;
                // When the instance is not already on port 2101, a temporary TCP instance with the
                // same unit address and host is opened on port 2101 for this one exchange and
                // disposed straight after. Its constructor throws if that port cannot be reached.
                if (this.mbPort != 2101)
                {
                    Modbus tmp = new Modbus(adresa, mbIP, 2101, "0.000");
                    tmp.SendCmd(request);
                    len = tmp.GetData(buffer);
                    tmp.Dispose();
                }
                else
                {
                    SendCmd(request);
                    len = GetData(buffer);
                }


                // The last two bytes of the 7-byte reply are checked against QUADETORLong_CRC of
                // its first five bytes, in the same byte order used for the request.
                if (len == 7)
                {
                    crc = QUADETORLong_CRC(buffer, 5);
                    if ((buffer[5] == (byte)(crc & 0xFF)) && (buffer[6] == (byte)(crc >> 8)))
                    {
                        // After a good reply, the call blocks for 10 seconds before returning 0.
                        System.Threading.Thread.Sleep(10000);
                        return 0;
                    }
                }

                return -1;
            }
            if (UART != null)
            {
                // Over RTU there is a single attempt with no retries, made after emptying both
                // buffers.
                UART.DiscardInBuffer();
                UART.DiscardOutBuffer();
                SendCmd(request);
                byte[] buffer = new byte[1000];
                int len = GetData(buffer);

                if (len == 7)
                {
                    crc = QUADETORLong_CRC(buffer, 5);
                    if ((buffer[5] == (byte)(crc & 0xFF)) && (buffer[6] == (byte)(crc >> 8)))
                    {
                        System.Threading.Thread.Sleep(10000);
                        return 0;
                    }
                }

                return -1;
            }

            throw new Exception("No connection available!");


        }



    }
}
