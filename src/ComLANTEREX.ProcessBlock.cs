/*
 * Turns received byte blocks into component state, and wraps several requests that report back
 * through that same state. The three block parsers decode the bytes as ASCII and decrypt them when
 * flgEnc is set. They then split the text on FieldFs or MessageFs, take the message type from the
 * first field, and hand the field array to a Split method, GenerateXml, VerifyMAC or plain field
 * assignments; any exception becomes response code "99" with the exception text. Values they
 * store, such as VFI_TID and VFI_TslNo from the MsgType.CVFI_InitTrans branch, are read later by
 * the parameterless wrappers and by VFI_SelectedDCCOffer. Those wrappers fill a fresh clsMembers,
 * pass it to an overload that returns the updated object, then hand it to SetResData, in some
 * cases after SetxmlResData. ByteStrToByte converts a hex string into bytes inside a caller's
 * buffer.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Text;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// Parses one received block of Llen bytes from RxPkt and stores its fields in component
        /// members, choosing the branch by message type. It returns true when the chosen branch
        /// succeeds, and false for an empty block or for an exception raised before any branch set
        /// the result. The decoded type is handed back through strMsg, so the caller can dispatch
        /// on it.
        /// </summary>
        public bool ProcessBlock(byte[] RxPkt, int Llen, ref string strMsg)
        {
            // The result stays false until a branch assigns it, and the catch block does not reset
            // it. An exception thrown after an assignment, for example from GenerateXml after a
            // Split call returned true, still returns that earlier value.
            bool result = false;
            try
            {
                // The trace records the byte count before decoding, which helps match a logged
                // block to the received buffer. VFI_TID here is whatever the component already
                // holds, so it can refer to an earlier transaction.
                Trace("Process Block." + Llen, VFI_TID);
                // Only the first Llen bytes are decoded. ASCII decoding turns each byte above 0x7F
                // into '?'. A null RxPkt, or an Llen larger than the buffer, throws and ends in
                // the catch block with code "99".
                string strBlock = Encoding.ASCII.GetString(RxPkt, 0, Llen);
                // Decryption runs before the length test, so it is the decrypted text, not the raw
                // bytes, that must be non-empty and that gets split.
                if (flgEnc) strBlock = DecryPkt(strBlock);
                // An empty block returns false without touching strMsg or any VFI_ member.
                // Leftover values from an earlier block therefore remain visible to the caller.
                if (strBlock.Length <= 0)
                {
                    result = false;
                }
                else
                {
                    // The separator is chosen before splitting. Fields of most types are separated
                    // by FieldFs, while blocks whose type starts like MsgType.CVFI_Imd_RptFile use
                    // MessageFs.
                    char separator = FieldFs;
                    // Index 1 is the first character of the type, because index 0 is the leading
                    // character that is later dropped. The test compares only that one character,
                    // so every type sharing the first character of MsgType.CVFI_Imd_RptFile is
                    // split on MessageFs. A block of a single character makes Substring(1, 1)
                    // throw, which ends in the catch block.
                    if (MsgType.CVFI_Imd_RptFile.Substring(0, 1) == strBlock.Substring(1, 1))
                    {
                        separator = MessageFs;
                    }
                    // Adjacent separators produce empty strings rather than being merged, so field
                    // positions stay fixed. A block with no separator gives a one-element array,
                    // and the first TFields[1] access then throws into the catch block.
                    string[] TFields = strBlock.Split(separator);
                    int iIndex = 0;
                    // The type is the whole first field minus its leading character; a first field
                    // of "xAB" gives "AB". It is written to the ref parameter at once, so the
                    // caller receives it even if a later branch throws.
                    strMsg = TFields[iIndex].Substring(1);
                    // iIndex now points at the first data field. It is passed to GenerateXml as the
                    // index where data starts.
                    iIndex += 1;
                    // The chain below compares strMsg against each MsgType constant in turn with
                    // ordinary string equality, and the first match decides the branch. Later
                    // comparisons are reached only when every earlier one failed.
                    if (strMsg != null)
                    {
                        // MsgType.CVFI_Imd_RptFile is tested first, so it takes priority over any
                        // later constant that happens to hold the same text.
                        if (!(strMsg == MsgType.CVFI_Imd_RptFile))
                        {
                            if (!(strMsg == MsgType.CVFI_Imd_DCC))
                            {
                                if (!(strMsg == MsgType.CVFI_Imd_EPP))
                                {
                                    if (!(strMsg == MsgType.CVFI_Imd_EPPSelection))
                                    {
                                        if (!(strMsg == MsgType.CVFI_Imd_MerchantInvoice))
                                        {
                                            if (!(strMsg == MsgType.CVFI_InitTrans))
                                            {
                                                if (!(strMsg == MsgType.CVFI_GetAuth))
                                                {
                                                    if (!(strMsg == MsgType.CVFI_VoidTrans))
                                                    {
                                                        if (!(strMsg == MsgType.CVFI_Settle))
                                                        {
                                                            if (!(strMsg == MsgType.CVFI_Report))
                                                            {
                                                                if (!(strMsg == MsgType.CVFI_Instruction))
                                                                {
                                                                    if (!(strMsg == MsgType.CVFI_Timeout))
                                                                    {
                                                                        if (!(strMsg == MsgType.CVFI_Reversal))
                                                                        {
                                                                            if (!(strMsg == MsgType.CVFI_Refund))
                                                                            {
                                                                                if (!(strMsg == MsgType.CVFI_CardData))
                                                                                {
                                                                                    if (!(strMsg == MsgType.CVFI_TxnStatus))
                                                                                    {
                                                                                        if (!(strMsg == MsgType.CVFI_TerminalInfo))
                                                                                        {
                                                                                            if (!(strMsg == MsgType.CVFI_KeyLogOn))
                                                                                            {
                                                                                                if (!(strMsg == MsgType.CVFI_GetTidMid))
                                                                                                {
                                                                                                    if (!(strMsg == MsgType.CVFI_Reprint))
                                                                                                    {
                                                                                                        if (!(strMsg == MsgType.CVFI_Error))
                                                                                                        {
                                                                                                            // A type matching no constant is handled like
                                                                                                            // MsgType.CVFI_Error. Fields 1 and 2 become the
                                                                                                            // response code and message, so the block needs at
                                                                                                            // least three fields; with fewer, the index throws
                                                                                                            // and the catch block sets "99".
                                                                                                            VFI_RespCode = TFields[1];
                                                                                                            VFI_RespMess = TFields[2];
                                                                                                            result = true;
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            VFI_RespCode = TFields[1];
                                                                                                            VFI_RespMess = TFields[2];
                                                                                                            result = true;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // The reprint result comes from SplitReprint alone.
                                                                                                        // XML is built from the same fields afterwards,
                                                                                                        // whatever SplitReprint returned, and building it
                                                                                                        // does not change the result.
                                                                                                        result = SplitReprint(TFields);
                                                                                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // TID/MID data is only split, so VFI_XmlRespData
                                                                                                    // keeps whatever value it had before this block.
                                                                                                    result = SplitTidMid(TFields);
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The key log-on response is handed whole to
                                                                                                // SplitLogOn, and its return value becomes the
                                                                                                // method's result.
                                                                                                result = SplitLogOn(TFields);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Terminal information is handed to
                                                                                            // SplitTerminalInfo, and no XML is built for this
                                                                                            // type.
                                                                                            result = SplitTerminalInfo(TFields);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // Type "11" is parsed as authorisation data, the
                                                                                        // same as MsgType.CVFI_GetAuth, and also produces XML.
                                                                                        result = SplitAuthData(TFields);
                                                                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    // Card data goes only to SplitCardData; the method's
                                                                                    // result is that call's return value.
                                                                                    result = SplitCardData(TFields);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // For MsgType.CVFI_Refund only field 1 is kept, as
                                                                                // VFI_AdditionalInfo, and any later fields are
                                                                                // ignored. The block must still contain at least two
                                                                                // fields.
                                                                                VFI_AdditionalInfo = TFields[1];
                                                                                result = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            // MsgType.CVFI_Reversal stores field 1 in the same
                                                                            // member as refund and timeout, so whichever of
                                                                            // these arrives last decides VFI_AdditionalInfo.
                                                                            VFI_AdditionalInfo = TFields[1];
                                                                            result = true;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // MsgType.CVFI_Timeout keeps only field 1 as
                                                                        // VFI_AdditionalInfo and always reports success once
                                                                        // that field exists.
                                                                        VFI_AdditionalInfo = TFields[1];
                                                                        result = true;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The instruction text in field 1 goes both to
                                                                    // strInstruction and to Set_CurrentInstruction, so
                                                                    // both hold the same value after this branch.
                                                                    strInstruction = TFields[1];
                                                                    Set_CurrentInstruction = TFields[1];
                                                                    result = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Report data is split and then turned into XML
                                                                // starting at field index 1. Once both calls return,
                                                                // the method reports true for this type.
                                                                result = SplitReportData(TFields);
                                                                VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                result = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Settlement data is split first and the XML built
                                                            // second. The result is SplitSettleData's return
                                                            // value, so a failed split still leaves fresh XML in
                                                            // VFI_XmlRespData.
                                                            result = SplitSettleData(TFields);
                                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A void response follows the same pattern as
                                                        // settlement: SplitVoidData decides the result, and
                                                        // GenerateXml runs afterwards whatever that result
                                                        // was.
                                                        result = SplitVoidData(TFields);
                                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                    }
                                                }
                                                else
                                                {
                                                    // MsgType.CVFI_GetAuth is parsed as authorisation data
                                                    // and also produces XML.
                                                    result = SplitAuthData(TFields);
                                                    // GenerateXml receives iIndex, which is 1 at this
                                                    // point, so the XML is built from field 1 onward and
                                                    // the type field is left out.
                                                    VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                }
                                            }
                                            else
                                            {
                                                // For MsgType.CVFI_InitTrans, fields 1 to 3 are the TID,
                                                // transaction serial number and MAC. They are stored
                                                // before VerifyMAC runs, so they remain set even
                                                // when the check fails. The method's result is the
                                                // outcome of that check.
                                                VFI_TID = TFields[1];
                                                VFI_TslNo = TFields[2];
                                                VFI_MAC = TFields[3];
                                                bool flgMacOk;
                                                // The three assignments come before the call, so
                                                // anything VerifyMAC reads from VFI_TID, VFI_TslNo
                                                // or VFI_MAC already holds this block's values. An
                                                // exception from VerifyMAC leaves the result false.
                                                if (VerifyMAC())
                                                {
                                                    flgMacOk = true;
                                                }
                                                else
                                                {
                                                    flgMacOk = false;
                                                }
                                                result = flgMacOk;
                                            }
                                        }
                                        else
                                        {
                                            // MsgType.CVFI_Imd_MerchantInvoice is turned straight
                                            // into XML from field 1 onward, with no Split call,
                                            // and reports true once GenerateXml returns.
                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                            result = true;
                                        }
                                    }
                                    else
                                    {
                                        // MsgType.CVFI_Imd_EPPSelection has no parsing of its own;
                                        // its fields go to GenerateXml and the branch reports
                                        // true.
                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                        result = true;
                                    }
                                }
                                else
                                {
                                    // MsgType.CVFI_Imd_EPP is converted to XML only, in the same
                                    // way as the DCC and invoice types.
                                    VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                    result = true;
                                }
                            }
                            else
                            {
                                // MsgType.CVFI_Imd_DCC fields become VFI_XmlRespData, and the
                                // branch reports true whenever GenerateXml does not throw.
                                VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                result = true;
                            }
                        }
                        else
                        {
                            // The report-file type takes field 1 as SeqType and field 2 as
                            // strCustData, and builds no XML. Because this type shares its first
                            // character with the MessageFs test above, these fields come from a
                            // MessageFs split.
                            SeqType = TFields[iIndex];
                            iIndex += 1;
                            strCustData = TFields[iIndex];
                            iIndex += 1;
                            result = true;
                        }
                    }
                    else
                    {
                        VFI_RespCode = TFields[1];
                        VFI_RespMess = TFields[2];
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception in parsing ends here. The response code becomes "99" and the
                // message becomes the exception text, so a caller sees a failure even when the
                // result is true. The VB project-error calls bracket this handling.
                ProjectData.SetProjectError(ex);
                VFI_RespCode = "99";
                VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + ex.Message, VFI_TID);
                ProjectData.ClearProjectError();
            }
            // strMsg was assigned only if the block reached the split, so after an empty block or
            // an early exception it still holds the caller's value.
            return result;
        }

        // Builds the xml response data only when flgxml is set
        public bool ProcessBlock1(byte[] RxPkt, int Llen, ref string strMsg, bool flgxml)
        {
            // This overload parses exactly like ProcessBlock. The differences are that the
            // Split-based branches build XML only when flgxml is true, and that without XML
            // VFI_XmlRespData keeps its previous value.
            bool result = false;
            try
            {
                Trace("Process Block." + Llen, VFI_TID);
                // As in ProcessBlock, only the first Llen bytes are decoded. An out-of-range Llen
                // or a null buffer ends in the catch block with code "99".
                string strBlock = Encoding.ASCII.GetString(RxPkt, 0, Llen);
                if (flgEnc) strBlock = DecryPkt(strBlock);
                if (strBlock.Length <= 0)
                {
                    result = false;
                }
                else
                {
                    // The separator is chosen by the same second-character test as in
                    // ProcessBlock, so both public parsers split a given block the same way.
                    char separator = FieldFs;
                    if (MsgType.CVFI_Imd_RptFile.Substring(0, 1) == strBlock.Substring(1, 1))
                    {
                        separator = MessageFs;
                    }
                    // Empty fields between adjacent separators are kept, so field positions match
                    // the ones the branches below index into.
                    string[] TFields = strBlock.Split(separator);
                    int iIndex = 0;
                    // strMsg is the type without its leading character. iIndex moves to 1, the first
                    // data field.
                    strMsg = TFields[iIndex].Substring(1);
                    iIndex += 1;
                    if (strMsg != null)
                    {
                        // The type order of this chain matches ProcessBlock, so both public
                        // parsers map each type to the same member assignments.
                        if (!(strMsg == MsgType.CVFI_Imd_RptFile))
                        {
                            if (!(strMsg == MsgType.CVFI_Imd_DCC))
                            {
                                if (!(strMsg == MsgType.CVFI_Imd_EPP))
                                {
                                    if (!(strMsg == MsgType.CVFI_Imd_EPPSelection))
                                    {
                                        if (!(strMsg == MsgType.CVFI_Imd_MerchantInvoice))
                                        {
                                            if (!(strMsg == MsgType.CVFI_InitTrans))
                                            {
                                                if (!(strMsg == MsgType.CVFI_GetAuth))
                                                {
                                                    if (!(strMsg == MsgType.CVFI_VoidTrans))
                                                    {
                                                        if (!(strMsg == MsgType.CVFI_Settle))
                                                        {
                                                            if (!(strMsg == MsgType.CVFI_Report))
                                                            {
                                                                if (!(strMsg == MsgType.CVFI_Instruction))
                                                                {
                                                                    if (!(strMsg == MsgType.CVFI_Timeout))
                                                                    {
                                                                        if (!(strMsg == MsgType.CVFI_Reversal))
                                                                        {
                                                                            if (!(strMsg == MsgType.CVFI_Refund))
                                                                            {
                                                                                if (!(strMsg == MsgType.CVFI_CardData))
                                                                                {
                                                                                    if (!(strMsg == MsgType.CVFI_TxnStatus))
                                                                                    {
                                                                                        if (!(strMsg == MsgType.CVFI_TerminalInfo))
                                                                                        {
                                                                                            if (!(strMsg == MsgType.CVFI_KeyLogOn))
                                                                                            {
                                                                                                if (!(strMsg == MsgType.CVFI_GetTidMid))
                                                                                                {
                                                                                                    if (!(strMsg == MsgType.CVFI_Reprint))
                                                                                                    {
                                                                                                        if (!(strMsg == MsgType.CVFI_Error))
                                                                                                        {
                                                                                                            // Unmatched types, like MsgType.CVFI_Error, need at
                                                                                                            // least three fields for the code and message. A
                                                                                                            // shorter block throws and ends with code "99".
                                                                                                            VFI_RespCode = TFields[1];
                                                                                                            VFI_RespMess = TFields[2];
                                                                                                            result = true;
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            VFI_RespCode = TFields[1];
                                                                                                            VFI_RespMess = TFields[2];
                                                                                                            result = true;
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        result = SplitReprint(TFields);
                                                                                                        // Only the XML step depends on flgxml; SplitReprint
                                                                                                        // runs and sets the result either way.
                                                                                                        if (flgxml)
                                                                                                        {
                                                                                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // The TID/MID branch builds no XML, so flgxml has no
                                                                                                    // effect on it.
                                                                                                    result = SplitTidMid(TFields);
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                result = SplitLogOn(TFields);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            result = SplitTerminalInfo(TFields);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        result = SplitAuthData(TFields);
                                                                                        // With flgxml false, the status data is still parsed
                                                                                        // by SplitAuthData, but VFI_XmlRespData keeps its
                                                                                        // earlier content.
                                                                                        if (flgxml)
                                                                                        {
                                                                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                {
                                                                                    result = SplitCardData(TFields);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                VFI_AdditionalInfo = TFields[1];
                                                                                result = true;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            VFI_AdditionalInfo = TFields[1];
                                                                            result = true;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        VFI_AdditionalInfo = TFields[1];
                                                                        result = true;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The instruction branch ignores flgxml and fills
                                                                    // both instruction members from field 1.
                                                                    strInstruction = TFields[1];
                                                                    Set_CurrentInstruction = TFields[1];
                                                                    result = true;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // The report branch sets the result to true once the
                                                                // split and any requested XML step return, whatever
                                                                // flgxml is.
                                                                result = SplitReportData(TFields);
                                                                if (flgxml)
                                                                {
                                                                    VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                                }
                                                                result = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            result = SplitSettleData(TFields);
                                                            // When flgxml is true, XML is built from field index
                                                            // 1 after the split, whatever the split returned.
                                                            if (flgxml)
                                                            {
                                                                VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        result = SplitVoidData(TFields);
                                                        // The void result comes only from SplitVoidData;
                                                        // flgxml decides whether GenerateXml is called
                                                        // afterwards.
                                                        if (flgxml)
                                                        {
                                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    result = SplitAuthData(TFields);
                                                    // For MsgType.CVFI_GetAuth, passing false for flgxml
                                                    // skips the XML step and leaves VFI_XmlRespData as
                                                    // it was.
                                                    if (flgxml)
                                                    {
                                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // MsgType.CVFI_InitTrans: TID, serial number and MAC are
                                                // stored before the check. The result is the
                                                // VerifyMAC outcome.
                                                VFI_TID = TFields[1];
                                                VFI_TslNo = TFields[2];
                                                VFI_MAC = TFields[3];
                                                bool flgMacOk;
                                                // VerifyMAC runs after the three fields are stored,
                                                // as in ProcessBlock, and its outcome becomes the
                                                // result.
                                                if (VerifyMAC())
                                                {
                                                    flgMacOk = true;
                                                }
                                                else
                                                {
                                                    flgMacOk = false;
                                                }
                                                result = flgMacOk;
                                            }
                                        }
                                        else
                                        {
                                            // The four MsgType.CVFI_Imd_ types other than the
                                            // report file build XML whatever flgxml holds, because
                                            // their branches have no flgxml test.
                                            VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                            result = true;
                                        }
                                    }
                                    else
                                    {
                                        VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                        result = true;
                                    }
                                }
                                else
                                {
                                    VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                    result = true;
                                }
                            }
                            else
                            {
                                VFI_XmlRespData = GenerateXml(TFields, iIndex, strMsg);
                                result = true;
                            }
                        }
                        else
                        {
                            // The report-file branch stores SeqType and strCustData from fields 1
                            // and 2, and builds no XML in this overload either.
                            SeqType = TFields[iIndex];
                            iIndex += 1;
                            strCustData = TFields[iIndex];
                            iIndex += 1;
                            result = true;
                        }
                    }
                    else
                    {
                        VFI_RespCode = TFields[1];
                        VFI_RespMess = TFields[2];
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are reported the same way as in ProcessBlock. The result keeps any
                // value a branch assigned before the exception.
                ProjectData.SetProjectError(ex);
                VFI_RespCode = "99";
                VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + ex.Message, VFI_TID);
                ProjectData.ClearProjectError();
            }
            return result;
        }

        /// <summary>
        /// This overload takes no flgxml argument and never builds XML. It reads the type as
        /// exactly two characters after the leading one, and switches to a three-character type
        /// only for blocks that start like MsgType.CVFI_Imd_RptFile. Unlike the public parsers, an
        /// unknown type here returns false.
        /// </summary>
        private bool ProcessBlock1(byte[] RxPkt, int Llen, ref string strMsg)
        {
            bool result;
            try
            {
                Trace("Process Block." + Llen, VFI_TID);
                string strBlock = Encoding.ASCII.GetString(RxPkt, 0, Llen);
                // Decryption, when enabled, happens before the empty check, as in the public
                // parsers.
                if (flgEnc) strBlock = DecryPkt(strBlock);
                if (strBlock.Length <= 0)
                {
                    result = false;
                }
                else
                {
                    // The first split always uses FieldFs. Its first field is used only to read
                    // the type, and the array is replaced below when the type turns out to use
                    // MessageFs.
                    string[] TFields = strBlock.Split(FieldFs);
                    // Substring(1, 2) takes the two characters after the leading one; a first
                    // field "xABC" gives "AB". A first field shorter than three characters throws
                    // and ends in the catch block with false.
                    strMsg = TFields[0].Substring(1, 2);
                    // flgTRes collects the branch outcome and is copied into the result only after
                    // the whole dispatch finishes normally.
                    bool flgTRes = false;
                    // The first character of the two-character type is compared with the first
                    // character of the report-file constant. This is the same character that the
                    // public parsers test with strBlock.Substring(1, 1).
                    if (MsgType.CVFI_Imd_RptFile.Substring(0, 1) == strMsg.Substring(0, 1))
                    {
                        // The block is split again on MessageFs, and these fields replace the
                        // FieldFs ones for this path.
                        TFields = strBlock.Split(MessageFs);
                        // The type is reread as three characters after the leading one; a first
                        // field "xABC" gives "ABC". A first field shorter than four characters
                        // throws here.
                        strMsg = TFields[0].Substring(1, 3);
                        if (strMsg == MsgType.CVFI_Imd_RptFile)
                        {
                            // For the report-file type, fields 1 to 3 are read as TID, serial
                            // number and MAC and checked by VerifyMAC. In ProcessBlock and the
                            // public ProcessBlock1, the same type fills SeqType and strCustData
                            // instead.
                            VFI_TID = TFields[1];
                            VFI_TslNo = TFields[2];
                            VFI_MAC = TFields[3];
                            bool flgMacOk;
                            if (VerifyMAC())
                            {
                                flgMacOk = true;
                            }
                            else
                            {
                                flgMacOk = false;
                            }
                            flgTRes = flgMacOk;
                        }
                        else
                        {
                            // Any other type starting with the same character takes fields 1 and 2
                            // as response code and message and reports true.
                            VFI_RespCode = TFields[1];
                            VFI_RespMess = TFields[2];
                            flgTRes = true;
                        }
                    }
                    else
                    {
                        // The two-character chain has no MsgType.CVFI_Imd_ entries other than the
                        // report file, and no reprint entry. Those types, when their first
                        // character differs from the report file's, fall through to the error test
                        // at the end.
                        if (!(strMsg == MsgType.CVFI_InitTrans))
                        {
                            if (!(strMsg == MsgType.CVFI_GetAuth))
                            {
                                if (!(strMsg == MsgType.CVFI_VoidTrans))
                                {
                                    if (!(strMsg == MsgType.CVFI_Settle))
                                    {
                                        if (!(strMsg == MsgType.CVFI_Report))
                                        {
                                            if (!(strMsg == MsgType.CVFI_Instruction))
                                            {
                                                if (!(strMsg == MsgType.CVFI_Timeout))
                                                {
                                                    if (!(strMsg == MsgType.CVFI_Reversal))
                                                    {
                                                        if (!(strMsg == MsgType.CVFI_Refund))
                                                        {
                                                            if (!(strMsg == MsgType.CVFI_CardData))
                                                            {
                                                                if (!(strMsg == MsgType.CVFI_TxnStatus))
                                                                {
                                                                    if (!(strMsg == MsgType.CVFI_TerminalInfo))
                                                                    {
                                                                        if (!(strMsg == MsgType.CVFI_KeyLogOn))
                                                                        {
                                                                            if (!(strMsg == MsgType.CVFI_GetTidMid))
                                                                            {
                                                                                // Only "99" is accepted among unmatched types. Any
                                                                                // other code falls through with flgTRes still false.
                                                                                if (strMsg == MsgType.CVFI_Error)
                                                                                {
                                                                                    VFI_RespCode = TFields[1];
                                                                                    VFI_RespMess = TFields[2];
                                                                                    flgTRes = true;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // The outcomes of the Split calls here are copied
                                                                                // into flgTRes unchanged.
                                                                                flgTRes = SplitTidMid(TFields);
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            flgTRes = SplitLogOn(TFields);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        flgTRes = SplitTerminalInfo(TFields);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    // The status type is parsed with SplitAuthData, as
                                                                    // MsgType.CVFI_GetAuth is, but no XML is built.
                                                                    flgTRes = SplitAuthData(TFields);
                                                                }
                                                            }
                                                            else
                                                            {
                                                                flgTRes = SplitCardData(TFields);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VFI_AdditionalInfo = TFields[1];
                                                            flgTRes = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        VFI_AdditionalInfo = TFields[1];
                                                        flgTRes = true;
                                                    }
                                                }
                                                else
                                                {
                                                    VFI_AdditionalInfo = TFields[1];
                                                    flgTRes = true;
                                                }
                                            }
                                            else
                                            {
                                                strInstruction = TFields[1];
                                                Set_CurrentInstruction = TFields[1];
                                                flgTRes = true;
                                            }
                                        }
                                        else
                                        {
                                            // Report, settlement and void data are only split
                                            // here; VFI_XmlRespData is never written by this
                                            // overload.
                                            flgTRes = SplitReportData(TFields);
                                        }
                                    }
                                    else
                                    {
                                        flgTRes = SplitSettleData(TFields);
                                    }
                                }
                                else
                                {
                                    flgTRes = SplitVoidData(TFields);
                                }
                            }
                            else
                            {
                                flgTRes = SplitAuthData(TFields);
                            }
                        }
                        else
                        {
                            // MsgType.CVFI_InitTrans also goes through MAC verification, with the same
                            // field order as the "I05" branch.
                            VFI_TID = TFields[1];
                            VFI_TslNo = TFields[2];
                            VFI_MAC = TFields[3];
                            bool flgMacOk;
                            if (VerifyMAC())
                            {
                                flgMacOk = true;
                            }
                            else
                            {
                                flgMacOk = false;
                            }
                            flgTRes = flgMacOk;
                        }
                    }
                    // Reached only when no exception occurred, so the result is exactly the branch
                    // outcome, or false for an unknown type.
                    result = flgTRes;
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                VFI_RespCode = "99";
                VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + ex.Message, VFI_TID);
                ProjectData.ClearProjectError();
                // Unlike the public parsers, the catch here forces false even if a branch had
                // already set flgTRes.
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends a key log-on for TerminalId through the clsMembers overload and returns that
        /// call's Result flag. flgXml is a local set to false, so the default XML in the finally
        /// block is not produced on this path.
        /// </summary>
        public bool VFI_KeyLogOn(string TerminalId)
        {
            clsMembers clsMem = new clsMembers();
            bool flgXml = false;
            bool result;
            try
            {
                // Only the TID is filled in before the call, so every other clsMembers field keeps
                // the default that its constructor gives it.
                clsMem.VFI_TID = TerminalId;
                // The overload returns a clsMembers that replaces the local one. If it throws,
                // clsMem is still the object created above, and the catch block writes to that
                // object.
                clsMem = VFI_KeyLogOn(clsMem, flgXml);
                // SetResData is called only after the overload returns normally, and it receives
                // the returned object.
                SetResData(clsMem);
                result = clsMem.Result;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // On an exception, code "99" and the message are set both on clsMem and on the
                // component. The caller sees them even though SetResData was skipped.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                VFI_RespCode = clsMem.VFI_RespCode;
                VFI_RespMess = clsMem.VFI_RespMess;
                // The trace uses the full exception text, including the stack, and the TID taken
                // from clsMem.
                Trace("VFI_POSLogOn :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
                // After an exception, the returned flag is read from whichever clsMem object was
                // current when the exception hit; nothing in this block assigns Result.
                result = clsMem.Result;
            }
            finally
            {
                if (flgXml)
                {
                    GenerateDefaultXml(MsgType.CVFI_KeyLogOn, clsMem);
                }
            }
            return result;
        }

        // 22
        public bool VFI_GetTidMid()
        {
            // Requests TID and MID for the component's current VFI_TID and returns clsMem.Result.
            // The default XML for MsgType.CVFI_GetTidMid is generated in the finally block on both
            // the success and the failure path.
            clsMembers clsMem = new clsMembers();
            try
            {
                // VFI_TID is whatever the component holds now, for example the value stored by a
                // MsgType.CVFI_InitTrans block in ProcessBlock.
                clsMem.VFI_TID = VFI_TID;
                clsMem = VFI_GetTidMid(clsMem);
                // On success the returned object is passed to SetResData. No SetxmlResData step
                // runs here, unlike the reprint and DCC wrappers.
                SetResData(clsMem);
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // On failure the "99" code and exception text go both into clsMem and into the
                // component, so the XML built in finally carries them too.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                VFI_RespCode = clsMem.VFI_RespCode;
                VFI_RespMess = clsMem.VFI_RespMess;
                Trace("VFI_GetTidMid :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                // This call sits in finally, so it also runs after an exception has been handled.
                // An exception thrown by GenerateDefaultXml itself is not caught here and reaches
                // the caller.
                GenerateDefaultXml(MsgType.CVFI_GetTidMid, clsMem);
            }
            // The value is read after the finally block has run, from the object that was current
            // at that point.
            return clsMem.Result;
        }

        public bool VFI_KeyLogOn()
        {
            // Uses the TID stored on the component, so it depends on an earlier call or block
            // having set VFI_TID.
            return VFI_KeyLogOn(VFI_TID);
        }

        // 21
        public bool VFI_GetReprint(string TerminalId, string MessNum)
        {
            // Requests a reprint of receipt MessNum for TerminalId and returns the resulting
            // Result flag. The returned object passes through SetxmlResData for
            // MsgType.CVFI_Reprint and then through SetResData.
            clsMembers clsMem = new clsMembers();
            bool flgXml = false;
            bool result;
            try
            {
                clsMem.VFI_TID = TerminalId;
                // The receipt number is carried in VFI_OrgionalRcptNum, the member the reprint
                // overload receives.
                clsMem.VFI_OrgionalRcptNum = MessNum;
                clsMem = VFI_GetReprint(clsMem, flgXml);
                // clsMem is passed by reference, so SetxmlResData may replace it. SetResData and
                // the Result read below then use whatever object it leaves behind.
                SetxmlResData(MsgType.CVFI_Reprint, ref clsMem);
                SetResData(clsMem);
                result = clsMem.Result;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Like VFI_KeyLogOn, this catch records "99" on both objects, but it writes no
                // trace.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                VFI_RespCode = clsMem.VFI_RespCode;
                VFI_RespMess = clsMem.VFI_RespMess;
                ProjectData.ClearProjectError();
                result = clsMem.Result;
            }
            finally
            {
                if (flgXml)
                {
                    GenerateDefaultXml(MsgType.CVFI_Reprint, clsMem);
                }
            }
            return result;
        }

        public bool VFI_GetReprint()
        {
            // Same flow as the two-argument overload, but the TID and receipt number come from the
            // component's VFI_TID and VFI_MessNum.
            clsMembers clsMem = new clsMembers();
            bool flgXml = false;
            bool result;
            try
            {
                clsMem.VFI_TID = VFI_TID;
                // The stored message number is sent as the original receipt number, as in the
                // overload.
                clsMem.VFI_OrgionalRcptNum = VFI_MessNum;
                clsMem = VFI_GetReprint(clsMem, flgXml);
                // This overload passes CVFI_Imd_RptType2 to SetxmlResData, whereas the
                // two-argument overload passes MsgType.CVFI_Reprint.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
                SetResData(clsMem);
                result = clsMem.Result;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // After a failure the component carries "99" and the exception text, and the
                // returned flag is read from the current clsMem.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                VFI_RespCode = clsMem.VFI_RespCode;
                VFI_RespMess = clsMem.VFI_RespMess;
                ProjectData.ClearProjectError();
                result = clsMem.Result;
            }
            finally
            {
                if (flgXml)
                {
                    GenerateDefaultXml(MsgType.CVFI_Reprint, clsMem);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts strData, read as pairs of hex digits, into bytes written to DataPkt starting at
        /// index, and returns true when every pair was written. For "0AFF" at index 3 it writes 10
        /// to DataPkt[3] and 255 to DataPkt[4]. The buffer must hold index plus half the string's
        /// length.
        /// </summary>
        private bool ByteStrToByte(string strData, ref byte[] DataPkt, int index)
        {
            bool result;
            try
            {
                // An odd length leaves one digit without a partner, so the method returns false
                // before writing anything.
                if (strData.Length % 2 != 0)
                {
                    result = false;
                }
                else
                {
                    // iLastPair is the last pair index. For "0AFF" it is 4 / 2 - 1 = 1. An empty
                    // string gives -1, so nothing is written and the result is true.
                    int iLastPair = strData.Length / 2 - 1;
                    int iPair = 0;
                    while (true)
                    {
                        if (iPair > iLastPair)
                        {
                            result = true;
                            break;
                        }
                        // Strings.Mid counts from 1, so pair p starts at character p * 2 + 1; pair
                        // 1 of "0AFF" is "FF". The "&H" prefix makes Conversions.ToByte read the
                        // pair as hex. A pair that is not hex, or a write past the end of DataPkt,
                        // throws, and the bytes from earlier pairs stay written.
                        DataPkt[index + iPair] = Conversions.ToByte("&H" + Strings.Mid(strData, iPair * 2 + 1, 2));
                        // The checked addition throws on overflow rather than wrapping to a
                        // negative index.
                        iPair = checked(iPair + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // Both the short message and the full exception text are traced, and the method
                // then returns false.
                Trace("ByteStrToByte Error : " + ex.Message, VFI_TID);
                Trace("ByteStrToByte Error : " + ex.ToString(), VFI_TID);
                ProjectData.ClearProjectError();
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Sends the DCC offer choice and returns the resulting Result flag. RespCode goes into
        /// VFI_AddInInfo1 and DCC_OptIn into VFI_DCC_OptIn, while the date-time and serial number
        /// come from the component. The returned object passes through SetxmlResData with
        /// CVFI_Imd_RptType2 before SetResData.
        /// </summary>
        public bool VFI_SelectedDCCOffer(string TerminalId, string RespCode, string DCC_OptIn)
        {
            clsMembers clsMem = new clsMembers();
            bool flgXml = false;
            bool result;
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_AddInInfo1 = RespCode;
                clsMem.VFI_DCC_OptIn = DCC_OptIn;
                // VFI_TxnDateTime and VFI_TslNo are copied from component state, so they must
                // already hold the current transaction's values. ProcessBlock's
                // MsgType.CVFI_InitTrans branch is one place in this code that sets VFI_TslNo.
                clsMem.VFI_TxnDateTime = VFI_TxnDateTime;
                clsMem.VFI_TslNo = VFI_TslNo;
                clsMem = VFI_SelectedDCCOffer(clsMem, flgXml);
                // clsMem is passed by reference, so SetResData and the Result below use the object
                // SetxmlResData leaves behind.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
                SetResData(clsMem);
                result = clsMem.Result;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                // On failure the component gets "99" and the exception text, and the returned flag
                // comes from the clsMem current when the exception was thrown.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                VFI_RespCode = clsMem.VFI_RespCode;
                VFI_RespMess = clsMem.VFI_RespMess;
                ProjectData.ClearProjectError();
                result = clsMem.Result;
            }
            finally
            {
                if (flgXml)
                {
                    GenerateDefaultXml(CVFI_Imd_RptType2, clsMem);
                }
            }
            return result;
        }
    }
}
