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
			bool flgOk;
			// When flgWaitRes is set, the request goes through TCP_GetReversal and the serial
			// sequence below is skipped. Any exception on that route returns false with code "99".
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers clsMem = new clsMembers();
					clsMem.VFI_TID = this.VFI_TID;
					clsMem = this.TCP_GetReversal(clsMem);
					this.SetResData(clsMem);
					flgOk = clsMem.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					flgOk = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetReversal :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return flgOk;
			}
			flgOk = false;
			string strMsgType = MsgType.CVFI_Reversal;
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
						string strData = strMsgType + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetReversal Exchange pos error.", VFI_TID);
							flgOk = false;
						}
						else if (!ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout))
						{
							Trace("VFI_GetReversal process error.", VFI_TID);
							flgOk = false;
						}
						else
						{
							flgOk = true;
						}
					}
				}
				// After the port stage, the return value is true only when the reply was processed
				// and Close_Port succeeds. The terminal's outcome is carried in VFI_RespCode and
				// VFI_RespMess.
				if (!Close_Port(ref Serial_Port, flgOk))
				{
					Trace("VFI_GetReversal Disconnect Err", VFI_TID);
					return false;
				}
				if (flgOk)
					Trace("VFI_GetReversal Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				VFI_RespCode = "99";
				VFI_RespMess = ex.Message;
				Trace("VFI_GetReversal :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		public bool VFI_GetRefund()
		{
			bool flgOk;
			// This works like VFI_GetReversal, with message type "09" and the TCP_GetRefund
			// route.
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers clsMem = new clsMembers();
					clsMem.VFI_TID = this.VFI_TID;
					clsMem = this.TCP_GetRefund(clsMem);
					this.SetResData(clsMem);
					flgOk = clsMem.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					flgOk = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetRefund :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return flgOk;
			}
			flgOk = false;
			string strMsgType = MsgType.CVFI_Refund;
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
						string strData = strMsgType + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetRefund Exchange pos error.", VFI_TID);
							flgOk = false;
						}
						else if (!ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout))
						{
							Trace("VFI_GetRefund process error.", VFI_TID);
							flgOk = false;
						}
						else
						{
							flgOk = true;
						}
					}
				}
				if (!Close_Port(ref Serial_Port, flgOk))
				{
					Trace("VFI_GetRefund Disconnect Err", VFI_TID);
					return false;
				}
				if (flgOk)
					Trace("VFI_GetRefund Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				VFI_RespCode = "99";
				VFI_RespMess = ex.Message;
				Trace("VFI_GetRefund :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		public bool VFI_GetCardData()
		{
			bool flgOk;
			// This works like VFI_GetReversal, with message type "10" and the TCP_GetCardData
			// route.
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers clsMem = new clsMembers();
					clsMem.VFI_TID = this.VFI_TID;
					clsMem = this.TCP_GetCardData(clsMem);
					this.SetResData(clsMem);
					flgOk = clsMem.Result;
				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					flgOk = false;
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetCardData :" + ex.ToString(), VFI_TID);
					ProjectData.ClearProjectError();
				}
				return flgOk;
			}
			flgOk = false;
			string strMsgType = MsgType.CVFI_CardData;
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
						string strData = strMsgType + "," + VFI_TID + ",{0},";
						if (!SendReqPkt(ref Serial_Port, strData, Settings.Delay))
						{
							VFI_RespCode = "Z7";
							VFI_RespMess = "Send Error";
							Trace("VFI_GetCardData Exchange pos error.", VFI_TID);
							flgOk = false;
						}
						else if (!ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout))
						{
							Trace("VFI_GetCardData process error.", VFI_TID);
							flgOk = false;
						}
						else
						{
							flgOk = true;
						}
					}
				}
				if (!Close_Port(ref Serial_Port, flgOk))
				{
					Trace("VFI_GetCardData Disconnect Err", VFI_TID);
					return false;
				}
				if (flgOk)
					Trace("VFI_GetCardData Success", VFI_TID);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				VFI_RespCode = "99";
				VFI_RespMess = ex.Message;
				Trace("VFI_GetCardData :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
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
			clsMembers clsMem = new clsMembers();
			try
			{
				clsMem.VFI_TID = Terminalid;
				clsMem.VFI_ECRRcptNum = ECRRcptNum;
				return VFI_TxnCancel(clsMem);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Trace("VFI_TxnCancel :" + ex.ToString(), VFI_TID);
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
			bool flgOk = false;
			byte[] TxData = new byte[1024];
			int iPos = 0;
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
				TxData[iPos] = STX[0];
				int iPayload = checked(iPos + 1);
				// The MAC is computed from the instance's current fields at send time, so those
				// fields must already hold the values for this request. Only its first 8
				// characters are placed in the frame.
				VFI_MAC = CalculateMAC();
				if (VFI_MAC.Length >= MacLen)
				{
					VFI_MAC = VFI_MAC.Substring(0, MacLen);
				}
				// The MAC is substituted before any encryption, so when flgEnc is on the MAC
				// travels inside the encrypted payload.
				strData = string.Format(strData, VFI_MAC);
				if (flgEnc)
				{
					strData = EncryPkt(strData);
				}
				Encoding.ASCII.GetBytes(strData, 0, strData.Length, TxData, iPayload);
				int iEtx = checked(iPayload + strData.Length);
				TxData[iEtx] = ETX[0];
				int iLrc = checked(iEtx + 1);
				// The LRC is computed over the bytes before index iLrc, meaning STX, the
				// payload and ETX, and is stored just after ETX.
				TxData[iLrc] = GetLrc(TxData, iLrc);
				iPos = checked(iLrc + 1);
				// The frame length is converted to short with a checked cast. The 1024-byte buffer
				// keeps it far below the short limit.
				if (!ExchangePkt(ref Serial_Port, TxData, checked((short)iPos)))
				{
					Trace("SendReqPkt Exchange pos error.", VFI_TID);
				}
				else
				{
					flgOk = true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Trace("SendReqPkt error :" + ex.Message, VFI_TID);
				Trace("SendReqPkt error :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		/// <summary>
		/// This matches the overload above, except that ExchangePkt receives the caller's response
		/// code and message by reference.
		/// </summary>
		private bool SendReqPkt(ref SerialPort Serial_Port, string strData, ref string RespCode, ref string RespMess, bool flgDelay = true)
		{
			bool flgOk = false;
			byte[] TxData = new byte[1024];
			int iPos = 0;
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
				TxData[iPos] = STX[0];
				int iPayload = checked(iPos + 1);
				VFI_MAC = CalculateMAC();
				if (VFI_MAC.Length >= MacLen)
				{
					VFI_MAC = VFI_MAC.Substring(0, MacLen);
				}
				strData = string.Format(strData, VFI_MAC);
				if (flgEnc)
				{
					strData = EncryPkt(strData);
				}
				Encoding.ASCII.GetBytes(strData, 0, strData.Length, TxData, iPayload);
				int iEtx = checked(iPayload + strData.Length);
				TxData[iEtx] = ETX[0];
				int iLrc = checked(iEtx + 1);
				// The LRC covers STX, the payload and ETX, as in the other overload.
				TxData[iLrc] = GetLrc(TxData, iLrc);
				iPos = checked(iLrc + 1);
				if (!ExchangePkt(ref Serial_Port, TxData, checked((short)iPos), ref RespCode, ref RespMess))
				{
					Trace("SendReqPkt Exchange pos error.", VFI_TID);
				}
				else
				{
					flgOk = true;
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Trace("SendReqPkt error :" + ex.Message, VFI_TID);
				Trace("SendReqPkt error :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		/// <summary>
		///  response pakt
		/// </summary>
		private bool ResPktProcess(SerialPort Serial_Port, string strMsgType, int tTimeout)
		{
			string strRxDataType = "";
			bool flgOk = false;
			try
			{
				// One deadline covers the whole exchange, including acknowledgements and
				// intermediate reports. It is passed by reference so that RxBlock works against
				// the same end time on every block.
				DateTime dtTimeout = DateAndTime.Now.AddSeconds(tTimeout);
				byte[] RxPkt = new byte[0];
				while (true)
				{
					int iLen;
					// An iLen below 1 means no block was received. The code is set to "99", and
					// RxBlock leaves its message in VFI_RespMess.
					if ((iLen = RxBlock(ref Serial_Port, ref RxPkt, ref dtTimeout, ref VFI_RespMess, strMsgType)) < 1)
					{
						VFI_RespCode = "99";
						break;
					}
					if (!ProcessBlock(RxPkt, iLen, ref strRxDataType))
					{
						VFI_RespCode = "97";
						VFI_RespMess = "Process Error";
						Trace("ProcessBlock Error.", VFI_TID);
						break;
					}
					// A "06" block does not end the exchange. It records the current instruction
					// and the loop keeps waiting for the reply.
					if (Operators.CompareString(MsgType.CVFI_Instruction, strRxDataType, false) == 0)
					{
						Set_CurrentInstruction = strInstruction;
						continue;
					}
					// For an "I05" block, SplitImdRpt handles the intermediate report data. The
					// loop keeps reading only while that call returns true.
					if (Operators.CompareString(MsgType.CVFI_Imd_RptFile, strRxDataType, false) == 0)
					{
						if (SplitImdRpt(ref Serial_Port, strCustData, SeqType))
						{
							continue;
						}
						break;
					}
					// The exchange succeeds when the block type equals the requested type, or when
					// the type starts with "I". An empty strRxDataType makes Substring throw, and the
					// catch below turns that into false.
					if (Operators.CompareString(strMsgType, strRxDataType, false) == 0 || Operators.CompareString(strRxDataType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1), false) == 0)
					{
						flgOk = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Trace("ResPktProcess error :" + ex.Message, VFI_TID);
				Trace("ResPktProcess error :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		/// <summary>
		/// This matches ResPktProcess, with the same timeout and block handling.
		/// </summary>
		private bool ResPktProcess1(SerialPort Serial_Port, string strMsgType, int tTimeout)
		{
			string strRxDataType = "";
			bool flgOk = false;
			try
			{
				DateTime dtTimeout = DateAndTime.Now.AddSeconds(tTimeout);
				byte[] RxPkt = new byte[0];
				while (true)
				{
					int iLen;
					if ((iLen = RxBlock(ref Serial_Port, ref RxPkt, ref dtTimeout, ref VFI_RespMess, strMsgType)) < 1)
					{
						VFI_RespCode = "99";
						break;
					}
					if (!ProcessBlock(RxPkt, iLen, ref strRxDataType))
					{
						VFI_RespCode = "97";
						VFI_RespMess = "Process Error";
						Trace("ProcessBlock Error.", VFI_TID);
						break;
					}
					if (Operators.CompareString(MsgType.CVFI_Instruction, strRxDataType, false) == 0)
					{
						Set_CurrentInstruction = strInstruction;
						continue;
					}
					if (Operators.CompareString(MsgType.CVFI_Imd_RptFile, strRxDataType, false) == 0)
					{
						if (SplitImdRpt(ref Serial_Port, strCustData, SeqType))
						{
							continue;
						}
						break;
					}
					if (Operators.CompareString(strMsgType, strRxDataType, false) == 0 || Operators.CompareString(strRxDataType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1), false) == 0)
					{
						flgOk = true;
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				Trace("ResPktProcess error :" + ex.Message, VFI_TID);
				Trace("ResPktProcess error :" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		/// <summary>
		/// VFI_InitTrans
		/// </summary>
		private bool VFI_InitTrans(ref SerialPort Serial_Port, ref string RespCode, ref string RespMess)
		{
			// The init request is built from MsgType.CVFI_InitTrans, the terminal id and the timestamp.
			// It is sent without the pre-send delay.
			string strMsgType = MsgType.CVFI_InitTrans;
			try
			{
				Trace("InitTrans starts.", VFI_TID);
				string strData = strMsgType + "," + VFI_TID + "," + VFI_TxnDateTime + ",";
				if (!SendReqPkt(ref Serial_Port, strData, false))
				{
					Trace("InitTrans Exchange pos error.", VFI_TID);
				}
				else if (!ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout))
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
				// Only the exception path writes to the caller's RespCode and RespMess. The other
				// failure paths leave them as they were and just return false.
				RespCode = "99";
				RespMess = ex.Message;
				Trace(" InitTrans Err:" + ex.ToString(), VFI_TID);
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
			clsMembers clsMem = new clsMembers();
			// When flgXml is true, the finally block writes the default XML with code "02" whether
			// or not the call threw.
			bool flgXml = false;
			try
			{
				clsMem.VFI_TransType = TransType;
				clsMem.VFI_TID = TerminalID;
				clsMem.VFI_Amount = Amount;
				clsMem.VFI_TIPAmount = VFI_TIPAmount;
				clsMem.VFI_CompAmount = TxnComplitionAmount;
				clsMem.VFI_PreauthComplAmount = TxnComplitionAmount;
				clsMem.VFI_OrgionalRcptNum = OrgionalRcptNum;
				clsMem.VFI_ECRRcptNum = ECRRcptNum;
				clsMem.VFI_AddInInfo1 = VFI_AddInInfo1;
				clsMem.VFI_AddInInfo2 = VFI_AddInInfo2;
				clsMem.VFI_AddInInfo3 = VFI_AddInInfo3;
				clsMem.VFI_AddInInfo4 = VFI_AddInInfo4;
				clsMem.VFI_AddInInfo5 = VFI_AddInInfo5;
				clsMem.VFI_VASRefId = VFI_VASRefId;
				// The message-based overload returns a new message object. SetResData copies its
				// results onto this instance before the codes are read back.
				clsMem = VFI_GetAuth(clsMem, flgXml);
				SetResData(clsMem);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				// An exception is reported as "99" with the exception text, both on the message
				// and on the instance fields. The return value is then clsMem.Result as it stands.
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flgXml)
				{
					GenerateDefaultXml(MsgType.CVFI_GetAuth, clsMem);
				}
			}
			return clsMem.Result;
		}

		/// <summary>
		/// Use for export purpose only,it is not included in public API 
		/// </summary>
		public bool VFI_GetAuth(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string AddInInfo1, string AddInInfo2, string AddInInfo3, string AddInInfo4, string AddInInfo5)
		{
			clsMembers clsMem = new clsMembers();
			// When flgXml is true, the finally block writes the default XML with code "02" whether
			// or not the call threw.
			bool flgXml = false;
			try
			{
				clsMem.VFI_TransType = TransType;
				clsMem.VFI_TID = TerminalID;
				clsMem.VFI_Amount = Amount;
				clsMem.VFI_CompAmount = TxnComplitionAmount;
				clsMem.VFI_OrgionalRcptNum = OrgionalRcptNum;
				clsMem.VFI_PreauthComplAmount = TxnComplitionAmount;
				clsMem.VFI_TIPAmount = TxnTIPAmount;
				clsMem.VFI_ECRRcptNum = ECRRcptNum;
				clsMem.VFI_RetRefNo = RetRefNo;
				clsMem.VFI_VoucherNo = VoucherNo;
				clsMem.VFI_Surcharge = Surcharge;
				clsMem.VFI_AddInInfo1 = AddInInfo1;
				clsMem.VFI_AddInInfo2 = AddInInfo2;
				clsMem.VFI_AddInInfo3 = AddInInfo3;
				clsMem.VFI_AddInInfo4 = AddInInfo4;
				clsMem.VFI_AddInInfo5 = AddInInfo5;
				clsMem.VFI_VASRefId = VFI_VASRefId;
				clsMem = VFI_GetAuth(clsMem, flgXml);
				SetResData(clsMem);
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flgXml)
				{
					GenerateDefaultXml(MsgType.CVFI_GetAuth, clsMem);
				}
			}
			return clsMem.Result;
		}

		/// <summary>
		/// void transaction
		/// </summary>
		public bool VFI_VoidTrans(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum, ref string RespCode, ref string RespMess)
		{
			clsMembers clsMem = new clsMembers();
			// When flgXml is true, the finally block writes the default XML with code "03".
			bool flgXml = false;
			try
			{
				clsMem.VFI_TID = TerminalID;
				clsMem.VFI_Amount = Amount;
				clsMem.VFI_VoidReceiptNum = VoidRcptNum;
				clsMem.VFI_ECRRcptNum = ECRRcptNum;
				clsMem = VFI_VoidTrans(clsMem, flgXml);
				SetResData(clsMem);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flgXml)
				{
					GenerateDefaultXml(MsgType.CVFI_VoidTrans, clsMem);
				}
			}
			return clsMem.Result;
		}

		public bool VFI_Settle(string TerminalID, ref string RespCode, ref string RespMess)
		{
			clsMembers clsMem = new clsMembers();
			// When flgXml is true, the finally block writes the default XML with code "04".
			bool flgXml = false;
			try
			{
				clsMem.VFI_TID = TerminalID;
				clsMem = VFI_Settle(clsMem, flgXml);
				SetResData(clsMem);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flgXml)
				{
					GenerateDefaultXml(MsgType.CVFI_Settle, clsMem);
				}
			}
			return clsMem.Result;
		}

		/// <summary>
		/// VFI_report
		/// </summary>
		public bool VFI_Report(string TerminalID, string ReportType, ref string RespCode, ref string RespMess)
		{
			clsMembers clsMem = new clsMembers();
			// When flgXml is true, the finally block writes the default XML with code "05".
			bool flgXml = false;
			try
			{
				clsMem.VFI_TID = TerminalID;
				clsMem.VFI_ReportType = ReportType;
				clsMem = VFI_Report(clsMem, flgXml);
				SetResData(clsMem);
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				ProjectData.ClearProjectError();
			}
			finally
			{
				if (flgXml)
				{
					GenerateDefaultXml(MsgType.CVFI_Report, clsMem);
				}
			}
			return clsMem.Result;
		}

		public bool VFI_GetWaitTime(string TID, ref string RespCode, ref string RespMess)
		{
			bool flgOk = false;
			try
			{
				// The terminal id is stored on the instance because the parameterless call reads
				// VFI_TID. The caller's response parameters are filled from the instance
				// fields afterwards.
				VFI_TID = TID;
				flgOk = VFI_GetWaitTime();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				RespCode = "99";
				RespMess = ex.Message;
				Trace("VFI_GetReversal1 Err:" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		public bool VFI_GetReversal(string TID, ref string RespCode, ref string RespMess)
		{
			bool flgOk = false;
			try
			{
				// VFI_GetReversal reads VFI_TID from the instance and normalizes it to 8
				// characters, so this field keeps the padded value after the call.
				VFI_TID = TID;
				flgOk = VFI_GetReversal();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				RespCode = "99";
				RespMess = ex.Message;
				Trace("VFI_GetReversal1 Err:" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		public bool VFI_GetRefund(string TID, ref string RespCode, ref string RespMess)
		{
			bool flgOk = false;
			try
			{
				// The terminal id is stored on the instance, which the parameterless refund call
				// reads and normalizes.
				VFI_TID = TID;
				flgOk = VFI_GetRefund();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				RespCode = "99";
				RespMess = ex.Message;
				Trace("VFI_GetRefund1 Err:" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}

		public bool VFI_GetCardData(string TID, ref string RespCode, ref string RespMess)
		{
			bool flgOk = false;
			try
			{
				// The terminal id is stored on the instance, which the parameterless card-data
				// call reads and normalizes.
				VFI_TID = TID;
				flgOk = VFI_GetCardData();
				RespCode = VFI_RespCode;
				RespMess = VFI_RespMess;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				RespCode = "99";
				RespMess = ex.Message;
				Trace("VFI_GetCardData1 Err:" + ex.ToString(), VFI_TID);
				ProjectData.ClearProjectError();
			}
			return flgOk;
		}
	}
}
