/*
 * Parses a terminal response packet into fields and copies them into a clsMembers object, and for
 * some message types into fields of this class. ProcessBlock decodes the bytes as ASCII and passes
 * them through DecryPkt when flgEnc is set. It then picks a separator, splits the text, and takes
 * the first field, minus its leading character, as the message type. Each message type is handled
 * inline or by a Split helper. Every handler reads fields by position, starting at index 1 with a
 * running cursor: required fields come first, then optional trailing fields guarded by length
 * checks. Exceptions set response code "99" with the exception text, and the return value tells
 * the caller whether the parse (and the MAC check, where one is made) succeeded.
 */
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace LANTEREX
{
    public partial class ComLANTEREX
    {
        //***** Read Response Block of Byte Array and generate Return Members
        //***** Support for General Code Block Response
        private bool ProcessBlock(byte[] RxPkt, int Llen, ref string strMsg, ref clsMembers clsMem, string strReqType = "", bool flgXml = false) // CodeBlock is the String Response from PMT.dll
        {
            // Returns true only when the matched case finishes its own parse, and passes its MAC
            // check where it makes one. Results come back through strMsg and clsMem and, for some
            // types, through class state such as SeqType, strCustData, strInstruction, VFI_TslNo
            // and VFI_TxnDateTime. Types with no case return false, and so does the
            // MerchantInvoice case.
            bool functionReturnValue = false;
            string BlkStr;
            var TFields = default(string[]);
            bool flgTRes = false;
            // Every non-empty block overwrites this default before the split, so the comma is
            // never used as a separator.
            char RecFs = ',';
            // Index 0 holds the message type, so every handler starts reading at 1.
            int nxt = 0;

            try
            {
                Trace("Process Block." + Llen.ToString(), clsMem.VFI_TID);

                // Only the first Llen bytes are decoded, so RxPkt may be larger than the packet.
                // ASCII decoding turns each byte above 0x7F into '?'.
                BlkStr = Encoding.ASCII.GetString(RxPkt, 0, Llen);

                // flgEnc is class state, so it must match how this block was sent. Decryption runs
                // on the whole string before any splitting.
                if (flgEnc == true)
                {
                    BlkStr = DecryPkt(BlkStr);
                }

                // An empty block leaves strMsg unchanged and returns false without setting any
                // response code.
                if (BlkStr.Length > 0)
                {
                    // The second character of the block, not the first, chooses the separator.
                    // When the first field has at least two characters, that character is also the
                    // first character of strMsg. So this test asks whether the message type begins
                    // like CVFI_Imd_RptFile. A one-character block makes Substring throw, which
                    // goes to the catch and sets "99".
                    if (BlkStr.Substring(1, 1) == MsgType.CVFI_Imd_RptFile.Substring(0, 1))        // QPS
                    {
                        RecFs = MessageFs;
                    }
                    else
                    {
                        RecFs = FieldFs;
                    }
                    TFields = BlkStr.Split(RecFs);
                    // Character 0 of the first field is dropped, and the rest must equal a MsgType
                    // value exactly for any case to match.
                    strMsg = TFields[nxt].Substring(1);
                    nxt = nxt + 1;

                    switch (strMsg)
                    {
                        case MsgType.CVFI_Imd_RptFile: // EMV Signature

                            nxt = 1;
                            // Fields 1 and 2 go into class-level SeqType and strCustData rather
                            // than clsMem, so each new block of this type overwrites the values
                            // from the previous one.
                            SeqType = TFields[nxt];
                            nxt = nxt + 1;
                            strCustData = TFields[nxt];           // Customer Data
                            nxt = nxt + 1;
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Imd_DCC: // IMD
                            // For this immediate type, the XML is built whatever flgXml says,
                            // straight from the raw fields starting at index 1.
                            clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Imd_EPP: // Card Table Upd
                            clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Imd_EPPSelection: // Problem card
                            clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Imd_MerchantInvoice: // EMV params
                            // This case builds XML but never sets flgTRes, so the caller gets
                            // false even when GenerateXml succeeds.
                            clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            break;

                        case MsgType.CVFI_InitTrans: // Terminal Information. Xml Response not to be generated.
                            // The layout is TID at 1, serial number at 2 and MAC at 3; the fixed
                            // index 3 matches the cursor at that point.
                            clsMem.VFI_TID = TFields[nxt];
                            nxt = nxt + 1;
                            clsMem.VFI_TslNo = TFields[nxt];
                            nxt = nxt + 1;
                            VFI_TslNo = clsMem.VFI_TslNo;
                            // The date-time comes from clsMem as the caller filled it, not from
                            // this block, and is copied into class state along with the serial
                            // number.
                            VFI_TxnDateTime = clsMem.VFI_TxnDateTime;

                            // When VerifyMAC returns false, TID and serial number are still
                            // written to clsMem and class state, but the method returns false.
                            if (!VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[3]))
                            {
                                break;
                            }

                            flgTRes = true;
                            break;

                        case MsgType.CVFI_GetAuth: // Card Info Update
                            // GetAuth and TxnStatus share the SplitAuthData layout. When flgXml is
                            // set, the XML is generated even if SplitAuthData returned false.
                            flgTRes = SplitAuthData(TFields, ref clsMem, strReqType);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_VoidTrans: // Void Data
                            flgTRes = SplitVoidData(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }

                            break;

                        case MsgType.CVFI_Settle: // Settlement Data
                            flgTRes = SplitSettleData(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_Report: // Batch Report Data
                            flgTRes = SplitReportData(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_Instruction: // EMV response from Crypto engine
                            // The same field 1 goes both to strInstruction and to
                            // Set_CurrentInstruction.
                            strInstruction = TFields[nxt];
                            Set_CurrentInstruction = TFields[nxt];    // For Replacing EMV with EMV_CEngine in C# caller
                            nxt = nxt + 1;
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Timeout: // Idle Display Area
                            // The Timeout, Reversal and Refund cases all store field 1 in
                            // VFI_AdditionalInfo, so a caller can tell them apart only by strMsg.
                            clsMem.VFI_AdditionalInfo = TFields[nxt];
                            nxt = nxt + 1;  // display data
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Reversal:    // display line 1
                            clsMem.VFI_AdditionalInfo = TFields[nxt];
                            nxt = nxt + 1;  // display data
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_Refund:    // display line 2
                            clsMem.VFI_AdditionalInfo = TFields[nxt];
                            nxt = nxt + 1;  // display data
                            flgTRes = true;
                            break;

                        case MsgType.CVFI_CardData: // Card Data
                            // CardData never builds XML, whatever flgXml says; the same holds for
                            // GetTidMid below.
                            flgTRes = SplitCardData(TFields, ref clsMem);
                            break;

                        case MsgType.CVFI_TxnStatus: // Authorisation
                            flgTRes = SplitAuthData(TFields, ref clsMem, strReqType);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_TerminalInfo:
                            flgTRes = SplitTerminalInfo(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_KeyLogOn:
                            flgTRes = SplitLogOn(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_GetTidMid: // TID MID
                            flgTRes = SplitTidMid(TFields, ref clsMem);
                            break;

                        case MsgType.CVFI_Reprint: // Reprint For Any Receipt
                            flgTRes = SplitReprint(TFields, ref clsMem);
                            if (flgXml == true)
                            {
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, TFields, nxt, strMsg);
                            }
                            break;

                        case MsgType.CVFI_Error: // Ack from PMT
                            // The layout is response code at 1 and message at 2, with no MAC
                            // check.
                            clsMem.VFI_RespCode = TFields[nxt];
                            nxt = nxt + 1;
                            clsMem.VFI_RespMess = TFields[nxt];
                            nxt = nxt + 1;
                            flgTRes = true;
                            break;

                        default:
                            break;
                    }  // End Select
                }  // End If
            }

            catch (Exception ex)
            {
                // Any exception lands here, for example IndexOutOfRangeException when a block has
                // fewer fields than a case reads. The return value is whatever flgTRes held at
                // that moment, so if GenerateXml throws after a successful split, the method still
                // returns true while RespCode becomes "99".
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + ex.Message, clsMem.VFI_TID);
            }

            functionReturnValue = flgTRes;
            return functionReturnValue;
        }


        //***** Payment Response Block Response Function
        private bool SplitAuthData(string[] TFields, ref clsMembers clsMem, string strReqType)
        {
            // Fields 1 to 25 are required and the MAC sits at index 26. A block with fewer than 27
            // elements therefore throws and returns false with code "99". Optional groups follow,
            // each read only when enough elements remain.
            bool functionReturnValue = false;
            int nxt = 1;
            string strMAC = "";

            try
            {
                clsMem.VFI_RespCode = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_RespMess = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_TransType = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_ECRRcptNum = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_Amount = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_CardNum = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_Expiry = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_CHName = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_MessNum = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_CardSchemeName = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_TransSource = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AuthMode = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_CHVerification = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_ApprovalCode = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_DateTime = TFields[nxt];
                nxt = nxt + 1;                                      // Txn DateTime  YYYYMMDDhhmmss
                clsMem.VFI_EMV_Label = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_EMV_AID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_EMV_TVR = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_EMV_TSI = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_EMV_AC = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AdditionalInfo = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_TID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_Batch = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_MID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_RetRefNo = TFields[nxt];
                nxt = nxt + 1;
                // The MAC is not stored in clsMem; it is only passed to VerifyMAC below.
                strMAC = TFields[nxt];
                nxt = nxt + 1;


                // These optional fields are cleared so that a shorter response leaves them empty.
                // RedeemedPoints, RedeemedAmount, CouponMessage, the two order numbers and
                // AddInfo1 to 10 are not cleared, so when absent they keep whatever clsMem already
                // held.
                clsMem.VFI_ExchRate = "";
                clsMem.VFI_PYCAmount = "";
                clsMem.VFI_MarkUp = "";
                clsMem.VFI_PYCCurr = "";
                clsMem.VFI_PYCCurrName = "";
                clsMem.VFI_OptOut = "";
                clsMem.VFI_QPSVeps = "";
                clsMem.VFI_CashAmount = "";
                clsMem.VFI_EMV_CID = "";
                clsMem.VFI_Epp_Tenor = "";
                clsMem.VFI_Epp_Invoice = "";

                // nxt is 27 here, so the nine fields at indexes 27 to 35 are read only when there
                // are at least 37 elements, one more than the group needs. With exactly 36
                // elements, the whole group stays empty.
                if (TFields.Length > nxt + 9)
                {
                    clsMem.VFI_ExchRate = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_PYCAmount = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_MarkUp = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_PYCCurr = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_PYCCurrName = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_OptOut = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_QPSVeps = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_CashAmount = TFields[nxt];
                    nxt = nxt + 1;
                    clsMem.VFI_EMV_CID = TFields[nxt];
                    nxt = nxt + 1;
                    // nxt is 36 here; tenor and invoice at indexes 36 and 37 need at least 39
                    // elements.
                    if (TFields.Length > nxt + 2)
                    {
                        clsMem.VFI_Epp_Tenor = TFields[nxt];
                        nxt = nxt + 1;
                        clsMem.VFI_Epp_Invoice = TFields[nxt];
                        nxt = nxt + 1;
                        // Redeemed points and amount at indexes 38 and 39 need at least 41
                        // elements.
                        if (TFields.Length > nxt + 2)
                        {
                            clsMem.VFI_RedeemedPoints = TFields[nxt];
                            nxt = nxt + 1;
                            clsMem.VFI_RedeemedAmount = TFields[nxt];
                            nxt = nxt + 1;
                            // From here on, each field is read only when at least one more element
                            // follows it, so the last array element is never assigned. For
                            // example, with 42 elements the coupon message at index 40 is read and
                            // index 41 is left unread.
                            if (TFields.Length > nxt + 1)
                            {
                                clsMem.VFI_CouponMessage = TFields[nxt];
                                nxt = nxt + 1;
                                try
                                {
                                    // Every FieldFs in the coupon text is swapped for MessageFs.
                                    // Any exception from Replace is ignored and the unconverted
                                    // text is kept.
                                    clsMem.VFI_CouponMessage = clsMem.VFI_CouponMessage.Replace(FieldFs, MessageFs);
                                }
                                catch (Exception)
                                {

                                }

                                if (TFields.Length > nxt + 1)
                                {
                                    // Each nested level adds one field: PaybyMerchantOrderNo at
                                    // index 41, PaybyOrderNo at 42, and AddInfo1 to AddInfo10 at
                                    // 43 to 52. Filling all ten AddInfo fields takes 54 elements.
                                    clsMem.VFI_PaybyMerchantOrderNo = TFields[nxt];
                                    nxt = nxt + 1;
                                    if (TFields.Length > nxt + 1)
                                    {
                                        clsMem.VFI_PaybyOrderNo = TFields[nxt];
                                        nxt = nxt + 1;
                                        if (TFields.Length > nxt + 1)
                                        {
                                            clsMem.VFI_AddInfo1 = TFields[nxt];
                                            nxt = nxt + 1;
                                            if (TFields.Length > nxt + 1)
                                            {
                                                clsMem.VFI_AddInfo2 = TFields[nxt];
                                                nxt = nxt + 1;
                                                if (TFields.Length > nxt + 1)
                                                {
                                                    clsMem.VFI_AddInfo3 = TFields[nxt];
                                                    nxt = nxt + 1;
                                                    if (TFields.Length > nxt + 1)
                                                    {
                                                        clsMem.VFI_AddInfo4 = TFields[nxt];
                                                        nxt = nxt + 1;
                                                        if (TFields.Length > nxt + 1)
                                                        {
                                                            clsMem.VFI_AddInfo5 = TFields[nxt];
                                                            nxt = nxt + 1;
                                                            if (TFields.Length > nxt + 1)
                                                            {
                                                                clsMem.VFI_AddInfo6 = TFields[nxt];
                                                                nxt = nxt + 1;
                                                                if (TFields.Length > nxt + 1)
                                                                {
                                                                    clsMem.VFI_AddInfo7 = TFields[nxt];
                                                                    nxt = nxt + 1;
                                                                    if (TFields.Length > nxt + 1)
                                                                    {
                                                                        clsMem.VFI_AddInfo8 = TFields[nxt];
                                                                        nxt = nxt + 1;
                                                                        if (TFields.Length > nxt + 1)
                                                                        {
                                                                            clsMem.VFI_AddInfo9 = TFields[nxt];
                                                                            nxt = nxt + 1;
                                                                            if (TFields.Length > nxt + 1)
                                                                            {
                                                                                clsMem.VFI_AddInfo10 = TFields[nxt];
                                                                                nxt = nxt + 1;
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

                // The TID comes from field 22 just parsed, but TxnDateTime and TslNo are the
                // values clsMem already held before this call. On a failed check the method
                // returns false without touching RespCode, so the parsed response code stays and
                // the caller must rely on the return value.
                if (!VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, strMAC, strReqType))
                {
                    return functionReturnValue;
                }

                functionReturnValue = true;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Fields 1 to 23 are required and the MAC sits at index 24, so fewer than 25 elements
        /// throws, sets "99" and returns false. There is no optional tail, and elements past 24 are
        /// ignored.
        /// </summary>
        private bool SplitTerminalInfo(string[] TFields, ref clsMembers clsMem)
        {
            bool functionReturnValue = false;
            int nxt = 1;

            try
            {
                clsMem.VFI_RespCode = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_MID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_TID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_MerchantName = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_PTID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_TslNo = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo1 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo2 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo3 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo4 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo5 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo6 = TFields[nxt];
                nxt = nxt + 1;
                // The POS application version sits between AddInfo6 and AddInfo7, and Batch sits
                // between AddInfo7 and AddInfo8. So the AddInfo numbers do not match positions:
                // AddInfo7 is field 14 and AddInfo11 is field 20.
                clsMem.VFI_POSApplicationVersion = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo7 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_Batch = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo8 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo9 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo10 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_DateTime = TFields[nxt];
                nxt = nxt + 1;  // Txn DateTime YYYYMMDDhhmmss
                clsMem.VFI_AddInfo11 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo12 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo13 = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_AddInfo14 = TFields[nxt];
                nxt = nxt + 1;


                // The MAC is read from index 24. The TID (field 3) and serial number (field 6)
                // come from this block, while the date-time is the value clsMem held beforehand.
                // On failure the fields stay written and the method returns false.
                if (!VerifyMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo, TFields[nxt]))
                {
                    return functionReturnValue;
                }
                nxt = nxt + 1;

                functionReturnValue = true;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Response code and message sit at indexes 1 and 2. There is no MAC check, so the method
        /// returns true whenever the block has at least 3 elements.
        /// </summary>
        private bool SplitLogOn(string[] TFields, ref clsMembers clsMem)
        {
            bool functionReturnValue = false;
            int nxt = 1;

            try
            {

                clsMem.VFI_RespCode = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_RespMess = TFields[nxt];
                nxt = nxt + 1;
                // AddInfo1 to 10 come from indexes 3 to 12, each read only when another element
                // follows it. For example, with 5 elements AddInfo1 is taken from index 3 and
                // index 4 is left. AddInfo fields that are not reached keep their earlier values,
                // and filling all ten takes 14 elements.
                if (TFields.Length > nxt + 1)
                {
                    clsMem.VFI_AddInfo1 = TFields[nxt];
                    nxt = nxt + 1;
                    if (TFields.Length > nxt + 1)
                    {
                        clsMem.VFI_AddInfo2 = TFields[nxt];
                        nxt = nxt + 1;
                        if (TFields.Length > nxt + 1)
                        {
                            clsMem.VFI_AddInfo3 = TFields[nxt];
                            nxt = nxt + 1;
                            if (TFields.Length > nxt + 1)
                            {
                                clsMem.VFI_AddInfo4 = TFields[nxt];
                                nxt = nxt + 1;
                                if (TFields.Length > nxt + 1)
                                {
                                    clsMem.VFI_AddInfo5 = TFields[nxt];
                                    nxt = nxt + 1;
                                    if (TFields.Length > nxt + 1)
                                    {
                                        clsMem.VFI_AddInfo6 = TFields[nxt];
                                        nxt = nxt + 1;
                                        if (TFields.Length > nxt + 1)
                                        {
                                            clsMem.VFI_AddInfo7 = TFields[nxt];
                                            nxt = nxt + 1;
                                            if (TFields.Length > nxt + 1)
                                            {
                                                clsMem.VFI_AddInfo8 = TFields[nxt];
                                                nxt = nxt + 1;
                                                if (TFields.Length > nxt + 1)
                                                {
                                                    clsMem.VFI_AddInfo9 = TFields[nxt];
                                                    nxt = nxt + 1;
                                                    if (TFields.Length > nxt + 1)
                                                    {
                                                        clsMem.VFI_AddInfo10 = TFields[nxt];
                                                        nxt = nxt + 1;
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

                functionReturnValue = true;
                return functionReturnValue;
            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// TID and MID sit at indexes 1 and 2, so the method needs at least 3 elements. The block
        /// carries no response code, so the method writes "00" and "Success" itself. There is no
        /// MAC check.
        /// </summary>
        private bool SplitTidMid(string[] TFields, ref clsMembers clsMem)
        {
            bool functionReturnValue = false;

            int nxt = 1;

            try
            {
                clsMem.VFI_TID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_MID = TFields[nxt];
                nxt = nxt + 1;
                clsMem.VFI_RespCode = "00"; // SUCCESS RESPONSE
                clsMem.VFI_RespMess = "Success";
                // The tail follows the same rule as SplitLogOn: AddInfo1 to 10 at indexes 3 to 12,
                // each needing one more element after it, so 14 elements fill all ten.
                if (TFields.Length > nxt + 1)
                {
                    clsMem.VFI_AddInfo1 = TFields[nxt];
                    nxt = nxt + 1;
                    if (TFields.Length > nxt + 1)
                    {
                        clsMem.VFI_AddInfo2 = TFields[nxt];
                        nxt = nxt + 1;
                        if (TFields.Length > nxt + 1)
                        {
                            clsMem.VFI_AddInfo3 = TFields[nxt];
                            nxt = nxt + 1;
                            if (TFields.Length > nxt + 1)
                            {
                                clsMem.VFI_AddInfo4 = TFields[nxt];
                                nxt = nxt + 1;
                                if (TFields.Length > nxt + 1)
                                {
                                    clsMem.VFI_AddInfo5 = TFields[nxt];
                                    nxt = nxt + 1;
                                    if (TFields.Length > nxt + 1)
                                    {
                                        clsMem.VFI_AddInfo6 = TFields[nxt];
                                        nxt = nxt + 1;
                                        if (TFields.Length > nxt + 1)
                                        {
                                            clsMem.VFI_AddInfo7 = TFields[nxt];
                                            nxt = nxt + 1;
                                            if (TFields.Length > nxt + 1)
                                            {
                                                clsMem.VFI_AddInfo8 = TFields[nxt];
                                                nxt = nxt + 1;
                                                if (TFields.Length > nxt + 1)
                                                {
                                                    clsMem.VFI_AddInfo9 = TFields[nxt];
                                                    nxt = nxt + 1;
                                                    if (TFields.Length > nxt + 1)
                                                    {
                                                        clsMem.VFI_AddInfo10 = TFields[nxt];
                                                        nxt = nxt + 1;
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

                functionReturnValue = true;
                return functionReturnValue;
            }

            catch (Exception ex)
            {
                // A failure after TID or MID was read leaves those values in clsMem alongside code
                // "99".
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
            }

            // This line is reached only through the catch, so the method returns false here.
            functionReturnValue = false;
            return functionReturnValue;
        }

    }
}
