/*
 * Holds the component's state between calls: the VFI_ strings that carry requests and replies, the
 * settings and serial port, the cancel and receive flags, and the framing bytes. SetResData copies
 * a clsMembers reply into these fields. The clear routines set every VFI_ string here to null
 * except the listed request fields.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace LANTEREX
{
    /// <summary>
    /// The component's own state: the VFI_ fields that SetResData copies from clsMembers and that
    /// the GetSet_ properties read, the request inputs, the frame bytes and the run flags.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces(typeof(ComLANTEREX.__ComLANTEREX))]
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// BuildXml and ClearFields find these by name through reflection, so renaming one silently
        /// drops its XML element or changes whether it is cleared.
        /// </summary>
        internal string VFI_CardNum, VFI_Expiry, VFI_CHName, VFI_MessNum, VFI_CardSchemeName,
            VFI_TransSource, VFI_AuthMode, VFI_CHVerification, VFI_RespCode, VFI_RespMess, VFI_ApprovalCode,
            VFI_DateTime, VFI_EMV_Label, VFI_EMV_AID, VFI_EMV_TVR, VFI_EMV_TSI, VFI_EMV_AC, VFI_DBCount,
            VFI_DBAmount, VFI_CRCount, VFI_CRAmount, VFI_MID, VFI_Batch, VFI_TID, VFI_AdditionalInfo,
            VFI_Amount, VFI_CashAmount, VFI_ECRRcptNum, VFI_TransType, VFI_TIPAmount, VFI_PreauthComplAmount,
            VFI_VoidReceiptNum, VFI_ReportType, VFI_RetRefNo, VFI_CompAmount, VFI_OrgionalRcptNum,
            VFI_Epp_Tenor, VFI_Epp_Invoice, VFI_EMV_CID, VFI_ExchRate, VFI_PYCAmount, VFI_MarkUp,
            VFI_PYCCurr, VFI_PYCCurrName, VFI_OptOut, VFI_QPSVeps, VFI_RedeemedPoints, VFI_RedeemedAmount,
            VFI_VoucherNo, VFI_CouponMessage, VFI_Surcharge, VFI_AddInfo1, VFI_AddInfo2, VFI_AddInfo3,
            VFI_AddInfo4, VFI_AddInfo5, VFI_AddInfo6, VFI_AddInfo7, VFI_AddInfo8, VFI_AddInfo9,
            VFI_AddInfo10, VFI_AddInfo11, VFI_AddInfo12, VFI_AddInfo13, VFI_AddInfo14, VFI_AddInfo15,
            VFI_AddInfo16, VFI_AddInfo17, VFI_AddInfo18, VFI_AddInfo19, VFI_AddInfo20, VFI_QRVoucherNo,
            VFI_VASRefId, VFI_Loyalty, VFI_VoidFlag, VFI_FailureCode, VFI_FailureMessage, VFI_DomesticCurr,
            VFI_MerchantName, VFI_Address1, VFI_Address2, VFI_Address3, VFI_POSApplicationVersion,
            VFI_XmlRespData, VFI_PaybyMerchantOrderNo, VFI_PaybyOrderNo, VFI_TslNo, VFI_TxnDateTime, VFI_MAC,
            VFI_JsonResponse, VFI_Epp_Optin, VFI_AddInInfo1, VFI_AddInInfo2, VFI_AddInInfo3, VFI_AddInInfo4,
            VFI_AddInInfo5;

        /// <summary>
        /// Loaded once per instance; flgSysConfig turns true after LoadSettings succeeds, and is
        /// never reset in the code here.
        /// </summary>
        internal Setting Settings = new Setting();
        internal bool flgSysConfig;
        /// <summary>
        /// Passed by ref to the port routines. The cancel path sends on it without opening it.
        /// </summary>
        internal SerialPort Serial_Port;
        internal string strInstruction = "";
        internal string SeqType = "";
        internal string strCustData = "";
        internal bool flgEnc;
        /// <summary>
        /// Volatile because it is set and cleared by VFI_TxnCancel, which can run while another
        /// thread reads it.
        /// </summary>
        internal volatile bool flgCancel;
        internal volatile bool StopReceive;
        internal Thread SockTrd;

        internal const string CVFI_Imd_RptType2 = "02";
        internal const int MacLen = 8;
        /// <summary>
        /// SplitAuthData turns each of these commas into MessageFs inside the coupon message.
        /// </summary>
        internal readonly char FieldFs = ',';
        internal readonly char MessageFs = (char)0x1C;
        /// <summary>
        /// Standard ASCII control codes used for framing and acknowledging messages.
        /// </summary>
        internal readonly byte[] STX = { 0x02 };
        internal readonly byte[] ETX = { 0x03 };
        internal readonly byte[] ACK = { 0x06 };
        internal readonly byte[] NAK = { 0x15 };
        internal readonly byte[] SYN = { 0x16 };

        private getPOSCurrentInstructionEventHandler getPOSCurrentInstructionEvent;

        public event getPOSCurrentInstructionEventHandler getPOSCurrentInstruction
        {
            // The backing delegate is null while nothing is subscribed, so raising the event needs
            // a null check.
            add { getPOSCurrentInstructionEvent = (getPOSCurrentInstructionEventHandler)Delegate.Combine(getPOSCurrentInstructionEvent, value); }
            remove { getPOSCurrentInstructionEvent = (getPOSCurrentInstructionEventHandler)Delegate.Remove(getPOSCurrentInstructionEvent, value); }
        }
    }
}
