/*
 * Runs terminal operations and returns each result as an XML string. It also frames, sends and
 * receives the serial-port packets beneath them. Most public wrappers fill a new clsMembers with
 * their arguments plus the instance's VFI_TslNo and VFI_TxnDateTime, call the operation, and turn
 * the returned clsMembers into XML with SetResData and SetxmlResData. Underneath, SendReqPkt wraps
 * data as STX, data, ETX and LRC, and ExchangePkt writes it and waits for ACK. ResPktProcess then
 * reads blocks through RxBlock and ProcessBlock until a final reply arrives, passing instruction
 * and report-file blocks along on the way. Every stage records failures in clsMem's response code
 * and message and calls SetError.
 */
using System;
using System.Diagnostics;
using Microsoft.VisualBasic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Microsoft.VisualBasic.CompilerServices;
namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// Each _Xml wrapper copies its arguments, together with the instance's TslNo and
        /// TxnDateTime, into a new clsMembers. It runs the operation and then builds the XML reply.
        /// Because the XML is built in finally, a reply is returned even when an exception is
        /// thrown. The string passed to SetxmlResData is the message type code.
        /// </summary>
        public string VFI_VoidTrans_Xml(string TerminalID, string Amount, string VoidReceiptNum, string ECRRcptNum)
        {
            // Created before the try so that the finally block and the return can still use it
            // when the operation throws.
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_Amount = Amount;
                clsMem.VFI_VoidReceiptNum = VoidReceiptNum;
                clsMem.VFI_ECRRcptNum = ECRRcptNum;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
               
                // The operation returns the clsMembers that the reply is built from, so clsMem is
                // replaced rather than updated in place.
                clsMem = VFI_VoidTrans(clsMem, true);
                SetResData(clsMem);
            }
            catch (System.Exception ex)
            {
                Trace("TCP_VoidTrans_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_VoidTrans, ref clsMem);
            }
            // Any exception thrown by SetxmlResData inside finally is not caught here and leaves
            // the method instead of returning a string.
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_Settle_Xml(string TerminalID)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                
                // Settle sends nothing from the caller but the terminal ID; sequence number and
                // time come from the instance.
                clsMem = VFI_Settle(clsMem, true);
                SetResData(clsMem);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_Settle_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_Settle, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_Report_Xml(string TerminalID, string ReportType)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_ReportType = ReportType;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                
                clsMem = VFI_Report(clsMem, true);
                SetResData(clsMem);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_Report_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_Report, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_SummaryReport_Xml(string TerminalID, string ReportType)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                // A null or empty ReportType becomes "1", so with no type given this is the same
                // VFI_Report call as VFI_Report_Xml with "1". For example, "" becomes "1", while
                // "3" is kept as it is.
                if (ReportType==null) ReportType=Conversions.ToString(1);
                else if (ReportType.Length<1) ReportType =Conversions.ToString(1);
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_ReportType = ReportType;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                
                clsMem = VFI_Report(clsMem, true);
                SetResData(clsMem);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_Report_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_Report, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_DetailReport_Xml(string TerminalID, string ReportType)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                // Same defaulting as the summary report, but to "2". For example, null becomes
                // "2".
                if (ReportType == null) ReportType = Conversions.ToString(2);
                else if (ReportType.Length < 1) ReportType = Conversions.ToString(2);
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_ReportType = ReportType;
                
                clsMem = VFI_Report(clsMem, true);
                SetResData(clsMem);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_Report_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_Report, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        //ST - Get Tansaction Details
        public string VFI_TxnStatus_Xml(string TerminalID, string ECRRcptNum)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalID;
                clsMem.VFI_ECRRcptNum = ECRRcptNum;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // Unlike void and settle, SetResData is not called, so the XML is built only from
                // the fields VFI_TxnStatus left in clsMem.
                clsMem = VFI_TxnStatus(clsMem, true);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_TxnStatus_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_TxnStatus, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        //Ed - Get Tansaction Details
        //ST - Get Reprint
        public string VFI_GetReprint_Xml(string TerminalId, string MessNum)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                // The caller's message number is stored in the VFI_OrgionalRcptNum field, which is
                // what VFI_GetReprint receives.
                clsMem.VFI_OrgionalRcptNum = MessNum;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                clsMem = VFI_GetReprint(clsMem, true);
            }
            catch (System.Exception ex)
            {
                Trace("VFI_GetReprint_Xml Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            finally
            {
                SetxmlResData(MsgType.CVFI_Reprint, ref clsMem);
            }
            return clsMem.VFI_XmlRespData;
        }
        //Ed - Get Reprint
        public string VFI_SelectedDCCOffer_Xml(string TerminalId, string RespCode, string DCC_OptIn)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_AddInInfo1 = RespCode;//Offer Reference in Response Code Key.
                clsMem.VFI_DCC_OptIn = DCC_OptIn;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // Any exception from the operation is swallowed here, so the second try still
                // builds a reply from whatever clsMem holds.
                clsMem = VFI_SelectedDCCOffer(clsMem, true);//true-Xml
            }
            catch (System.Exception ex)
            {
            }
            try
            {
                SetResData(clsMem);
                // CVFI_Imd_RptType2 is the message type used for the DCC, EPP and terminal-info
                // replies alike.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }

        public string VFI_SelectEPPOffer_Xml(string TerminalId, string RespCode, string EPP_TenorIndex)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_AddInInfo1 = RespCode;//Offer Reference in Response Code Key.
                clsMem.VFI_EPP_TenorIndex = EPP_TenorIndex;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // Same two-stage pattern as the DCC offer. The tenor index goes in
                // VFI_EPP_TenorIndex and the offer reference in VFI_AddInInfo1.
                clsMem = VFI_SelectEPPOffer(clsMem, true);//true-Xml
            }
            catch (System.Exception ex)
            {
            }
            try
            {
                SetResData(clsMem);
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_ConfirmEPPOffer_Xml(string TerminalId, string RespCode, string EPP_Confirmation)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_AddInInfo1 = RespCode;//Offer reference in the Response Code key.
                // The confirmation value is stored in the same VFI_EPP_TenorIndex field that the
                // tenor selection uses.
                clsMem.VFI_EPP_TenorIndex = EPP_Confirmation;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                clsMem = VFI_ConfirmEPPOffer(clsMem, true);//true-Xml
            }
            catch (System.Exception ex)
            {
            }
            try
            {
                SetResData(clsMem);
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_EPPMerchantInvoice_Xml(string TerminalId, string RespCode, string EPPMerchantInvoiceNo)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_AddInInfo1 = RespCode;//Offer Reference in Response Code Key.
                clsMem.VFI_EPPMerchantInvoiceNo = EPPMerchantInvoiceNo;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // The invoice number is the only field that differs from the other EPP wrappers.
                // The reply is built the same way.
                clsMem = VFI_EPPMerchantInvoice(clsMem, true);//true-Xml
            }
            catch (System.Exception ex)
            {
            }
            try
            {
                SetResData(clsMem);
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_GetTerminalInfo_Xml(string TerminalId)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                // VFI_TslNo and VFI_TxnDateTime are assigned after this call, so they reach the
                // XML built below but not the operation itself.
                clsMem = VFI_GetTerminalInfo(clsMem, true);//true-Xml
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                SetResData(clsMem);
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
                // The merchant details of the reply are kept in TerminalInfo.xml.
                SaveInfo(clsMem.VFI_XmlRespData);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        public string getCurrentInstruction_Xml()
        {
            try
            {
                Trace("getCurrentInstruction :" + strInstruction, VFI_TID);
                // Uses no clsMembers. The instance's strInstruction is put as it is between the
                // CurrentMessage tags, and the result is stored in the instance's VFI_XmlRespData,
                // which is also what is returned.
                VFI_XmlRespData = "<?xml version=\"1.0\" encoding=\"utf-16\"?> <Response xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"> <CurrentMessage>" + strInstruction + "</CurrentMessage> </Response>";
            }
            catch (System.Exception ex)
            {
                Trace("getCurrentInstruction Err:" + ex.ToString(), VFI_TID);
            }
            return VFI_XmlRespData;
        }

        public string VFI_Status_Xml(string TerminalId)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // VFI_Status takes no XML flag, and SetxmlResData is given an empty message type.
                clsMem = VFI_Status(clsMem);
                SetResData(clsMem);
                SetxmlResData("", ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        public string VFI_KeyLogOn_Xml(string TerminalId)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // The reply is built inside the same try as the call, so an exception skips
                // SetResData and SetxmlResData and returns whatever VFI_XmlRespData clsMem already
                // holds.
                clsMem = VFI_KeyLogOn(clsMem, true);//true-Xml
                SetResData(clsMem);
                SetxmlResData(MsgType.CVFI_KeyLogOn, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        string VFI_GetTidMid_Xml(string TerminalId)
        {
            clsMembers clsMem = new clsMembers();
            try
            {
                clsMem.VFI_TID = TerminalId;
                clsMem.VFI_TslNo = this.VFI_TslNo;
                clsMem.VFI_TxnDateTime = this.VFI_TxnDateTime;
                // Not public; same pattern as the key log-on, but with MsgType.CVFI_GetTidMid and
                // no XML flag on the call.
                clsMem = VFI_GetTidMid(clsMem);
                SetResData(clsMem);
                SetxmlResData(MsgType.CVFI_GetTidMid, ref clsMem);
            }
            catch (System.Exception ex)
            {
            }
            return clsMem.VFI_XmlRespData;
        }
        /// <summary>
        /// Sends the initial request (MsgType.CVFI_InitTrans), made of the terminal ID and the date-time, and
        /// waits for its reply. A failure at any stage sets the error fields through SetError.
        /// </summary>
        bool VFI_InitTrans(ref System.IO.Ports.SerialPort Serial_Port, ref clsMembers clsMem)
        {
            bool flgOk = false;
            string strMsgType = MsgType.CVFI_InitTrans;
            try
            {
                Trace("InitTrans starts.", clsMem.VFI_TID);
                // The request ends with a comma and has no "{0}" placeholder. For example,
                // "<type>,T1,<time>," is sent with no MAC text inserted.
                string strData = strMsgType + "," + clsMem.VFI_TID + "," + clsMem.VFI_TxnDateTime + ",";
                // flgDelay is false, so the DelayTimeout pause in SendReqPkt is skipped for this
                // first request.
                if (SendReqPkt(ref Serial_Port, strData, ref clsMem, false) == false)
                {
                    Trace("InitTrans Exchange pos error.", clsMem.VFI_TID);
                }
                else if (ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout, ref clsMem) == false)
                {
                    Trace("InitTrans process error.", clsMem.VFI_TID);
                }
                else
                {
                    Trace("InitTrans success.", clsMem.VFI_TID);
                    // Response code and message are set to these values even on the success path.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = "System Error";
                    flgOk = true;
                }
            }
            catch (System.Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace(" InitTrans Err:" + ex.ToString(), clsMem.VFI_TID);
            }
            // SendReqPkt and ResPktProcess already call SetError on their own failures, so a
            // failed stage reaches SetError a second time here.
            if (!flgOk) SetError(ref clsMem);
            return flgOk;
        }

        bool ResPktProcess(System.IO.Ports.SerialPort Serial_Port, string strMsgType, int tTimeout, ref clsMembers clsMem)
        {
            // Same as the full overload with flgXml false.
            return ResPktProcess(Serial_Port, strMsgType, tTimeout, ref clsMem, false);
        }
        bool ResPktProcess(System.IO.Ports.SerialPort Serial_Port, string strMsgType, int tTimeout, ref clsMembers clsMem, bool flgXml)
        {
            string strRxDataType = "";
            bool flgOk = false;
            try
            {
                int iLen;
                // One deadline covers the whole reply. It goes to RxBlock by ref and is not reset
                // between blocks, so with a TxnTimeout of 60 and instructions arriving over 50
                // seconds, only 10 seconds remain for the final reply.
                System.DateTime dtTimeout = DateAndTime.Now.AddSeconds(tTimeout);
                byte[] RxPkt = new byte[] { };

                while (true)
                {
                    // RxBlock returns the number of bytes from STX up to and including ETX, or 0
                    // on timeout or rejection.
                    iLen = RxBlock(ref Serial_Port, ref RxPkt, ref dtTimeout, strMsgType, ref clsMem);
                    if (iLen < 1)
                    {
                        clsMem.VFI_RespCode = "Z8";
                        // A message that RxBlock already set, such as an invalid-response text, is
                        // kept. The timeout text fills only an empty message.
                        if (clsMem.VFI_RespMess.Length <= 0) clsMem.VFI_RespMess = "No Response / Timeout ";
                        break;
                    }
                    if (ProcessBlock(RxPkt, iLen, ref strRxDataType, ref clsMem, strMsgType, flgXml) == false)
                    {
                        clsMem.VFI_RespCode = "Z7";
                        clsMem.VFI_RespMess = "Process Error";
                        Trace("ProcessBlock Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }
                    // An instruction block is not the final reply. The current strInstruction is
                    // published through Set_CurrentInstruction and the loop reads the next block.
                    if (Operators.CompareString(MsgType.CVFI_Instruction, strRxDataType, false) == 0)
                    {
                        Set_CurrentInstruction = strInstruction;
                    }
                    else if (Operators.CompareString(MsgType.CVFI_Imd_RptFile, strRxDataType, false) == 0)
                    {
                        // A report-file block is handed to SplitImdRpt with strCustData and
                        // SeqType. If that fails, the loop ends with flgOk still false, which
                        // leads to SetError.
                        if (SplitImdRpt(ref Serial_Port, strCustData, SeqType, ref clsMem) == false) break;
                    }
                    else
                    {
                        // Any other block type is taken as the final reply and ends the loop with
                        // success.
                        flgOk = true;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions get the same Z7 code as a ProcessBlock failure.
                clsMem.VFI_RespCode = "Z7";
                clsMem.VFI_RespMess = "Process Error";
                Trace("ResPktProcess error :" + ex.Message, clsMem.VFI_TID);
                Trace("ResPktProcess error :" + ex.ToString(), clsMem.VFI_TID);
            }
            if (!flgOk) SetError(ref clsMem);
            return flgOk;
        }

        bool SendReqPkt(ref System.IO.Ports.SerialPort Serial_Port, string strData, ref clsMembers clsMem, bool flgDelay = true)
        {
            bool flgOk = false;
            // The frame is STX, data, ETX and LRC, so data longer than 1021 characters does not
            // fit. GetBytes then throws, the catch below takes it, and the send fails.
            byte[] TxData = new byte[1024];
            int Pos = 0;
            try
            {
                if (flgDelay)
                {
                    // The pause is DelayTimeout seconds. DoEvents, when enabled, lets the Windows
                    // Forms message loop run after it.
                    System.Threading.Thread.Sleep(Settings.DelayTimeout * 1000);
                    if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();
                }
                TxData[Pos] = STX[0];
                Pos = Pos + 1;
                // The MAC is derived from TID, time and sequence number. A longer result is cut to
                // MacLen characters, and a shorter one is used as it is.
                string strMac = CalculateMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo);
                if (strMac.Length >= MacLen) strMac = strMac.Substring(0, MacLen);
                // strData may contain a "{0}" placeholder. It is filled with the MAC, cut to
                // MacLen characters, before encryption, so the MAC is encrypted together with the
                // data.
                strData = string.Format(strData, strMac);
                // string.Format treats every brace in strData as format syntax, so a stray brace
                // throws FormatException, which ends the send as a failure.
                if (flgEnc) strData = EncryPkt(strData);
                // ASCII encoding writes one byte per character, which keeps Pos + strData.Length
                // correct. Characters outside ASCII are written as '?'.
                System.Text.Encoding.ASCII.GetBytes(strData, 0, strData.Length, TxData, Pos);
                Pos = Pos + strData.Length;
                TxData[Pos] = ETX[0];
                Pos = Pos + 1;
                // GetLrc is given the buffer and the byte count that ends with ETX, and the LRC
                // byte is placed after ETX. For example, with 10 data bytes, STX is at 0, data at
                // 1 to 10, ETX at 11, LRC at 12, and 13 bytes are sent.
                TxData[Pos] = GetLrc(TxData, Pos);
                Pos = Pos + 1;
                if (ExchangePkt(ref Serial_Port, TxData, (short)Pos, ref clsMem) == false)
                {
                    Trace("SendReqPkt Exchange pos error.", clsMem.VFI_TID);
                }
                else flgOk = true;
            }
            catch (System.Exception ex)
            {
                Trace("SendReqPkt error :" + ex.Message, clsMem.VFI_TID);
                Trace("SendReqPkt error :" + ex.ToString(), clsMem.VFI_TID);
            }
            if (!flgOk) SetError(ref clsMem);
            return flgOk;
        }
        bool ExchangePkt(ref System.IO.Ports.SerialPort Serial_Port, byte[] TxPkt, short Llen, ref clsMembers clsMem)
        {
            bool flgOk = false;
            try
            {
                short i = 0;
                int iTimeout = Settings.Timeout;
                byte rxd = 0;
                Trace("Exchange Pkt Starts", clsMem.VFI_TID);
                // Up to three attempts. Each one writes the whole frame and waits Settings.Timeout
                // seconds for an ACK or NAK.
                for (i = 0; i <= 2; i++)
                {
                    // Clears unread input before each write so that bytes left from earlier
                    // traffic are not taken as the reply to this frame.
                    Serial_Port.DiscardInBuffer();
                    System.Threading.Thread.Sleep(10);
                    if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();
                    Serial_Port.Write(TxPkt, 0, Llen);
                    if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();

                    System.Threading.Thread.Sleep(10);
                    if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();
                    Trace("Exchange Pkt ", TxPkt, Llen, clsMem.VFI_TID);

                    iTimeout = Settings.Timeout;
                    System.DateTime dtTimeout = DateAndTime.Now.AddSeconds(iTimeout);
                    // DateDiff counts whole seconds from the deadline to now. The value stays
                    // negative until the deadline passes.
                    while (DateAndTime.DateDiff(DateInterval.Second, dtTimeout,
                        DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.Sunday,
                        Microsoft.VisualBasic.FirstWeekOfYear.Jan1) < 0)
                    {
                        System.Threading.Thread.Sleep(5);
                        if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();
                        if (Serial_Port.BytesToRead > 0)
                        {
                            rxd = (byte)Serial_Port.ReadByte();
                            // SYN bytes are read and dropped without tracing, so they do not end
                            // the wait.
                            if (rxd != SYN[0]) Trace("Exchange Pkt Rx : " + Conversion.Hex(rxd), clsMem.VFI_TID);
                            // NAK ends the wait as ACK does, but only ACK stops the retry loop. A
                            // NAK or a timeout leads to the next write.
                            if (rxd == ACK[0] | rxd == NAK[0]) break;
                        }
                    }
                    if (rxd == ACK[0]) break;
                }
                // A break on ACK leaves i at 0, 1 or 2, so i reaches 3 only when none of the three
                // attempts got an ACK.
                if (i >= 3)
                {
                    clsMem.VFI_RespCode = "Z8";
                    clsMem.VFI_RespMess = "Timeout / No Response from Device";
                    Trace("Exchange Pkt Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    Trace("Exchange Pkt Ends", clsMem.VFI_TID);
                    flgOk = true;
                }
            }
            catch (System.Exception ex)
            {
                clsMem.VFI_RespCode = "Z8";
                clsMem.VFI_RespMess = ex.Message;
                Trace("Exchange Pkt Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
            }
            if (!flgOk) SetError(ref clsMem);
            return flgOk;
        }

        /// <summary>
        /// Returns the index of the LRC byte, which equals the number of bytes from STX to ETX. For
        /// example, STX, 'A', 'B', ETX, LRC fill indices 0 to 4 and 4 is returned. On timeout,
        /// rejection or exception it returns 0.
        /// </summary>
        short RxBlock(ref System.IO.Ports.SerialPort Serial_port, ref byte[] RxPkt, ref System.DateTime dtTimeout, string strMsgType, ref clsMembers clsMem)
        {
            bool flgData = false, flgStartData = false;
            try
            {
                short iPos;
                Int16 iTime = 1;
                byte Lrc;
                string strRxDataType = "";

                Trace("Rx Block Starts", clsMem.VFI_TID);
                while (iTime < 3)
                {
                    iPos = 0;
                    // Each read attempt starts with a new 4511-byte buffer. A longer frame
                    // overruns it, and the catch below turns that into a return of 0.
                    RxPkt = new byte[4511];
                    //Loop while timeout.
                    while (DateAndTime.DateDiff(DateInterval.Second, dtTimeout,
                      DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.Sunday,
                      Microsoft.VisualBasic.FirstWeekOfYear.Jan1) < 0)
                    {
                        if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();


                        System.Threading.Thread.Sleep(0);
                        // While flgCancel is set, no bytes are read and the loop only sleeps until
                        // the deadline passes.
                        if (flgCancel == true) System.Threading.Thread.Sleep(Settings.SleepTime);
                        else
                        {
                            if (Serial_port.BytesToRead > 0)
                            {
                                RxPkt[iPos] = (byte)Serial_port.ReadByte();
                                // Bytes before the first STX are written at index 0 and then
                                // overwritten, because iPos is reset while flgStartData is false.
                                if (RxPkt[iPos] == STX[0] & flgData == false)
                                {
                                    flgData = false;
                                    flgStartData = true;
                                }
                                // After ETX has set flgData, the next byte read is the LRC. It
                                // stays at RxPkt[iPos] and the loop ends before iPos is
                                // incremented.
                                if (flgData == true) break;
                                if (flgStartData == true & RxPkt[iPos] == ETX[0]) flgData = true;
                                iPos = (short)(iPos + 1);
                                if (flgStartData == false) iPos = 0;
                            }
                            else System.Threading.Thread.Sleep(10);
                        }
                    }
                    // iPos + 1 bytes are traced so that the LRC byte is included.
                    Trace("RX : ", RxPkt, iPos + 1, clsMem.VFI_TID);

                    // Only a timeout with nothing received returns here. A partly received frame
                    // goes on to the checks below.
                    if (DateAndTime.DateDiff(DateInterval.Second, dtTimeout,
                      DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.Sunday,
                      Microsoft.VisualBasic.FirstWeekOfYear.Jan1) >= 0 & iPos <= 0)
                    {
                        clsMem.VFI_RespMess = "Timeout / No Response from Device";
                        Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return 0;
                    }
                    flgData = false;
                    flgStartData = false;
                    Lrc = GetLrc(RxPkt, iPos);
                    // The type is read just after STX, with the length of the requested type, and
                    // only when more than three bytes came in.
                    if (iPos > 3) strRxDataType = GetMsgType(RxPkt, 1, strMsgType.Length);
                    // The block is accepted when the LRC matches and one of these holds: the type
                    // equals the request, it is an instruction, it starts with the report-file
                    // type's first character, or the request itself starts with that character.
                    if ((Operators.CompareString(strRxDataType, strMsgType, false) == 0 |
                        Operators.CompareString(strRxDataType, MsgType.CVFI_Instruction, false) == 0 |
                        Operators.CompareString(strRxDataType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1), false) == 0 |
                        Operators.CompareString(strMsgType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1), false) == 0) &
                        Lrc == RxPkt[iPos])
                    {
                        Serial_port.Write(ACK, 0, 1);
                        System.Threading.Thread.Sleep(10);
                        if (Settings.flgDoEvent) System.Windows.Forms.Application.DoEvents();
                        Trace("Rx Block - ACK sent", clsMem.VFI_TID);
                        return iPos;
                    }
                    else
                    {
                        try
                        {
                            if (Serial_port.BytesToRead > 0)
                            {
                                // Bytes left after a rejected block are read and traced as junk so
                                // they do not mix into the next read.
                                string strJunk = Serial_port.ReadExisting();
                                Trace("Junk : " + strJunk, clsMem.VFI_TID);
                            }
                        }
                        catch (System.Exception ex)
                        {
                        }
                        if (Operators.CompareString(strRxDataType, MsgType.CVFI_Instruction, false) == 0)
                        {
                            Trace("LRC Cal :" + Lrc.ToString() + "," + Conversions.ToString(RxPkt[iPos]), clsMem.VFI_TID);
                            // An instruction block that fails the checks is still acknowledged,
                            // and the loop goes on reading with the same deadline.
                            Sendpkt(ref Serial_port, ACK, clsMem);
                        }
                        else if (Operators.CompareString(strMsgType, strRxDataType, false) != 0 &
                            Operators.CompareString(strRxDataType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1), false) != 0 &
                            Operators.CompareString(strRxDataType, MsgType.CVFI_Instruction, false) != 0)
                        {
                            // An unexpected type ends the receive with code 99, and the message
                            // names both the received and the expected type. A block of the
                            // expected type with a wrong LRC gets no ACK and falls through to
                            // another read.
                            clsMem.VFI_RespCode = "99";
                            clsMem.VFI_RespMess = "Invalid Response(" + strRxDataType + "-" + strMsgType + ") from Device";
                            Trace("RxBlock Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            return 0;
                        }
                    }
                }
                clsMem.VFI_RespMess = "Timeout / No Response from Device";
                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                return 0;
            }
            catch (System.Exception ex)
            {
                clsMem.VFI_RespMess = ex.Message;
                Trace("Rx Block Err - " + ex.ToString(), clsMem.VFI_TID);
                return 0;
            }
            finally
            {
                // Runs on every exit, including the early returns, so each Starts trace gets a
                // matching Ends trace.
                Trace("Rx Block Ends", clsMem.VFI_TID);
            }
        }
    }
}
