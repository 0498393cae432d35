/*
 * Drives the sale-type, void, settlement, report and status requests to a payment terminal over
 * the shared Serial_Port field, or hands each one to a TCP counterpart when Settings.flgWaitRes is
 * set. Every serial path runs in the same order: clear the response data, check the license, load
 * settings once through the shared flgSysConfig flag, validate the inputs, open the port, stamp
 * the time, run VFI_InitTrans, then send a comma-separated request packet and process the reply
 * with a timeout. Close_Port and then SetxmlResData, keyed by the message type, finish each
 * request. Validation failures leave a do/while(false) block by break with a "Z" code, and
 * exceptions become code "99". clsMem.Result reports only whether the serial exchange finished,
 * while the terminal's answer sits in the response fields.
 */
#define TRACE
#define _MyTrace
namespace LANTEREX;

using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using File = System.IO.File;

public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
{
    /// <summary>
    /// Writes Pkt to the port in one call, then traces what was sent under the terminal id in
    /// clsMem. It returns true only when the write and the trace both finish without throwing. Any
    /// exception is logged with its message and becomes false, so callers test the return value
    /// instead of catching.
    /// </summary>
    private bool Sendpkt(ref SerialPort Serial_Port, byte[] Pkt, clsMembers clsMem)
    {
        try
        {
            // The whole array is written from offset 0. An empty array writes nothing and, because
            // its length is 0, is traced by the multi-byte branch below.
            Serial_Port.Write(Pkt, 0, Pkt.Length);
            // A fixed 10 ms pause follows every write, so two back-to-back Sendpkt calls are
            // always at least that far apart.
            Thread.Sleep(10);
            if (Settings.flgDoEvent)
            {
                // When Settings.flgDoEvent is set, pending Windows messages are processed here on
                // the calling thread, so other event handlers in the application may run before
                // Sendpkt returns.
                Application.DoEvents();
            }

            // Single bytes are traced by meaning. Only the first byte of ACK and of NAK is
            // compared, so a one-byte packet equal to ACK[0] is logged as an ACK.
            if (Pkt.Length == 1)
            {
                if (Pkt[0] == ACK[0])
                {
                    Trace("Sendpkt - ACK sent", clsMem.VFI_TID);
                }
                else if (Pkt[0] == NAK[0])
                {
                    Trace("Sendpkt - NAK sent", clsMem.VFI_TID);
                }
                else
                {
                    // Conversions.ToString prints the byte as a decimal number, so a byte of 0x05
                    // appears as "Sendpkt - 5".
                    Trace("Sendpkt - " + Conversions.ToString(Pkt[0]), clsMem.VFI_TID);
                }
            }
            else
            {
                // Packets of every other length, including an empty one, are traced whole through
                // ByteToBytestr.
                Trace("Sendpkt - " + this.ByteToBytestr(Pkt), clsMem.VFI_TID);
            }

            return true;
        }
        catch (Exception ex)
        {
            // The VB Err object is set to the caught exception and then cleared, so Err keeps
            // nothing from this failure once the handler ends.
            ProjectData.SetProjectError(ex);
            Trace("Sendpkt Err-" + ex.Message, clsMem.VFI_TID);
            ProjectData.ClearProjectError();
        }

        return false;
    }

    /// <summary>
    /// Runs a sale-type request (trans types 1 to 14) against the terminal. When
    /// Settings.flgWaitRes is set, the work goes to TCP_GetAuth instead of the serial path below.
    /// Either way, the response data is built in a finally block, so the caller always gets clsMem
    /// back with a response code set.
    /// </summary>
    private clsMembers VFI_GetAuth(clsMembers clsMem, bool flgXml)
    {
        // Settings.flgWaitRes selects the whole route. When it is set, none of the checks or
        // serial steps in the else branch run, and TCP_GetAuth does the exchange.
        if (Settings.flgWaitRes)
        {
            try
            {
                // The code and message are preset to "99"/"System Error". If TCP_GetAuth throws,
                // the caller then still sees a failure rather than empty fields.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = "System Error";
                clsMem = this.TCP_GetAuth(clsMem, flgXml);
                return clsMem;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }
            finally
            {
                // The finally runs after the return inside try as well as after a caught
                // exception, so SetxmlResData is applied to whatever clsMem holds at that moment.
                SetxmlResData(MsgType.CVFI_GetAuth, ref clsMem);
            }

            return clsMem;
        }
        else
        {
            // isRspOK becomes true only when SendReqPkt and ResPktProcess both succeed. Every
            // other exit leaves it false, and it is copied to clsMem.Result at the end.
            var isRspOK = false;

            // The request key is the auth message type. The same key is passed to SetxmlResData
            // in finally, so the request and the response formatting stay paired.
            var strMsgType = MsgType.CVFI_GetAuth;
            try
            {
                // The do/while(false) runs exactly once. Each failed check uses break to jump past
                // the port work to the end of the loop, and the finally below still formats the
                // response.
                do
                {
                    Trace("VFI_GetAuth starts.", clsMem.VFI_TID);
                    // This runs before any check, so even a request that the first validation
                    // rejects reaches SetxmlResData with the data ClearResData left, plus the
                    // error fields set below.
                    ClearResData(ref clsMem);
                    // ValidateLicense receives VFI_RespMess by reference. On failure that text is
                    // replaced by the fixed message with GetCurrPath() appended.
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // flgSysConfig is shared by all the transaction methods. LoadSettings runs on
                    // each call until it first succeeds, and once the flag is true it is skipped
                    // on every later call.
                    if (flgSysConfig == false)
                    {
                        if (LoadSettings())
                        {
                            flgSysConfig = true;
                        }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    // Operators.CompareString treats null as an empty string, so both null and ""
                    // become "00" here. "00" converts to 0, and the range check below then rejects
                    // it as an invalid trans type.
                    if (Operators.CompareString(clsMem.VFI_TransType, "", false) == 0)
                    {
                        clsMem.VFI_TransType = "00";
                    }

                    // Trimming after the empty check catches input that is only whitespace. For
                    // example, "   " trims to "" and is set to "00" again, while " 3 " becomes
                    // "3".
                    clsMem.VFI_TransType = clsMem.VFI_TransType.Trim();
                    if (clsMem.VFI_TransType.Length <= 0)
                    {
                        clsMem.VFI_TransType = "00";
                    }

                    // The type must convert to an integer from 1 to TxnType.Len. Text that is not
                    // a number, such as "AB", makes Conversions.ToInteger throw, so it ends in the
                    // catch below with code "99" instead of "Z1".
                    if (Conversions.ToInteger(clsMem.VFI_TransType) < 1 | Conversions.ToInteger(clsMem.VFI_TransType) > TxnType.Len)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Invalid Trans Type";
                        SetError(ref clsMem);
                        Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // ValidateTid, ValidateAmount and ValidateECRRcptNum take their fields by
                    // reference, so any change they make is what goes into the packet. The checks
                    // run in the order Z3, Z4, Z5, and the first failure wins.
                    if (ValidateTid(ref clsMem.VFI_TID) == false)
                    {
                        clsMem.VFI_RespCode = "Z3";
                        clsMem.VFI_RespMess = "Terminal Number Missing";
                        SetError(ref clsMem);
                        Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (ValidateAmount(ref clsMem.VFI_Amount) == false)
                    {
                        clsMem.VFI_RespCode = "Z4";
                        clsMem.VFI_RespMess = "Zero Amount not allowed";
                        SetError(ref clsMem);
                        Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum) == false)
                    {
                        clsMem.VFI_RespCode = "Z5";
                        clsMem.VFI_RespMess = "ECR Receipt Number is must";
                        SetError(ref clsMem);
                        Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // The trans type decides which second amount is sent to the terminal: type 4
                    // takes VFI_PreauthComplAmount, types 5 and 6 take VFI_TIPAmount, and every
                    // other type takes VFI_CompAmount. Conversions.ToInteger("04") is just 4, so
                    // "4" and "04" match alike.
                    var strTxnAmt = "0";
                    if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger("04"))
                    {
                        strTxnAmt = clsMem.VFI_PreauthComplAmount;
                    }
                    else if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger("06") | Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger("05"))
                    {
                        strTxnAmt = clsMem.VFI_TIPAmount;
                    }
                    else
                    {
                        strTxnAmt = clsMem.VFI_CompAmount;
                    }

                    // For types whose original receipt number is not checked below, an empty value
                    // is sent as "00".
                    if (Operators.CompareString(clsMem.VFI_OrgionalRcptNum, "", false) == 0)
                    {
                        clsMem.VFI_OrgionalRcptNum = "00";
                    }

                    // Only types 4 and 6 get the extra checks on strTxnAmt and the original
                    // receipt number. For other types both values go into the packet as they are.
                    if (Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger("04") | Conversions.ToInteger(clsMem.VFI_TransType) == Conversions.ToInteger("06"))
                    {
                        // This is the same empty-and-trim handling as for the trans type, so "",
                        // null or blanks become "00", which is 0.
                        if (Operators.CompareString(strTxnAmt, "", false) == 0)
                        {
                            strTxnAmt = "00";
                        }

                        strTxnAmt = strTxnAmt.Trim();
                        if (strTxnAmt.Length <= 0)
                        {
                            strTxnAmt = "00";
                        }

                        // IIf sets the minimum amount: 1 for type 4 and 0 for type 6. An amount of
                        // "0" is therefore refused for type 4 but accepted for type 6. A negative
                        // value is refused for both, and non-numeric text throws and ends in the
                        // catch.
                        if (Conversions.ToInteger(strTxnAmt) < Conversions.ToInteger(Interaction.IIf(Conversions.ToInteger(clsMem.VFI_TransType) == 4, 1, 0)))
                        {
                            clsMem.VFI_RespCode = "99";
                            clsMem.VFI_RespMess = "Zero Amount not allowed for Txn Completion";
                            SetError(ref clsMem);
                            Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }

                        // The trimmed value replaces the field, so the packet carries it without
                        // surrounding blanks.
                        clsMem.VFI_OrgionalRcptNum = clsMem.VFI_OrgionalRcptNum.Trim();
                        if (clsMem.VFI_OrgionalRcptNum.Length <= 0)
                        {
                            clsMem.VFI_OrgionalRcptNum = "00";
                        }

                        // The original receipt number must be at least 1, so the "00" default from
                        // above is refused for types 4 and 6.
                        if (Conversions.ToInteger(clsMem.VFI_OrgionalRcptNum) <= 0)
                        {
                            clsMem.VFI_RespCode = "99";
                            clsMem.VFI_RespMess = "Orgional Receipt Number is must";
                            SetError(ref clsMem);
                            Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    // This is an exact, case-sensitive string comparison against the trimmed type,
                    // not a numeric one, so text that differs from TxnType.VASRedeem only by
                    // leading zeros does not match here.
                    if (Operators.CompareString(TxnType.VASRedeem, clsMem.VFI_TransType, false) == 0)
                    {
                        // For this type the VAS reference id replaces VFI_Surcharge, so it travels
                        // in the surcharge slot of the request packet.
                        clsMem.VFI_Surcharge = clsMem.VFI_VASRefId;
                    }

                    // If the port will not open, Z6 is set but the loop does not break. Control
                    // still reaches Close_Port below, with isRspOK still false.
                    if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                    {
                        clsMem.VFI_RespCode = "Z6";
                        clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetAuth Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // The time stamp is local time as month, day, hour and minute, so 7 March
                        // at 14:05 gives "03071405".
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
                        string strReqPkt;
                        // If VFI_InitTrans fails, no packet is built or sent, isRspOK stays false,
                        // and the response fields keep whatever VFI_InitTrans left in them.
                        if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // Each field is followed by a comma, in this order: message type,
                            // trans type padded to two digits ("3" becomes "03"), ECR receipt,
                            // amount, TID, strTxnAmt, original receipt, a literal "{0}", retrieval
                            // reference, voucher and surcharge. The "{0}" stays in the text as a
                            // format placeholder and is not filled in this method.
                            strReqPkt = strMsgType + "," + clsMem.VFI_TransType.PadLeft(2, '0') + "," + clsMem.VFI_ECRRcptNum + "," + clsMem.VFI_Amount + "," + clsMem.VFI_TID + "," + strTxnAmt + "," + clsMem.VFI_OrgionalRcptNum + ",{0}," + clsMem.VFI_RetRefNo + "," + clsMem.VFI_VoucherNo + "," + clsMem.VFI_Surcharge + ",";
                            // The two order numbers always follow, even when they are empty, so
                            // the fields after them keep fixed positions.
                            strReqPkt = strReqPkt + clsMem.VFI_PaybyMerchantOrderNo + "," + clsMem.VFI_PaybyOrderNo + ",";
                            // The five add-in fields are appended as one block when at least one
                            // of them is non-empty. Otherwise none of them is sent, not even their
                            // commas. A null field counts as empty here.
                            if (Operators.CompareString(clsMem.VFI_AddInInfo1, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo2, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo3, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo4, "", false) != 0 | Operators.CompareString(clsMem.VFI_AddInInfo5, "", false) != 0)
                            {
                                strReqPkt = strReqPkt + clsMem.VFI_AddInInfo1 + "," + clsMem.VFI_AddInInfo2 + "," + clsMem.VFI_AddInInfo3 + "," + clsMem.VFI_AddInInfo4 + "," + clsMem.VFI_AddInInfo5 + ",";
                            }

                            // Settings.Delay is passed to SendReqPkt with the packet. A send
                            // failure only writes a trace, and the response code stays as
                            // SendReqPkt left it.
                            if (SendReqPkt(ref Serial_Port, strReqPkt, ref clsMem, Settings.Delay) == false)
                            {
                                Trace("VFI_GetAuth Exchange pos error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else if (ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml) == false)
                            {
                                // ResPktProcess waits up to Settings.TxnTimeout for the reply to
                                // strMsgType, writes its results into clsMem, and receives flgXml
                                // unchanged.
                                Trace("VFI_GetAuth process error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else
                            {
                                isRspOK = true;
                            }
                        }
                    }

                    // This is reached after every open attempt, failed or not, and is given
                    // isRspOK. A failed close skips the success trace but does not change isRspOK,
                    // so Result can still be true.
                    if (Close_Port(ref Serial_Port, isRspOK, ref clsMem) == false)
                    {
                        Trace("VFI_GetAuth disconnect Error.", clsMem.VFI_TID);
                        break;
                    }

                    // This trace also appears when the port failed to open or VFI_InitTrans
                    // failed, as long as Close_Port returned true.
                    Trace("VFI_GetAuth success.", clsMem.VFI_TID);
                }
                while (false);
            }
            catch (Exception ex)
            {
                // Any exception from the loop, including a failed Conversions.ToInteger on a
                // non-numeric field, ends here with code "99" and the exception message.
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_GetAuth Err:" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                // On every path out of the try, the same strMsgType that starts the request packet
                // selects the response formatting.
                SetxmlResData(strMsgType, ref clsMem);
            }

            // Result reports whether the serial exchange completed. A validation failure, a port
            // failure or a failed exchange all give false.
            clsMem.Result = isRspOK;
            return clsMem;
        }
    }

    /// <summary>
    /// Voids an earlier transaction named by VFI_VoidReceiptNum, through TCP_VoidTrans when
    /// Settings.flgWaitRes is set and otherwise over the serial port. It follows the same steps as
    /// VFI_GetAuth but has no trans-type, second-amount or original-receipt checks, and its request
    /// packet has a different field layout.
    /// </summary>
    private clsMembers VFI_VoidTrans(clsMembers clsMem, bool flgXml)
    {
        if (Settings.flgWaitRes)
        {
            try
            {
                // On this branch SetxmlResData is never called. The finally further down belongs
                // to the serial branch only.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = "System Error";
                clsMem = this.TCP_VoidTrans(clsMem, flgXml);
                // Unlike GetAuth, the TCP path here calls SetResData only on success. If
                // TCP_VoidTrans throws, clsMem returns with the preset "99"/"System Error".
                this.SetResData(clsMem);
                return clsMem;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                ProjectData.ClearProjectError();
            }

            return clsMem;
        }
        else
        {
            var isRspOK = false;

            // strMsgType is the first field of the void packet and also the key that SetxmlResData
            // uses in the finally.
            var strMsgType = MsgType.CVFI_VoidTrans;
            try
            {
                do
                {
                    Trace("VFI_VoidTrans starts.", clsMem.VFI_TID);
                    ClearResData(ref clsMem);
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (flgSysConfig == false)
                    {
                        if (LoadSettings())
                        {
                            flgSysConfig = true;
                        }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    // Only the TID, amount and the two receipt numbers are checked before the port
                    // is opened. Any of the Z codes ends the request without touching the port.
                    if (ValidateTid(ref clsMem.VFI_TID) == false)
                    {
                        clsMem.VFI_RespCode = "Z3";
                        clsMem.VFI_RespMess = "Terminal Number Missing";
                        SetError(ref clsMem);
                        Trace("VFI_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (ValidateAmount(ref clsMem.VFI_Amount) == false)
                    {
                        clsMem.VFI_RespCode = "Z4";
                        clsMem.VFI_RespMess = "Zero Amount not allowed";
                        SetError(ref clsMem);
                        Trace("VFI_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum) == false)
                    {
                        clsMem.VFI_RespCode = "Z5";
                        clsMem.VFI_RespMess = "ECR Receipt Number is must";
                        SetError(ref clsMem);
                        Trace("VFI_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // VFI_VoidReceiptNum goes through the same validator as the ECR receipt and,
                    // on failure, gets the same Z5 code. Only the message tells the two Z5
                    // failures apart.
                    if (ValidateECRRcptNum(ref clsMem.VFI_VoidReceiptNum) == false)
                    {
                        clsMem.VFI_RespCode = "Z5";
                        clsMem.VFI_RespMess = "Void Receipt Number is must";
                        SetError(ref clsMem);
                        Trace("VFI_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // As in VFI_GetAuth, a port that will not open sets Z6 without breaking, so
                    // Close_Port still runs below.
                    if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                    {
                        clsMem.VFI_RespCode = "Z6";
                        clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_VoidTrans Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
                        string strReqPkt;
                        if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // The void packet holds, in order: message type, ECR receipt, amount,
                            // void receipt, TID, the literal "{0}", VFI_OptOut and the retrieval
                            // reference, each followed by a comma. It has no trans type or second
                            // amount field.
                            strReqPkt = strMsgType + "," + clsMem.VFI_ECRRcptNum + "," + clsMem.VFI_Amount + "," + clsMem.VFI_VoidReceiptNum + "," + clsMem.VFI_TID + ",{0}," + clsMem.VFI_OptOut + "," + clsMem.VFI_RetRefNo + ",";
                            if (SendReqPkt(ref Serial_Port, strReqPkt, ref clsMem, Settings.Delay) == false)
                            {
                                Trace("VFI_VoidTrans Exchange pos error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else if (ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml) == false)
                            {
                                Trace("VFI_VoidTrans process error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else
                            {
                                isRspOK = true;
                            }
                        }
                    }

                    // Close_Port runs after both a failed and a successful open and receives
                    // isRspOK. On failure it sets isRspOK to false before leaving the loop.
                    if (Close_Port(ref Serial_Port, isRspOK, ref clsMem) == false)
                    {
                        Trace("VFI_VoidTrans disconnect Error.", clsMem.VFI_TID);
                        isRspOK = false;
                        break;
                    }

                    // isRspOK stays true only when the reply was processed and the port closed;
                    // the terminal's outcome is found in VFI_RespCode.
                    if (isRspOK)
                        Trace("VFI_VoidTrans success.", clsMem.VFI_TID);
                }
                while (false);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the validators or the port, is reported as
                // code "99" with the exception text. The finally then formats the response under
                // CVFI_VoidTrans.
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_VoidTrans Err:" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                SetxmlResData(strMsgType, ref clsMem);
            }

            clsMem.Result = isRspOK;
            return clsMem;
        }
    }

    /// <summary>
    /// Sends a CVFI_Settle request, which carries only the terminal id. It goes through TCP_Settle
    /// when Settings.flgWaitRes is set, and otherwise over the serial port with the same open,
    /// init, send, process and close steps as the other requests. The serial reply is awaited for
    /// Settings.UploadTimeout.
    /// </summary>
    private clsMembers VFI_Settle(clsMembers clsMem, bool flgXml)
    {
        // Unlike VFI_GetAuth and VFI_VoidTrans, this TCP branch presets no response code. The
        // clsMem returned by TCP_Settle goes to SetResData, and an exception instead sets "99",
        // the exception text and SetError.
        if (Settings.flgWaitRes)
        {
            try
            {
                clsMem = this.TCP_Settle(clsMem, flgXml);
                this.SetResData(clsMem);
                return clsMem;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_Settle :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }

            return clsMem;
        }
        else
        {
            var isRspOK = false;

            // This key both starts the settlement packet and selects the formatting applied by
            // SetxmlResData in the finally.
            var strMsgType = MsgType.CVFI_Settle;
            try
            {
                do
                {
                    Trace("VFI_Settle Starts", clsMem.VFI_TID);
                    ClearResData(ref clsMem);
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (flgSysConfig == false)
                    {
                        if (LoadSettings())
                        {
                            flgSysConfig = true;
                        }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    // Only the TID is validated, because the settlement packet carries no amount
                    // or receipt number.
                    if (ValidateTid(ref clsMem.VFI_TID) == false)
                    {
                        clsMem.VFI_RespCode = "Z3";
                        clsMem.VFI_RespMess = "Terminal Number Missing";
                        SetError(ref clsMem);
                        Trace("VFI_Settle Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // A failed open sets Z6 and falls through to Close_Port with isRspOK false.
                    if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                    {
                        clsMem.VFI_RespCode = "Z6";
                        clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_Settle Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
                        string strReqPkt;
                        if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // The packet is the message type, the TID and the literal "{0}", each
                            // followed by a comma, so "{0}" is always the third field.
                            strReqPkt = strMsgType + "," + clsMem.VFI_TID + ",{0},";
                            // Unlike the sale and void paths, a send failure here sets Z7 "Send
                            // Error" itself. The reply wait that follows uses
                            // Settings.UploadTimeout instead of Settings.TxnTimeout.
                            if (SendReqPkt(ref Serial_Port, strReqPkt, ref clsMem, Settings.Delay) == false)
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref clsMem);
                                Trace("VFI_Settle Exchange pos error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else if (ResPktProcess(Serial_Port, strMsgType, Settings.UploadTimeout, ref clsMem, flgXml) == false)
                            {
                                Trace("VFI_Settle process error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else
                            {
                                isRspOK = true;
                            }
                        }
                    }

                    // A failed close clears isRspOK and skips the success trace, so Result is true
                    // only after a processed reply and a closed port.
                    if (Close_Port(ref Serial_Port, isRspOK, ref clsMem) == false)
                    {
                        Trace("VFI_Settle Disconnect Err", clsMem.VFI_TID);
                        isRspOK = false;
                        break;
                    }

                    if (isRspOK)
                        Trace("VFI_Settle Success", clsMem.VFI_TID);
                }
                while (false);
            }
            catch (Exception ex)
            {
                // Exceptions become code "99" with their message. The finally still runs
                // SetxmlResData with CVFI_Settle afterwards.
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_Settle :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                SetxmlResData(strMsgType, ref clsMem);
            }

            clsMem.Result = isRspOK;
            return clsMem;
        }
    }

    /// <summary>
    /// Requests a report of the kind chosen by VFI_ReportType for the terminal in VFI_TID. It goes
    /// through TCP_Report when Settings.flgWaitRes is set, and otherwise over the serial port with
    /// the shared open, init, send, process and close sequence. The serial reply is awaited for
    /// Settings.UploadTimeout.
    /// </summary>
    private clsMembers VFI_Report(clsMembers clsMem, bool flgXml)
    {
        if (Settings.flgWaitRes)
        {
            try
            {
                // TCP_Report's returned clsMem is passed to SetResData. If either call throws, the
                // catch sets "99" with the exception text.
                clsMem = this.TCP_Report(clsMem, flgXml);
                this.SetResData(clsMem);
                return clsMem;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_Report :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }

            return clsMem;
        }
        else
        {
            var isRspOK = false;

            var strMsgType = MsgType.CVFI_Report;
            try
            {
                do
                {
                    Trace("VFI_Report Starts", clsMem.VFI_TID);
                    ClearResData(ref clsMem);
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (flgSysConfig == false)
                    {
                        if (LoadSettings())
                        {
                            flgSysConfig = true;
                        }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    if (ValidateTid(ref clsMem.VFI_TID) == false)
                    {
                        clsMem.VFI_RespCode = "Z3";
                        clsMem.VFI_RespMess = "Terminal Number Missing";
                        SetError(ref clsMem);
                        Trace("VFI_Report Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // Null, "" and blank report types all end up as "0" through the same compare,
                    // trim and default steps used for the trans type.
                    if (Operators.CompareString(clsMem.VFI_ReportType, "", false) == 0)
                    {
                        clsMem.VFI_ReportType = "0";
                    }

                    clsMem.VFI_ReportType = clsMem.VFI_ReportType.Trim();
                    if (clsMem.VFI_ReportType.Length <= 0)
                    {
                        clsMem.VFI_ReportType = "0";
                    }

                    // Only negative values, such as "-1", are rejected here, while "0" and any
                    // positive number pass. Non-numeric text makes Conversions.ToInteger throw and
                    // ends in the catch.
                    if (Conversions.ToInteger(clsMem.VFI_ReportType) < 0)
                    {
                        clsMem.VFI_RespCode = "99";
                        clsMem.VFI_RespMess = "Zero Report not allowed";
                        SetError(ref clsMem);
                        Trace("VFI_Report Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                    {
                        clsMem.VFI_RespCode = "Z6";
                        clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_Report Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
                        string strReqPkt;
                        if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // The packet is the message type, TID, report type and the literal
                            // "{0}", each followed by a comma.
                            strReqPkt = strMsgType + "," + clsMem.VFI_TID + "," + clsMem.VFI_ReportType + ",{0},";
                            // A send failure only writes a trace, since isRspOK is already false
                            // from its initial value. The reply wait below uses
                            // Settings.UploadTimeout.
                            if (SendReqPkt(ref Serial_Port, strReqPkt, ref clsMem, Settings.Delay) == false)
                            {
                                Trace("VFI_Report Exchange pos error.", clsMem.VFI_TID);
                            }
                            else if (ResPktProcess(Serial_Port, strMsgType, Settings.UploadTimeout, ref clsMem, flgXml) == false)
                            {
                                Trace("VFI_Report process error.", clsMem.VFI_TID);
                                isRspOK = false;
                            }
                            else
                            {
                                isRspOK = true;
                            }
                        }
                    }

                    // Close_Port is called whether or not the port opened. A failed close clears
                    // isRspOK and leaves the loop without the success trace.
                    if (Close_Port(ref Serial_Port, isRspOK, ref clsMem) == false)
                    {
                        Trace("VFI_Report Disconnect Err", clsMem.VFI_TID);
                        isRspOK = false;
                        break;
                    }

                    if (isRspOK)
                        Trace("VFI_Report Success", clsMem.VFI_TID);
                }
                while (false);
            }
            catch (Exception ex)
            {
                // The catch sets code "99" and the exception text, and the finally below then
                // formats the response under CVFI_Report.
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("VFI_Report :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                SetxmlResData(strMsgType, ref clsMem);
            }

            clsMem.Result = isRspOK;
            return clsMem;
        }
    }

    /// <summary>
    /// Asks the terminal for the status of the transaction whose ECR receipt number is in
    /// VFI_ECRRcptNum. It goes through TCP_TxnStatus when Settings.flgWaitRes is set, and otherwise
    /// over the serial port with the shared sequence and a reply wait of Settings.TxnTimeout.
    /// </summary>
    private clsMembers VFI_TxnStatus(clsMembers clsMem, bool flgXml)
    {
        if (Settings.flgWaitRes)
        {
            try
            {
                // TCP_TxnStatus's result is passed to SetResData. An exception sets "99", the
                // exception text and SetError.
                clsMem = this.TCP_TxnStatus(clsMem, flgXml);
                this.SetResData(clsMem);
                return clsMem;
            }
            catch (Exception ex)
            {
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_TxnStatus :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }

            return clsMem;
        }
        else
        {
            // Here isRspOK holds text. Conversions.ToString(false) gives "False" and
            // ToString(true) gives "True", and Conversions.ToBoolean turns them back at the close
            // check, the success trace and Result.
            string isRspOK = Conversions.ToString(false);
            var strMsgType = MsgType.CVFI_TxnStatus;
            try
            {
                do
                {
                    Trace("VFI_TxnStatus Starts", clsMem.VFI_TID);
                    ClearResData(ref clsMem);
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    if (flgSysConfig == false)
                    {
                        if (LoadSettings())
                        {
                            flgSysConfig = true;
                        }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            break;
                        }
                    }

                    // Only the TID is validated. VFI_ECRRcptNum goes into the packet as given,
                    // with no receipt-number check.
                    if (ValidateTid(ref clsMem.VFI_TID) == false)
                    {
                        clsMem.VFI_RespCode = "Z3";
                        clsMem.VFI_RespMess = "Terminal Number Missing";
                        SetError(ref clsMem);
                        Trace("VFI_TxnStatus Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        break;
                    }

                    // A failed open sets Z6 and falls through to Close_Port, where isRspOK
                    // converts back to false.
                    if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                    {
                        clsMem.VFI_RespCode = "Z6";
                        clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_TxnStatus Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");
                        string strReqPkt;
                        if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // The packet is the message type, the ECR receipt number and the
                            // literal "{0}", each followed by a comma.
                            strReqPkt = strMsgType + "," + clsMem.VFI_ECRRcptNum + ",{0},";
                            // As in VFI_Settle, a send failure sets Z7 "Send Error" here. The
                            // reply is awaited for Settings.TxnTimeout.
                            if (SendReqPkt(ref Serial_Port, strReqPkt, ref clsMem, Settings.Delay) == false)
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref clsMem);
                                Trace("VFI_TxnStatus Exchange pos error.", clsMem.VFI_TID);
                                isRspOK = Conversions.ToString(false);
                            }
                            else if (ResPktProcess(Serial_Port, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml) == false)
                            {
                                Trace("VFI_TxnStatus process error.", clsMem.VFI_TID);
                                isRspOK = Conversions.ToString(false);
                            }
                            else
                            {
                                isRspOK = Conversions.ToString(true);
                            }
                        }
                    }

                    // This call uses the two-argument Close_Port, which is given no clsMem. A
                    // failure resets isRspOK to "False" and skips the success trace.
                    if (Close_Port(ref Serial_Port, Conversions.ToBoolean(isRspOK)) == false)
                    {
                        Trace("VFI_TxnStatus Disconnect Err", clsMem.VFI_TID);
                        isRspOK = Conversions.ToString(false);
                        break;
                    }

                    if (Conversions.ToBoolean(isRspOK))
                        Trace("VFI_TxnStatus Success", clsMem.VFI_TID);
                }
                while (false);
            }
            catch (Exception ex)
            {
                // Exceptions become "99" with the exception text and SetError, and the finally
                // formats the response under CVFI_TxnStatus.
                ProjectData.SetProjectError(ex);
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("VFI_TxnStatus :" + ex.ToString(), clsMem.VFI_TID);
                ProjectData.ClearProjectError();
            }
            finally
            {
                SetxmlResData(strMsgType, ref clsMem);
            }

            // The text in isRspOK is converted back to a bool for Result, so "True" only after a
            // processed reply and a successful close.
            clsMem.Result = Conversions.ToBoolean(isRspOK);
            return clsMem;
        }
    }
}
