/*
 * Controls a multi-channel power supply over VISA at a TCPIP0 address built from the IP. Methods
 * accept channels 1 to 3, and all but MeasVAW also accept 5, which maps to channels 2 and 3
 * together. Any other channel prints a message and returns NaN, an empty string or nothing.
 * Queries parse one reply with the invariant culture and give NaN on timeout or a bad reply, while
 * setters pass a write command to Common.SCPIcmd.
 */
using System;
using System.Globalization;
using Ivi.Visa;
using NationalInstruments.Visa;

namespace libSCPI{
    class RigolDP800:IDisposable{
        #region init

        public RigolDP800(string ip){
            rs = new NationalInstruments.Visa.ResourceManager();
            mbSession = (MessageBasedSession)rs.Open("TCPIP0::" + ip + "::INSTR");
            IMessageBasedRawIO rawIO = mbSession.RawIO;

            rawIO.Write("*IDN?");
            string s2 = rawIO.ReadString();
            Console.WriteLine(s2);
        }
        #endregion init


        #region Deconstructor
        public void Dispose(){
            mbSession.Dispose();
            rs.Dispose();
        }
        #endregion Deconstructor


        #region member_methods
        /// <summary>
        /// Returns the programmed voltage setpoint, not a measurement. Channel 5 adds the setpoints
        /// of channels 2 and 3, so 12 and 12 give 24.
        /// </summary>
        public float GetV(int channel){
            if (channel == 5){
                return GetV(2) + GetV(3);
            }
            if (!(channel == 1 || channel == 2 || channel == 3)){
                Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
                return float.NaN;
            }
            var rawIO = mbSession.RawIO;
            rawIO.Write($"SOUR{channel}:VOLT?");
            string s2 = null;
            try{
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException){
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }
		
		public float MeasV(int channel){
			if(channel == 5){
				// For channel 5, the measured voltages of channels 2 and 3 are added, as in GetV.
				return MeasV(2) + MeasV(3);
			}
			if (!(channel == 1 || channel == 2 || channel == 3)){
				Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
				return float.NaN;
			}
            var rawIO = mbSession.RawIO;
            rawIO.Write($"MEASure:VOLTage? CH{channel}");
            string s2 = null;
            try{
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException){
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
		}
		
        /// <summary>
        /// Channel 5 splits the value evenly, so 24 sets channels 2 and 3 to 12 each, matching
        /// GetV's sum.
        /// </summary>
        public void SetV(int channel, float value){
            if (channel == 5){
                SetV(2, value / 2);
                SetV(3, value / 2);
                return;
            }
			if (!(channel == 1 || channel == 2 || channel == 3)){
                Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
                return;
            }
            // The value is formatted with the current culture and then any comma is replaced by a
            // point, so "1,5" is sent as 1.5.
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"SOUR{channel}:VOLT " + value.ToString().Replace(",", "."));
        }

        /// <summary>
        /// Channel 5 averages the two current setpoints, which pairs with SetA writing the same
        /// current to both channels.
        /// </summary>
        public float GetA(int channel){
            if (channel == 5){
                return (GetA(2) + GetA(3))/2;
            }
            if (!(channel == 1 || channel == 2 || channel == 3)){
                Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
                return float.NaN;
            }
            var rawIO = mbSession.RawIO;
            rawIO.Write($"SOUR{channel}:CURR?");
            string s2 = null;
            try{
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException){
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
        }
		
		/// <summary>
		/// Measured current. Channel 5 averages the readings of channels 2 and 3, as GetA does with
		/// setpoints.
		/// </summary>
		public float MeasA(int channel){
			if (channel == 5){
				return (MeasA(2) + MeasA(3)) / 2;
			}
			if (!(channel == 1 || channel == 2 || channel == 3)){
				Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
				return float.NaN;
			}
            var rawIO = mbSession.RawIO;
            rawIO.Write($"MEASure:CURRent? CH{channel}");
			string s2 = null;
			try{
				s2 = rawIO.ReadString();
				float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
				return result;
			}
			catch (IOTimeoutException){
				Console.WriteLine("Pristroj neodpovedel!");
				return float.NaN;
			}
		}
		
		/// <summary>
		/// Channel 5 writes the full value to both channels, unlike SetV, which halves it.
		/// </summary>
		public void SetA(int channel, float value){
			if (channel == 5){
				SetA(2, value);
				SetA(3, value);
				return;
			}
			if (!(channel == 1 || channel == 2 || channel == 3)){
				Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
				return;
			}
			Common.SCPIcmd(mbSession, Common.ECmdType.Write, $"SOUR{channel}:CURR " + value.ToString().Replace(",", "."));
		}

		/// <summary>
		/// Measured power. Channel 5 adds the readings of channels 2 and 3.
		/// </summary>
		public float MeasW(int channel){
			if (channel == 5)
			{
				return MeasW(2) + MeasW(3);
			}
			if (!(channel == 1 || channel == 2 || channel == 3))
			{
				Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
				return float.NaN;
			}
            var rawIO = mbSession.RawIO;
            rawIO.Write($"MEASure:POWEr? CH{channel}");
            string s2 = null;
            try{
                s2 = rawIO.ReadString();
                float result = float.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : float.NaN;
                return result;
            }
            catch (IOTimeoutException){
                Console.WriteLine("Pristroj neodpovedel!");
                return float.NaN;
            }
		}

        /// <summary>
        /// Returns the MEASure:ALL? reply as raw text without parsing. Channel 5 is rejected here,
        /// and a timeout is not caught, so IOTimeoutException reaches the caller.
        /// </summary>
        public string MeasVAW(int channel){
            if (!(channel == 1 || channel == 2 || channel == 3))
            {
                Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
                return "";
            }
            var rawIO = mbSession.RawIO;
            rawIO.Write($"MEASure:ALL? CH{channel}");            
            return rawIO.ReadString();
        }
		
		/// <summary>
		/// Channel 5 switches channel 2 on and then channel 3, each with its own command.
		/// </summary>
		public void SwON(int channel){
			if (channel == 5){
				SwON(2);
				SwON(3);
				return;
			}
			if (!(channel == 1 || channel == 2 || channel == 3))
			{
				Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
				return;
			}
			Common.SCPIcmd(mbSession, Common.ECmdType.Write, $":OUTP CH{channel},ON");
		}

        public void SwOFF(int channel){
            if (channel == 5){
                SwOFF(2);
                SwOFF(3);
                return;
            }
            if (!(channel == 1 || channel == 2 || channel == 3))
            {
                Console.WriteLine("Channel musi byt 1, 2 nebo 3!");
                return;
            }
            Common.SCPIcmd(mbSession, Common.ECmdType.Write, $":OUTP CH{channel},OFF");
        }
        #endregion member_methods

        #region privates
        /// <summary>
        /// Created in the constructor and released in Dispose, the session before the resource
        /// manager.
        /// </summary>
        private NationalInstruments.Visa.ResourceManager rs;
        private MessageBasedSession mbSession;
        #endregion privates
    }
}
