using System;
using System.Collections;
using System.IO.Ports;
using System.Net.Sockets;
using System.Reflection;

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
            ClearFields(this);
            VFI_RespMess = "";
        }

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
            ClearFields(this);
        }

        private static void ClearFields(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(string) && field.Name.StartsWith("VFI_") && Array.IndexOf(RequestFields, field.Name) < 0)
                    field.SetValue(target, null);
            }
        }
        private bool SplitAuthData(string[] TFields) { throw new NotImplementedException(); }
        internal string GenerateXml(string[] TFields, int start, string strMsgType) { throw new NotImplementedException(); }
        internal string GenerateXml(clsMembers clsMem, string[] TFields, int start, string strMsgType) { throw new NotImplementedException(); }
        internal string GenerateDefaultXml(string strMsgType) { throw new NotImplementedException(); }
        internal string GenerateDefaultXml(string strMsgType, clsMembers clsMem) { throw new NotImplementedException(); }
        public string VFI_GetAuth_Xml(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo, string VoucherNo, string Surcharge, string VASRefId) { throw new NotImplementedException(); }
        public string VFI_Refund_Xml(string TransType, string TerminalID, string Amount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo) { throw new NotImplementedException(); }
        public string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string ECRRcptNum, string RetRefNo) { throw new NotImplementedException(); }
        public string VFI_GetAuth_Json(string TransType, string TerminalID, string Amount, string TxnComplitionAmount, string TxnTIPAmount, string OrgionalRcptNum, string ECRRcptNum, string RetRefNo) { throw new NotImplementedException(); }
        public string VFI_VoidTrans_Json(string TerminalID, string Amount, string VoidRcptNum, string ECRRcptNum) { throw new NotImplementedException(); }
        public string VFI_Settle_Json(string TerminalID) { throw new NotImplementedException(); }
        public string VFI_Report_Json(string TerminalID, string ReportType) { throw new NotImplementedException(); }
        public string VFI_Status_Json(string TerminalID) { throw new NotImplementedException(); }
        public string VFI_TxnStatus_Json(string TerminalId, string ECRRcptNum) { throw new NotImplementedException(); }
        public bool VFI_TxnCancel_Json(string TerminalId, string ECRRcptNum) { throw new NotImplementedException(); }
        public string VFI_KeyLogOn_Json(string TerminalID) { throw new NotImplementedException(); }
        public string VFI_GetTidMid_Json(string TerminalID) { throw new NotImplementedException(); }
    }
}
