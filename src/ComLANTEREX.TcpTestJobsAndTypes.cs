/*
 * Sends two kinds of payment-terminal request over TCP, an authorization and a settlement, and
 * defines the field numbers, settings and wire codes they rely on. Each request method resets the
 * response fields, checks the licence, loads settings on first use, and validates its inputs. It
 * then takes a connection from GetSocket, sends a comma-separated request with SendReqPkt, and
 * reads the reply with ResPktProcess. It closes through TCP_Close even when connecting failed. Any
 * failure writes VFI_RespCode and VFI_RespMess, calls SetError, and leaves Result false; clsMem is
 * returned on every path.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using Microsoft.VisualBasic;
using System.Linq;
using Microsoft.VisualBasic.CompilerServices;
using System.Net.Sockets;
using System.IO.Ports;
namespace LANTEREX
{
	public partial class ComLANTEREX
	{
		/// <summary>
		/// Result becomes true only if the send and the reply processing both succeed and TCP_Close
		/// then also succeeds. Every validation failure returns or falls through with Result still
		/// false.
		/// </summary>
		private clsMembers TCP_GetAuthTest(clsMembers clsMem, bool flgXml)
		{
			// The same message type goes into the request and to ResPktProcess, which is given it
			// alongside the reply.
			string strMsgType = MsgType.CVFI_GetAuth;
			TcpClient tcpClient = null;
			Socket socket = null;
			bool flgClient = false;
			try
			{
				// Result is cleared first so that any early exit, including the settings-load
				// return, reports failure.
				clsMem.Result = false;
				Trace("TCP_GetAuth starts.", clsMem.VFI_TID);
				ClearResData(ref clsMem);
				if (!ValidateLicense(ref clsMem.VFI_RespMess))
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
					SetError(ref clsMem);
					Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					// flgSysConfig caches a successful LoadSettings across calls. A failed load
					// returns at once and leaves the flag false, so the next call tries loading
					// again.
					if (!this.flgSysConfig)
					{
						if (this.LoadSettings())
						{
							this.flgSysConfig = true;
						}
						else
						{
							clsMem.VFI_RespCode = "Z2";
							clsMem.VFI_RespMess = "Error on Load settings.";
							SetError(ref clsMem);
							Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					// An empty type becomes "00", which converts to 0 and is then rejected by the
					// range check below. A non-numeric type makes Conversions.ToInteger throw, and
					// the catch block turns that into code 99.
					if (Operators.CompareString(clsMem.VFI_TransType, "", false) == 0)
					{
						clsMem.VFI_TransType = "00";
					}
					clsMem.VFI_TransType = clsMem.VFI_TransType.Trim();
					if (clsMem.VFI_TransType.Length <= 0)
					{
						clsMem.VFI_TransType = "00";
					}
					// Valid types are 1 through TxnType.Len (14), compared as integers, so "4" and
					// "04" are both accepted while "0" or "15" give code 99.
					if (Conversions.ToInteger(clsMem.VFI_TransType) < Conversions.ToInteger("1") | Conversions.ToInteger(clsMem.VFI_TransType) > TxnType.Len)
					{
						clsMem.VFI_RespCode = "99";
						clsMem.VFI_RespMess = "Invalid Trans Type";
						SetError(ref clsMem);
						Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						if (!this.ValidateTid(ref clsMem.VFI_TID))
						{
							clsMem.VFI_RespCode = "Z3";
							clsMem.VFI_RespMess = "Terminal Number Missing";
							SetError(ref clsMem);
							Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						}
						else
						{
							if (!this.ValidateAmount(ref clsMem.VFI_Amount))
							{
								clsMem.VFI_RespCode = "Z4";
								clsMem.VFI_RespMess = "Zero Amount not allowed";
								SetError(ref clsMem);
								Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
							}
							else
							{
								if (!this.ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum))
								{
									clsMem.VFI_RespCode = "Z5";
									clsMem.VFI_RespMess = "ECR Receipt Number is must";
									SetError(ref clsMem);
									Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
								}
								else
								{
									// The second amount field depends on the type. AuthComp (4)
									// sends PreauthComplAmount, Tip (5) or TipComp (6) sends
									// TIPAmount, and every other type sends CompAmount.
									string strAmt = "0";
									if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger(TxnType.AuthComp))
									{
										strAmt = clsMem.VFI_PreauthComplAmount;
									}
									else if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger(TxnType.TipComp) | Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger(TxnType.Tip))
									{
										strAmt = clsMem.VFI_TIPAmount;
									}
									else
									{
										strAmt = clsMem.VFI_CompAmount;
									}
									// A missing original receipt number defaults to "00" so the
									// request always has a value in that position. Only the
									// completion types below require it to be positive.
									if (Operators.CompareString(clsMem.VFI_OrgionalRcptNum, "", false) == 0)
									{
										clsMem.VFI_OrgionalRcptNum = "00";
									}
									if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger(TxnType.AuthComp) | Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger(TxnType.TipComp))
									{
										if (Operators.CompareString(strAmt, "", false) == 0)
										{
											strAmt = "00";
										}
										strAmt = strAmt.Trim();
										if (strAmt.Length <= 0)
										{
											strAmt = "00";
										}
										// The IIf sets the minimum amount to 1 for AuthComp (4)
										// and 0 otherwise. A "0" amount is therefore rejected for
										// AuthComp but accepted for TipComp, while a negative
										// amount fails for both.
										if (Conversions.ToInteger(strAmt) < Conversions.ToInteger(Interaction.IIf(Conversions.ToInteger(clsMem.VFI_TransType) == 4, 1, 0)))
										{
											clsMem.VFI_RespCode = "99";
											clsMem.VFI_RespMess = "Zero Amount not allowed for Txn Completion";
											SetError(ref clsMem);
											Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
											return clsMem;
										}
										clsMem.VFI_OrgionalRcptNum = clsMem.VFI_OrgionalRcptNum.Trim();
										if (clsMem.VFI_OrgionalRcptNum.Length <= 0)
										{
											clsMem.VFI_OrgionalRcptNum = "00";
										}
										// After trimming, the original receipt number must convert
										// to more than zero. The "00" default fails here, so
										// completions cannot go out without it.
										if (Conversions.ToInteger(clsMem.VFI_OrgionalRcptNum) <= 0)
										{
											clsMem.VFI_RespCode = "99";
											clsMem.VFI_RespMess = "Orgional Receipt Number is must";
											SetError(ref clsMem);
											Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
											return clsMem;
										}
									}
									// This comparison is an exact string match, so only the
									// trimmed text "11" selects VAS redeem. In that case the VAS
									// reference id goes out in the surcharge position of the
									// request.
									if (Operators.CompareString(TxnType.VASRedeem, clsMem.VFI_TransType, false) == 0)
									{
										clsMem.VFI_Surcharge = clsMem.VFI_VASRefId;
									}
									// socket, tcpClient and flgClient are passed by ref
									// so that TCP_Close later receives whatever GetSocket set up.
									if (!this.GetSocket(ref clsMem, ref socket, ref tcpClient, ref flgClient))
									{
										Trace("TCP_GetAuth Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
									}
									else
									{
										// The timestamp has eight digits: month, day, hour and
										// minute, each two digits.
										clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
										// Fields go out in a fixed comma-separated order, with the
										// message type first. The transaction type is padded to
										// two digits, e.g. "4" becomes "04". The literal "{0}" is
										// kept as text, because string.Concat does no formatting,
										// and the string ends with a comma.
										string strData = string.Concat(new string[]
										{
											strMsgType,
											",",
											clsMem.VFI_TransType.PadLeft(2, '0'),
											",",
											clsMem.VFI_ECRRcptNum,
											",",
											clsMem.VFI_Amount,
											",",
											clsMem.VFI_TID,
											",",
											strAmt,
											",",
											clsMem.VFI_OrgionalRcptNum,
											",{0},",
											clsMem.VFI_RetRefNo,
											",",
											clsMem.VFI_VoucherNo,
											",",
											clsMem.VFI_Surcharge,
											",",
											clsMem.VFI_CardNum,
											","
										});
										// The additional-info block is appended only if at least
										// one of the five values is non-empty. When it is, all
										// five are written, empty ones included, each followed by
										// a comma.
										if (Operators.CompareString(clsMem.VFI_AddInInfo1, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo2, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo3, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo4, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo5, "", false) != 0)
										{
											strData = string.Concat(new string[]
											{
												strData,
												clsMem.VFI_AddInInfo1,
												",",
												clsMem.VFI_AddInInfo2,
												",",
												clsMem.VFI_AddInInfo3,
												",",
												clsMem.VFI_AddInInfo4,
												",",
												clsMem.VFI_AddInInfo5,
												","
											});
										}
										// Settings.Delay goes to the send and Settings.TxnTimeout
										// to the reply wait. Reply processing runs only after a
										// successful send.
										if (!this.SendReqPkt(ref socket, strData, ref clsMem, this.Settings.Delay))
										{
											Trace("TCP_GetAuth Exchange pos error.", clsMem.VFI_TID);
											clsMem.Result = false;
										}
										else if (!this.ResPktProcess(ref socket, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
										{
											Trace("TCP_GetAuth process error.", clsMem.VFI_TID);
											clsMem.Result = false;
										}
										else
										{
											clsMem.Result = true;
										}
									}
									// This close runs whether GetSocket succeeded or not, using
									// flgClient as GetSocket left it. A close failure turns an
									// otherwise successful result into false.
									if (!this.TCP_Close(ref tcpClient, ref socket, ref clsMem, flgClient))
									{
										Trace("TCP_GetAuth disconnect Error.", clsMem.VFI_TID);
										clsMem.Result = false;
									}
									else if (clsMem.Result)
									{
										Trace("TCP_GetAuth success.", clsMem.VFI_TID);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, such as a failed number conversion, becomes response code 99
				// carrying the exception message. The full exception text goes to the trace.
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_GetAuth Err:" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}
		/// <summary>
		/// Follows the same licence, settings and connection sequence as TCP_GetAuthTest, but
		/// validates only the terminal id. It sends just the message type, the TID and the "{0}"
		/// field.
		/// </summary>
		private clsMembers TCP_SettleTest(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Settle;
			TcpClient tcpClient = new TcpClient();
			Socket socket = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				Trace("TCP_Settle Starts", clsMem.VFI_TID);
				ClearResData(ref clsMem);
				if (!ValidateLicense(ref clsMem.VFI_RespMess))
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic.";
					SetError(ref clsMem);
					Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					if (!this.flgSysConfig)
					{
						if (this.LoadSettings())
						{
							this.flgSysConfig = true;
						}
						else
						{
							clsMem.VFI_RespCode = "Z2";
							clsMem.VFI_RespMess = "Error on Load settings.";
							SetError(ref clsMem);
							Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.ValidateTid(ref clsMem.VFI_TID))
					{
						clsMem.VFI_RespCode = "Z3";
						clsMem.VFI_RespMess = "Terminal Number Missing";
						SetError(ref clsMem);
						Trace("TCP_Settle Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						if (!this.GetSocket(ref clsMem, ref socket, ref tcpClient, ref flgClient))
						{
							Trace("TCP_Settle Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
						}
						else
						{
							clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
							// For a TID of "12345678" this gives "04,12345678,{0},".
							string strData = strMsgType + "," + clsMem.VFI_TID + ",{0},";
							if (!this.SendReqPkt(ref socket, strData, ref clsMem, this.Settings.Delay))
							{
								Trace("TCP_Settle Exchange pos error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else if (!this.ResPktProcess(ref socket, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								Trace("TCP_Settle process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
						// Close is attempted whenever the TID is valid, even after a failed
						// connect. Its failure clears Result.
						if (!this.TCP_Close(ref tcpClient, ref socket, ref clsMem, flgClient))
						{
							Trace("TCP_Settle Disconnect Err", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else if (clsMem.Result)
						{
							Trace("TCP_Settle Success", clsMem.VFI_TID);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_Settle :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}
		/// <summary>
		/// Values run from 1 upward in declaration order, so CVFI_MAC is 37. CVFI_Length is set to
		/// that same 37 and equals the number of fields listed, which means two names share one
		/// value.
		/// </summary>
		public enum Results : short
		{
			CVFI_ECRRcptNum = 1,
			CVFI_TransType,
			CVFI_Amount,
			CVFI_CashAmount,
			CVFI_CardNum,
			CVFI_Expiry,
			CVFI_CHName,
			CVFI_MessNum,
			CVFI_CardSchemeName,
			CVFI_TransSource,
			CVFI_AuthMode,
			CVFI_CHVerification,
			CVFI_RespCode,
			CVFI_RespMess,
			CVFI_ApprovalCode,
			CVFI_DateTime,
			CVFI_EMV_Label,
			CVFI_EMV_AID,
			CVFI_EMV_TVR,
			CVFI_EMV_TSI,
			CVFI_EMV_AC,
			CVFI_TIPAmount,
			CVFI_PreauthComplAmount,
			CVFI_PreauthApprovalCode,
			CVFI_PreRcptNum,
			CVFI_VoidReceiptNum,
			CVFI_DBCount,
			CVFI_CRCount,
			CVFI_DBAmount,
			CVFI_CRAmount,
			CVFI_AdditionalInfo,
			CVFI_ReportType,
			CVFI_TID,
			CVFI_MID,
			CVFI_Batch,
			CVFI_MacSourceData,
			CVFI_MAC,
			CVFI_Length = 37
		}
		/// <summary>
		/// Of these fields, the code here reads only Delay and TxnTimeout, both through
		/// this.Settings.
		/// </summary>
		internal class Setting
		{
			internal short Timeout;
			internal short TxnTimeout;
			internal string TracePath;
			internal short UploadTimeout;
			internal bool Trace;
			internal string PortName;
			internal int BaudRate;
			internal bool Delay;
			internal int DelayTimeout;
			internal string LICData;
			internal bool flgWaitRes;
			internal bool flgDoEvent;
			internal int SleepTime;
			internal bool OneSync;
			internal bool BTClose;
			internal int HSTimeout;
			internal bool flgLServer;
			internal int LocalPort;
		}
		/// <summary>
		/// These codes are the first field of a request; GetAuth sends "02" and Settle sends "04".
		/// CVFI_GetTidMid and CVFI_Reports share "22", so that value alone does not say which one
		/// is meant.
		/// </summary>
		private class MsgType
		{
			public const string CVFI_InitTrans = "01";
			public const string CVFI_GetAuth = "02";
			public const string CVFI_VoidTrans = "03";
			public const string CVFI_Settle = "04";
			public const string CVFI_Report = "05";
			public const string CVFI_Instruction = "06";
			public const string CVFI_Timeout = "07";
			public const string CVFI_Reversal = "08";
			public const string CVFI_Refund = "09";
			public const string CVFI_CardData = "10";
			public const string CVFI_TxnStatus = "11";
			public const string CVFI_TxnCancel = "12";
			public const string CVFI_KeyLogOn = "20";
			public const string CVFI_Reprint = "21";
			public const string CVFI_GetTidMid = "22";
			public const string CVFI_TerminalInfo = "23";
			public const string CVFI_Reports = "22";
			public const string CVFI_Error = "99";
			public const string CVFI_Imd_DCC = "I01";
			public const string CVFI_Imd_EPP = "I02";
			public const string CVFI_Imd_EPPSelection = "I03";
			public const string CVFI_Imd_MerchantInvoice = "I04";
			public const string CVFI_Imd_RptFile = "I05";
		}
		/// <summary>
		/// Most of these codes are converted to integers before comparison, but VASRedeem is
		/// matched as exact text. Len is the upper bound of the transaction-type range check in
		/// TCP_GetAuthTest.
		/// </summary>
		private class TxnType
		{
			public const string Sale = "1";
			public const string Refund = "2";
			public const string Auth = "3";
			public const string AuthComp = "4";
			public const string Tip = "5";
			public const string TipComp = "6";
			public const string VASRedeem = "11";
			public const string CUPQR = "12";
			public const int Len = 14;
		}
	}
}
