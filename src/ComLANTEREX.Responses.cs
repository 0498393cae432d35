/*
 * Turns terminal replies into results for callers, and wraps jobs for XML and JSON callers. Before
 * a job, the clear routines set every VFI_ string field to null except the request fields.
 * SplitAuthData then fills the component's fields from a split reply by fixed index, reads
 * optional trailing groups only when the array is long enough, and ends with VerifyMAC.
 * GenerateXml and BuildXml read those fields back by reflection, using a list of names for each
 * reply type, so each name must equal a field name without its VFI_ prefix. The _Xml and _Json
 * wrappers build a clsMembers request, run it through RunJob, which copies the reply onto the
 * component, and then render that reply.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Text;
using System.Web.Script.Serialization;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// The request fields that a caller fills in before a job; clearing the response keeps them.
        /// </summary>
        private static readonly string[] RequestFields = { "VFI_TID", "VFI_TransType", "VFI_Amount", "VFI_TIPAmount",
            "VFI_PreauthComplAmount", "VFI_CompAmount", "VFI_CashAmount", "VFI_ECRRcptNum", "VFI_OrgionalRcptNum", "VFI_VoidReceiptNum",
            "VFI_RetRefNo", "VFI_VoucherNo", "VFI_Surcharge", "VFI_VASRefId", "VFI_ReportType", "VFI_CardNum", "VFI_OptOut",
            "VFI_AddInInfo1", "VFI_AddInInfo2", "VFI_AddInInfo3", "VFI_AddInInfo4", "VFI_AddInInfo5", "VFI_DCC_OptIn",
            "VFI_EPP_TenorIndex", "VFI_EPPMerchantInvoiceNo", "VFI_PaybyMerchantOrderNo", "VFI_PaybyOrderNo",
            "VFI_TslNo", "VFI_TxnDateTime", "VFI_DomesticCurr" };

        /// <summary>
        /// Clears the component's response fields before a job; the request fields stay.
        /// </summary>
        internal void ClearResData()
        {
            // ClearFields leaves VFI_RespMess null, so it is set back to an empty string for
            // callers that read the message.
            ClearFields(this);
            VFI_RespMess = "";
        }

        /// <summary>
        /// The same clearing, applied to the caller's clsMembers object in place; the reference
        /// itself is not replaced.
        /// </summary>
        internal void ClearResData(ref clsMembers clsMem)
        {
            ClearFields(clsMem);
            clsMem.VFI_RespMess = "";
        }

        /// <summary>
        /// Wipes the parsed transaction fields after a refused MAC; VFI_TID stays for the trace.
        /// </summary>
        internal void ClearData()
        {
            // Unlike ClearResData, this leaves VFI_RespMess null as well, since it is not a
            // request field.
            ClearFields(this);
        }

        private static void ClearFields(object target)
        {
            // GetType gives the runtime type, so one routine serves both the component and
            // clsMembers. Both public and non-public instance fields are found.
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // Only string fields with the VFI_ prefix are touched. For example, VFI_CardNum
                // becomes null while VFI_Amount, a request field, keeps its value; VFI_ fields of
                // other types are never changed.
                if (field.FieldType == typeof(string) && field.Name.StartsWith("VFI_") && Array.IndexOf(RequestFields, field.Name) < 0)
                    field.SetValue(target, null);
            }
        }

        /// <summary>
        /// Instance twin of SplitAuthData(string[], ref clsMembers, string) for replies "02" and
        /// "11": the same layout, written to the component's fields. The MAC at index 26 is checked
        /// by VerifyMAC() after every field is stored, as the other instance parsers do.
        /// </summary>
        private bool SplitAuthData(string[] TFields)
        {
            int i;

            try
            {
                // Index 0 is not read. Indices 1 to 26 are mandatory, so a reply with fewer than
                // 27 elements throws inside the try. The fields before the missing index stay set,
                // and the catch reports code 99.
                i = 1;
                VFI_RespCode = TFields[i]; i++;
                VFI_RespMess = TFields[i]; i++;
                VFI_TransType = TFields[i]; i++;
                VFI_ECRRcptNum = TFields[i]; i++;
                VFI_Amount = TFields[i]; i++;
                VFI_CardNum = TFields[i]; i++;
                VFI_Expiry = TFields[i]; i++;
                VFI_CHName = TFields[i]; i++;
                VFI_MessNum = TFields[i]; i++;
                VFI_CardSchemeName = TFields[i]; i++;
                VFI_TransSource = TFields[i]; i++;
                VFI_AuthMode = TFields[i]; i++;
                VFI_CHVerification = TFields[i]; i++;
                VFI_ApprovalCode = TFields[i]; i++;
                VFI_DateTime = TFields[i]; i++;
                VFI_EMV_Label = TFields[i]; i++;
                VFI_EMV_AID = TFields[i]; i++;
                VFI_EMV_TVR = TFields[i]; i++;
                VFI_EMV_TSI = TFields[i]; i++;
                VFI_EMV_AC = TFields[i]; i++;
                VFI_AdditionalInfo = TFields[i]; i++;
                VFI_TID = TFields[i]; i++;
                VFI_Batch = TFields[i]; i++;
                VFI_MID = TFields[i]; i++;
                VFI_RetRefNo = TFields[i]; i++;
                VFI_MAC = TFields[i]; i++;

                // The optional fields are cleared first so that a shorter reply never leaves values
                // from an earlier reply in place.
                VFI_ExchRate = ""; VFI_PYCAmount = ""; VFI_MarkUp = ""; VFI_PYCCurr = "";
                VFI_PYCCurrName = ""; VFI_OptOut = ""; VFI_QPSVeps = ""; VFI_CashAmount = ""; VFI_EMV_CID = "";
                VFI_Epp_Tenor = ""; VFI_Epp_Invoice = ""; VFI_RedeemedPoints = ""; VFI_RedeemedAmount = "";
                VFI_CouponMessage = ""; VFI_PaybyMerchantOrderNo = ""; VFI_PaybyOrderNo = "";
                VFI_AddInfo1 = ""; VFI_AddInfo2 = ""; VFI_AddInfo3 = ""; VFI_AddInfo4 = ""; VFI_AddInfo5 = "";
                VFI_AddInfo6 = ""; VFI_AddInfo7 = ""; VFI_AddInfo8 = ""; VFI_AddInfo9 = ""; VFI_AddInfo10 = "";

                // i is 27 here: the nine-field group at 27 to 35 needs at least 37 fields, tenor and
                // invoice at 36 and 37 need 39, the redeem pair 41; each later field one more than
                // its index.
                if (TFields.Length > (i + 9))
                {
                    VFI_ExchRate = TFields[i]; i++;
                    VFI_PYCAmount = TFields[i]; i++;
                    VFI_MarkUp = TFields[i]; i++;
                    VFI_PYCCurr = TFields[i]; i++;
                    VFI_PYCCurrName = TFields[i]; i++;
                    VFI_OptOut = TFields[i]; i++;
                    VFI_QPSVeps = TFields[i]; i++;
                    VFI_CashAmount = TFields[i]; i++;
                    VFI_EMV_CID = TFields[i]; i++;
                    if (TFields.Length > (i + 2))
                    {
                        VFI_Epp_Tenor = TFields[i]; i++;
                        VFI_Epp_Invoice = TFields[i]; i++;
                        if (TFields.Length > (i + 2))
                        {
                            VFI_RedeemedPoints = TFields[i]; i++;
                            VFI_RedeemedAmount = TFields[i]; i++;
                            // From here each field needs Length > i + 1. For example, the coupon
                            // message at index 40 is read only when there are at least 42
                            // elements. Throughout this method the final element is never taken as
                            // a field.
                            if (TFields.Length > (i + 1))
                            {
                                // Every ',' in the coupon message becomes the 0x1C character held
                                // in MessageFs.
                                VFI_CouponMessage = TFields[i].Replace(FieldFs, MessageFs); i++;
                                if (TFields.Length > (i + 1))
                                {
                                    VFI_PaybyMerchantOrderNo = TFields[i]; i++;
                                    if (TFields.Length > (i + 1))
                                    {
                                        VFI_PaybyOrderNo = TFields[i]; i++;
                                        if (TFields.Length > (i + 1))
                                        {
                                            VFI_AddInfo1 = TFields[i]; i++;
                                            if (TFields.Length > (i + 1))
                                            {
                                                VFI_AddInfo2 = TFields[i]; i++;
                                                if (TFields.Length > (i + 1))
                                                {
                                                    VFI_AddInfo3 = TFields[i]; i++;
                                                    if (TFields.Length > (i + 1))
                                                    {
                                                        VFI_AddInfo4 = TFields[i]; i++;
                                                        if (TFields.Length > (i + 1))
                                                        {
                                                            VFI_AddInfo5 = TFields[i]; i++;
                                                            if (TFields.Length > (i + 1))
                                                            {
                                                                VFI_AddInfo6 = TFields[i]; i++;
                                                                if (TFields.Length > (i + 1))
                                                                {
                                                                    VFI_AddInfo7 = TFields[i]; i++;
                                                                    if (TFields.Length > (i + 1))
                                                                    {
                                                                        VFI_AddInfo8 = TFields[i]; i++;
                                                                        if (TFields.Length > (i + 1))
                                                                        {
                                                                            VFI_AddInfo9 = TFields[i]; i++;
                                                                            if (TFields.Length > (i + 1))
                                                                            {
                                                                                VFI_AddInfo10 = TFields[i]; i++;
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // A refused MAC returns false; VerifyMAC has then wiped the parsed fields.
                return VerifyMAC();
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown from VerifyMAC, is reported as code 99 with
                // the exception text. It is traced under whatever VFI_TID holds at that point,
                // which may already be the parsed value.
                VFI_RespCode = "99"; VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
                return false;
            }
        }

        /// <summary>
        /// Opens the Response element; BuildXml always appends the matching close tag.
        /// </summary>
        private const string XmlHead = "<?xml version=\"1.0\" encoding=\"utf-16\"?> <Response xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">";
        /// <summary>
        /// The trailing space here and the leading space in XmlAddInfo let the lists be joined by
        /// plain concatenation without merging two names.
        /// </summary>
        private const string XmlCardFields = "RespCode RespMess TransType ECRRcptNum Amount CardNum Expiry CHName MessNum CardSchemeName TransSource AuthMode CHVerification ApprovalCode DateTime EMV_Label EMV_AID EMV_TVR EMV_TSI EMV_AC AdditionalInfo TID Batch MID RetRefNo ExchRate PYCAmount MarkUp PYCCurr PYCCurrName OptOut QPSVeps CashAmount EMV_CID ";
        private const string XmlTotalsFields = "RespCode RespMess DBCount CRCount DBAmount CRAmount TID Batch MID RetRefNo";
        private const string XmlAddInfo = " AddInfo1 AddInfo2 AddInfo3 AddInfo4 AddInfo5 AddInfo6 AddInfo7 AddInfo8 AddInfo9 AddInfo10";
        private const string XmlDefaultFields = "RespCode RespMess FailureCode FailureMessage";

        /// <summary>
        /// The fields each reply type's parser fills, by their VFI_ names without the prefix; these
        /// become the XML elements. Other types ("CS", "") give only the response code and message.
        /// </summary>
        private static readonly Dictionary<string, string> XmlFields = new Dictionary<string, string>
        {
            { MsgType.CVFI_GetAuth, XmlCardFields + "Epp_Tenor Epp_Invoice RedeemedPoints RedeemedAmount CouponMessage PaybyMerchantOrderNo PaybyOrderNo" + XmlAddInfo },
            { MsgType.CVFI_TxnStatus, XmlCardFields + "Epp_Tenor Epp_Invoice RedeemedPoints RedeemedAmount CouponMessage PaybyMerchantOrderNo PaybyOrderNo" + XmlAddInfo },
            { MsgType.CVFI_VoidTrans, XmlCardFields + "CouponMessage VASRefId" + XmlAddInfo },
            { MsgType.CVFI_Reprint, XmlCardFields + "Epp_Tenor Epp_Invoice Loyalty RedeemedAmount VoidFlag CouponMessage QRVoucherNo" + XmlAddInfo },
            { MsgType.CVFI_Settle, XmlTotalsFields + XmlAddInfo },
            { MsgType.CVFI_Report, XmlTotalsFields + XmlAddInfo },
            { MsgType.CVFI_KeyLogOn, "RespCode RespMess" + XmlAddInfo },
            { MsgType.CVFI_GetTidMid, "RespCode RespMess TID MID" + XmlAddInfo },
            { MsgType.CVFI_TerminalInfo, "RespCode RespMess MID TID MerchantName PTID TslNo POSApplicationVersion Batch DateTime AdditionalInfo" + XmlAddInfo + " AddInfo11 AddInfo12 AddInfo13 AddInfo14" },
        };

        /// <summary>
        /// The reply as XML, from the component's fields after the parser ran. Authorisation-like
        /// replies (02, 11, 21) carry the DCC/EPP fragment; I01 to I04 carry their raw fields.
        /// </summary>
        internal string GenerateXml(string[] TFields, int start, string strMsgType)
        {
            // RawXml yields something only for I-type replies. For the three authorisation-like
            // types, chkIsEPP runs and its result is replaced by the Dcc_Epp_Res fragment.
            string strExtra = RawXml(TFields, start, strMsgType);
            if (strMsgType == MsgType.CVFI_GetAuth || strMsgType == MsgType.CVFI_TxnStatus || strMsgType == MsgType.CVFI_Reprint)
            {
                chkIsEPP();
                strExtra = Dcc_Epp_Res();
            }
            return BuildXml(this, XmlFieldNames(strMsgType), strExtra);
        }

        /// <summary>
        /// Reads the values from clsMem rather than from the component. TFields may be null, as
        /// VFI_Status passes for "CS", because RawXml checks for it.
        /// </summary>
        internal string GenerateXml(clsMembers clsMem, string[] TFields, int start, string strMsgType)
        {
            string strExtra = RawXml(TFields, start, strMsgType);
            if (strMsgType == MsgType.CVFI_GetAuth || strMsgType == MsgType.CVFI_TxnStatus || strMsgType == MsgType.CVFI_Reprint)
            {
                chkIsEPP(ref clsMem);
                strExtra = Dcc_Epp_Res(clsMem);
            }
            return BuildXml(clsMem, XmlFieldNames(strMsgType), strExtra);
        }

        /// <summary>
        /// The fallback reply of a job that produced no XML (every error path): response code,
        /// message and the failure pair set by SetError. It is stored as well as returned.
        /// </summary>
        internal string GenerateDefaultXml(string strMsgType)
        {
            // The result is kept in VFI_XmlRespData, so the stored reply and the returned string
            // are the same.
            VFI_XmlRespData = BuildXml(this, XmlDefaultFields, "");
            return VFI_XmlRespData;
        }

        internal string GenerateDefaultXml(string strMsgType, clsMembers clsMem)
        {
            clsMem.VFI_XmlRespData = BuildXml(clsMem, XmlDefaultFields, "");
            return clsMem.VFI_XmlRespData;
        }

        /// <summary>
        /// The field names of a reply type; an I-type reply has none, its raw fields are used.
        /// </summary>
        private static string XmlFieldNames(string strMsgType)
        {
            string strNames;
            if (strMsgType.StartsWith("I"))
                return "";
            // A type that is not a key, such as "CS", falls back to just the response code and
            // message.
            return XmlFields.TryGetValue(strMsgType, out strNames) ? strNames : "RespCode RespMess";
        }

        /// <summary>
        /// The raw fields of an I-type reply as AddInfo1 to AddInfo10, leaving the last (ETX) one
        /// out as the I-type parsers of ComLANTEREX.SplitMembers.cs do.
        /// </summary>
        private static string RawXml(string[] TFields, int start, string strMsgType)
        {
            string strRawXml = "";
            if (TFields != null && strMsgType.StartsWith("I"))
            {
                // Example: with start 1 and 6 elements, indices 1 to 4 become AddInfo1 to AddInfo4
                // and index 5 is left out. With 15 elements, the count stops at AddInfo10.
                for (int i = start; i < TFields.Length - 1 && i - start < 10; i++)
                    strRawXml = strRawXml + " <AddInfo" + (i - start + 1) + ">" + SecurityElement.Escape(TFields[i]) + "</AddInfo" + (i - start + 1) + ">";
            }
            return strRawXml;
        }

        /// <summary>
        /// Writes the envelope with one element per named field of source (the component or a
        /// clsMembers), then strExtra, each element after a single space.
        /// </summary>
        private string BuildXml(object source, string strNames, string strExtra)
        {
            // The envelope is started outside the try, so a failure still returns a closed
            // Response holding whatever was appended before it.
            StringBuilder xml = new StringBuilder(XmlHead);
            try
            {
                foreach (string name in strNames.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // A name with no matching VFI_ field on the source's runtime type is skipped
                    // without an element.
                    FieldInfo field = source.GetType().GetField("VFI_" + name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field != null)
                        xml.Append(" <" + name + ">" + SecurityElement.Escape((string)field.GetValue(source)) + "</" + name + ">");
                }
                if (strExtra.Trim().Length > 0)
                    xml.Append(" " + strExtra.Trim().Replace("  ", " "));
            }
            catch (Exception ex)
            {
                Trace("GenerateXml Err:" + ex.ToString());
            }
            return xml.Append(" </Response>").ToString();
        }

        /// <summary>
        /// Fills a sale-type request as VFI_GetAuth(string...) in ComLANTEREX.ReversalRefundCardData.cs does: the
        /// completion amount serves both the completion and the preauth-completion field, and the
        /// add-in fields and VASRefId come from the component.
        /// </summary>
        private clsMembers NewAuthMembers(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo)
        {
            // Only request values are set here; the reply fields stay at their defaults until the
            // job fills them.
            clsMembers clsMem = new clsMembers();
            clsMem.VFI_TransType = TransType;
            clsMem.VFI_TID = TerminalID;
            clsMem.VFI_Amount = Amount;
            clsMem.VFI_CompAmount = TxnComplitionAmount;
            // One input fills both completion fields, so they always match.
            clsMem.VFI_PreauthComplAmount = TxnComplitionAmount;
            clsMem.VFI_TIPAmount = TxnTIPAmount;
            clsMem.VFI_OrgionalRcptNum = OrgionalRcptNum;
            clsMem.VFI_ECRRcptNum = ECRRcptNum;
            clsMem.VFI_RetRefNo = RetRefNo;
            // These come from the component, so a caller must set them on the component before
            // calling a wrapper.
            clsMem.VFI_AddInInfo1 = VFI_AddInInfo1;
            clsMem.VFI_AddInInfo2 = VFI_AddInInfo2;
            clsMem.VFI_AddInInfo3 = VFI_AddInInfo3;
            clsMem.VFI_AddInInfo4 = VFI_AddInInfo4;
            clsMem.VFI_AddInInfo5 = VFI_AddInInfo5;
            clsMem.VFI_VASRefId = VFI_VASRefId;
            return clsMem;
        }

        /// <summary>
        /// Runs one job for an _Xml or _Json wrapper: the component's TslNo and TxnDateTime go into
        /// the request, the reply is copied to the component, and an exception is only traced.
        /// </summary>
        private clsMembers RunJob(clsMembers clsMem, Func<clsMembers, clsMembers> job, string strName)
        {
            try
            {
                // The component's values go into the request before the job runs. SetResData runs
                // only after the job returns. If the job throws, the assignment never happens, so
                // the original request object is returned and the component is left unchanged.
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                clsMem = job(clsMem);
                SetResData(clsMem);
            }
            catch (Exception ex)
            {
                Trace(strName + " Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            return clsMem;
        }

        /// <summary>
        /// The reply of a _Json wrapper: the job's clsMembers as JSON, kept in VFI_JsonResponse.
        /// </summary>
        private string SetJsonResData(clsMembers clsMem)
        {
            try
            {
                // JavaScriptSerializer writes clsMembers' public properties and fields. If it
                // fails, VFI_JsonResponse keeps the previous job's JSON.
                VFI_JsonResponse = new JavaScriptSerializer().Serialize(clsMem);
            }
            catch (Exception ex)
            {
                Trace("SetJsonResData Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            return GetSet_VFI_JsonResponse;
        }

        public string VFI_GetAuth_Xml(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string VASRefId)
        {
            clsMembers clsMem = NewAuthMembers(TransType, TerminalID, Amount, TxnComplitionAmount, TxnTIPAmount, OrgionalRcptNum, ECRRcptNum, RetRefNo);
            clsMem.VFI_VoucherNo = VoucherNo;
            clsMem.VFI_Surcharge = Surcharge;
            // This overrides the VASRefId that NewAuthMembers copied from the component.
            clsMem.VFI_VASRefId = VASRefId;
            clsMem = RunJob(clsMem, m => VFI_GetAuth(m, true), "VFI_GetAuth_Xml");
            // The reply is rendered as type GetAuth from the returned clsMembers, then read back
            // from its VFI_XmlRespData.
            SetxmlResData(MsgType.CVFI_GetAuth, ref clsMem);
            return clsMem.VFI_XmlRespData;
        }

        public string VFI_Refund_Xml(string TransType, string TerminalID, string Amount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo)
        {
            // A refund runs the same GetAuth job and reply type; the completion and tip amounts
            // are passed as empty strings.
            clsMembers clsMem = NewAuthMembers(TransType, TerminalID, Amount, "", "", OrgionalRcptNum, ECRRcptNum, RetRefNo);
            clsMem = RunJob(clsMem, m => VFI_GetAuth(m, true), "VFI_Refund_Xml");
            SetxmlResData(MsgType.CVFI_GetAuth, ref clsMem);
            return clsMem.VFI_XmlRespData;
        }

        public string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string ECRRcptNum, string RetRefNo)
        {
            // Forwards with empty completion, tip and original receipt values.
            return VFI_GetAuth_Json(TransType, TerminalID, Amount, "", "", "", ECRRcptNum, RetRefNo);
        }

        public string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo)
        {
            clsMembers clsMem = NewAuthMembers(TransType, TerminalID, Amount, TxnComplitionAmount, TxnTIPAmount, OrgionalRcptNum, ECRRcptNum, RetRefNo);
            return SetJsonResData(RunJob(clsMem, m => VFI_GetAuth(m, false), "VFI_GetAuth_Json"));
        }

        public string VFI_VoidTrans_Json(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum)
        {
            // No transaction type is set; the void is identified by VoidReceiptNum.
            clsMembers clsMem = new clsMembers { VFI_TID = TerminalID, VFI_Amount = Amount, VFI_VoidReceiptNum = VoidRcptNum, VFI_ECRRcptNum = ECRRcptNum };
            return SetJsonResData(RunJob(clsMem, m => VFI_VoidTrans(m, false), "VFI_VoidTrans_Json"));
        }

        public string VFI_Settle_Json(string TerminalID)
        {
            return SetJsonResData(RunJob(new clsMembers { VFI_TID = TerminalID }, m => VFI_Settle(m, false), "VFI_Settle_Json"));
        }

        public string VFI_Report_Json(string TerminalID, string ReportType)
        {
            clsMembers clsMem = new clsMembers { VFI_TID = TerminalID, VFI_ReportType = ReportType };
            return SetJsonResData(RunJob(clsMem, m => VFI_Report(m, false), "VFI_Report_Json"));
        }

        public string VFI_Status_Json(string TerminalID)
        {
            // VFI_Status already has the Func shape, so it is passed directly.
            return SetJsonResData(RunJob(new clsMembers { VFI_TID = TerminalID }, VFI_Status, "VFI_Status_Json"));
        }

        public string VFI_TxnStatus_Json(string TerminalId, string ECRRcptNum)
        {
            clsMembers clsMem = new clsMembers { VFI_TID = TerminalId, VFI_ECRRcptNum = ECRRcptNum };
            return SetJsonResData(RunJob(clsMem, m => VFI_TxnStatus(m, false), "VFI_TxnStatus_Json"));
        }

        public bool VFI_TxnCancel_Json(string TerminalId, string ECRRcptNum)
        {
            // Unlike the other _Json wrappers, this returns the boolean outcome and builds no
            // JSON.
            return VFI_TxnCancel(TerminalId, ECRRcptNum);
        }

        public string VFI_KeyLogOn_Json(string TerminalID)
        {
            return SetJsonResData(RunJob(new clsMembers { VFI_TID = TerminalID }, m => VFI_KeyLogOn(m, false), "VFI_KeyLogOn_Json"));
        }

        public string VFI_GetTidMid_Json(string TerminalID)
        {
            return SetJsonResData(RunJob(new clsMembers { VFI_TID = TerminalID }, VFI_GetTidMid, "VFI_GetTidMid_Json"));
        }
    }
}
