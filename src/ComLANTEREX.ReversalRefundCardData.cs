using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace LANTEREX
{
	public partial class ComLANTEREX
	{
		/// <summary>
		///  get Reversal When ECR Disconnected (User /System)
		/// </summary>
		public bool VFI_GetReversal()
		{
			bool VFI_GetReversal_Err;
			// When flgWaitRes is set, the request goes through TCP_GetReversal and the serial
			// sequence below is skipped. Any exception on that route returns false with code "99".
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers Msg = new clsMembers();
					Msg.VFI_TID = this.VFI_TID;
					Msg = this.TCP_GetReversal(Msg);
					this.SetResData(Msg);
					VFI_GetReversal_Err = Msg.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					VFI_GetReversal_Err = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetReversal :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return VFI_GetReversal_Err;
			}
			VFI_GetReversal_Err = false;
			string Instruction = "08";
			try
			{
				Trace("VFI_GetReversal Starts", VFI_TID);
				ClearResData();
				// The code is preset to "99" so that any early return or exception reports a
				// failure unless the terminal exchange later sets a real code.
				VFI_RespCode = "99";
				VFI_RespMess = "System Error";
				if (!ValidateLicense(ref VFI_RespMess))
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Error on Load lic.";
					Trace("Error on Load lic " + VFI_RespMess, VFI_TID);
					return false;
				}
				if (!flgSysConfig)
				{
					// Settings are loaded once per instance. flgSysConfig keeps later calls from
					// reloading them, and a failed load is retried on the next call.
					if (LoadSettings())
					{
						flgSysConfig = true;
					}
					else
					{
						VFI_RespCode = "99";
						VFI_RespMess = "Error on Load settings.";
						Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
						return false;
					}
				}
				// A null or empty terminal id is replaced by "00" before trimming, so the Trim
				// call below has a value to work on.
				if (Operators.CompareString(VFI_TID, "", false) == 0)
				{
					VFI_TID = "00";
				}
				VFI_TID = VFI_TID.Trim();
				if (VFI_TID.Length <= 0)
				{
					VFI_TID = "00";
				}
				if (VFI_TID.Length <= 0)
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Terminal Number Missing";
					Trace("VFI_GetReversal Err :" + VFI_RespMess, VFI_TID);
					return false;
				}
				// The terminal id is always sent as exactly 8 characters. "00" becomes "00000000",
				// "123" becomes "00000123", and "1234567890" is cut to "12345678".
				VFI_TID = ((VFI_TID.Length <= 8) ? VFI_TID.PadLeft(8, '0') : VFI_TID.Remove(8));
				// When the port fails to open, Open_Port fills the response code and message.
				// Close_Port is still called below.
				if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref VFI_RespCode, ref VFI_RespMess))
				{
					Trace("VFI_GetReversal Connect Error." + VFI_RespMess, VFI_TID);
				}
				else
				{
					// This is an 8-digit month-day-hour-minute stamp. VFI_InitTrans sends it
					// as the third field of the init request.
					VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
					// The init exchange must complete before the instruction is sent. If it fails,
					// no request goes out, but the port is still closed.
					if (VFI_InitTrans(ref Serial_Port, ref VFI_RespCode, ref VFI_RespMess))
					{
						// "{0}" is left as a placeholder. SendReqPkt replaces it with the MAC, so
						// the MAC must be computed after VFI_TID is final.
						string strData = Instruction + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetReversal Exchange pos error.", VFI_TID);
							VFI_GetReversal_Err = false;
						}
						else if (!ResPktProcess(Serial_Port, Instruction, checked((int)Settings.TxnTimeout)))
						{
							Trace("VFI_GetReversal process error.", VFI_TID);
							VFI_GetReversal_Err = false;
						}
						else
						{
							VFI_GetReversal_Err = true;
						}
					}
				}
				// After the port stage, the return value is true only when the reply was processed
				// and Close_Port succeeds. The terminal's outcome is carried in VFI_RespCode and
				// VFI_RespMess.
				if (!Close_Port(ref Serial_Port, VFI_GetReversal_Err))
				{
					Trace("VFI_GetReversal Disconnect Err", VFI_TID);
					return false;
				}
				if (VFI_GetReversal_Err)
					Trace("VFI_GetReversal Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception2 = ex;
				VFI_RespCode = "99";
				VFI_RespMess = exception2.Message;
				Trace("VFI_GetReversal :" + exception2.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetReversal_Err;
		}

		public bool VFI_GetRefund()
		{
			bool VFI_GetRefund_Err;
			// This works like VFI_GetReversal, with instruction "09" and the TCP_GetRefund
			// route.
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers Msg = new clsMembers();
					Msg.VFI_TID = this.VFI_TID;
					Msg = this.TCP_GetRefund(Msg);
					this.SetResData(Msg);
					VFI_GetRefund_Err = Msg.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					VFI_GetRefund_Err = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetRefund :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return VFI_GetRefund_Err;
			}
			VFI_GetRefund_Err = false;
			string Instruction = "09";
			try
			{
				Trace("VFI_GetRefund Starts", VFI_TID);
				ClearResData();
				VFI_RespCode = "99";
				VFI_RespMess = "System Error";
				if (!ValidateLicense(ref VFI_RespMess))
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Error on Load lic.";
					Trace("Error on Load lic " + VFI_RespMess, VFI_TID);
					return false;
				}
				if (!flgSysConfig)
				{
					if (LoadSettings())
					{
						flgSysConfig = true;
					}
					else
					{
						VFI_RespCode = "99";
						VFI_RespMess = "Error on Load settings.";
						Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
						return false;
					}
				}
				if (Operators.CompareString(VFI_TID, "", false) == 0)
				{
					VFI_TID = "00";
				}
				VFI_TID = VFI_TID.Trim();
				if (VFI_TID.Length <= 0)
				{
					VFI_TID = "00";
				}
				if (VFI_TID.Length <= 0)
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Terminal Number Missing";
					Trace("VFI_GetRefund Err :" + VFI_RespMess, VFI_TID);
					return false;
				}
				// The terminal id is padded with zeros or cut to exactly 8 characters, as in
				// VFI_GetReversal.
				VFI_TID = ((VFI_TID.Length <= 8) ? VFI_TID.PadLeft(8, '0') : VFI_TID.Remove(8));
				if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref VFI_RespCode, ref VFI_RespMess))
				{
					Trace("VFI_GetRefund Connect Error." + VFI_RespMess, VFI_TID);
				}
				else
				{
					VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
					if (VFI_InitTrans(ref Serial_Port, ref VFI_RespCode, ref VFI_RespMess))
					{
						// The "{0}" slot receives the MAC inside SendReqPkt.
						string strData = Instruction + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetRefund Exchange pos error.", VFI_TID);
							VFI_GetRefund_Err = false;
						}
						else if (!ResPktProcess(Serial_Port, Instruction, checked((int)Settings.TxnTimeout)))
						{
							Trace("VFI_GetRefund process error.", VFI_TID);
							VFI_GetRefund_Err = false;
						}
						else
						{
							VFI_GetRefund_Err = true;
						}
					}
				}
				if (!Close_Port(ref Serial_Port, VFI_GetRefund_Err))
				{
					Trace("VFI_GetRefund Disconnect Err", VFI_TID);
					return false;
				}
				if (VFI_GetRefund_Err)
					Trace("VFI_GetRefund Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception2 = ex;
				VFI_RespCode = "99";
				VFI_RespMess = exception2.Message;
				Trace("VFI_GetRefund :" + exception2.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetRefund_Err;
		}

		public bool VFI_GetCardData()
		{
			bool VFI_GetCardData_Err;
			// This works like VFI_GetReversal, with instruction "10" and the TCP_GetCardData
			// route.
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers Msg = new clsMembers();
					Msg.VFI_TID = this.VFI_TID;
					Msg = this.TCP_GetCardData(Msg);
					this.SetResData(Msg);
					VFI_GetCardData_Err = Msg.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					VFI_GetCardData_Err = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetCardData :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return VFI_GetCardData_Err;
			}
			VFI_GetCardData_Err = false;
			string Instruction = "10";
			try
			{
				Trace("VFI_GetCardData Starts", VFI_TID);
				ClearResData();
				VFI_RespCode = "99";
				VFI_RespMess = "System Error";
				if (!ValidateLicense(ref VFI_RespMess))
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Error on Load lic.";
					Trace("Error on Load lic " + VFI_RespMess, VFI_TID);
					return false;
				}
				if (!flgSysConfig)
				{
					if (LoadSettings())
					{
						flgSysConfig = true;
					}
					else
					{
						VFI_RespCode = "99";
						VFI_RespMess = "Error on Load settings.";
						Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
						return false;
					}
				}
				if (Operators.CompareString(VFI_TID, "", false) == 0)
				{
					VFI_TID = "00";
				}
				VFI_TID = VFI_TID.Trim();
				if (VFI_TID.Length <= 0)
				{
					VFI_TID = "00";
				}
				if (VFI_TID.Length <= 0)
				{
					VFI_RespCode = "99";
					VFI_RespMess = "Terminal Number Missing";
					Trace("VFI_GetCardData Err :" + VFI_RespMess, VFI_TID);
					return false;
				}
				// The terminal id is padded with zeros or cut to exactly 8 characters, as in
				// VFI_GetReversal.
				VFI_TID = ((VFI_TID.Length <= 8) ? VFI_TID.PadLeft(8, '0') : VFI_TID.Remove(8));
				if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref VFI_RespCode, ref VFI_RespMess))
				{
					Trace("VFI_GetCardData Connect Error." + VFI_RespMess, VFI_TID);
				}
				else
				{
					VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
					if (VFI_InitTrans(ref Serial_Port, ref VFI_RespCode, ref VFI_RespMess))
					{
						// The "{0}" slot receives the MAC inside SendReqPkt.
						string strData = Instruction + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetCardData Exchange pos error.", VFI_TID);
							VFI_GetCardData_Err = false;
						}
						else if (!ResPktProcess(Serial_Port, Instruction, checked((int)Settings.TxnTimeout)))
						{
							Trace("VFI_GetCardData process error.", VFI_TID);
							VFI_GetCardData_Err = false;
						}
						else
						{
							VFI_GetCardData_Err = true;
						}
					}
				}
				if (!Close_Port(ref Serial_Port, VFI_GetCardData_Err))
				{
					Trace("VFI_GetCardData Disconnect Err", VFI_TID);
					return false;
				}
				if (VFI_GetCardData_Err)
					Trace("VFI_GetCardData Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception2 = ex;
				VFI_RespCode = "99";
				VFI_RespMess = exception2.Message;
				Trace("VFI_GetCardData :" + exception2.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetCardData_Err;
		}

		/// <summary>
		/// Cancel ongoing Transaction (Non public API – Only to be used for Export)
		/// </summary>
		/// <param name="Terminalid">
		/// tid
		/// </param>
		/// <param name="ECRRcptNum">
		/// ECR Receipt Number to be cancelled.
		/// </param>
		/// <returns>
		/// Boolean
		/// </returns>
		public bool VFI_TxnCancel(string Terminalid, string ECRRcptNum)
		{
			// This wraps the message-based overload. An exception from it is traced and turned
			// into false.
			clsMembers objMsg = new clsMembers();
			try
			{
				objMsg.VFI_TID = Terminalid;
				objMsg.VFI_ECRRcptNum = ECRRcptNum;
				bool result = VFI_TxnCancel(objMsg);
				return result;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Trace("VFI_TxnCancel :" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return false;
		}

		/// <summary>
		///  send packet
		/// </summary>
		private bool SendReqPkt(ref SerialPort Serial_Port, string strData, bool flgDelay = true)
		{
			// The frame is STX, then the ASCII payload, then ETX, then one LRC byte, built in a
			// fixed 1024-byte buffer. A payload of more than 1021 characters does not fit; the
			// write throws, is caught, and the method returns false.
			bool SendReqPkt_Err = false;
			byte[] tmpData = new byte[1024];
			int tmpIndex = 0;
			try
			{
				if (flgDelay)
				{
					// DelayTimeout is in seconds. The multiplication is checked, so a value large
					// enough to overflow int milliseconds throws and is caught here, and nothing
					// is sent.
					Thread.Sleep(checked(Settings.DelayTimeout * 1000));
					if (Settings.flgDoEvent)
					{
						Application.DoEvents();
					}
				}
				tmpData[tmpIndex] = STX[0];
				int tmpIndex2 = checked(tmpIndex + 1);
				// The MAC is computed from the instance's current fields at send time, so those
				// fields must already hold the values for this request. Only its first 8
				// characters are placed in the frame.
				VFI_MAC = CalculateMAC();
				if (VFI_MAC.Length >= 8)
				{
					VFI_MAC = VFI_MAC.Substring(0, 8);
				}
				// The MAC is substituted before any encryption, so when flgEnc is on the MAC
				// travels inside the encrypted payload.
				strData = string.Format(strData, VFI_MAC);
				if (flgEnc)
				{
					strData = EncryPkt(strData);
				}
				Encoding.ASCII.GetBytes(strData, 0, strData.Length, tmpData, tmpIndex2);
				int tmpIndex3 = checked(tmpIndex2 + strData.Length);
				tmpData[tmpIndex3] = ETX[0];
				int tmpIndex4 = checked(tmpIndex3 + 1);
				// The LRC is computed over the bytes before index tmpIndex4, meaning STX, the
				// payload and ETX, and is stored just after ETX.
				tmpData[tmpIndex4] = GetLrc(tmpData, tmpIndex4);
				tmpIndex = checked(tmpIndex4 + 1);
				// The frame length is converted to short with a checked cast. The 1024-byte buffer
				// keeps it far below the short limit.
				if (!ExchangePkt(ref Serial_Port, tmpData, checked((short)tmpIndex)))
				{
					Trace("SendReqPkt Exchange pos error.", VFI_TID);
				}
				else
				{
					SendReqPkt_Err = true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Trace("SendReqPkt error :" + exception.Message, VFI_TID);
				Trace("SendReqPkt error :" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return SendReqPkt_Err;
		}

		/// <summary>
		/// This matches the overload above, except that ExchangePkt receives the caller's response
		/// code and message by reference.
		/// </summary>
		private bool SendReqPkt(ref SerialPort Serial_Port, string strData, ref string RespCode, ref string RespMess, bool flgDelay = true)
		{
			bool SendReqPkt_Err = false;
			byte[] tmpData = new byte[1024];
			int tmpIndex = 0;
			try
			{
				if (flgDelay)
				{
					Thread.Sleep(checked(Settings.DelayTimeout * 1000));
					if (Settings.flgDoEvent)
					{
						Application.DoEvents();
					}
				}
				tmpData[tmpIndex] = STX[0];
				int tmpIndex2 = checked(tmpIndex + 1);
				VFI_MAC = CalculateMAC();
				if (VFI_MAC.Length >= 8)
				{
					VFI_MAC = VFI_MAC.Substring(0, 8);
				}
				strData = string.Format(strData, VFI_MAC);
				if (flgEnc)
				{
					strData = EncryPkt(strData);
				}
				Encoding.ASCII.GetBytes(strData, 0, strData.Length, tmpData, tmpIndex2);
				int tmpIndex3 = checked(tmpIndex2 + strData.Length);
				tmpData[tmpIndex3] = ETX[0];
				int tmpIndex4 = checked(tmpIndex3 + 1);
				// The LRC covers STX, the payload and ETX, as in the other overload.
				tmpData[tmpIndex4] = GetLrc(tmpData, tmpIndex4);
				tmpIndex = checked(tmpIndex4 + 1);
				if (!ExchangePkt(ref Serial_Port, tmpData, checked((short)tmpIndex), ref RespCode, ref RespMess))
				{
					Trace("SendReqPkt Exchange pos error.", VFI_TID);
				}
				else
				{
					SendReqPkt_Err = true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Trace("SendReqPkt error :" + exception.Message, VFI_TID);
				Trace("SendReqPkt error :" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return SendReqPkt_Err;
		}

		/// <summary>
		///  response pakt
		/// </summary>
		private bool ResPktProcess(SerialPort Serial_Port, string strMsgType, int tTimeout)
		{
			string DataType = "";
			bool ResPktProcess_Err = false;
			try
			{
				// One deadline covers the whole exchange, including acknowledgements and
				// intermediate reports. It is passed by reference so that RxBlock works against
				// the same end time on every block.
				DateTime EndTime = DateAndTime.Now.AddSeconds(tTimeout);
				byte[] RxData = new byte[0];
				while (true)
				{
					int size;
					// A size below 1 means no block was received. The code is set to "99", and
					// RxBlock leaves its message in VFI_RespMess.
					if ((size = RxBlock(ref Serial_Port, ref RxData, ref EndTime, ref VFI_RespMess, strMsgType)) < 1)
					{
						VFI_RespCode = "99";
						break;
					}
					if (!ProcessBlock(RxData, size, ref DataType))
					{
						VFI_RespCode = "97";
						VFI_RespMess = "Process Error";
						Trace("ProcessBlock Error.", VFI_TID);
						break;
					}
					// A "06" block does not end the exchange. It records the current instruction
					// and the loop keeps waiting for the reply.
					if (Operators.CompareString("06", DataType, false) == 0)
					{
						Set_CurrentInstruction = strInstruction;
						continue;
					}
					// For an "I05" block, SplitImdRpt handles the intermediate report data. The
					// loop keeps reading only while that call returns true.
					if (Operators.CompareString("I05", DataType, false) == 0)
					{
						if (SplitImdRpt(ref Serial_Port, strCustData, SeqType))
						{
							continue;
						}
						break;
					}
					// The exchange succeeds when the block type equals the requested type, or when
					// the type starts with "I". An empty DataType makes Substring throw, and the
					// catch below turns that into false.
					if (Operators.CompareString(strMsgType, DataType, false) == 0 || Operators.CompareString(DataType.Substring(0, 1), "I05".Substring(0, 1), false) == 0)
					{
						ResPktProcess_Err = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Trace("ResPktProcess error :" + exception.Message, VFI_TID);
				Trace("ResPktProcess error :" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return ResPktProcess_Err;
		}

		/// <summary>
		/// This matches ResPktProcess, with the same timeout and block handling.
		/// </summary>
		private bool ResPktProcess1(SerialPort Serial_Port, string strMsgType, int tTimeout)
		{
			string DataType = "";
			bool ResPktProcess_Err = false;
			try
			{
				DateTime EndTime = DateAndTime.Now.AddSeconds(tTimeout);
				byte[] RxData = new byte[0];
				while (true)
				{
					int size;
					if ((size = RxBlock(ref Serial_Port, ref RxData, ref EndTime, ref VFI_RespMess, strMsgType)) < 1)
					{
						VFI_RespCode = "99";
						break;
					}
					if (!ProcessBlock(RxData, size, ref DataType))
					{
						VFI_RespCode = "97";
						VFI_RespMess = "Process Error";
						Trace("ProcessBlock Error.", VFI_TID);
						break;
					}
					if (Operators.CompareString("06", DataType, false) == 0)
					{
						Set_CurrentInstruction = strInstruction;
						continue;
					}
					if (Operators.CompareString("I05", DataType, false) == 0)
					{
						if (SplitImdRpt(ref Serial_Port, strCustData, SeqType))
						{
							continue;
						}
						break;
					}
					if (Operators.CompareString(strMsgType, DataType, false) == 0 || Operators.CompareString(DataType.Substring(0, 1), "I05".Substring(0, 1), false) == 0)
					{
						ResPktProcess_Err = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Trace("ResPktProcess error :" + exception.Message, VFI_TID);
				Trace("ResPktProcess error :" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return ResPktProcess_Err;
		}

		/// <summary>
		/// VFI_InitTrans
		/// </summary>
		private bool VFI_InitTrans(ref SerialPort Serial_Port, ref string RespCode, ref string RespMess)
		{
			// The init request is built from CVFI_Imd_RptType1, the terminal id and the timestamp.
			// It is sent without the pre-send delay.
			string Instruction = CVFI_Imd_RptType1;
			try
			{
				Trace("InitTrans starts.", VFI_TID);
				string strData = Instruction + "," + VFI_TID + "," + VFI_TxnDateTime + ",";
				if (!SendReqPkt(ref Serial_Port, strData, false))
				{
					Trace("InitTrans Exchange pos error.", VFI_TID);
				}
				else if (!ResPktProcess(Serial_Port, Instruction, checked((int)Settings.TxnTimeout)))
				{
					Trace("VFI_GetAuth process error.", VFI_TID);
				}
				else
				{
					Trace("InitTrans success.", VFI_TID);
					// After a successful init, the response is reset to "99" so the transaction
					// that follows must produce its own result code.
					VFI_RespCode = "99";
					VFI_RespMess = "System Error";
					return true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				// Only the exception path writes to the caller's RespCode and RespMess. The other
				// failure paths leave them as they were and just return false.
				RespCode = "99";
				RespMess = exception.Message;
				Trace(" InitTrans Err:" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return false;
		}

		/// <summary>
		/// VFI_GetAuth (Internal Use)
		/// </summary>
		/// <param name="TransType">
		/// Transaction Type :Sale ,Preauth,cash@pos,cashadva,txnenuiry,balenq,refund,precomple
		/// </param>
		/// <param name="TerminalID">
		/// tid
		/// </param>
		/// <param name="Amount">
		/// Transaction Amount
		/// </param>
		/// <param name="TxnComplitionAmount">
		/// Preauth Precomple Amount
		/// </param>
		/// <param name="OrgionalRcptNum">
		/// ECR Receipt Number to be cancelled.
		/// </param>
		/// <param name="ECRRcptNum">
		/// ecr receipt number
		/// </param>
		/// <returns>
		/// boolean
		/// </returns>
		/// <exam>
		/// vfiecr.belterix_getauth("sale", "123456", "40000", "0","", "4354", resp, remarks)
		/// </exam>
		public bool VFI_GetAuth(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string OrgionalRcptNum, string ECRRcptNum, ref string RespCode, ref string RespMess)
		{
			clsMembers Msg = new clsMembers();
			// When flwNow is true, the finally block writes the default XML with code "02" whether
			// or not the call threw.
			bool flwNow = false;
			try
			{
				Msg.VFI_TransType = TransType;
				Msg.VFI_TID = TerminalID;
				Msg.VFI_Amount = Amount;
				Msg.VFI_TIPAmount = VFI_TIPAmount;
				Msg.VFI_CompAmount = TxnComplitionAmount;
				Msg.VFI_PreauthComplAmount = TxnComplitionAmount;
				Msg.VFI_OrgionalRcptNum = OrgionalRcptNum;
				Msg.VFI_ECRRcptNum = ECRRcptNum;
				Msg.VFI_AddInInfo1 = VFI_AddInInfo1;
				Msg.VFI_AddInInfo2 = VFI_AddInInfo2;
				Msg.VFI_AddInInfo3 = VFI_AddInInfo3;
				Msg.VFI_AddInInfo4 = VFI_AddInInfo4;
				Msg.VFI_AddInInfo5 = VFI_AddInInfo5;
				Msg.VFI_VASRefId = VFI_VASRefId;
				// The message-based overload returns a new message object. SetResData copies its
				// results onto this instance before the codes are read back.
				Msg = VFI_GetAuth(Msg, flwNow);
				SetResData(Msg);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				// An exception is reported as "99" with the exception text, both on the message
				// and on the instance fields. The return value is then Msg.Result as it stands.
				Msg.VFI_RespCode = "99";
				Msg.VFI_RespMess = exception.Message;
				VFI_RespCode = Msg.VFI_RespCode;
				VFI_RespMess = Msg.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flwNow)
				{
					GenerateDefaultXml("02", Msg);
				}
			}
			return Msg.Result;
		}

		/// <summary>
		/// Use for export purpose only,it is not included in public API 
		/// </summary>
		public bool VFI_GetAuth(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string AddInInfo1, string AddInInfo2, string AddInInfo3, string AddInInfo4, string AddInInfo5)
		{
			clsMembers Msg = new clsMembers();
			// When flwNow is true, the finally block writes the default XML with code "02" whether
			// or not the call threw.
			bool flwNow = false;
			try
			{
				Msg.VFI_TransType = TransType;
				Msg.VFI_TID = TerminalID;
				Msg.VFI_Amount = Amount;
				Msg.VFI_CompAmount = TxnComplitionAmount;
				Msg.VFI_OrgionalRcptNum = OrgionalRcptNum;
				Msg.VFI_PreauthComplAmount = TxnComplitionAmount;
				Msg.VFI_TIPAmount = TxnTIPAmount;
				Msg.VFI_ECRRcptNum = ECRRcptNum;
				Msg.VFI_RetRefNo = RetRefNo;
				Msg.VFI_VoucherNo = VoucherNo;
				Msg.VFI_Surcharge = Surcharge;
				Msg.VFI_AddInInfo1 = AddInInfo1;
				Msg.VFI_AddInInfo2 = AddInInfo2;
				Msg.VFI_AddInInfo3 = AddInInfo3;
				Msg.VFI_AddInInfo4 = AddInInfo4;
				Msg.VFI_AddInInfo5 = AddInInfo5;
				Msg.VFI_VASRefId = VFI_VASRefId;
				Msg = VFI_GetAuth(Msg, flwNow);
				SetResData(Msg);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Msg.VFI_RespCode = "99";
				Msg.VFI_RespMess = exception.Message;
				VFI_RespCode = Msg.VFI_RespCode;
				VFI_RespMess = Msg.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flwNow)
				{
					GenerateDefaultXml("02", Msg);
				}
			}
			return Msg.Result;
		}

		/// <summary>
		/// void transaction
		/// </summary>
		public bool VFI_VoidTrans(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum, ref string RespCode, ref string RespMess)
		{
			clsMembers Msg = new clsMembers();
			// When flwNow is true, the finally block writes the default XML with code "03".
			bool flwNow = false;
			try
			{
				Msg.VFI_TID = TerminalID;
				Msg.VFI_Amount = Amount;
				Msg.VFI_VoidReceiptNum = VoidRcptNum;
				Msg.VFI_ECRRcptNum = ECRRcptNum;
				Msg = VFI_VoidTrans(Msg, flwNow);
				SetResData(Msg);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Msg.VFI_RespCode = "99";
				Msg.VFI_RespMess = exception.Message;
				VFI_RespCode = Msg.VFI_RespCode;
				VFI_RespMess = Msg.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flwNow)
				{
					GenerateDefaultXml("03", Msg);
				}
			}
			return Msg.Result;
		}

		public bool VFI_Settle(string TerminalID, ref string RespCode, ref string RespMess)
		{
			clsMembers Msg = new clsMembers();
			// When flwNow is true, the finally block writes the default XML with code "04".
			bool flwNow = false;
			try
			{
				Msg.VFI_TID = TerminalID;
				Msg = VFI_Settle(Msg, flwNow);
				SetResData(Msg);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Msg.VFI_RespCode = "99";
				Msg.VFI_RespMess = exception.Message;
				VFI_RespCode = Msg.VFI_RespCode;
				VFI_RespMess = Msg.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flwNow)
				{
					GenerateDefaultXml("04", Msg);
				}
			}
			return Msg.Result;
		}

		/// <summary>
		/// VFI_report
		/// </summary>
		public bool VFI_Report(string TerminalID, string ReportType, ref string RespCode, ref string RespMess)
		{
			clsMembers Msg = new clsMembers();
			// When flwNow is true, the finally block writes the default XML with code "05".
			bool flwNow = false;
			try
			{
				Msg.VFI_TID = TerminalID;
				Msg.VFI_ReportType = ReportType;
				Msg = VFI_Report(Msg, flwNow);
				SetResData(Msg);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				Msg.VFI_RespCode = "99";
				Msg.VFI_RespMess = exception.Message;
				VFI_RespCode = Msg.VFI_RespCode;
				VFI_RespMess = Msg.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flwNow)
				{
					GenerateDefaultXml("05", Msg);
				}
			}
			return Msg.Result;
		}

		public bool VFI_GetWaitTime(string TID, ref string RespCode, ref string RespMess)
		{
			bool VFI_GetWaitTime_Err = false;
			try
			{
				// The terminal id is stored on the instance because the parameterless call reads
				// VFI_TID. The caller's response parameters are filled from the instance
				// fields afterwards.
				VFI_TID = TID;
				VFI_GetWaitTime_Err = VFI_GetWaitTime();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				RespCode = "99";
				RespMess = exception.Message;
				Trace("VFI_GetReversal1 Err:" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetWaitTime_Err;
		}

		public bool VFI_GetReversal(string TID, ref string RespCode, ref string RespMess)
		{
			bool VFI_GetReversal_Err = false;
			try
			{
				// VFI_GetReversal reads VFI_TID from the instance and normalizes it to 8
				// characters, so this field keeps the padded value after the call.
				VFI_TID = TID;
				VFI_GetReversal_Err = VFI_GetReversal();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				RespCode = "99";
				RespMess = exception.Message;
				Trace("VFI_GetReversal1 Err:" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetReversal_Err;
		}

		public bool VFI_GetRefund(string TID, ref string RespCode, ref string RespMess)
		{
			bool VFI_GetRefund_Err = false;
			try
			{
				// The terminal id is stored on the instance, which the parameterless refund call
				// reads and normalizes.
				VFI_TID = TID;
				VFI_GetRefund_Err = VFI_GetRefund();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				RespCode = "99";
				RespMess = exception.Message;
				Trace("VFI_GetRefund1 Err:" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetRefund_Err;
		}

		public bool VFI_GetCardData(string TID, ref string RespCode, ref string RespMess)
		{
			bool VFI_GetCardData_Err = false;
			try
			{
				// The terminal id is stored on the instance, which the parameterless card-data
				// call reads and normalizes.
				VFI_TID = TID;
				VFI_GetCardData_Err = VFI_GetCardData();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Exception exception = ex;
				RespCode = "99";
				RespMess = exception.Message;
				Trace("VFI_GetCardData1 Err:" + exception.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return VFI_GetCardData_Err;
		}
	}
}
