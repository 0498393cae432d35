using System;
using System.Collections;
using System.IO.Ports;
using System.Net.Sockets;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        public byte[] ByteStrToByte(string str) { throw new NotImplementedException(); }
        public bool VFI_TxnStatus(string TerminalID, string ECRRcptNum, ref string RespCode, ref string RespMess) { throw new NotImplementedException(); }
        public bool VFI_Status(string TerminalID, ref string RespCode, ref string RespMess) { throw new NotImplementedException(); }
        public bool VFI_SelectEPPOffer(string TerminalId, string RespCode, string EPP_TenorIndex) { throw new NotImplementedException(); }
        public bool VFI_ConfirmEPPOffer(string TerminalId, string RespCode, string EPP_Confirmation) { throw new NotImplementedException(); }
        public bool VFI_EPPMerchantInvoice(string TerminalId, string RespCode, string EPPMerchantInvoiceNo) { throw new NotImplementedException(); }
        public bool VFI_GetTerminalInfo(string TerminalId) { throw new NotImplementedException(); }
        public bool VFI_SelectedDCCOffer() { throw new NotImplementedException(); }
        public bool VFI_SelectEPPOffer() { throw new NotImplementedException(); }
        public bool VFI_ConfirmEPPOffer() { throw new NotImplementedException(); }
        public bool VFI_EPPMerchantInvoice() { throw new NotImplementedException(); }
        public bool VFI_GetTerminalInfo() { throw new NotImplementedException(); }
    }
}
