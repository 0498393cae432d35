/*
 * Runs request/response exchanges with a device over TCP, using framed messages. Each request path
 * (reversal, refund, card data) gets a socket from GetSocket and stamps the transaction time. It
 * then runs the InitTrans handshake, sends its own request with SendReqPkt, reads the reply with
 * ResPktProcess, and closes with TCP_Close. Outgoing frames are STX, ASCII text, ETX and an LRC
 * byte; the peer answers each frame with one ACK or NAK byte, and incoming blocks are answered the
 * same way. Outcome and error details travel in the clsMembers object passed by reference, and
 * failures set VFI_RespCode/VFI_RespMess and call SetError.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LANTEREX
{
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System.IO.Ports;
    using System.CodeDom;
    using System.Runtime.Serialization.Formatters.Binary;

    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// Reversal request, message type "08". InitTrans has to succeed before the request is
        /// sent. Result is true only when the reply was processed and the socket then closed.
        /// </summary>
        private clsMembers TCP_GetReversal(clsMembers clsMem)
        {
            string strMsgType = MsgType.CVFI_Reversal;
            // PConn starts as an unconnected TcpClient and objSock as null; GetSocket may replace
            // both. flgClient is set by GetSocket and passed to TCP_Close, which skips closing
            // when Settings.flgLServer is set and flgClient is false.
            TcpClient PConn = new TcpClient();
            Socket objSock = null;
            bool flgClient = false;
            try
            {
                // Result starts false, so every early path, including a failed connect, reports
                // failure unless both the request and the reply succeed.
                clsMem.Result = false;
                // The TID is copied from the instance field on each call; it appears in every
                // trace, in the frame text and in the MAC input.
                clsMem.VFI_TID = VFI_TID;
                ClearResData(ref clsMem);
                Trace("TCP_GetReversal Starts", clsMem.VFI_TID);
                // A failed connect only writes a trace here; control still falls through to
                // TCP_Close with Result false.
                if (!GetSocket(ref clsMem, ref objSock, ref PConn, ref flgClient))
                {
                    
                    Trace("TCP_GetReversal Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);                      
                }
                else
                {
                    // Must be set before TCP_InitTrans and SendReqPkt, because both use this
                    // eight-digit month-day-hour-minute stamp as MAC input, and InitTrans also
                    // puts it in its frame text.
                    clsMem.VFI_TxnDateTime = Microsoft.VisualBasic.DateAndTime.Now.ToString("MMddHHmm");
                    
                    // Frame text is the type, the TID, then a {0} slot that SendReqPkt fills with
                    // the MAC, each followed by a comma; e.g. TID T1 and MAC ABCDEF12 give
                    // "<type>,T1,ABCDEF12,".
                    string strAdd = strMsgType + "," + clsMem.VFI_TID + ",{0},";

                    // The request is sent only after the handshake succeeded on the same socket;
                    // on failure TCP_InitTrans has already filled in the error fields.
                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        
                        #region "Login to Server,Send Exchange Files through TCP"

                        // Four arguments bind to the SendReqPkt overload without flgMac, and
                        // Settings.Delay decides whether it first sleeps Settings.DelayTimeout
                        // seconds.
                        if (SendReqPkt(ref objSock, strAdd, ref clsMem, Settings.Delay) == false)
                        {
                            Trace("TCP_GetReversal Exchange pos error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // Reads reply blocks until one arrives that is neither an instruction
                            // nor a report-file block, with a starting deadline of
                            // Settings.TxnTimeout seconds.
                            if (ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem) == false)
                            {
                                Trace("TCP_GetReversal process error.", clsMem.VFI_TID);
                                clsMem.Result = false;
                            }
                            else
                            {
                                clsMem.Result = true;
                            }

                        }                        
                        #endregion                        
                    }

                }
                
                    // Runs after success, send failure, reply failure and connect failure alike;
                    // it is skipped only when an exception jumps to the catch block.
                    if (!TCP_Close(ref PConn, ref objSock, ref clsMem, flgClient))
                {
                    
                        Trace("TCP_GetReversal Disconnect Err", clsMem.VFI_TID);

                        // A failed disconnect reports failure.
                        clsMem.Result = false;
                        goto EndOfMethod;                        
                    }

                    // Only the success trace depends on Result; the same clsMem is returned either
                    // way.
                    if (clsMem.Result)
                        Trace("TCP_GetReversal Success", clsMem.VFI_TID);
                }                      
            catch (Exception ex)
            {                
                    

                    // Any exception sets code 99 with the exception text and lets SetError apply
                    // its handling before the object is returned.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = ex.Message;
                    SetError(ref clsMem);

                    Trace("TCP_GetReversal :" + ex.ToString() , clsMem.VFI_TID); 

            }

        // Reached by leaving the try/catch normally or by the jump after a failed disconnect,
        // which skips the success trace.
        EndOfMethod:

            return clsMem;
        }

        /// <summary>
        /// Follows the same order as TCP_GetReversal with the refund message type: connect, stamp
        /// time, InitTrans, send, process reply, close; the returned clsMem carries Result and any
        /// response code and message.
        /// </summary>
        private clsMembers TCP_GetRefund(clsMembers clsMem)
        {
            string strMsgType = MsgType.CVFI_Refund;
            TcpClient PConn = new TcpClient();
            Socket objSock = null;
            bool flgClient = false;
            
            try
            {

                clsMem.Result = false;
                clsMem.VFI_TID = VFI_TID;
                ClearResData(ref clsMem);
                Trace("TCP_GetRefund Starts", clsMem.VFI_TID);
                if (!GetSocket(ref clsMem, ref objSock, ref PConn, ref flgClient))
                {

                    Trace("TCP_GetRefund Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    // One stamp feeds the MAC for both the handshake and this request, so it is
                    // taken once, before either is sent.
                    clsMem.VFI_TxnDateTime = Microsoft.VisualBasic.DateAndTime.Now.ToString("MMddHHmm");

                    string strAdd = strMsgType + "," + clsMem.VFI_TID + ",{0},";

                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {

                        #region "Login to Server,Send Exchange Files through TCP"

                        if (SendReqPkt(ref objSock, strAdd, ref clsMem, Settings.Delay) == false)
                        {
                            Trace("TCP_GetRefund Exchange pos error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // A false result means ResPktProcess has already set Z8 or Z7 and
                            // called SetError.
                            if (ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem) == false)
                            {
                                Trace("TCP_GetRefund process error.", clsMem.VFI_TID);
                                clsMem.Result = false;
                            }
                            else
                            {
                                clsMem.Result = true;
                            }
                        }

                        #endregion

                    }
                }

                // Reached whether or not the exchange succeeded. Result stays true only when the
                // reply was processed and the socket closed cleanly.
                if (!TCP_Close(ref PConn, ref objSock, ref clsMem, flgClient))
                {

                    Trace("TCP_GetRefund Disconnect Err", clsMem.VFI_TID);

                    clsMem.Result = false;
                    goto EndOfMethod;
                }

                if (clsMem.Result)
                    Trace("TCP_GetRefund Success", clsMem.VFI_TID);

            }
            catch (Exception ex)
            {
                // Exceptions report code 99 with the exception text; the socket is left as it was
                // when the exception occurred.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;

                SetError(ref clsMem);

                Trace("TCP_GetRefund :" + ex.ToString(), clsMem.VFI_TID);

            }

        EndOfMethod:

            return clsMem;
        }

        /// <summary>
        /// Card-data request with the same connect, handshake, send, reply and close order as the
        /// refund and reversal paths.
        /// </summary>
        private clsMembers TCP_GetCardData(clsMembers clsMem)
        {
            string strMsgType = MsgType.CVFI_CardData;
            TcpClient PConn = new TcpClient();
            Socket objSock = null;
            bool flgClient = false;
            try
            {

                clsMem.Result = false;
                clsMem.VFI_TID = VFI_TID;
                ClearResData(ref clsMem);
                Trace("TCP_GetCardData Starts", clsMem.VFI_TID);
                if (!GetSocket(ref clsMem, ref objSock, ref PConn, ref flgClient))
                {

                    Trace("TCP_GetCardData Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    clsMem.VFI_TxnDateTime = Microsoft.VisualBasic.DateAndTime.Now.ToString("MMddHHmm");

                    string strAdd = strMsgType + "," + clsMem.VFI_TID + ",{0},";

                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {

                        #region "Login to Server,Send Exchange Files through TCP"

                        if (SendReqPkt(ref objSock, strAdd, ref clsMem, Settings.Delay) == false)
                        {
                            Trace("TCP_GetCardData Exchange pos error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                                // As in the other requests, a failure here has already called
                                // SetError inside ResPktProcess.
                                if (ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem) == false)
                                {
                                Trace("TCP_GetCardData process error.", clsMem.VFI_TID);
                                clsMem.Result = false;
                            }
                            else
                            {
                                clsMem.Result = true;
                            }

                        }

                        #endregion

                    }
                }

                // Closes even after a failed connect or exchange. Result is true if the reply was
                // processed and the close works.
                if (!TCP_Close(ref PConn, ref objSock, ref clsMem, flgClient))
                {
                    
                    Trace("TCP_GetCardData Disconnect Err", clsMem.VFI_TID);

                    clsMem.Result = false;
                    goto EndOfMethod;
                }

                if (clsMem.Result)
                    Trace("TCP_GetCardData Success", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;

                SetError(ref clsMem);

                Trace("TCP_GetCardData :" + ex.ToString(), clsMem.VFI_TID);

            }

        // Single exit, so the disconnect-failure jump and the normal path return the same object.
        EndOfMethod:



            return clsMem;
        }

        /// <summary>
        /// Handshake sent before every request, using message type MsgType.CVFI_InitTrans and the
        /// current date-time. It is sent without the pre-send delay. Returns false and calls
        /// SetError on any failure.
        /// </summary>
        private bool TCP_InitTrans(ref Socket Tcp_Socket, ref clsMembers clsMem)
        {
            string strMsgType = MsgType.CVFI_InitTrans;

            try
            {
                Trace("InitTrans starts.", clsMem.VFI_TID);
                
                // There is no {0} slot here, so string.Format in SendReqPkt leaves the text
                // unchanged and the computed MAC is not inserted; the frame is type, TID and
                // stamp, each followed by a comma.
                string strAdd = strMsgType + "," + clsMem.VFI_TID + "," + clsMem.VFI_TxnDateTime + ",";

                // A false fourth argument skips the pre-send sleep; on failure SendReqPkt has
                // already called SetError, and the jump below calls it as well.
                if (!SendReqPkt(ref Tcp_Socket, strAdd, ref clsMem, false))
                {
                    Trace("InitTrans Exchange pos error.", clsMem.VFI_TID);
                    goto EndOfMethod;
                }

                // The reply must pass RxBlock's type check against the InitTrans type (or be an
                // instruction or report-file block) before Settings.TxnTimeout seconds pass.
                if (!ResPktProcess(ref Tcp_Socket, strMsgType, Settings.TxnTimeout, ref clsMem))
                {
                   
                    Trace("InitTrans process error.", clsMem.VFI_TID);
                    goto EndOfMethod;
                }                
                

                Trace("InitTrans success.", clsMem.VFI_TID);

                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = "System Error";

                return true;

            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;

                Trace(" InitTrans Err:" + ex.ToString(), clsMem.VFI_TID);
                goto EndOfMethod;

            }

        // Every failure path, including exceptions, ends here, so SetError runs before false is
        // returned.
        EndOfMethod:
            SetError(ref clsMem);
            return false;
        }

        /// <summary>
        /// Builds one frame and hands it to ExchangePkt, returning true only when the peer ACKed
        /// it. Calls with four arguments bind to this overload, because the other overload would
        /// need its flgMac default filled in.
        /// </summary>
        private bool SendReqPkt(ref Socket Tcp_Socket, string strData, ref clsMembers clsMem, bool flgDelay = true)
        {
            bool flgExchange = false;
            // Fixed 1024-byte buffer: STX, ETX and LRC add 3 bytes to the text. Text longer than
            // 1021 characters after formatting and encryption throws on write and is caught below.
            byte[] TxPkt = new byte[1024];

            int i = 0;
            try
            {
                if (flgDelay == true)
                {
                    // Sleeps Settings.DelayTimeout seconds; when flgDoEvent is set, pending UI
                    // messages are pumped once afterwards.
                    System.Threading.Thread.Sleep(Settings.DelayTimeout * 1000);
                    if (Settings.flgDoEvent)
                        System.Windows.Forms.Application.DoEvents();

                }

                TxPkt[i] = STX[0];
                i = i + 1;

                // The MAC input is the TID, the transaction stamp and VFI_TslNo; only the first 8
                // characters are kept, and a shorter result is used whole.
                string MACValue = CalculateMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo);
                if (MACValue.Length >= 8)
                {
                    MACValue = MACValue.Substring(0, 8);
                }

                // Fills the {0} slot with the MAC; text without a slot passes through unchanged.
                strData = string.Format(strData, MACValue);

                // When flgEnc is set, encryption covers the whole formatted text including the
                // MAC, so the byte count below uses the encrypted length.
                if (flgEnc)
                {
                    strData = EncryPkt(strData);
                }

                // One ASCII byte per character, written right after STX at offset 1.
                System.Text.Encoding.ASCII.GetBytes(strData, 0, strData.Length, TxPkt, i);

                i = i + strData.Length;

                TxPkt[i] = ETX[0];
                i = i + 1;

                // GetLrc(TxPkt, i) is called with i counting STX through ETX, and its result is
                // appended last. Example: 20 characters of text give STX at 0, text at 1–20, ETX
                // at 21, LRC at 22, and 23 bytes sent.
                TxPkt[i] = GetLrc(TxPkt, i);
                i = i + 1;

                // Narrowed to short; with the 1024-byte buffer the length always fits.
                flgExchange = ExchangePkt(ref Tcp_Socket, TxPkt, (short)i, ref clsMem);

                if (flgExchange == false)
                {
                    Trace("SendReqPkt Exchange pos error.", clsMem.VFI_TID);
                    goto EndOfMethod;
                }

                return true;


            }
            catch (Exception ex)
            {
                Trace("SendReqPkt error :" + ex.Message , clsMem.VFI_TID);
                Trace("SendReqPkt error :" + ex.ToString() , clsMem.VFI_TID);
            }

        // Reached only on exchange failure or an exception, and flgExchange is false in both
        // cases, so SetError runs on every failed send.
        EndOfMethod:
            if (flgExchange == false)
            {
                SetError(ref clsMem);
            }
            return false;
        }

        /// <summary>
        /// Same framing as the overload above, except that flgMac false puts the two characters 00
        /// into the {0} slot instead of a MAC. This overload is chosen only when flgMac is passed
        /// explicitly.
        /// </summary>
        private bool SendReqPkt(ref Socket Tcp_Socket, string strData, ref clsMembers clsMem, bool flgDelay = true, bool flgMac = true)
        {
            bool flgExchange = false;
            byte[] TxPkt = new byte[1024];

            int i = 0;
            try
            {
                if (flgDelay == true)
                {
                    System.Threading.Thread.Sleep(Settings.DelayTimeout * 1000);
                    if (Settings.flgDoEvent)
                        System.Windows.Forms.Application.DoEvents();

                }

                TxPkt[i] = STX[0];
                i = i + 1;
                string MACValue;
                if (flgMac)
                {
                    MACValue = CalculateMAC(clsMem.VFI_TID, clsMem.VFI_TxnDateTime, clsMem.VFI_TslNo);
                    if (MACValue.Length >= 8)
                    {
                        MACValue = MACValue.Substring(0, 8);
                    }
                }
                else
                {
                    // No MAC is computed on this branch, so VFI_TslNo and the stamp are not read.
                    MACValue = "00";
                }

                strData = string.Format(strData, MACValue);

                if (flgEnc)
                {
                    strData = EncryPkt(strData);
                }

                System.Text.Encoding.ASCII.GetBytes(strData, 0, strData.Length, TxPkt, i);

                i = i + strData.Length;

                TxPkt[i] = ETX[0];
                i = i + 1;

                TxPkt[i] = GetLrc(TxPkt, i);
                i = i + 1;

                flgExchange = ExchangePkt(ref Tcp_Socket, TxPkt, (short)i, ref clsMem);

                if (flgExchange == false)
                {
                    Trace("SendReqPkt Exchange pos error.", clsMem.VFI_TID);
                    goto EndOfMethod;
                }

                return true;


            }
            catch (Exception ex)
            {
                Trace("SendReqPkt error :" + ex.Message , clsMem.VFI_TID);
                Trace("SendReqPkt error :" + ex.ToString() , clsMem.VFI_TID);
            }

        // Unlike the four-argument overload, failure here returns without calling SetError,
        // leaving clsMem as ExchangePkt set it.
        EndOfMethod:

            return false;
        }

        /// <summary>
        /// Sends a frame and waits for the peer's one-byte ACK, sending up to three times; a NAK,
        /// or silence for Settings.Timeout seconds, triggers the next send. Returns false with Z8
        /// after three failures. When chkConnection reports the socket closed, it returns false
        /// without changing the response fields.
        /// </summary>
        private bool ExchangePkt(ref Socket Tcp_Socket, byte[] TxPkt, short Llen,ref clsMembers clsMem)
        {
            // This one-byte buffer is shared across attempts, so the check after the wait loop
            // sees the last byte read in any attempt.
            byte[] byResp = new byte[1];
            try
            {
                short intFail = 0;

                Trace("Exchange Pkt Starts", clsMem.VFI_TID);

                for (intFail = 0; intFail < 3; intFail++)
                {
                    if (!chkConnection(ref Tcp_Socket, clsMem.VFI_TID))
                        goto EndOfMethod;


                    // Bytes already waiting are read (up to 1025 per Receive) and traced as junk,
                    // so leftovers from earlier traffic are consumed before the send and are not
                    // read as this frame's reply.
                    int iSize = Tcp_Socket.Available;
                    if (iSize > 0)
                    {
                        byte[] tmpBuffer = new byte[1025];
                        iSize = Tcp_Socket.Receive(tmpBuffer);

                        Trace("Junk ", tmpBuffer, iSize, clsMem.VFI_TID);

                        System.Threading.Thread.Sleep(10);
                        if (Settings.flgDoEvent)
                            System.Windows.Forms.Application.DoEvents();

                    }

                    Tcp_Socket.Send(TxPkt, 0, Llen, SocketFlags.None);
                    if (Settings.flgDoEvent)
                        System.Windows.Forms.Application.DoEvents();

                    System.Threading.Thread.Sleep(10);
                    if (Settings.flgDoEvent)
                        System.Windows.Forms.Application.DoEvents();


                    Trace("Exchange Pkt ", TxPkt, Llen, clsMem.VFI_TID);

                    // Each attempt gets its own deadline, Settings.Timeout seconds from now.
                    DateTime dtTimeout = Microsoft.VisualBasic.DateAndTime.Now.AddSeconds(Settings.Timeout);

                    // Loops while the DateDiff in seconds from the deadline to now is negative,
                    // that is, until roughly Settings.Timeout seconds have passed.
                    while (Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Second, dtTimeout, Microsoft.VisualBasic.DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.System, Microsoft.VisualBasic.FirstWeekOfYear.System) < 0)
                    {

                        // Polls every 5 ms and reads one byte at a time when any is available.
                        System.Threading.Thread.Sleep(5);
                        if (Settings.flgDoEvent)
                            System.Windows.Forms.Application.DoEvents();

                        if (Tcp_Socket.Available > 0)
                        {
                            if (Tcp_Socket.Receive(byResp) < 1)
                                continue;

                            // SYN bytes are read and dropped without a trace; any other byte is
                            // traced in hex.
                            if (byResp[0] != SYN[0])
                            {
                                Trace("Exchange Pkt Rx : " + string.Format("{0:X}", byResp[0]), clsMem.VFI_TID);
                            }

                            // ACK or NAK ends the wait; any other byte is ignored and waiting
                            // continues until the deadline.
                            if (byResp[0] == ACK[0] || byResp[0] == NAK[0])
                            {
                                break;
                            }
                        }
                        if (!chkConnection(ref Tcp_Socket, clsMem.VFI_TID))
                            goto EndOfMethod;

                    }

                    // ACK stops the retries; a NAK or a timeout falls through to the next send.
                    // Example: NAK, then ACK leaves intFail at 1 on break and gives a true result.
                    if (byResp[0] == ACK[0])
                    {
                        break;
                    }

                }

                // intFail reaches 3 only when the for loop ran out, meaning no attempt ended with
                // ACK.
                if (intFail >= 3)
                {
                    clsMem.VFI_RespCode = "Z8";
                    clsMem.VFI_RespMess = "Timeout / No Response from Device";

                    Trace("Exchange Pkt Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return false;
                }

                Trace("Exchange Pkt Ends", clsMem.VFI_TID);

                return true;

            }
            catch (Exception ex)
            {
                // Exceptions also report Z8, with the exception text as the message.
                clsMem.VFI_RespCode = "Z8";
                clsMem.VFI_RespMess = ex.Message;

                Trace("Exchange Pkt Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                goto EndOfMethod;
            }

        EndOfMethod:
            return false;

        }

        /// <summary>
        /// Reads reply blocks with RxBlock and passes each to ProcessBlock until a block of a final
        /// kind arrives; instruction and report-file blocks are handled and reading continues. One
        /// deadline, tTimeout seconds from entry, covers all blocks, though RxBlock moves it
        /// forward when it sends a NAK. Returns true on a final block; otherwise it sets Z8 or Z7
        /// and calls SetError.
        /// </summary>
        private bool ResPktProcess(ref Socket Tcp_Socket, string strMsgType, int tTimeout, ref clsMembers clsMem, bool flgXml)
        {
            string strResp = "";

            bool flgResPktProcess = false;

            try
            {
                short Rlen;
                byte[] byResp;

                Trace("ResPktProcess", clsMem.VFI_TID);

                DateTime dtTimeout;

                // dtTimeout is passed by reference, so a deadline extended inside RxBlock carries
                // over to later blocks.
                dtTimeout = Microsoft.VisualBasic.DateAndTime.Now.AddSeconds(tTimeout);

                // RxBlock replaces this array with its own buffer on each call.
                byResp = new byte[0];
                while (true)
                {
                    Rlen = RxBlock(ref Tcp_Socket, ref byResp, ref dtTimeout, strMsgType, ref clsMem);

                    // A zero length means RxBlock gave up (timeout, closed socket, unexpected type
                    // or exception) and left its message in VFI_RespMess; the code here becomes
                    // Z8.
                    if (Rlen < 1)
                    {
                        clsMem.VFI_RespCode = "Z8";
                        if (clsMem.VFI_RespMess.Length < 1)
                        {
                        }
                        goto EndOfMethod;
                    }

                    // ProcessBlock reports through strResp which kind of block it handled; flgXml
                    // is passed on unchanged.
                    if (!ProcessBlock(byResp, Rlen, ref strResp, ref clsMem, strMsgType, flgXml))
                    {
                        clsMem.VFI_RespCode = "Z7";
                        clsMem.VFI_RespMess = "Process Error";

                        Trace("ProcessBlock Error.", clsMem.VFI_TID);
                        goto EndOfMethod;
                    }

                    // Instruction block: the stored strInstruction becomes the current
                    // instruction, and the loop reads another block.
                    if (string.Compare(MsgType.CVFI_Instruction, strResp) == 0)
                    {
                        Set_CurrentInstruction = strInstruction;
                    }
                    else if (string.Compare(MsgType.CVFI_Imd_RptFile, strResp) == 0)
                    {
                        // Report-file block: SplitImdRpt is given the socket, strCustData and
                        // SeqType; its failure ends processing, keeping whatever response code
                        // clsMem already holds.
                        if (SplitImdRpt(ref Tcp_Socket, strCustData , SeqType, ref clsMem) == false)
                        {
                            goto EndOfMethod;
                        }
                    }
                    else
                    {
                        // Any other kind of block ends the reply successfully.
                        break;
                    }


                }

                flgResPktProcess = true;


            }
            catch (Exception ex)
            {

                clsMem.VFI_RespCode = "Z7";
                clsMem.VFI_RespMess = ex.Message;

                Trace("ResPktProcess error :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                Trace("ResPktProcess error :" + ex.ToString(), clsMem.VFI_TID);

            }


        EndOfMethod:

            if (flgResPktProcess == false)
            {
                SetError(ref clsMem);
            }
            return flgResPktProcess;
        }

        /// <summary>
        /// Overload with flgXml false; every request path here calls this one.
        /// </summary>
        private bool ResPktProcess(ref Socket Tcp_Socket, string strMsgType, int tTimeout, ref clsMembers clsMem)
        {
            return ResPktProcess(ref Tcp_Socket, strMsgType, tTimeout, ref clsMem, false);
        }

        /// <summary>
        ///  RxBlock - to receive a block, wait if necessary
        /// </summary>
        private short RxBlock(ref Socket Tcp_Socket, ref byte[] RxPkt, ref DateTime dtTimeout, string strMsgType, ref clsMembers clsMem)
        {
            // flgSTX means an STX has been seen and bytes are being collected. flgETX means
            // ETX has been seen, so the next byte read is the LRC and reading stops.
            bool flgETX = false;
            bool flgSTX = false;

            byte byLrc;

            string msgType = "";

            try
            {
                short i;
                short retry;
                // retry starts at 1 and the outer loop runs while it is below 3, so a block is
                // read at most twice: once, and once more after a NAK.
                retry = 1;

                Trace("Rx Block Starts", clsMem.VFI_TID);

                while (retry < 3)
                {

                    i = 0;
                    // Fresh buffer for each read pass; it is resized below before every byte.
                    RxPkt = new byte[4511];

                    // Reads one byte per pass until the deadline passes or the byte after ETX (the
                    // LRC) has been read.
                    while (Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Second, dtTimeout, Microsoft.VisualBasic.DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.System, Microsoft.VisualBasic.FirstWeekOfYear.System) < 0)
                    {
                        if (Settings.flgDoEvent)
                            System.Windows.Forms.Application.DoEvents();

                        System.Threading.Thread.Sleep(0);

                        //Check Connection
                        if (!chkConnection(ref Tcp_Socket, clsMem.VFI_TID))
                            goto EndOfMethod;

                        // While flgCancel is set, nothing is read; the loop sleeps
                        // Settings.SleepTime until the flag clears or the deadline passes.
                        if (flgCancel == true)
                        {
                            System.Threading.Thread.Sleep(Settings.SleepTime);
                            continue;
                        }

                        if (Tcp_Socket.Available <= 0)
                        {
                            System.Threading.Thread.Sleep(10);
                            continue;
                        }

                        // Resizes the buffer to i+1 bytes, keeping existing bytes, so index i
                        // exists for the read. Length equals i after each increment, so this runs
                        // before every read.
                        if (RxPkt.Length >= i)
                        {
                            RxPkt = (byte[])Microsoft.VisualBasic.CompilerServices.Utils.CopyArray(RxPkt, new byte[i + 1]);
                        }

                        // Until an STX has been seen, every byte lands at index 0 and is
                        // overwritten, so bytes before STX are discarded.
                        if (flgSTX == false)
                        {
                            i = 0;
                        }

                        if (Tcp_Socket.Receive(RxPkt, i, 1, SocketFlags.None) < 1)
                        {
                            continue;
                        }

                        // STX counts as frame start only before ETX; a byte read after ETX is the
                        // LRC, whatever its value.
                        if (RxPkt[i] == STX[0] && flgETX == false)
                        {
                            flgETX = false;
                            flgSTX = true;
                        }

                        // The byte after ETX is the LRC: i is not advanced, so RxPkt[i] holds the
                        // LRC and bytes 0 to i-1 are STX through ETX. Example: STX 'A' 'B' ETX LRC
                        // ends with i = 4.
                        if (flgETX == true)
                        {
                            break;
                        }

                        if (flgSTX == true && RxPkt[i] == ETX[0])
                        {
                            flgETX = true;
                        }

                        i += 1;

                    }

                    Trace("RX : ",RxPkt,i ,clsMem.VFI_TID);

                    // A pass that timed out with nothing collected ends with the no-response
                    // message and a zero length.
                    if (Microsoft.VisualBasic.DateAndTime.DateDiff(Microsoft.VisualBasic.DateInterval.Second, dtTimeout, Microsoft.VisualBasic.DateAndTime.Now, Microsoft.VisualBasic.FirstDayOfWeek.System, Microsoft.VisualBasic.FirstWeekOfYear.System) >= 0 && i <= 0)
                    {
                        clsMem.VFI_RespMess = "Timeout / No Response from Device";

                        Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        goto EndOfMethod;
                    }

                    // Flags are cleared so that a second pass after a NAK looks for a new STX.
                    flgSTX = false;
                    flgETX = false;

                    // Checksum over STX through ETX, compared below with the received LRC at
                    // RxPkt[i].
                    byLrc = GetLrc(RxPkt, i);

                    if (i > 2)
                    {
                        // The type is read from the bytes after STX, using the expected type's
                        // length; with two bytes or fewer, msgType stays empty.
                        msgType = GetMsgType(RxPkt, 1, strMsgType.Length);
                    }

                    // Accepted when the LRC matches and one type test holds: the type is the
                    // expected one, an instruction, or starts with the report-file type's first
                    // character, or the expected type itself starts with that character. The | and
                    // & operators evaluate every comparison.
                    if (
                        (string.Compare(msgType, strMsgType) == 0 |
                        string.Compare(msgType, MsgType.CVFI_Instruction) == 0 |
                        string.Compare(msgType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1)) == 0 |
                        string.Compare(strMsgType.Substring(0,1), MsgType.CVFI_Imd_RptFile.Substring(0, 1)) == 0
                        ) & byLrc == RxPkt[i])
                    {

                        // Each accepted block is ACKed at once, and its length up to ETX (LRC
                        // excluded) is returned.
                        Tcp_Socket.Send(ACK, 0, 1, SocketFlags.None);

                        System.Threading.Thread.Sleep(10);
                        if (Settings.flgDoEvent)
                            System.Windows.Forms.Application.DoEvents();

                        Trace("Rx Block - ACK sent", clsMem.VFI_TID);

                        return i;

                    }
                    else
                    {
                        try
                        {
                            // On rejection, waiting bytes are drained in one Receive, using a
                            // larger buffer if Available reports more than 1025, and traced;
                            // errors while draining are ignored.
                            int iSize = Tcp_Socket.Available;
                            if (iSize > 0)
                            {
                                byte[] tmpBuffer = new byte[1025];

                                if (iSize > tmpBuffer.Length)
                                {
                                    tmpBuffer = new byte[iSize + 1];
                                }

                                iSize = Tcp_Socket.Receive(tmpBuffer);

                                Trace("Junk ", tmpBuffer, iSize, clsMem.VFI_TID);
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        // An instruction block that failed the check is ACKed rather than NAKed;
                        // retry and the deadline are unchanged, so the next pass reads the
                        // following block.
                        if (string.Compare(msgType, MsgType.CVFI_Instruction) == 0)
                        {
                            Trace("LRC Cal :" + byLrc.ToString() + "," + Conversions.ToString(RxPkt[i]), clsMem.VFI_TID);
                            Sendpkt(ref Serial_Port, ACK, clsMem);
                        }
                        else
                        {
                            // A type that is not the expected one, not an instruction and not a
                            // report-file type fails at once with code 99 and a message naming
                            // both types.
                            if (strMsgType != msgType &&
                                string.Compare(msgType.Substring(0, 1), MsgType.CVFI_Imd_RptFile.Substring(0, 1)) != 0 &&
                                string.Compare(msgType, MsgType.CVFI_Instruction) != 0)
                            {
                                clsMem.VFI_RespCode = "99";
                                clsMem.VFI_RespMess = "Invalid Response(" + msgType + "-" + strMsgType + ") from Device";

                                Trace("RxBlock Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                                goto EndOfMethod;

                            }
                            // Here the type was acceptable but the LRC failed: send NAK, give the
                            // sender Settings.TxnTimeout seconds from now to resend, and count one
                            // retry.
                            if (string.Compare(msgType, MsgType.CVFI_Instruction) != 0 )
                            {

                                Trace("LRC Cal :" + byLrc.ToString() + "," + Conversions.ToString(RxPkt[i]), clsMem.VFI_TID);
                                Tcp_Socket.Send(NAK, 0, 1, SocketFlags.None);

                                System.Threading.Thread.Sleep(10);
                                if (Settings.flgDoEvent)
                                {
                                    System.Windows.Forms.Application.DoEvents();
                                }
                                    

                                Trace("Rx Block - NAK sent", clsMem.VFI_TID);
                                dtTimeout = Microsoft.VisualBasic.DateAndTime.Now.AddSeconds(Settings.TxnTimeout);

                                retry = (short)(retry + 1);
                            }
                        }
                    }

                }

                // Reached after the second NAKed block, when retry reaches 3.
                clsMem.VFI_RespMess = "Timeout / No Response from Device";

                Trace("Process Block Err - " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                goto EndOfMethod;

            }
            catch (Exception ex)
            {
                // Exceptions set only the message; ResPktProcess sets the response code.
                clsMem.VFI_RespMess = ex.Message;
                Trace("Rx Block Err - " + ex.ToString(), clsMem.VFI_TID);
                goto EndOfMethod;

            }
            finally
            {
                Trace("Rx Block Ends", clsMem.VFI_TID);
            }

        // Every failure path returns length 0, which ResPktProcess treats as failure.
        EndOfMethod:

            return 0;
        }

        /// <summary>
        /// Returns false when the socket reads as closed or when checking it throws, and true
        /// otherwise.
        /// </summary>
        private bool chkConnection(ref Socket TcpSocket, string TID)
        {
            try
            {
                // Poll waits up to 10 microseconds; a socket that is readable but has no bytes
                // available has been closed or reset by the peer, and the throw turns that into
                // false.
                if (TcpSocket.Poll(10, SelectMode.SelectRead) && TcpSocket.Available == 0)
                {
                    // Client disconnected
                    throw new Exception("Closed");

                }
                return true;

            }
            catch (Exception ex)
            {
                // Any exception, including one from a closed or disposed socket, is traced and
                // reported as a lost connection.
                Trace("Client Disconnected.", TID);
                goto EndOfMethod;

            }
        EndOfMethod:

            return false;
        }

        /// <summary>
        /// Binds a new TcpClient to local_Port, connects it to PC_IP:PC_Port and returns its socket
        /// through Tcp_Socket. If the connect fails, whatever was opened is closed before returning
        /// false.
        /// </summary>
        private bool TCP_Connect(clsMembers clsMem, ref TcpClient PConn, ref Socket Tcp_Socket, string PC_IP, int PC_Port, int local_Port)
        {

            bool flgTCP_Connect = false;

            try
            {
                if (PC_IP.Length >= 0)
                {
                    Trace("Connecting" + local_Port.ToString() + " " + PC_IP + ":" + Conversions.ToString(PC_Port), clsMem.VFI_TID);

                    IPAddress[] hostAddressList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

                    // IPAddress.Any with local_Port fixes the source port; a port of 0 lets the
                    // system choose one.
                    IPEndPoint myLocal = new IPEndPoint(IPAddress.Any, local_Port);

                    PConn = new TcpClient(myLocal);

                    // A leading digit means PC_IP is parsed as an IP address; otherwise it is
                    // resolved as a host name. An empty PC_IP throws on PC_IP[0], which is caught
                    // as a connect failure.
                    if (char.IsDigit(PC_IP[0]))
                    {
                        PConn.Connect(IPAddress.Parse(PC_IP), PC_Port);
                    }
                    else
                    {
                        PConn.Connect(PC_IP, PC_Port);
                    }

                    Tcp_Socket = PConn.Client;

                    flgTCP_Connect = true;

                    if (flgTCP_Connect)
                        Trace("Connected", clsMem.VFI_TID);

                    // NoDelay sends small frames without Nagle batching; receive and send timeouts
                    // are 100 ms.
                    Tcp_Socket.NoDelay = true;
                    Tcp_Socket.ReceiveTimeout = 100;
                    Tcp_Socket.SendTimeout = 100;
                }

            }

            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;

                Trace("Error on TCP_Connect : " + clsMem.VFI_RespMess, clsMem.VFI_TID);

            }
          

            try
            {
                // On failure, a partly opened socket and client are closed; errors during this
                // cleanup are ignored.
                if (flgTCP_Connect == false)
                {
                    if (Tcp_Socket != null)
                        Tcp_Socket.Close();

                    if (PConn != null)
                        PConn.Close();

                    Tcp_Socket = null;
                    Tcp_Socket = null;
                }

            }
            catch (Exception ex)
            {

            }

            return flgTCP_Connect;

        }

        /// <summary>
        /// Shuts down and releases the socket and the client, returning true only if that finished
        /// without an exception.
        /// </summary>
        private bool TCP_Close(ref TcpClient PConn, ref Socket Tcp_Socket, ref clsMembers clsMem, bool flgClient)
        {
            bool flgCloseSocket = false;

            try
            {
                // With the local-server setting on and flgClient false, the socket is left open
                // and true is returned at once; nothing is closed and no collection runs.
                if (Settings.flgLServer == true && flgClient == false)
                    return true;

                string strCloseStatus = "Disconnecting...";

                Trace(strCloseStatus, clsMem.VFI_TID);

                // EmptySocket receives the socket and the shared LiveSockets collection before
                // shutdown.
                EmptySocket(Tcp_Socket, ref LiveSockets);

                if (Tcp_Socket != null)
                {
                    // Both directions are shut down before Close and Dispose.
                    Tcp_Socket.Shutdown(SocketShutdown.Both);
                    Tcp_Socket.Close();
                    Tcp_Socket.Dispose();
                }

                if (PConn != null)
                    PConn.Close();

                strCloseStatus = "Disconnected";
                Trace(strCloseStatus, clsMem.VFI_TID);

                flgCloseSocket = true;

            }
            catch (Exception ex)
            {
                Trace(ex.Message, clsMem.VFI_TID);
                Trace(ex.ToString(), clsMem.VFI_TID);
            }

            try
            {
                // A full garbage collection runs after every close attempt that got past the early
                // return; any error from it is ignored.
                System.GC.Collect();
            }
            catch (Exception ex)
            {

            }

            return flgCloseSocket;

        }

        /// <summary>
        /// Looks up the IP for a TID through the three-argument overload and discards its
        /// local-server flag; failure or an exception returns false, and strIP holds whatever the
        /// overload left in it.
        /// </summary>
        private bool GetIPFromTids(string strTid, ref string strIP)
        {
            try
            {
                bool bLocalSrvSocket = false;
                if (!GetIPFromTids(strTid, ref strIP, ref bLocalSrvSocket))
                    goto EndOfMethod;

                return true;

            }
            catch (Exception ex)
            {
               
                
            }
        EndOfMethod:
            return false;
        }

        /// <summary>
        /// Chooses the transport from Settings: a positive HSTimeout opens the serial port;
        /// otherwise, when both flgWaitRes and flgLServer are set, it starts Start_TcpListener on a
        /// new thread stored in SockTrd. Any other combination, or an exception, returns false.
        /// </summary>
        public bool InitializePort()
        {
            try
            {
                if (Settings.HSTimeout > 0)
                {
                    // Serial errors come back through the instance VFI_RespCode and VFI_RespMess
                    // fields.
                    return this.Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref VFI_RespCode, ref VFI_RespMess);
                }
                else
                {
                    if (Settings.flgWaitRes && Settings.flgLServer)
                    {
                        Trace("PORT Initialization started.");

                        // Returns true as soon as the thread starts, before the listener has done
                        // anything.
                        SockTrd = new Thread(Start_TcpListener);
                        SockTrd.Start();

                        return true;
                    }
                    else
                    {
                        // Neither transport is configured, so the method falls through to return
                        // false.
                        Trace("Not supported.");
                    }
                    
                }
            }
            catch (Exception ex)
            {
                

            }

            return false;
        }
    }
}
