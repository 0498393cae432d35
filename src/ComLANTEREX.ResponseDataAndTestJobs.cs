/*
 * Builds the DCC and EPP fragment of an XML response, sets the EPP opt-in flag from the tenor, and
 * runs authorisation and settlement exchanges with a payment terminal over a serial port. Most
 * helpers come in pairs: one reads and writes the instance's VFI_* fields, the other works on a
 * clsMembers object passed in. In each exchange the code checks the license, loads settings once
 * per instance through flgSysConfig, validates the inputs, opens the port, sends a comma-separated
 * request, processes the response and closes the port. A finally block then fills default XML when
 * none is set. When Settings.flgWaitRes is set, the work is handed to the TCP_ variants instead.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using static Microsoft.VisualBasic.Interaction;
using static Microsoft.VisualBasic.Strings;
using static Microsoft.VisualBasic.CompilerServices.Operators;
using static Microsoft.VisualBasic.CompilerServices.Conversions;

namespace LANTEREX
{
	public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
	{

		/// <summary>
		/// Returns the IsDCC tag followed by the IsEPP tag, built from the instance fields. The
		/// full DCCResponse block is added only when VFI_OptOut converts to an integer of 1 or
		/// more. Null, empty or values below 1 give just the tag with the raw value, for example
		/// "0" gives " &lt;IsDCC&gt;0&lt;/IsDCC&gt; ".
		/// </summary>
		private string Dcc_Epp_Res()
		{
			string ret = "";
			// A non-numeric VFI_OptOut makes ToInteger throw, and the catch swallows it. ret then
			// stays empty, so no IsDCC tag is emitted at all, but the EPP part below still runs.
			try
			{
				Trace("VFI_OptOut " + VFI_OptOut, VFI_TID);
				if (VFI_OptOut == null)
				{
					ret = " <IsDCC>" + VFI_OptOut + "</IsDCC> ";
				}
				else if (VFI_OptOut.Length < 1)
				{
					ret = " <IsDCC>" + VFI_OptOut + "</IsDCC> ";
				}
				else if (ToInteger(VFI_OptOut) < 1)
				{
					ret = " <IsDCC>" + VFI_OptOut + "</IsDCC> ";
				}
				else
				{
					// The local currency is the fixed text AED, and the amounts and rate are
					// inserted exactly as stored, with no formatting.
					ret = " <IsDCC>" + VFI_OptOut + "</IsDCC> <DCCResponse> " + "<DCC_Details> " + "<DCC_ForCurrency>" + VFI_PYCCurrName + "</DCC_ForCurrency> " + "<DCC_Amount>" + VFI_PYCAmount + "</DCC_Amount> " + "<DCC_Local_Curr>AED</DCC_Local_Curr> " + "<DCC_Local_Amt>" + VFI_Amount + "</DCC_Local_Amt> " + "<DCC_Exchange_Rate>" + VFI_ExchRate + "</DCC_Exchange_Rate> " + "<DCC_MarkUp>" + VFI_MarkUp + "</DCC_MarkUp> " + "</DCC_Details> " + "</DCCResponse> ";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("OptOut " + ret, VFI_TID);
			// The EPP part is appended to whatever the DCC part produced. If ToInteger throws on a
			// non-numeric opt-in, only the DCC part is returned.
			try
			{
				Trace("VFI_Epp_Optin " + VFI_Epp_Optin, VFI_TID);
				if (VFI_Epp_Optin == null)
				{
					ret = ret + " <IsEPP>" + VFI_Epp_Optin + "</IsEPP> ";

				}
				else if (VFI_Epp_Optin.Length < 1)
				{
					ret = ret + " <IsEPP>" + VFI_Epp_Optin + "</IsEPP> ";
				}
				else if (ToInteger(VFI_Epp_Optin) < 1)
				{
					ret = ret + " <IsEPP>" + VFI_Epp_Optin + "</IsEPP> ";
				}
				else
				{
					// EPP_PlanID is always written empty; only the tenor and invoice come from
					// fields.
					ret = ret + " <IsEPP>" + VFI_Epp_Optin + "</IsEPP> <EPPResponse> " + "<EPP_Options> " + "<EPP_PlanID></EPP_PlanID> " + "<EPP_PlanTenure>" + VFI_Epp_Tenor + "</EPP_PlanTenure> " + "<EPP_Invoice>" + VFI_Epp_Invoice + "</EPP_Invoice> " + "</EPP_Options> " + "</EPPResponse> ";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("Epp_Optin " + ret, VFI_TID);

			return ret;
		}

		/// <summary>
		/// Same output as the parameterless overload, but it reads every value from clsMem and
		/// traces under clsMem.VFI_TID.
		/// </summary>
		private string Dcc_Epp_Res(clsMembers clsMem)
		{
			string ret = "";
			try
			{
				Trace("Dcc_Epp_Res VFI_OptOut " + clsMem.VFI_OptOut, clsMem.VFI_TID);
				if (clsMem.VFI_OptOut == null)
				{
					ret = " <IsDCC>" + clsMem.VFI_OptOut + "</IsDCC> ";
				}
				else if (clsMem.VFI_OptOut.Length < 1)
				{
					ret = " <IsDCC>" + clsMem.VFI_OptOut + "</IsDCC> ";
				}
				else if (ToInteger(clsMem.VFI_OptOut) < 1)
				{
					ret = " <IsDCC>" + clsMem.VFI_OptOut + "</IsDCC> ";
				}
				else
				{
					ret = " <IsDCC>" + clsMem.VFI_OptOut + "</IsDCC> <DCCResponse> " + "<DCC_Details> " + "<DCC_ForCurrency>" + clsMem.VFI_PYCCurrName + "</DCC_ForCurrency> " + "<DCC_Amount>" + clsMem.VFI_PYCAmount + "</DCC_Amount> " + "<DCC_Local_Curr>AED</DCC_Local_Curr> " + "<DCC_Local_Amt>" + clsMem.VFI_Amount + "</DCC_Local_Amt> " + "<DCC_Exchange_Rate>" + clsMem.VFI_ExchRate + "</DCC_Exchange_Rate> " + "<DCC_MarkUp>" + clsMem.VFI_MarkUp + "</DCC_MarkUp> " + "</DCC_Details> " + "</DCCResponse> ";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("OptOut " + ret, clsMem.VFI_TID);
			try
			{
				Trace("VFI_Epp_Optin " + clsMem.VFI_Epp_Optin, clsMem.VFI_TID);
				if (clsMem.VFI_Epp_Optin == null)
				{
					ret = ret + " <IsEPP>" + clsMem.VFI_Epp_Optin + "</IsEPP> ";

				}
				else if (clsMem.VFI_Epp_Optin.Length < 1)
				{
					ret = ret + " <IsEPP>" + clsMem.VFI_Epp_Optin + "</IsEPP> ";
				}
				else if (ToInteger(clsMem.VFI_Epp_Optin) < 1)
				{
					ret = ret + " <IsEPP>" + clsMem.VFI_Epp_Optin + "</IsEPP> ";
				}
				else
				{
					ret = ret + " <IsEPP>" + clsMem.VFI_Epp_Optin + "</IsEPP> <EPPResponse> " + "<EPP_Options> " + "<EPP_PlanID></EPP_PlanID> " + "<EPP_PlanTenure>" + clsMem.VFI_Epp_Tenor + "</EPP_PlanTenure> " + "<EPP_Invoice>" + clsMem.VFI_Epp_Invoice + "</EPP_Invoice> " + "</EPP_Options> " + "</EPPResponse> ";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("Epp_Optin " + ret, clsMem.VFI_TID);

			return ret;
		}

		/// <summary>
		/// Derives VFI_Epp_Optin from VFI_Epp_Tenor. The flag is reset to "0" first and becomes "1"
		/// only when the tenor converts to an integer above 0. For example, "12" gives "1", while
		/// "0", empty or null give "0".
		/// </summary>
		private void chkIsEPP(ref clsMembers clsMem)
		{
			Trace("VFI_Epp_Optin " + clsMem.VFI_Epp_Optin + " VFI_Epp_Tenor " + clsMem.VFI_Epp_Tenor);
			try
			{
				clsMem.VFI_Epp_Optin = "0";
				if (clsMem.VFI_Epp_Tenor == null)
				{
				}
				else if (clsMem.VFI_Epp_Tenor.Length < 1)
				{
				}
				else if (ToInteger(clsMem.VFI_Epp_Tenor) > 0)
				{
					// A non-numeric tenor throws in ToInteger before this line runs, so the flag
					// stays at the "0" set above.
					clsMem.VFI_Epp_Optin = "1";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("Epp_Optin " + clsMem.VFI_Epp_Optin + " VFI_Epp_Tenor " + clsMem.VFI_Epp_Tenor);
		}

		/// <summary>
		/// Copies the response code and message into the failure fields. Callers set VFI_RespCode
		/// and VFI_RespMess first and call this afterwards, so the failure fields mirror whatever
		/// error was just chosen.
		/// </summary>
		private void SetError(ref clsMembers clsMem)
		{
			try
			{
				clsMem.VFI_FailureCode = clsMem.VFI_RespCode;
				clsMem.VFI_FailureMessage = clsMem.VFI_RespMess;
			}
			catch (Exception ex)
			{
			}
		}

		/// <summary>
		/// Instance-field version of the tenor-to-opt-in rule above, with the same reset to "0"
		/// before checking.
		/// </summary>
		private void chkIsEPP()
		{
			Trace("VFI_Epp_Optin " + VFI_Epp_Optin + " VFI_Epp_Tenor " + VFI_Epp_Tenor);
			try
			{
				VFI_Epp_Optin = "0";
				if (VFI_Epp_Tenor == null)
				{
				}
				else if (VFI_Epp_Tenor.Length < 1)
				{
				}
				else if (ToInteger(VFI_Epp_Tenor) > 0)
				{
					VFI_Epp_Optin = "1";
				}
			}
			catch (Exception ex)
			{
			}
			Trace("Epp_Optin " + VFI_Epp_Optin + " Epp_Tenor " + VFI_Epp_Tenor);
		}

		/// <summary>
		/// Leaves a non-empty VFI_XmlRespData untouched, so XML already produced by response
		/// processing wins. It fills GenerateDefaultXml output only when the field is null or
		/// empty. Errors are traced, not thrown.
		/// </summary>
		private void SetxmlResData(ref string strMsgType)
		{
			try
			{
				if (VFI_XmlRespData != null)
				{
					if (VFI_XmlRespData.Length >= 1)
					{
						return;
					}
				}
				VFI_XmlRespData = GenerateDefaultXml(strMsgType);
			}
			catch (Exception ex)
			{
				Trace("SetxmlResData Default data Err:" + ex.ToString(), VFI_TID);
			}
		}

		/// <summary>
		/// clsMembers version of the rule above. It is called from finally blocks, so it must not
		/// throw.
		/// </summary>
		private void SetxmlResData(string strMsgType, ref clsMembers clsMem)
		{
			try
			{
				if (clsMem.VFI_XmlRespData != null)
				{
					if (clsMem.VFI_XmlRespData.Length >= 1)
					{
						return;
					}
				}
				clsMem.VFI_XmlRespData = GenerateDefaultXml(strMsgType, clsMem);
			}
			catch (Exception ex)
			{
				Trace("SetxmlResData m Default data Err:" + ex.ToString(), clsMem.VFI_TID);
			}
		}



		/// <summary>
		/// Authorisation exchange for one clsMembers request. It returns the same object with the
		/// response fields and Result set.
		/// </summary>
		private clsMembers VFI_GetAuthTest(clsMembers clsMem)
		{
			if (Settings.flgWaitRes)
			{
				try
				{
					// These are preset so that if TCP_GetAuthTest throws, the swallowed exception
					// leaves the caller with code 99 and "System Error". The finally block runs on
					// both the return and the exception path.
					clsMem.VFI_RespCode = "99";
					clsMem.VFI_RespMess = "System Error";
					clsMem = TCP_GetAuthTest(clsMem, true);
					return clsMem;
				}
				catch (Exception ex)
				{
				}
				finally
				{
					SetxmlResData(MsgType.CVFI_GetAuth, ref clsMem);
				}
				return clsMem;
			}
			else
			{
				bool ret = false;
				var strMsgType = MsgType.CVFI_GetAuth;
				try
				{
					Trace("VFI_GetAuth starts.", clsMem.VFI_TID);

					// Previous response values are cleared before validation, so error codes set
					// below are not mixed with stale data.
					ClearResData(ref clsMem);
					if (!ValidateLicense(ref clsMem.VFI_RespMess))
					{
						clsMem.VFI_RespCode = "Z1";
						clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
						SetError(ref clsMem);
						Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
						// goto End1 leaves the try block, so the finally block still fills default
						// XML before Result is set.
						goto End1;
					}
					else
					{
						// Settings are loaded once; after a successful load, flgSysConfig skips
						// LoadSettings on later calls of this instance.
						if (!flgSysConfig)
						{
							if (LoadSettings())
							{
								flgSysConfig = true;
							}
							else
							{
								clsMem.VFI_RespCode = "Z2";
								clsMem.VFI_RespMess = "Error on Load settings.";
								SetError(ref clsMem);
								Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
								goto End1;
							}
						}
					}

					// Empty or blank types become "00", which converts to 0 and fails the range
					// check below. Valid types are 1 to TxnType.Len. A non-numeric type throws in
					// ToInteger and ends in the catch with code 99.
					if (CompareString(clsMem.VFI_TransType, "", false) == 0)
					{
						clsMem.VFI_TransType = "00";
					}
					clsMem.VFI_TransType = clsMem.VFI_TransType.Trim();
					if (clsMem.VFI_TransType.Length <= 0)
					{
						clsMem.VFI_TransType = "00";
					}
					if (ToInteger(clsMem.VFI_TransType) < 1 | ToInteger(clsMem.VFI_TransType) > TxnType.Len)
					{
						clsMem.VFI_RespCode = "99";
						clsMem.VFI_RespMess = "Invalid Trans Type";
						SetError(ref clsMem);
						Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
                    }
                    // These validators take their fields by ref, so they may rewrite the values
                    // that later go into the request.
                    if (!ValidateTid(ref clsMem.VFI_TID))
					{
						clsMem.VFI_RespCode = "Z3";
						clsMem.VFI_RespMess = "Terminal Number Missing";
						SetError(ref clsMem);
						Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
					}
					if (!ValidateAmount(ref clsMem.VFI_Amount))
					{
						clsMem.VFI_RespCode = "Z4";
						clsMem.VFI_RespMess = "Zero Amount not allowed";
						SetError(ref clsMem);
						Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
					}
					if (!ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum))
					{
						clsMem.VFI_RespCode = "Z5";
						clsMem.VFI_RespMess = "ECR Receipt Number is must";
						SetError(ref clsMem);
						Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
					}

					// Picks the secondary amount slot of the request: the preauth completion
					// amount for AuthComp, the tip amount for TipComp or Tip, and the completion
					// amount for every other type.
					string amt = "0";
					if (ToInteger(clsMem.VFI_TransType) == ToInteger(TxnType.AuthComp))
					{
						amt = clsMem.VFI_PreauthComplAmount;
					}
					else if (ToInteger(clsMem.VFI_TransType) == ToInteger(TxnType.TipComp) | ToInteger(clsMem.VFI_TransType) == ToInteger(TxnType.Tip))
					{
						amt = clsMem.VFI_TIPAmount;
					}
					else
					{
						amt = clsMem.VFI_CompAmount;
					}

					if (CompareString(clsMem.VFI_OrgionalRcptNum, "", false) == 0)
					{
						clsMem.VFI_OrgionalRcptNum = "00";
					}

					// Completion types need a secondary amount and an original receipt number.
					if (ToInteger(clsMem.VFI_TransType) == ToInteger(TxnType.AuthComp) | ToInteger(clsMem.VFI_TransType) == ToInteger(TxnType.TipComp))
					{
						if (CompareString(amt, "", false) == 0)
						{
							amt = "00";
						}
						amt = amt.Trim();
						if (amt.Length <= 0)
						{
							amt = "00";
						}
						// The minimum amount is 1 when the type converts to 4 and 0 otherwise. So
						// for type 4, "0" or empty (normalised to "00") is rejected, while for the
						// other completion type a zero amount passes.
						if (ToInteger(amt) < ToInteger(IIf(ToInteger(clsMem.VFI_TransType) == 4, 1, 0)))
						{
							clsMem.VFI_RespCode = "99";
							clsMem.VFI_RespMess = "Zero Amount not allowed for Txn Completion";
							SetError(ref clsMem);
							Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
							goto End1;
						}

						clsMem.VFI_OrgionalRcptNum = clsMem.VFI_OrgionalRcptNum.Trim();
						if (clsMem.VFI_OrgionalRcptNum.Length <= 0)
						{
							clsMem.VFI_OrgionalRcptNum = "00";
						}
						// An original receipt number that is empty, "0" or "00" is rejected here,
						// so only completion types need a positive one.
						if (ToInteger(clsMem.VFI_OrgionalRcptNum) <= 0)
						{
							clsMem.VFI_RespCode = "99";
							clsMem.VFI_RespMess = "Orgional Receipt Number is must";
							SetError(ref clsMem);
							Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
							goto End1;
						}
					}

					// For VASRedeem, the surcharge slot of the request carries the VAS reference
					// id instead.
					if (TxnType.VASRedeem == clsMem.VFI_TransType)
					{
						clsMem.VFI_Surcharge = clsMem.VFI_VASRefId;
					}

					// On port failure the code is Z6, but SetError is not called, ret stays false
					// and Close_Port still runs below.
					if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
					{
						clsMem.VFI_RespCode = "Z6";
						clsMem.VFI_RespMess = "Port Error";
						Trace("VFI_GetAuth Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

						// The field order is fixed: message type, type padded to two digits ("1"
						// becomes "01"), receipt, amount, TID, secondary amount, original receipt,
						// a literal {0} slot, RRN, voucher, surcharge and card number. Each field
						// is followed by a comma.
						string strData = strMsgType + "," + clsMem.VFI_TransType.PadLeft(2, '0') + "," + clsMem.VFI_ECRRcptNum + "," + clsMem.VFI_Amount + "," + clsMem.VFI_TID + "," + amt + "," + clsMem.VFI_OrgionalRcptNum + ",{0}," + clsMem.VFI_RetRefNo + "," + clsMem.VFI_VoucherNo + "," + clsMem.VFI_Surcharge + "," + clsMem.VFI_CardNum + ",";
						// All five additional-info fields are appended, each with a trailing
						// comma, as soon as any one of them is non-empty. When all are empty, none
						// are sent.
						if (CompareString(clsMem.VFI_AddInInfo1, "", false) != 0 | CompareString(clsMem.VFI_AddInInfo2, "", false) != 0 | CompareString(clsMem.VFI_AddInInfo3, "", false) != 0 | CompareString(clsMem.VFI_AddInInfo4, "", false) != 0 | CompareString(clsMem.VFI_AddInInfo5, "", false) != 0)
						{
							strData = strData + clsMem.VFI_AddInInfo1 + "," + clsMem.VFI_AddInInfo2 + "," + clsMem.VFI_AddInInfo3 + "," + clsMem.VFI_AddInInfo4 + "," + clsMem.VFI_AddInInfo5 + ",";
						}

						// A send failure sets no response code here; only ret becomes false.
						if (!SendReqPkt(ref Serial_Port, strData, ref clsMem, Settings.Delay))
						{
							Trace("VFI_GetAuth Exchange pos error.", clsMem.VFI_TID);
							ret = false;
						}
						else if (!ResPktProcess(Serial_Port, strMsgType, Convert.ToInt32(Settings.TxnTimeout), ref clsMem))
						{
							Trace("VFI_GetAuth process error.", clsMem.VFI_TID);
							ret = false;
						}
						else
						{
							ret = true;
						}
					}

					// The port is closed whether or not the exchange worked, and ret is passed
					// along. On a close failure, ret keeps its current value.
					if (!Close_Port(ref Serial_Port, ret, ref clsMem))
					{
						Trace("VFI_GetAuth disconnect Error.", clsMem.VFI_TID);
						goto End1;
					}
					// This is traced whenever the port closes, whatever ret is.
					Trace("VFI_GetAuth success.", clsMem.VFI_TID);
				}
				catch (Exception ex)
				{
					clsMem.VFI_RespCode = "99";
					clsMem.VFI_RespMess = ex.Message;
					SetError(ref clsMem);
					Trace("VFI_GetAuth Err:" + ex.ToString(), clsMem.VFI_TID);
				}
				finally
				{
					SetxmlResData(strMsgType, ref clsMem);
				}
				// Every path that does not return early ends here. Result is false unless both the
				// send and the response processing succeeded.
				End1:
				clsMem.Result = ret;
				return clsMem;
			}

		}

		/// <summary>
		/// Settlement exchange for the terminal in clsMem.VFI_TID. It follows the same license,
		/// settings, port, send, response and close sequence as authorisation, but checks only the
		/// TID.
		/// </summary>
		private clsMembers VFI_SettleTest(clsMembers clsMem)
		{
			// Unlike the authorisation path, response data here is set through SetResData, and an
			// exception is reported as code "99" in the catch instead of a preset.
			if (Settings.flgWaitRes)
			{
				try
				{
					// SetResData runs only when TCP_SettleTest returns normally. On an exception
					// this branch has no default XML step.
					clsMem = TCP_SettleTest(clsMem, true);
					SetResData(clsMem);
					return clsMem;
				}
				catch (Exception ex)
				{
					clsMem.VFI_RespCode = "99";
					clsMem.VFI_RespMess = ex.Message;
					SetError(ref clsMem);
					Trace("VFI_Settle :" + ex.ToString(), clsMem.VFI_TID);
				}
				return clsMem;
			}
			else
			{
				bool ret = false;
				// The settlement message type is also passed to ResPktProcess and the default XML.
				var strMsgType = MsgType.CVFI_Settle;
				try
				{
					Trace("VFI_Settle Starts", clsMem.VFI_TID);

					ClearResData(ref clsMem);
					if (!ValidateLicense(ref clsMem.VFI_RespMess))
					{
						clsMem.VFI_RespCode = "Z1";
						clsMem.VFI_RespMess = "Error on Load lic.";
						SetError(ref clsMem);
						Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
					}
					else
					{
						if (!flgSysConfig)
						{
							if (LoadSettings())
							{
								flgSysConfig = true;
							}
							else
							{
								clsMem.VFI_RespCode = "Z2";
								clsMem.VFI_RespMess = "Error on Load settings.";
								SetError(ref clsMem);
								Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
								goto End1;
							}
						}
					}

					if (!ValidateTid(ref clsMem.VFI_TID))
					{
						clsMem.VFI_RespCode = "Z3";
						clsMem.VFI_RespMess = "Terminal Number Missing";
						SetError(ref clsMem);
						Trace("VFI_Settle Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
						goto End1;
					}
					if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
					{
						clsMem.VFI_RespCode = "Z6";
						clsMem.VFI_RespMess = "Port Error";
						Trace("VFI_Settle Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
					}
					else
					{
						clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
						// The settlement request is just the message type, the TID and a literal
						// {0} slot, each followed by a comma.
						string strData = strMsgType + "," + clsMem.VFI_TID + ",{0},";

						if (!SendReqPkt(ref Serial_Port, strData, ref clsMem, Settings.Delay))
						{
							// Unlike authorisation, a send failure here sets code Z7 and copies it
							// into the failure fields.
							clsMem.VFI_RespCode = "Z7";
							clsMem.VFI_RespMess = "Send Error";
							SetError(ref clsMem);
							Trace("VFI_Settle Exchange pos error.", clsMem.VFI_TID);
							ret = false;
						}
						else if (!ResPktProcess(Serial_Port, strMsgType, Convert.ToInt32(Settings.TxnTimeout), ref clsMem))
						{
							Trace("VFI_Settle process error.", clsMem.VFI_TID);
							ret = false;
						}
						else
						{
							ret = true;
						}
					}

					if (!Close_Port(ref Serial_Port, ret, ref clsMem))
					{
						Trace("VFI_Settle Disconnect Err", clsMem.VFI_TID);
						// A close failure forces Result to false even after a good exchange.
						ret = false;
						goto End1;
					}
					// Success is traced only when the send and the response both succeeded.
					if (ret)
						Trace("VFI_Settle Success", clsMem.VFI_TID);
				}
				catch (Exception ex)
				{
					clsMem.VFI_RespCode = "99";
					clsMem.VFI_RespMess = ex.Message;
					SetError(ref clsMem);
					Trace("VFI_Settle :" + ex.ToString(), clsMem.VFI_TID);
				}
				finally
				{
					// Runs on every non-returning path, including the goto jumps, so clsMem always
					// has XML response data when End1 is reached.
					SetxmlResData(strMsgType, ref clsMem);
				}
				End1:
				clsMem.Result = ret;
				return clsMem;
			}

		}

	}

}
