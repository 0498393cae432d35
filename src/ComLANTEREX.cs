/*
 * Exposes a payment-terminal session as a set of string fields. Callers write request values by
 * numeric field ID, run an operation, then read results back by field ID. The wrappers
 * VFI_GetAuth, VFI_VoidTrans, VFI_Settle, VFI_Report, VFI_TxnStatus and VFI_Status copy the
 * relevant instance fields into a new clsMembers and pass it to an overload taking that object.
 * They then copy the returned object back into the instance through SetResData, and turn
 * exceptions into response code "99" with the exception message. VFI_GetWaitTime either delegates
 * to TCP_GetWaitTime or runs a serial exchange itself. Card number, expiry and cardholder name are
 * masked before they reach the trace log, though their full values are still stored and returned.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO.Ports;
using System.Diagnostics;
using System.Management;
using Microsoft.VisualBasic;
using static Microsoft.VisualBasic.Conversion;
using static Microsoft.VisualBasic.Strings;
using static Microsoft.VisualBasic.Information;

namespace LANTEREX
{
	public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
	{


		/// <summary>
		/// Copies the response fields from clsMem onto the instance fields, which is what lets
		/// VFI_GetFieldValue and the VFI_RespCode/VFI_RespMess fields show the outcome of an
		/// operation. Every listed field is overwritten, so a value clsMem left null replaces
		/// whatever the instance held before. If an assignment throws, the fields already copied
		/// keep their new values, the rest keep their old ones, and the failure is only traced
		/// under the current VFI_TID.
		/// </summary>
		void SetResData(clsMembers clsMem)
		{
			try
			{
				VFI_CardNum = clsMem.VFI_CardNum;
				VFI_Expiry = clsMem.VFI_Expiry;
				VFI_CHName = clsMem.VFI_CHName;
				VFI_MessNum = clsMem.VFI_MessNum;
				VFI_CardSchemeName = clsMem.VFI_CardSchemeName;
				VFI_TransSource = clsMem.VFI_TransSource;
				VFI_AuthMode = clsMem.VFI_AuthMode;
				VFI_CHVerification = clsMem.VFI_CHVerification;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
				VFI_ApprovalCode = clsMem.VFI_ApprovalCode;
				VFI_DateTime = clsMem.VFI_DateTime;
				VFI_EMV_Label = clsMem.VFI_EMV_Label;
				VFI_EMV_AID = clsMem.VFI_EMV_AID;
				VFI_EMV_TVR = clsMem.VFI_EMV_TVR;
				VFI_EMV_TSI = clsMem.VFI_EMV_TSI;
				VFI_EMV_AC = clsMem.VFI_EMV_AC;
				VFI_DBCount = clsMem.VFI_DBCount;
				VFI_DBAmount = clsMem.VFI_DBAmount;
				VFI_CRCount = clsMem.VFI_CRCount;
				VFI_CRAmount = clsMem.VFI_CRAmount;
				VFI_MID = clsMem.VFI_MID;
				VFI_Batch = clsMem.VFI_Batch;
				VFI_TID = clsMem.VFI_TID;
				VFI_AdditionalInfo = clsMem.VFI_AdditionalInfo;
				VFI_Amount = clsMem.VFI_Amount;
				VFI_CashAmount = clsMem.VFI_CashAmount;
				VFI_ECRRcptNum = clsMem.VFI_ECRRcptNum;
				VFI_TransType = clsMem.VFI_TransType;
				VFI_TIPAmount = clsMem.VFI_TIPAmount;
				VFI_PreauthComplAmount = clsMem.VFI_PreauthComplAmount;
				VFI_VoidReceiptNum = clsMem.VFI_VoidReceiptNum;
				VFI_ReportType = clsMem.VFI_ReportType;
				VFI_AdditionalInfo = clsMem.VFI_AdditionalInfo;
				VFI_RetRefNo = clsMem.VFI_RetRefNo;
				VFI_CompAmount = clsMem.VFI_CompAmount;
				VFI_CashAmount = clsMem.VFI_CashAmount;
				VFI_OrgionalRcptNum = clsMem.VFI_OrgionalRcptNum;
				VFI_Epp_Tenor = clsMem.VFI_Epp_Tenor;
				VFI_Epp_Invoice = clsMem.VFI_Epp_Invoice;
				VFI_EMV_CID = clsMem.VFI_EMV_CID;
				VFI_ExchRate = clsMem.VFI_ExchRate;
				VFI_PYCAmount = clsMem.VFI_PYCAmount;
				VFI_MarkUp = clsMem.VFI_MarkUp;
				VFI_PYCCurr = clsMem.VFI_PYCCurr;
				VFI_PYCCurrName = clsMem.VFI_PYCCurrName;
				VFI_OptOut = clsMem.VFI_OptOut;
				VFI_QPSVeps = clsMem.VFI_QPSVeps;




				VFI_CashAmount = clsMem.VFI_CashAmount;
				VFI_EMV_CID = clsMem.VFI_EMV_CID;
				VFI_Epp_Tenor = clsMem.VFI_Epp_Tenor;
				VFI_Epp_Invoice = clsMem.VFI_Epp_Invoice;

				VFI_RedeemedPoints = clsMem.VFI_RedeemedPoints;
				VFI_RedeemedAmount = clsMem.VFI_RedeemedAmount;
				VFI_VoucherNo = clsMem.VFI_VoucherNo;
				VFI_CouponMessage = clsMem.VFI_CouponMessage;
				VFI_Surcharge = clsMem.VFI_Surcharge;
				VFI_AddInfo1 = clsMem.VFI_AddInfo1;
				VFI_AddInfo2 = clsMem.VFI_AddInfo2;
				VFI_AddInfo3 = clsMem.VFI_AddInfo3;
				VFI_AddInfo4 = clsMem.VFI_AddInfo4;
				VFI_AddInfo5 = clsMem.VFI_AddInfo5;
				VFI_AddInfo6 = clsMem.VFI_AddInfo6;
				VFI_AddInfo7 = clsMem.VFI_AddInfo7;
				VFI_AddInfo8 = clsMem.VFI_AddInfo8;
				VFI_AddInfo9 = clsMem.VFI_AddInfo9;
				VFI_AddInfo10 = clsMem.VFI_AddInfo10;
				VFI_AddInfo11 = clsMem.VFI_AddInfo11;
				VFI_AddInfo12 = clsMem.VFI_AddInfo12;
				VFI_AddInfo13 = clsMem.VFI_AddInfo13;
				VFI_AddInfo14 = clsMem.VFI_AddInfo14;
				VFI_AddInfo15 = clsMem.VFI_AddInfo15;
				VFI_AddInfo16 = clsMem.VFI_AddInfo16;
				VFI_AddInfo17 = clsMem.VFI_AddInfo17;
				VFI_AddInfo18 = clsMem.VFI_AddInfo18;
				VFI_AddInfo19 = clsMem.VFI_AddInfo19;
				VFI_AddInfo20 = clsMem.VFI_AddInfo20;
				VFI_QRVoucherNo = clsMem.VFI_QRVoucherNo;
				VFI_VASRefId = clsMem.VFI_VASRefId;
				VFI_Loyalty = clsMem.VFI_Loyalty;
				VFI_VoidFlag = clsMem.VFI_VoidFlag;
				VFI_FailureCode = clsMem.VFI_FailureCode;
				VFI_FailureMessage = clsMem.VFI_FailureMessage;
				VFI_DomesticCurr = clsMem.VFI_DomesticCurr;
				VFI_MerchantName = clsMem.VFI_MerchantName;
				VFI_Address1 = clsMem.VFI_Address1;
				VFI_Address2 = clsMem.VFI_Address2;
				VFI_Address3 = clsMem.VFI_Address3;
				VFI_POSApplicationVersion = clsMem.VFI_POSApplicationVersion;
				VFI_XmlRespData = clsMem.VFI_XmlRespData;
				VFI_PaybyMerchantOrderNo = clsMem.VFI_PaybyMerchantOrderNo;
				VFI_PaybyOrderNo = clsMem.VFI_PaybyOrderNo;



			}
			catch (Exception ex)
			{
				this.Trace("Clear Res data Err:" + ex.ToString(), VFI_TID);
			}
		}

		/// <summary>
		/// Replaces every character except the last visibleTail with '*'. For example,
		/// "1234567890123456" with a tail of 4 gives twelve stars followed by "3456". A value no
		/// longer than the tail, such as "1234" with a tail of 4, gets keep = 0 and is masked
		/// completely. Null and empty strings are returned unchanged, and visibleTail is expected
		/// to be zero or more.
		/// </summary>
		private static string MaskForLog(string value, int visibleTail)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			int keep = value.Length > visibleTail ? visibleTail : 0;
			return new string('*', value.Length - keep) + value.Substring(value.Length - keep);
		}

		/// <summary>
		/// Applies the same masking to the Set trace line that the per-case traces in
		/// VFI_SetFieldValue and VFI_GetFieldValue use. ID 5 keeps its last four characters, IDs 6
		/// and 7 are fully masked, and every other ID, including out-of-range ones, is logged as
		/// given.
		/// </summary>
		private static string FieldValueForLog(short fieldID, string value)
		{
			switch (fieldID)
			{
				case 5: return MaskForLog(value, 4);
				case 6:
				case 7: return MaskForLog(value, 0);
				default: return value;
			}
		}

		/// <summary>
		/// Returns the stored string for a mapped field ID and leaves FieldID unchanged.
		/// Out-of-range IDs give "-1", in-range IDs without a case give "1", and any exception
		/// gives "-2". These are plain strings, so a caller cannot tell them apart from a stored
		/// field whose value happens to be the same text.
		/// </summary>
		public string VFI_GetFieldValue(ref short FieldID)
		{



			try
			{

				// Str from Microsoft.VisualBasic puts a leading space before a non-negative
				// number, so the trace reads "VFI_GetFieldValue Starts 5".
				Trace("VFI_GetFieldValue Starts" + Str(FieldID));

				// The valid range is 1 through 37 inclusive. For example, 0 and 38 both return
				// "-1" before the switch is reached. The non-short-circuit | only evaluates two
				// cheap comparisons.
				if ((FieldID <= 0) | (FieldID > 37))
				{
					Trace("VFI_GetFieldValue Err : Invalid field ID");
					return "-1";
				}
				switch (FieldID)
				{
					case 1: LogTrace("Get VFI_ECRRcptNum : " + VFI_ECRRcptNum); return VFI_ECRRcptNum;
					case 2: LogTrace("Get VFI_TransType : " + VFI_TransType); return VFI_TransType;
					case 3: LogTrace("Get VFI_Amount : " + VFI_Amount); return VFI_Amount;
					case 4: LogTrace("Get VFI_CashAmount : " + VFI_CashAmount); return VFI_CashAmount;
					// Cases 5 to 7 mask only what is written to the log. The caller still receives
					// the full card number, expiry and name.
					case 5: LogTrace("Get VFI_CardNum : " + MaskForLog(VFI_CardNum, 4)); return VFI_CardNum;
					case 6: LogTrace("Get VFI_Expiry : " + MaskForLog(VFI_Expiry, 0)); return VFI_Expiry;
					case 7: LogTrace("Get VFI_CHName : " + MaskForLog(VFI_CHName, 0)); return VFI_CHName;
					case 8: LogTrace("Get VFI_MessNum : " + VFI_MessNum); return VFI_MessNum;
					case 9: LogTrace("Get VFI_CardSchemeName : " + VFI_CardSchemeName); return VFI_CardSchemeName;
					case 10: LogTrace("Get VFI_TransSource : " + VFI_TransSource); return VFI_TransSource;
					case 11: LogTrace("Get VFI_AuthMode : " + VFI_AuthMode); return VFI_AuthMode;
					case 12: LogTrace("Get VFI_CHVerification : " + VFI_CHVerification); return VFI_CHVerification;
					case 13: LogTrace("Get VFI_RespCode : " + VFI_RespCode); return VFI_RespCode;
					case 14: LogTrace("Get VFI_RespMess : " + VFI_RespMess); return VFI_RespMess;
					case 15: LogTrace("Get VFI_ApprovalCode : " + VFI_ApprovalCode); return VFI_ApprovalCode;
					case 16: LogTrace("Get VFI_DateTime : " + VFI_DateTime); return VFI_DateTime;
					case 17: LogTrace("Get VFI_EMV_Label : " + VFI_EMV_Label); return VFI_EMV_Label;
					case 18: LogTrace("Get VFI_EMV_AID : " + VFI_EMV_AID); return VFI_EMV_AID;
					case 19: LogTrace("Get VFI_EMV_TVR : " + VFI_EMV_TVR); return VFI_EMV_TVR;
					case 20: LogTrace("Get VFI_EMV_TSI : " + VFI_EMV_TSI); return VFI_EMV_TSI;
					case 21: LogTrace("Get VFI_EMV_AC : " + VFI_EMV_AC); return VFI_EMV_AC;
					case 22: LogTrace("Get VFI_TIPAmount : " + VFI_TIPAmount); return VFI_TIPAmount;
					case 23: LogTrace("Get VFI_PreauthComplAmount : " + VFI_PreauthComplAmount); return VFI_PreauthComplAmount;
					case 26: LogTrace("Get VFI_VoidReceiptNum : " + VFI_VoidReceiptNum); return VFI_VoidReceiptNum;
					case 27: LogTrace("Get VFI_DBCount : " + VFI_DBCount); return VFI_DBCount;
					case 29: LogTrace("Get VFI_DBAmount : " + VFI_DBAmount); return VFI_DBAmount;
					case 28: LogTrace("Get VFI_CRCount : " + VFI_CRCount); return VFI_CRCount;
					case 30: LogTrace("Get VFI_CRAmount : " + VFI_CRAmount); return VFI_CRAmount;
					case 31: LogTrace("Get VFI_AdditionalInfo : " + VFI_AdditionalInfo); return VFI_AdditionalInfo;
					case 32: LogTrace("Get VFI_ReportType : " + VFI_ReportType); return VFI_ReportType;
					case 33: LogTrace("Get VFI_TID : " + VFI_TID); return VFI_TID;
					case 34: LogTrace("Get VFI_MID : " + VFI_MID); return VFI_MID;
					case 35: LogTrace("Get VFI_Batch : " + VFI_Batch); return VFI_Batch;
					// IDs 24, 25, 36 and 37 pass the range check but have no case, so they land
					// here and return "1" rather than a field value.
					default: Trace("VFI_GetFieldValue Success "); return "1";
				}
			}
			catch (Exception ex)
			{
				Trace("VFI_GetFieldValue Err :" + ex.Message);
			}

			// Only reached when the try block throws, because every path inside the try returns.
			return "-2";
		}
		/// <summary>
		/// Stores TValue in the field mapped to FieldID, using the same ID-to-field table as
		/// VFI_GetFieldValue. It returns false for an ID outside 1..37 or on an exception, and true
		/// otherwise.
		/// </summary>
		public bool VFI_SetFieldValue(ref short FieldID, ref string TValue)
		{
			try
			{
				// The value is passed through FieldValueForLog before the range check, so the
				// masked fields are never written to the log in full, even when the ID later turns
				// out to be invalid.
				Trace("VFI_SetFieldValue Starts" + Conversion.Str(FieldID) + " Value: " + FieldValueForLog(FieldID, TValue));

				if ((FieldID <= 0) | (FieldID > 37))
				{
					Trace("VFI_SetFieldValue : Invalid Field ID");
					return false;
				}
				// IDs 24, 25, 36 and 37 match no case, so nothing is stored, yet the method still
				// traces success and returns true.
				switch (FieldID)
				{
					case 1: VFI_ECRRcptNum = TValue; LogTrace("Set VFI_ECRRcptNum : " + VFI_ECRRcptNum); break;
					case 2: VFI_TransType = TValue; LogTrace("Set VFI_TransType  : " + VFI_TransType); break;
					case 3: VFI_Amount = TValue; LogTrace("Set VFI_Amount  : " + VFI_Amount); break;
					case 4: VFI_CashAmount = TValue; LogTrace("Set VFI_CashAmount  : " + VFI_CashAmount); break;
					case 5: VFI_CardNum = TValue; LogTrace("Set VFI_CardNum  : " + MaskForLog(VFI_CardNum, 4)); break;
					case 6: VFI_Expiry = TValue; LogTrace("Set VFI_Expiry  : " + MaskForLog(VFI_Expiry, 0)); break;
					case 7: VFI_CHName = TValue; LogTrace("Set VFI_CHName  : " + MaskForLog(VFI_CHName, 0)); break;
					case 8: VFI_MessNum = TValue; LogTrace("Set  VFI_MessNum : " + VFI_MessNum); break;
					case 9: VFI_CardSchemeName = TValue; LogTrace("Set VFI_CardSchemeName  : " + VFI_CardSchemeName); break;
					case 10: VFI_TransSource = TValue; LogTrace("Set VFI_TransSource  : " + VFI_TransSource); break;
					case 11: VFI_AuthMode = TValue; LogTrace("Set VFI_AuthMode : " + VFI_AuthMode); break;
					case 12: VFI_CHVerification = TValue; LogTrace("Set VFI_CHVerification : " + VFI_CHVerification); break;
					case 13: VFI_RespCode = TValue; LogTrace("Set VFI_RespCode : " + VFI_RespCode); break;
					case 14: VFI_RespMess = TValue; LogTrace("Set VFI_RespMess : " + VFI_RespMess); break;
					case 15: VFI_ApprovalCode = TValue; LogTrace("Set VFI_ApprovalCode : " + VFI_ApprovalCode); break;
					case 16: VFI_DateTime = TValue; LogTrace("Set VFI_DateTime : " + VFI_DateTime); break;
					case 17: VFI_EMV_Label = TValue; LogTrace("Set VFI_EMV_Label : " + VFI_EMV_Label); break;
					case 18: VFI_EMV_AID = TValue; LogTrace("Set VFI_EMV_AID : " + VFI_EMV_AID); break;
					case 19: VFI_EMV_TVR = TValue; LogTrace("Set VFI_EMV_TVR : " + VFI_EMV_TVR); break;
					case 20: VFI_EMV_TSI = TValue; LogTrace("Set VFI_EMV_TSI : " + VFI_EMV_TSI); break;
					case 21: VFI_EMV_AC = TValue; LogTrace("Set VFI_EMV_AC : " + VFI_EMV_AC); break;
					case 22: VFI_TIPAmount = TValue; LogTrace("Set VFI_TIPAmount : " + VFI_TIPAmount); break;
					case 23: VFI_PreauthComplAmount = TValue; LogTrace("Set VFI_PreauthComplAmount : " + VFI_PreauthComplAmount); break;
					case 26: VFI_VoidReceiptNum = TValue; LogTrace("Set VFI_VoidReceiptNum : " + VFI_VoidReceiptNum); break;
					case 27: VFI_DBCount = TValue; LogTrace("Set VFI_DBCount : " + VFI_DBCount); break;
					case 29: VFI_DBAmount = TValue; LogTrace("Set VFI_DBAmount : " + VFI_DBAmount); break;
					case 28: VFI_CRCount = TValue; LogTrace("Set VFI_CRCount : " + VFI_CRCount); break;
					case 30: VFI_CRAmount = TValue; LogTrace("Set VFI_CRAmount : " + VFI_CRAmount); break;
					case 31: VFI_AdditionalInfo = TValue; LogTrace("Set VFI_AdditionalInfo : " + VFI_AdditionalInfo); break;
					case 32: VFI_ReportType = TValue; LogTrace("Set VFI_ReportType : " + VFI_ReportType); break;
					case 33: VFI_TID = TValue; LogTrace("Set VFI_TID : " + VFI_TID); break;
					case 34: VFI_MID = TValue; LogTrace("Set VFI_MID : " + VFI_MID); break;
					case 35: VFI_Batch = TValue; LogTrace("Set VFI_Batch : " + VFI_Batch); break;
				}

				Trace("VFI_SetFieldValue Success");

				return true;
			}
			catch (Exception ex)
			{
				Trace("VFI_SetFieldValue Err:" + ex.Message);


				return false;
			}
		}

		/// <summary>
		/// Runs an authorisation using the request fields set on this instance. It builds the
		/// request object, calls the clsMembers overload, and copies the reply back so results can
		/// be read by field ID. The return value is the Result flag of whichever clsMembers object
		/// clsMem holds when the method ends.
		/// </summary>
		public bool VFI_GetAuth()
		{
			clsMembers clsMem = new clsMembers();
			bool flgRpt = false;
			try
			{
				clsMem.VFI_TransType = VFI_TransType;
				clsMem.VFI_TID = VFI_TID;
				clsMem.VFI_Amount = VFI_Amount;
				clsMem.VFI_CompAmount = VFI_CompAmount;
				clsMem.VFI_PreauthComplAmount = VFI_PreauthComplAmount;
				clsMem.VFI_TIPAmount = VFI_TIPAmount;
				clsMem.VFI_ECRRcptNum = VFI_ECRRcptNum;
				clsMem.VFI_RetRefNo = VFI_RetRefNo;
				clsMem.VFI_VoucherNo = VFI_VoucherNo;
				clsMem.VFI_Surcharge = VFI_Surcharge;
				clsMem.VFI_AddInInfo1 = VFI_AddInInfo1;
				clsMem.VFI_AddInInfo2 = VFI_AddInInfo2;
				clsMem.VFI_AddInInfo3 = VFI_AddInInfo3;
				clsMem.VFI_AddInInfo4 = VFI_AddInInfo4;
				clsMem.VFI_AddInInfo5 = VFI_AddInInfo5;
				clsMem.VFI_VASRefId = VFI_VASRefId;
				clsMem.VFI_OrgionalRcptNum = VFI_OrgionalRcptNum;

				// clsMem is replaced by the object the overload returns, so SetResData and the
				// final Result read the reply rather than the request.
				clsMem = VFI_GetAuth(clsMem, flgRpt);
				SetResData(clsMem);

			}
			catch (Exception ex)
			{
				// If the overload throws, clsMem is still the request object and SetResData never
				// ran. Only the response code and message on the instance change, and every other
				// result field keeps its value from the previous operation.
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{
				if (flgRpt)
				{
					this.GenerateDefaultXml(MsgType.CVFI_GetAuth, clsMem);
				}
			}

			return clsMem.Result;
		}



		/// <summary>
		/// Follows the same request, call, copy-back pattern as VFI_GetAuth, sending the receipt
		/// number to void together with the amount and the additional-info fields.
		/// </summary>
		public bool VFI_VoidTrans()
		{
			clsMembers clsMem = new clsMembers();
			bool flgRpt = false;
			try
			{
				clsMem.VFI_TID = VFI_TID;
				clsMem.VFI_Amount = VFI_Amount;
				clsMem.VFI_VoidReceiptNum = VFI_VoidReceiptNum;
				clsMem.VFI_ECRRcptNum = VFI_ECRRcptNum;
				clsMem.VFI_AddInInfo1 = VFI_AddInInfo1;
				clsMem.VFI_AddInInfo2 = VFI_AddInInfo2;
				clsMem.VFI_AddInInfo3 = VFI_AddInInfo3;
				clsMem.VFI_AddInInfo4 = VFI_AddInInfo4;
				clsMem.VFI_AddInInfo5 = VFI_AddInInfo5;
				clsMem = VFI_VoidTrans(clsMem, flgRpt);
				SetResData(clsMem);
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{
				if (flgRpt)
				{
					this.GenerateDefaultXml(MsgType.CVFI_VoidTrans, clsMem);
				}
			}

			return clsMem.Result;
		}


		/// <summary>
		/// Sends only the terminal ID to the settlement overload, and the reply's totals reach the
		/// instance through SetResData.
		/// </summary>
		public bool VFI_Settle()
		{
			clsMembers clsMem = new clsMembers();
			bool flgRpt = false;
			try
			{
				clsMem.VFI_TID = VFI_TID;
				clsMem = VFI_Settle(clsMem, flgRpt);
				SetResData(clsMem);
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{

				if (flgRpt)
				{
					this.GenerateDefaultXml(MsgType.CVFI_Settle, clsMem);
				}

			}

			return clsMem.Result;
		}


		/// <summary>
		/// Like VFI_Settle, but the report overload also receives VFI_ReportType.
		/// </summary>
		public bool VFI_Report()
		{
			clsMembers clsMem = new clsMembers();
			bool flgRpt = false;
			try
			{
				clsMem.VFI_TID = VFI_TID;
				clsMem.VFI_ReportType = VFI_ReportType;
				clsMem = VFI_Report(clsMem, flgRpt);
				SetResData(clsMem);
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{

				if (flgRpt)
				{
					this.GenerateDefaultXml(MsgType.CVFI_Report, clsMem);
				}

			}

			return clsMem.Result;
		}


		/// <summary>
		/// Returns from inside the try block on success, and the finally block still runs before
		/// control leaves the method.
		/// </summary>
		public bool VFI_TxnStatus()
		{
			clsMembers clsMem = new clsMembers();
			bool flgRpt = false;
			try
			{
				clsMem.VFI_TID = VFI_TID;
				clsMem.VFI_ECRRcptNum = VFI_ECRRcptNum;
				clsMem = VFI_TxnStatus(clsMem, flgRpt);
				SetResData(clsMem);
				return clsMem.Result;
			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{
				if (flgRpt)
				{
					this.GenerateDefaultXml(MsgType.CVFI_TxnStatus, clsMem);
				}
			}

			return clsMem.Result;

		}
		/// <summary>
		/// The finally block calls GenerateDefaultXml("CS") on every path, whether the status call
		/// succeeded or threw. It runs after the return value in the try block has been evaluated.
		/// </summary>
		public bool VFI_Status()
		{
			clsMembers clsMem = new clsMembers();

			try
			{
				clsMem.VFI_TID = VFI_TID;

				clsMem = VFI_Status(clsMem);
				SetResData(clsMem);
				return clsMem.Result;

			}
			catch (Exception ex)
			{
				clsMem.VFI_RespCode = "99";
				clsMem.VFI_RespMess = ex.Message;
				VFI_RespCode = clsMem.VFI_RespCode;
				VFI_RespMess = clsMem.VFI_RespMess;
			}
			finally
			{
				this.GenerateDefaultXml("CS");

			}

			return clsMem.Result;
		}

		/// <summary>
		/// Returns the current strInstruction and traces it first. The catch can only be entered if
		/// Trace throws, and that path still returns the same field.
		/// </summary>
		public string getCurrentInstruction()
		{
			try
			{
				Trace("getCurrentInstruction :" + strInstruction);
				return strInstruction;



			}
			catch (Exception ex)
			{
				Trace("getCurrentInstruction Err:" + ex.ToString());
			}

			return strInstruction;
		}

		public bool VFI_GetWaitTime()
		{
			// Settings.flgWaitRes chooses the path: TCP_GetWaitTime, or the serial exchange below.
			// On the TCP path an exception gives code "99" and the method returns false.
			if (Settings.flgWaitRes)
			{
				try
				{
					clsMembers clsMem = new clsMembers();
					clsMem.VFI_TID = VFI_TID;

					clsMem = TCP_GetWaitTime(clsMem);

					SetResData(clsMem);
					return clsMem.Result;
				}
				catch (Exception ex)
				{
					VFI_RespCode = "99";
					VFI_RespMess = ex.Message;
					Trace("VFI_GetWaitTime :" + ex.ToString(), VFI_TID);
				}

				return false;
			}
			else
			{
				{
					// WaitTimeRet starts false, so every early return and failed step reports
					// false unless the full send-and-process sequence succeeds.
					bool WaitTimeRet = default;
					string strMsgType = MsgType.CVFI_Timeout;
					WaitTimeRet = false;
					try
					{
						Trace("VFI_GetWaitTime Starts", VFI_TID);

						// Clears the previous results and presets "99" with "System Error", so any
						// path that returns early without setting its own message still leaves a
						// failure code for the caller.
						ClearResData();
						VFI_RespCode = "99";
						VFI_RespMess = "System Error";
						// ValidateLicense may write a message into VFI_RespMess, but on failure
						// that message is overwritten with the fixed text, and the trace line logs
						// the fixed text too.
						if (!ValidateLicense(ref VFI_RespMess))
						{
							VFI_RespCode = "99";
							VFI_RespMess = "Error on Load lic.";
							Trace("Error on Load lic " + VFI_RespMess, VFI_TID);
							return WaitTimeRet;
						}
						else if (!flgSysConfig)
						{
							if (LoadSettings())
								flgSysConfig = true;
							else
							{
								VFI_RespCode = "99";
								VFI_RespMess = "Error on Load settings.";
								Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
								return WaitTimeRet;
							}
						}

						// Normalises the terminal ID to exactly eight characters. An empty or
						// blank value becomes "00" and is then padded to "00000000", "123" becomes
						// "00000123", and "123456789" is cut to "12345678". A null VFI_TID throws
						// at Trim and ends in the catch block with code "99".
						if (VFI_TID == "")
							VFI_TID = "00";

						VFI_TID = VFI_TID.Trim();

						if (VFI_TID.Length <= 0)
							VFI_TID = "00";

						if (VFI_TID.Length <= 0)
						{
							VFI_RespCode = "99";
							VFI_RespMess = "Terminal Number Missing";
							Trace("VFI_GetWaitTime Err :" + VFI_RespMess, VFI_TID);
							return WaitTimeRet;
						}
						else
						{
							if (VFI_TID.Length > 8)
							{
								VFI_TID = VFI_TID.Remove(8);
							}
							else
							{
								VFI_TID = VFI_TID.PadLeft(8, '0');
							}
						}
						// When the port fails to open, Open_Port supplies the code and message
						// through the ref arguments, and the method still goes on to Close_Port
						// below.
						if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref VFI_RespCode, ref VFI_RespMess))
						{
							Trace("VFI_GetWaitTime Connect Error." + VFI_RespMess, VFI_TID);
						}
						else
						{

							// Stamps the exchange with month, day, hour and minute. For example,
							// 14:05 on 3 March gives "03031405".
							VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
							// If initialisation fails, WaitTimeRet stays false and the code and
							// message are whatever VFI_InitTrans wrote through its ref arguments.
							if (VFI_InitTrans(ref Serial_Port, ref VFI_RespCode, ref VFI_RespMess))
							{
								// A send failure gets its own code "Z7", which sets it apart from
								// the general "99" failures. A failed ResPktProcess keeps whatever
								// code that call set.
								if (!SendReqPkt(ref Serial_Port, strMsgType, Settings.Delay))
								{
									VFI_RespCode = "Z7";
									VFI_RespMess = "Send Error";
									Trace("VFI_GetWaitTime Exchange pos error.", VFI_TID);
									WaitTimeRet = false;
								}
								else if (!ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout))
								{
									Trace("VFI_GetWaitTime process error.", VFI_TID);
									WaitTimeRet = false;
								}
								else
								{
									WaitTimeRet = true;
								}
							}

						}

						// Close_Port receives the exchange outcome as well as the port. If closing
						// fails, the method returns false even when the exchange itself succeeded.
						if (!Close_Port(ref Serial_Port, WaitTimeRet))
						{


							Trace("VFI_GetWaitTime Disconnect Err", VFI_TID);
							return false;

						}

						// From here the return value means the reply was processed and the port
						// closed. The outcome of the exchange itself is left in VFI_RespCode and
						// VFI_RespMess.
						if (WaitTimeRet)
							Trace("VFI_GetWaitTime Success", VFI_TID);

					}
					catch (Exception ex)
					{
						// An exception anywhere on the serial path skips the Close_Port call
						// above. It overwrites the code and message and returns the current value
						// of WaitTimeRet.
						VFI_RespCode = "99";
						VFI_RespMess = ex.Message;
						Trace("VFI_GetWaitTime :" + ex.ToString(), VFI_TID);
					}

					return WaitTimeRet;
				}
			}

		}
	}
}
