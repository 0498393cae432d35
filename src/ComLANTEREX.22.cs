using System;
using System.Collections;
using System.IO.Ports;
using System.Net.Sockets;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        internal void ClearResData() { throw new NotImplementedException(); }
        internal void ClearResData(ref clsMembers clsMem) { throw new NotImplementedException(); }
        internal void ClearData() { throw new NotImplementedException(); }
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
