using System;
using Microsoft.VisualBasic.CompilerServices;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// A hex string as bytes, e.g. "0AFF" gives {0x0A, 0xFF}. An odd length leaves the array
        /// zero-filled.
        /// </summary>
        public byte[] ByteStrToByte(string str)
        {
            byte[] DataPkt = new byte[str.Length / 2];
            ByteStrToByte(str, ref DataPkt, 0);
            return DataPkt;
        }

        public bool VFI_TxnStatus(string TerminalID, string ECRRcptNum, ref string RespCode, ref string RespMess)
        {
            VFI_TID = TerminalID;
            VFI_ECRRcptNum = ECRRcptNum;
            return WithResponse(VFI_TxnStatus, ref RespCode, ref RespMess);
        }

        public bool VFI_Status(string TerminalID, ref string RespCode, ref string RespMess)
        {
            VFI_TID = TerminalID;
            return WithResponse(VFI_Status, ref RespCode, ref RespMess);
        }

        /// <summary>
        /// Runs a parameterless job and hands its response code and message to the caller, as the
        /// (TID, ref RespCode, ref RespMess) overloads in ComLANTEREX.ReversalRefundCardData.cs do; an exception gives "99".
        /// </summary>
        private bool WithResponse(Func<bool> job, ref string RespCode, ref string RespMess)
        {
            bool result = false;
            try
            {
                result = job();
                RespCode = VFI_RespCode;
                RespMess = VFI_RespMess;
            }
            catch (Exception ex)
            {
                RespCode = "99";
                RespMess = ex.Message;
                Trace(job.Method.Name + " Err:" + ex.ToString(), VFI_TID);
            }
            return result;
        }

        public bool VFI_SelectEPPOffer(string TerminalId, string RespCode, string EPP_TenorIndex)
        {
            // The offer reference travels in VFI_AddInInfo1, as in VFI_SelectedDCCOffer.
            return RunOfferJob(new clsMembers { VFI_TID = TerminalId, VFI_AddInInfo1 = RespCode, VFI_EPP_TenorIndex = EPP_TenorIndex }, VFI_SelectEPPOffer);
        }

        public bool VFI_ConfirmEPPOffer(string TerminalId, string RespCode, string EPP_Confirmation)
        {
            return RunOfferJob(new clsMembers { VFI_TID = TerminalId, VFI_AddInInfo1 = RespCode, VFI_EPP_TenorIndex = EPP_Confirmation }, VFI_ConfirmEPPOffer);
        }

        public bool VFI_EPPMerchantInvoice(string TerminalId, string RespCode, string EPPMerchantInvoiceNo)
        {
            return RunOfferJob(new clsMembers { VFI_TID = TerminalId, VFI_AddInInfo1 = RespCode, VFI_EPPMerchantInvoiceNo = EPPMerchantInvoiceNo }, VFI_EPPMerchantInvoice);
        }

        public bool VFI_GetTerminalInfo(string TerminalId)
        {
            return RunOfferJob(new clsMembers { VFI_TID = TerminalId }, VFI_GetTerminalInfo);
        }

        /// <summary>
        /// Uses the values the component already holds, as VFI_KeyLogOn() does.
        /// </summary>
        public bool VFI_SelectedDCCOffer()
        {
            return VFI_SelectedDCCOffer(VFI_TID, VFI_AddInInfo1, VFI_OptOut);
        }

        public bool VFI_SelectEPPOffer()
        {
            return VFI_SelectEPPOffer(VFI_TID, VFI_AddInInfo1, VFI_Epp_Tenor);
        }

        public bool VFI_ConfirmEPPOffer()
        {
            return VFI_ConfirmEPPOffer(VFI_TID, VFI_AddInInfo1, VFI_Epp_Tenor);
        }

        public bool VFI_EPPMerchantInvoice()
        {
            return VFI_EPPMerchantInvoice(VFI_TID, VFI_AddInInfo1, VFI_Epp_Invoice);
        }

        public bool VFI_GetTerminalInfo()
        {
            return VFI_GetTerminalInfo(VFI_TID);
        }

        /// <summary>
        /// Runs a clsMembers job as VFI_SelectedDCCOffer(string, string, string) does: with the
        /// component's TslNo and TxnDateTime, then publishes the reply; an exception gives "99".
        /// </summary>
        private bool RunOfferJob(clsMembers clsMem, Func<clsMembers, bool, clsMembers> job)
        {
            try
            {
                clsMem.VFI_TxnDateTime = VFI_TxnDateTime;
                clsMem.VFI_TslNo = VFI_TslNo;
                clsMem = job(clsMem, false);
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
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
            return clsMem.Result;
        }
    }
}
