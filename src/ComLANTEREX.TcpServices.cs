/*
 * Runs single requests between the host and a payment terminal over TCP, where each method takes a
 * clsMembers request, fills its response fields and returns the same object. Most methods follow
 * one sequence: reset Result and response data, check the license, load settings once into the
 * cached flgSysConfig state, obtain a socket with GetSocket, send a prefix through SendReqPkt,
 * read the answer with ResPktProcess, then close through TCP_Close with the flgClient value
 * GetSocket set. TCP_Status and TCP_GetWaitTime skip the license and settings steps. TCP_TxnCancel
 * borrows the live socket of a running sale and only sends. Failures appear as codes in
 * VFI_RespCode: Z1 license, Z2 settings, Z7 send, Z9 or 99 not connected, and 99 for a caught
 * exception.
 */
using System;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace LANTEREX
{
	public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
	{
		/// <summary>
		/// Cancels a sale already in progress. It reuses the socket that GetLiveSocket finds for this
		/// terminal ID and opens none of its own. It sends the request without reading any reply
		/// and does not close the socket. The sale that owns the socket is expected to receive the
		/// terminal's answer.
		/// </summary>
		private clsMembers TCP_TxnCancel(clsMembers clsMem)
		{
			string strMsgType = MsgType.CVFI_TxnCancel;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			try
			{
				// Raised for the length of the cancel call in a field held by the instance; it is
				// lowered after the try block, so an exception caught below still resets it.
				flgCancel = true;
				// Result starts false and becomes true only once SendReqPkt reports success.
				clsMem.Result = false;
				this.Trace("TCP_TxnCancel Starts", clsMem.VFI_TID);
				// GetLiveSocket looks up an existing socket by VFI_TID and hands it back through
				// objSock; false means there is none for that terminal, reported as Z9.
				if (!this.GetLiveSocket(clsMem.VFI_TID, ref objSock))
				{
					// Z9 is this method's own not-connected code; TCP_Status reports a failed link
					// check as 99 instead.
					clsMem.VFI_RespCode = "Z9";
					clsMem.VFI_RespMess = "Terminal not Connected";
					this.SetError(ref clsMem);
					this.Trace("TCP_TxnCancel Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					// The prefix keeps a literal {0} that is not formatted here; for
					// VFI_ECRRcptNum "000123" it is the CVFI_TxnCancel value followed by
					// ",000123,{0},".
					string prefixStr = strMsgType + "," + clsMem.VFI_ECRRcptNum + ",{0},";
					// Settings.Delay is handed to the send, and no ResPktProcess follows, so
					// Result true means only that the request went out.
					if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
					{
						clsMem.VFI_RespCode = "Z7";
						clsMem.VFI_RespMess = "Send Error";
						this.Trace("TCP_TxnCancel Exchange pos error.", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else
					{
						clsMem.Result = true;
					}
					this.Trace("TCP_TxnCancel Success", clsMem.VFI_TID);
				}
			}
			catch (Exception ex)
			{
				// ProjectData records the exception in the Visual Basic Err object and clears it
				// once the response fields are filled, so Err is left empty on return.
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.Trace("TCP_TxnCancel :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			flgCancel = false;
			return clsMem;
		}

		private clsMembers TCP_Status(clsMembers clsMem)
		{
			// objClient and objSock go by ref to GetSocket, which may replace them, and the same
			// references are later given to TCP_Close.
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				// ClearResData wipes response fields left from an earlier call on the same clsMem
				// before anything new is written.
				this.ClearResData(ref clsMem);
				this.Trace("TCP_TermStatus1 Starts", clsMem.VFI_TID);
				if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
				{
					this.Trace("TCP_TermStatus1 Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					// A socket returned by GetSocket is not taken as proof of a live link;
					// chkConnection tests it, and false is reported as 99 through SetError.
					if (!this.chkConnection(ref objSock, clsMem.VFI_TID))
					{
						clsMem.VFI_RespCode = "99";
						clsMem.VFI_RespMess = "Terminal not Connected";
						this.SetError(ref clsMem);
					}
					else
					{
						clsMem.VFI_RespCode = "00";
						clsMem.VFI_RespMess = "Connection Success";
						// The XML is built only on this branch, after code and message are set, so
						// it carries 00 and Connection Success; GenerateXml gets null, 0 and the
						// "CS" tag.
						clsMem.VFI_XmlRespData = this.GenerateXml(clsMem, null, 0, "CS");
						clsMem.Result = true;
					}
				}
				// Runs on every path that reaches it, including a failed connect. flgClient from
				// GetSocket tells TCP_Close how to treat the connection. Result is true only when
				// the link check passed and the close succeeds.
				if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
				{
					this.Trace("TCP_TermStatus1 Disconnect Err", clsMem.VFI_TID);
					clsMem.Result = false;
				}
				else if (clsMem.Result)
				{
					this.Trace("TCP_TermStatus1 Success", clsMem.VFI_TID);
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				// The exception text becomes VFI_RespMess, while the full exception with its stack
				// trace goes only to the trace log.
				this.Trace("TCP_TermStatus1 :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// flgXml is forwarded to ResPktProcess and is read nowhere else in this method.
		/// </summary>
		private clsMembers TCP_KeyLogOn(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_KeyLogOn;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.Trace("TCP_POSLogOn Starts", clsMem.VFI_TID);
				this.ClearResData(ref clsMem);
				// ValidateLicense may write into VFI_RespMess through the ref field, but on
				// failure that text is replaced by a fixed message plus GetCurrPath(), and nothing
				// further runs.
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					// flgSysConfig caches a successful LoadSettings for the whole instance, so
					// settings load on the first call that reaches here; a failure leaves it
					// false, and the next call tries again.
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							// Returns before GetSocket runs, so TCP_Close is not reached on this
							// path.
							return clsMem;
						}
					}
					// GetSocket fills objSock, objClient and flgClient by ref; on failure no code
					// is set here, and the trace logs whatever VFI_RespMess holds afterwards.
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_POSLogOn Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// The prefix is the message type followed by a literal ",{0}," that is not
						// formatted here.
						string prefixStr = strMsgType + ",{0},";
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_POSLogOn Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							// Settings.TxnTimeout is the timeout handed to ResPktProcess, which
							// fills the response fields of clsMem for this message type.
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_POSLogOn process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					// Result is true only when the reply was processed and the close succeeds. A
					// send error (Z7) or a failed reply leaves it false.
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_POSLogOn Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_POSLogOn Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				// SetError runs after the code and message are written, so it sees 99 and the
				// exception text.
				this.SetError(ref clsMem);
				this.Trace("TCP_POSLogOn :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Same sequence as TCP_KeyLogOn, but it takes no flgXml and calls the ResPktProcess
		/// overload without it.
		/// </summary>
		private clsMembers TCP_GetTidMid(clsMembers clsMem)
		{
			string strMsgType = MsgType.CVFI_GetTidMid;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_GetTidMid Starts", clsMem.VFI_TID);
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_GetTidMid Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// The prefix is only the message type and a comma, with no {0} placeholder
						// and no request fields.
						string prefixStr = strMsgType + ",";
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_GetTidMid Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem))
							{
								this.Trace("TCP_GetTidMid process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					// Reached both after a failed GetSocket and after a finished exchange, so a
					// failed close turns an otherwise successful Result false.
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_GetTidMid Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_GetTidMid Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_GetTidMid :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Asks the terminal for an earlier receipt, following the same license, settings, connect,
		/// send, read and close steps as TCP_KeyLogOn.
		/// </summary>
		private clsMembers TCP_GetReprint(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Reprint;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_GetReprint Starts", clsMem.VFI_TID);
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_GetReprint Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// VFI_OrgionalRcptNum selects the receipt; for "000045" the prefix is the
						// message type followed by ",000045,", with no {0} placeholder.
						string prefixStr = strMsgType + "," + clsMem.VFI_OrgionalRcptNum + ",";
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_GetReprint Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							// flgXml passes through to ResPktProcess, which fills the reprint
							// reply into clsMem.
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_GetReprint process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_GetReprint Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_GetReprint Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_GetReprint :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Sends the terminal the customer's currency-conversion choice for a pending offer, using
		/// MessageFs-separated fields instead of commas.
		/// </summary>
		private clsMembers TCP_SelectDCCOffer(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Imd_DCC;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_SetSelectedDCCOffer Starts", clsMem.VFI_TID);
				// VFI_XmlRespData is emptied explicitly before any check, so it holds no earlier
				// reply whatever ClearResData does.
				clsMem.VFI_XmlRespData = "";
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_SetSelectedDCCOffer Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// Fields are split by MessageFs, and the prefix ends with one; with
						// VFI_AddInInfo1 "A" and VFI_DCC_OptIn "Y" it is the type, FS, "A", FS,
						// "Y", FS, where FS is MessageFs.
						string prefixStr = string.Concat(new string[]
						{
							strMsgType,
							this.MessageFs.ToString(),
							clsMem.VFI_AddInInfo1,
							this.MessageFs.ToString(),
							clsMem.VFI_DCC_OptIn,
							this.MessageFs.ToString()
						});
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_SetSelectedDCCOffer Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							// The same strMsgType that was sent is passed so ResPktProcess reads
							// the reply under that type.
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_SetSelectedDCCOffer process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_SetSelectedDCCOffer Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_SetSelectedDCCOffer Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_SetSelectedDCCOffer :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Sends the chosen instalment tenor for a pending offer, with the same steps and error
		/// codes as TCP_SelectDCCOffer.
		/// </summary>
		private clsMembers TCP_SelectEPPOffer(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Imd_EPP;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer Starts", clsMem.VFI_TID);
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// Same MessageFs layout as the DCC request, with VFI_EPP_TenorIndex in
						// place of the opt-in; for tenor index "2" the last field before the
						// closing FS is "2".
						string prefixStr = string.Concat(new string[]
						{
							strMsgType,
							this.MessageFs.ToString(),
							clsMem.VFI_AddInInfo1,
							this.MessageFs.ToString(),
							clsMem.VFI_EPP_TenorIndex,
							this.MessageFs.ToString()
						});
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_SetSelectedEPPOffer Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_SetSelectedEPPOffer process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_SetSelectedEPPOffer Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Sends the same two fields as TCP_SelectEPPOffer, AddInInfo1 and EPP_TenorIndex, but
		/// under the CVFI_Imd_EPPSelection message type, which ResPktProcess also receives for the
		/// reply.
		/// </summary>
		private clsMembers TCP_ConfirmEPPOffer(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Imd_EPPSelection;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer Starts", clsMem.VFI_TID);
				// Emptied before any check, as in TCP_SelectDCCOffer, so an early failure returns
				// no earlier XML.
				clsMem.VFI_XmlRespData = "";
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						string prefixStr = string.Concat(new string[]
						{
							strMsgType,
							this.MessageFs.ToString(),
							clsMem.VFI_AddInInfo1,
							this.MessageFs.ToString(),
							clsMem.VFI_EPP_TenorIndex,
							this.MessageFs.ToString()
						});
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_SetSelectedEPPOffer Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							// ResPktProcess gets CVFI_Imd_EPPSelection, so the reply is matched to
							// this request and not to the offer selection.
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_SetSelectedEPPOffer process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_SetSelectedEPPOffer Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Follows the MessageFs layout of the EPP requests, carrying VFI_EPPMerchantInvoiceNo as
		/// the second field.
		/// </summary>
		private clsMembers TCP_EPPMerchantInvoice(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_Imd_MerchantInvoice;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer Starts", clsMem.VFI_TID);
				clsMem.VFI_XmlRespData = "";
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// With VFI_AddInInfo1 "A" and invoice number "INV7", the prefix is the
						// type, FS, "A", FS, "INV7", FS.
						string prefixStr = string.Concat(new string[]
						{
							strMsgType,
							this.MessageFs.ToString(),
							clsMem.VFI_AddInInfo1,
							this.MessageFs.ToString(),
							clsMem.VFI_EPPMerchantInvoiceNo,
							this.MessageFs.ToString()
						});
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_SetSelectedEPPOffer Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
							{
								this.Trace("TCP_SetSelectedEPPOffer process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
					// The close runs whether or not the exchange succeeded, and a failed close
					// forces Result false.
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_SetSelectedEPPOffer Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_SetSelectedEPPOffer Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_SetSelectedEPPOffer :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Adds a TCP_InitTrans step between connecting and sending; only when it returns true are
		/// the request sent and the reply read.
		/// </summary>
		private clsMembers TCP_GetTerminalInfo(clsMembers clsMem, bool flgXml)
		{
			string strMsgType = MsgType.CVFI_TerminalInfo;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_GetTerminalInfo Starts", clsMem.VFI_TID);
				bool flag = !this.ValidateLicense(ref clsMem.VFI_RespMess);
				if (flag)
				{
					clsMem.VFI_RespCode = "Z1";
					clsMem.VFI_RespMess = "Error on Load lic." + this.GetCurrPath();
					this.SetError(ref clsMem);
					this.Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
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
							this.SetError(ref clsMem);
							this.Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
							return clsMem;
						}
					}
					if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
					{
						this.Trace("TCP_GetTerminalInfo Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						// Stamped just before TCP_InitTrans, which receives clsMem by ref;
						// "MMddHHmm" gives eight digits for month, day, 24-hour hour and minute,
						// with no year or seconds.
						clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
						string prefixStr;
						// When TCP_InitTrans returns false, nothing is sent, Result stays false
						// and control falls through to TCP_Close.
						if (this.TCP_InitTrans(ref objSock, ref clsMem))
						{
							// The terminal's own VFI_TID is the second field, followed by a
							// literal {0} that is not formatted here.
							prefixStr = strMsgType + "," + clsMem.VFI_TID + ",{0},";
							if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
							{
								clsMem.VFI_RespCode = "Z7";
								clsMem.VFI_RespMess = "Send Error";
								this.Trace("TCP_GetTerminalInfo Exchange pos error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem, flgXml))
								{
									this.Trace("TCP_GetTerminalInfo process error.", clsMem.VFI_TID);
									clsMem.Result = false;
								}
								else
								{
									clsMem.Result = true;
								}
							}
						}
					}
					// Sits outside the GetSocket branch, so the close is tried even when
					// connecting failed.
					if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
					{
						this.Trace("TCP_GetTerminalInfo Disconnect Err", clsMem.VFI_TID);
						clsMem.Result = false;
					}
					else if (clsMem.Result)
					{
						this.Trace("TCP_GetTerminalInfo Success", clsMem.VFI_TID);
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_GetTerminalInfo :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}

		/// <summary>
		/// Repeats the TCP_GetTerminalInfo flow with the CVFI_Timeout type, but without license or
		/// settings checks and with the ResPktProcess overload that takes no flgXml.
		/// </summary>
		private clsMembers TCP_GetWaitTime(clsMembers clsMem)
		{
			string strMsgType = MsgType.CVFI_Timeout;
			TcpClient objClient = new TcpClient();
			Socket objSock = null;
			bool flgClient = false;
			try
			{
				clsMem.Result = false;
				this.ClearResData(ref clsMem);
				this.Trace("TCP_GetWaitTime Starts", clsMem.VFI_TID);
				if (!this.GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
				{
					this.Trace("TCP_GetWaitTime Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
				}
				else
				{
					// Stamped in the same "MMddHHmm" form as TCP_GetTerminalInfo, before
					// TCP_InitTrans runs.
					clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
					string prefixStr;
					if (this.TCP_InitTrans(ref objSock, ref clsMem))
					{
						prefixStr = strMsgType + "," + clsMem.VFI_TID + ",{0},";
						// A send failure writes Z7, as the other requests do.
						if (!this.SendReqPkt(ref objSock, prefixStr, ref clsMem, this.Settings.Delay))
						{
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							this.Trace("TCP_GetWaitTime Exchange pos error.", clsMem.VFI_TID);
							clsMem.Result = false;
						}
						else
						{
							// Result becomes true only here; a false from ResPktProcess keeps
							// whatever response fields it wrote.
							if (!this.ResPktProcess(ref objSock, strMsgType, this.Settings.TxnTimeout, ref clsMem))
							{
								this.Trace("TCP_GetWaitTime process error.", clsMem.VFI_TID);
								clsMem.Result = false;
							}
							else
							{
								clsMem.Result = true;
							}
						}
					}
				}
				// The close is tried even when GetSocket failed, because this check sits outside
				// the connect branch.
				if (!this.TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
				{
					this.Trace("TCP_GetWaitTime Disconnect Err", clsMem.VFI_TID);
					clsMem.Result = false;
				}
				else if (clsMem.Result)
				{
					this.Trace("TCP_GetWaitTime Success", clsMem.VFI_TID);
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				this.SetError(ref clsMem);
				this.Trace("TCP_GetWaitTime :" + ex.ToString(), clsMem.VFI_TID);
				ProjectData.ClearProjectError();
			}
			return clsMem;
		}
	}
}
