/*
 * Decodes a state report into a detection state and a communication speed, taken from the single
 * bytes after the message id byte.
 */
using System;

/* 
 * IOLink Protocol
 * @Version:     3.0
 * 
 * Class defining Message to report the operational mode of the device
 */

namespace Ellenex.Iolink.AnalyzerProtocol
{
	public class StateReportMessage : AnalyzerProtocolMessage
	{
		#region Types

		public enum DetectState
		{
			STOPPED,
			COM_DETECT,
			SIO,
			WAKEUP_DETECT,
			FRAME_DETECT
		}

		public enum ComSpeed
		{
			UNKNOWN,
			COM1,
			COM2,
			COM3

		}

		#endregion

		#region Public properties

		public DetectState State
		{
			get;
			private set;
		}

		public ComSpeed Speed
		{
			get;
			private set;
		}

		#endregion

		#region Public methods

		public StateReportMessage()
		{
			State = DetectState.STOPPED;
			Speed = ComSpeed.UNKNOWN;
		}

		/// <summary>
		/// Raw bytes are cast directly, so values map by member order (STOPPED 0 to FRAME_DETECT 4,
		/// UNKNOWN 0 to COM3 3), and any other value stays as an unnamed enum value.
		/// </summary>
		public StateReportMessage(byte[] buffer)
		{
			int index = 1;

			State = (DetectState)ParseUint8(buffer, index);
			index ++;
			Speed = (ComSpeed)ParseUint8(buffer, index);
		}

		#endregion
	}
}
