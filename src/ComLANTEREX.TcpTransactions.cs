/*
 * Runs the TCP side of an ECR link to a payment terminal. Small public helpers report the version
 * and path and handle teardown. Three validators trim and default request fields in place through
 * ref. Five private methods each run one exchange in the same order: reset Result, ClearResData,
 * licence check, a one-time settings load cached in flgSysConfig, validation, GetSocket, a
 * MMddHHmm timestamp, TCP_InitTrans, building a comma-separated packet, SendReqPkt, ResPktProcess,
 * and always TCP_Close. The clsMembers object carries both request and response and is returned.
 * Failures set VFI_RespCode and VFI_RespMess and call SetError, and any exception becomes code 99.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX {

        /// <summary>
        /// Every read of this property writes the current JSON response to the trace log before
        /// returning it.
        /// </summary>
        private string GetSet_VFI_JsonResponse
        {
            // Reading the value writes a trace line first, so each read of the response costs one
            // log write.
            get
            {
                LogTrace("Get VFI_JsonResponse : " + VFI_JsonResponse);
                return VFI_JsonResponse;
            }
        }

        /// <summary>
        /// Both the getter and the setter write the value to the trace log, so each access leaves a
        /// log line.
        /// </summary>
        public string GetSet_VFI_PaybyMerchantOrderNo { get { LogTrace("Get VFI_PaybyMerchantOrderNo : " + VFI_PaybyMerchantOrderNo); return VFI_PaybyMerchantOrderNo; } set { VFI_PaybyMerchantOrderNo = value; LogTrace("Get VFI_PaybyMerchantOrderNo : " + VFI_PaybyMerchantOrderNo); } }

        /// <summary>
        /// Works like the merchant order property. The setter traces after the assignment, so its
        /// log line shows the new value.
        /// </summary>
        public string GetSet_VFI_PaybyOrderNo { get { LogTrace("Get VFI_PaybyOrderNo : " + VFI_PaybyOrderNo); return VFI_PaybyOrderNo; } set { VFI_PaybyOrderNo = value; LogTrace("Get VFI_PaybyOrderNo : " + VFI_PaybyOrderNo); } }

        /// <summary>
        /// Builds the description text from the executing assembly's version. Any failure is
        /// swallowed and gives an empty string.
        /// </summary>
        public string VFI_AboutDll()
        {
            // Starts as an empty string, so if the reflection call throws, the caller still gets
            // "" rather than null.
            string rtn_VFI_AboutDll = "";
            try
            {
                rtn_VFI_AboutDll = "Northwind ECR DLL with DCC,VPS,QPS,EPP,LAN,ADPay Ver : "
                                    + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            }
            catch (Exception ex)
            {
            }
            return rtn_VFI_AboutDll;
        }

        /// <summary>
        /// Returns the path from GetCurrPath. If that call throws, the result is an empty string
        /// instead of an exception.
        /// </summary>
        public string VFI_DllPath()
        {
            // Starts empty so that a throwing GetCurrPath leaves "" as the result.
            string rtn_VFI_DllPath = "";
            try
            {
                // The value from GetCurrPath is returned as is, with nothing added or trimmed
                // here.
                rtn_VFI_DllPath = GetCurrPath();

            }
            catch (Exception ex)
            {
            }
            return rtn_VFI_DllPath;
        }

        /// <summary>
        /// Returns exactly the same text as VFI_AboutDll, so both calls stay in step.
        /// </summary>
        public string VFI_DllVersion()
        {
            // Forwards to VFI_AboutDll, so it shares that method's empty-string result on failure.
            return VFI_AboutDll();
        }

        /// <summary>
        /// The two steps sit in separate try blocks so the second trace still runs if closing the
        /// port throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The first trace runs inside the same try as the close. If tracing throws, the
                // stop flag and the port close are skipped for this call.
                Trace("Finalise");
                // StopReceive is set before the port is closed, so the receive side sees the stop
                // request first.
                StopReceive = true;
                // Serial_Port is passed by ref, so Close_Port can replace the field itself, not
                // just act on the object it points to.
                Close_Port(ref Serial_Port);
            }
            catch
            {

            }
            try
            {
                // This runs in its own try, so it still runs after a failure in the block above.
                Trace("Finalize");
            }
            catch (Exception ex)
            {
            }
        }

        #region "Common Validations"
        /// <summary>
        /// Normalises the terminal id in place to exactly 8 characters. " 123 " becomes "00000123",
        /// and "123456789" is cut to "12345678". Null or blank input becomes "00000000" and still
        /// returns true.
        /// </summary>
        bool ValidateTid(ref string strTerminalId)
        {
            // Starts false. With the defaults below, false is returned only when an exception is
            // caught.
            bool rtn_ValidateTid = false;
            try
            {
                // Null or empty becomes "00" so that Trim below cannot throw on null. After
                // padding, "00" ends as "00000000".
                if (string.IsNullOrEmpty(strTerminalId))
                {
                    strTerminalId = "00";
                }

                // Trimming happens before the length checks, so surrounding spaces never count
                // toward the eight characters.
                strTerminalId = strTerminalId.Trim();

                if (strTerminalId.Length <= 0)
                {
                    strTerminalId = "00";
                }

                // This is always true here, because blank input was already replaced by "00".
                if (strTerminalId.Length > 0)
                {
                    if (strTerminalId.Length > 8)
                    {
                        // Remove(8) keeps the first eight characters and drops the rest, so the
                        // end of an over-long id is lost, not its start.
                        strTerminalId = strTerminalId.Remove(8);
                    }
                    else
                    {
                        // Shorter ids get leading zeros, and an id of exactly eight characters is
                        // left as it is. For example, "4567" becomes "00004567".
                        strTerminalId = strTerminalId.PadLeft(8, '0');
                    }
                    // Reached for every non-exception path, because the length is always positive
                    // at this point.
                    rtn_ValidateTid = true;
                }
            }
            catch (Exception ex)
            {
                // The caller maps a false result to code Z3, so a failure caught here reads as a
                // missing terminal number.
                Trace("ValidateTid Err :" + ex.Message);
            }
            return rtn_ValidateTid;
        }

        /// <summary>
        /// Accepts any text that is non-empty after trimming; it does no numeric check. Null
        /// becomes "", which gives false.
        /// </summary>
        bool ValidateECRRcptNum(ref string strECRRcptNum)
        {
            // Starts false, so only non-blank text changes the result.
            bool rtn_ValidateECRRcptNum = false;
            try
            {
                // The null check comes before Trim, which would otherwise throw on null.
                if (strECRRcptNum == null)
                {
                    strECRRcptNum = "";
                }

                // The trimmed value is written back through ref, so the packet carries it without
                // surrounding spaces.
                strECRRcptNum = strECRRcptNum.Trim();

                // Any character counts, so "abc" or "-1" passes this check.
                if (strECRRcptNum.Length > 0)
                {
                    rtn_ValidateECRRcptNum = true;
                }
            }
            catch (Exception ex)
            {
                Trace("ValidateECRRcptNum Err :" + ex.Message);
            }
            return rtn_ValidateECRRcptNum;
        }

        /// <summary>
        /// Accepts only an amount whose digits, with dots removed, parse to a value above zero.
        /// "12.50" becomes 1250 and passes, while "0.00" and "-5" fail. Non-numeric text such as
        /// "abc" throws inside the try and gives false.
        /// </summary>
        bool ValidateAmount(ref string strAmount)
        {
            // Starts false, so a parse exception, zero or a negative value all return false.
            bool rtn_ValidateAmount = false;
            try
            {
                // "00" replaces null or empty so the value reaches the parse and fails the zero
                // check instead of throwing a null exception.
                if (string.IsNullOrEmpty(strAmount))
                {
                    strAmount = "00";
                }

                // Only the trim is written back to the caller. The dot removal below works on a
                // temporary value, so the packet still carries "12.50" with its dot.
                strAmount = strAmount.Trim();

                if (strAmount.Length <= 0)
                {
                    strAmount = "00";
                }

                // Dots are removed before parsing, so "1.2.3" is read as 123. The decimal places
                // are not checked.
                if (Convert.ToInt64(strAmount.Replace(".","")) > 0)
                {
                    // The parsed number is used only for this test and is not stored anywhere.
                    rtn_ValidateAmount = true;
                }
            }
            catch (Exception ex)
            {
                // Parse failures and values too large for Int64 both end here and return false,
                // which the caller reports as Z4.
                Trace("ValidateAmount Err :" + ex.Message);
            }
            return rtn_ValidateAmount;
        }

        #endregion

        //Core Part Started

        #region Core part
        /// <summary>
        /// TCP_GetAuth
        /// </summary>
        clsMembers TCP_GetAuth(clsMembers clsMem, bool flgXml)
        {
            // The same message type code is the first packet field and is also passed to
            // ResPktProcess, so the reply is processed against the request type.
            string strMsgType = MsgType.CVFI_GetAuth;


            // Starts as null here. GetSocket receives it by ref and is expected to provide the
            // client.
            System.Net.Sockets.TcpClient objClient = null;
            System.Net.Sockets.Socket objSock = null;
            // GetSocket sets this flag, and it is passed on unchanged to TCP_Close so the close
            // matches how the connection was opened.
            bool flgClient = false;

            try
            {
                // Result is set to false first, so every early return below reports failure
                // without setting it again.
                clsMem.Result = false;
                Trace("TCP_GetAuth starts.", clsMem.VFI_TID);

                // Stays empty unless TCP_InitTrans succeeds, because the packet is built only
                // inside that branch.
                string PkdReq = "";

                // Runs before every check, so every return path, including early validation
                // returns, has passed through ClearResData.
                ClearResData(ref clsMem);

                //License

                if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                {
                    // Code Z1 is also used below for an invalid transaction type, so only RespMess
                    // tells those two failures apart.
                    clsMem.VFI_RespCode = "Z1";
                    // The licence error message has GetCurrPath added so the reply shows where the
                    // licence was looked for.
                    clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
                    SetError(ref clsMem);
                    Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                //Loading the Setting

                if (flgSysConfig == false)
                {
                    // flgSysConfig is shared by all five exchange methods. Once loading succeeds,
                    // later calls skip it, and a failed load leaves the flag false so the next
                    // call tries again.
                    if (LoadSettings() == true)
                        flgSysConfig = true;
                    else
                    {
                        // Z2 is returned before any validation or socket work, so settings errors
                        // never open a connection.
                        clsMem.VFI_RespCode = "Z2";
                        clsMem.VFI_RespMess = "Error on Load settings.";
                        SetError(ref clsMem);
                        Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                #region "Validation"
                if (string.IsNullOrEmpty(clsMem.VFI_TransType))
                {
                    // "00" makes an empty type parse to 0, which fails the range check below with
                    // Z1 instead of throwing.
                    clsMem.VFI_TransType = "00";
                }

                // The trimmed type is written back, so the padding at packet build time starts
                // from text without spaces.
                clsMem.VFI_TransType = clsMem.VFI_TransType.Trim();

                if (clsMem.VFI_TransType.Length <= 0)
                {
                    clsMem.VFI_TransType = "00";
                }

                // VFI_TransType must parse to a value from 1 to 14. Non-numeric text throws here
                // and ends in the outer catch with code 99. The non-short-circuit | evaluates both
                // sides.
                if (Convert.ToInt32(clsMem.VFI_TransType) < Convert.ToInt32("01") |
                  Convert.ToInt32(clsMem.VFI_TransType) > TxnType.Len)
                {
                    // A type out of range is rejected with Z1 before the terminal id or amount is
                    // checked.
                    clsMem.VFI_RespCode = "Z1";
                    clsMem.VFI_RespMess = "Invalid Trans Type";
                    SetError(ref clsMem);
                    Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // ValidateTid pads VFI_TID in place, so traces from here on and the packet both
                // show the eight-character id. The start trace above logged the raw value.
                if (!ValidateTid(ref clsMem.VFI_TID))
                {
                    clsMem.VFI_RespCode = "Z3";
                    clsMem.VFI_RespMess = "Terminal Number Missing";
                    SetError(ref clsMem);
                    Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // The amount must be above zero for every GetAuth type, including tip and
                // completion types.
                if (!ValidateAmount(ref clsMem.VFI_Amount))
                {
                    clsMem.VFI_RespCode = "Z4";
                    clsMem.VFI_RespMess = "Zero Amount not allowed";
                    SetError(ref clsMem);
                    Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // The receipt text is trimmed in place but otherwise sent exactly as entered.
                if (!ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum))
                {
                    clsMem.VFI_RespCode = "Z5";
                    clsMem.VFI_RespMess = "ECR Receipt Number is must";
                    SetError(ref clsMem);
                    Trace("VFI_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // Every branch below overwrites this initial "0", so it never reaches the packet
                // unchanged.
                string VFI_PreauthComplTipAmount = "0";

                // The sixth packet field depends on the type. Type 4 sends the preauth completion
                // amount, types 5 and 6 send the tip amount, and every other type sends
                // VFI_CompAmount.
                if (Convert.ToInt32(clsMem.VFI_TransType) == Convert.ToInt32(TxnType.AuthComp))
                {
                    // The completion amount is taken as is. It is trimmed and checked only in the
                    // types 4 and 6 block below.
                    VFI_PreauthComplTipAmount = clsMem.VFI_PreauthComplAmount;
                }
                else if (Convert.ToInt32(clsMem.VFI_TransType) == Convert.ToInt32(TxnType.TipComp) |
                    Convert.ToInt32(clsMem.VFI_TransType) == Convert.ToInt32(TxnType.Tip))
                {
                    // Both tip types send VFI_TIPAmount, but only the tip completion type goes
                    // through the minimum check below.
                    VFI_PreauthComplTipAmount = clsMem.VFI_TIPAmount;
                }
                else
                {
                    // For all other types the sixth field is VFI_CompAmount, which is not
                    // validated and may be null. String concatenation then adds it as empty.
                    VFI_PreauthComplTipAmount = clsMem.VFI_CompAmount;
                }

                // The original receipt number defaults to "00" for every type. It is checked only
                // for types 4 and 6.
                if (string.IsNullOrEmpty(clsMem.VFI_OrgionalRcptNum))
                {
                    // The default is applied for every type, so the original receipt field in the
                    // packet is never empty or null.
                    clsMem.VFI_OrgionalRcptNum = "00";
                }

                if (Convert.ToInt32(clsMem.VFI_TransType) == Convert.ToInt32(TxnType.AuthComp) |
                    Convert.ToInt32(clsMem.VFI_TransType) == Convert.ToInt32(TxnType.TipComp))
                {
                    // Null or empty becomes "00" so that Trim cannot throw. "00" then parses to 0
                    // for the minimum check.
                    if (string.IsNullOrEmpty(VFI_PreauthComplTipAmount))
                    {
                        VFI_PreauthComplTipAmount = "00";
                    }

                    // Trimming here also changes the value sent in the packet, because the same
                    // variable is used when the packet is built.
                    VFI_PreauthComplTipAmount = VFI_PreauthComplTipAmount.Trim();

                    if (VFI_PreauthComplTipAmount.Length <= 0)
                    {
                        VFI_PreauthComplTipAmount = "00";
                    }

                    // IIf gives a minimum of 1 for type 4 and 0 for type 6. A completion therefore
                    // needs at least 1, while a zero tip is allowed. A negative value fails for
                    // both types, and non-numeric text throws into the outer catch. Dots are
                    // removed first, as ValidateAmount does for the main amount.
                    if (Convert.ToInt32(VFI_PreauthComplTipAmount.Replace(".", "")) <
                        Convert.ToInt32(Interaction.IIf(Convert.ToInt32(clsMem.VFI_TransType) == 4, 1, 0)))
                    {
                        // This uses code 99 rather than a Z code, so a caller cannot tell it from
                        // an exception by code alone.
                        clsMem.VFI_RespCode = "99";
                        clsMem.VFI_RespMess = "Zero Amount not allowed for Txn Completion";
                        SetError(ref clsMem);
                        Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }

                    // The trim happens only inside this block. For other types the original
                    // receipt is sent untrimmed.
                    clsMem.VFI_OrgionalRcptNum = clsMem.VFI_OrgionalRcptNum.Trim();

                    if (clsMem.VFI_OrgionalRcptNum.Length <= 0)
                    {
                        clsMem.VFI_OrgionalRcptNum = "00";
                    }

                    // For types 4 and 6 the original receipt must parse to a value above zero.
                    // "00" and blank are rejected here.
                    if (Convert.ToInt32(clsMem.VFI_OrgionalRcptNum) <= 0)
                    {
                        // Like the amount error above, this reports code 99. A non-numeric receipt
                        // throws instead and also ends as 99, but with the exception text.
                        clsMem.VFI_RespCode = "99";
                        clsMem.VFI_RespMess = "Orgional Receipt Number is must";
                        SetError(ref clsMem);
                        Trace("TCP_GetAuth Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                //surcharge for instatxn

                if (TxnType.VASRedeem == clsMem.VFI_TransType)
                {
                    // This is a plain string comparison with the trimmed type, not a numeric one,
                    // so the same number written with different leading zeros does not match.
                    clsMem.VFI_Surcharge = clsMem.VFI_VASRefId;
                }
                #endregion

                // On a failed connect nothing is sent, but control still falls through to
                // TCP_Close.
                if (!GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
                {
                    // Result is still false from the start. The packet is skipped, but TCP_Close
                    // below still runs with whatever GetSocket left behind.
                    Trace("TCP_GetAuth Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    // The timestamp has no year or seconds. For example, 5 March at 14:07 gives
                    // "03051407".
                    clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                    // If TCP_InitTrans fails, no packet is built or sent and Result stays false,
                    // but the close step still runs.
                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        // The "{0}" is left as literal text in the packet string; this method does
                        // not fill it. Field order is positional, so adding or moving a field
                        // shifts every later field.
                        PkdReq = strMsgType + "," + clsMem.VFI_TransType.PadLeft(2, '0') + "," + clsMem.VFI_ECRRcptNum + "," + clsMem.VFI_Amount + "," + 
                            clsMem.VFI_TID + "," + VFI_PreauthComplTipAmount + "," + clsMem.VFI_OrgionalRcptNum + ",{0}," + clsMem.VFI_RetRefNo + "," +
                            clsMem.VFI_VoucherNo + "," + clsMem.VFI_Surcharge + ",";

                        // Both order number fields are always added, even when empty, so an empty
                        // pair gives two commas in a row.
                        PkdReq = PkdReq + clsMem.VFI_PaybyMerchantOrderNo + "," + clsMem.VFI_PaybyOrderNo + ",";

                        // The five add-in fields are appended only as one block, and only when at
                        // least one is non-empty. This keeps their positions fixed when present
                        // and the packet shorter when all are empty.
                        if (!string.IsNullOrEmpty(clsMem.VFI_AddInInfo1) | !string.IsNullOrEmpty(clsMem.VFI_AddInInfo2) | !string.IsNullOrEmpty(clsMem.VFI_AddInInfo3) | !string.IsNullOrEmpty(clsMem.VFI_AddInInfo4) | !string.IsNullOrEmpty(clsMem.VFI_AddInInfo5))
                        {
                            // For example, only AddInInfo2 = "X" appends ",X,,,," so each add-in
                            // keeps its fixed place.
                            PkdReq = PkdReq + clsMem.VFI_AddInInfo1 + "," + clsMem.VFI_AddInInfo2 + "," + clsMem.VFI_AddInInfo3 + "," + clsMem.VFI_AddInInfo4 + "," +
                                clsMem.VFI_AddInInfo5 + ",";
                        }

                        // Settings.Delay is passed to the send. The reply is read only if the send
                        // reports success.
                        if (!SendReqPkt(ref objSock, PkdReq, ref clsMem, Settings.Delay))
                        {
                            Trace("TCP_GetAuth Exchange pos error.", clsMem.VFI_TID);
                            // The trace at this point does not change RespCode. Any response code
                            // comes from SendReqPkt through ref.
                            clsMem.Result = false;
                        }
                        else if (!ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // A processing failure leaves Result false. Any reply data that
                            // ResPktProcess already stored in clsMem stays there.
                            Trace("TCP_GetAuth process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // Success is not final yet: a failed TCP_Close below turns Result back
                            // to false.
                            clsMem.Result = true;
                        }
                    }
                }

                // Close runs on every path that reaches here. Result ends true only when the reply
                // was processed and TCP_Close succeeds.
                if (!TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
                {
                    // A failed close overrides an earlier success, so the caller can see Result
                    // false even though the terminal processed the request.
                    Trace("TCP_GetAuth disconnect Error.", clsMem.VFI_TID);
                    clsMem.Result = false;
                    // This early return skips the success trace but returns the same object as the
                    // normal path.
                    return clsMem;
                }
                // Nothing is traced here for a failure, because each failure branch above has
                // already written its own trace.
                if (clsMem.Result)
                    Trace("TCP_GetAuth success.", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                // Any exception, including number-parse failures in the validation above, is
                // reported as code 99 with the exception message.
                clsMem.VFI_RespCode = "99";
                // The caller sees only the short exception message, while the trace below logs the
                // full exception with its stack.
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                // In the catch path the socket is not passed to TCP_Close, because the close step
                // sits inside the try.
                Trace("TCP_GetAuth Err:" + ex.ToString(), clsMem.VFI_TID);
            }

            // The same object passed in is returned, with its request fields changed in place by
            // the validators.
            return clsMem;
        }

        /// <summary>
        /// TCP_VoidTrans
        /// </summary>
        clsMembers TCP_VoidTrans(clsMembers clsMem, bool flgXml)
        {
            // The void code is both the first packet field and the type passed to ResPktProcess.
            string strMsgType = MsgType.CVFI_VoidTrans;
            // This TcpClient is created up front, but GetSocket receives it by ref and may replace
            // it.
            System.Net.Sockets.TcpClient objClient = new System.Net.Sockets.TcpClient();
            // Stays null unless GetSocket sets it. TCP_Close receives it by ref in either case.
            System.Net.Sockets.Socket objSock = null;
            bool flgClient = false;

            try
            {
                // Result is set to false first, so every early validation return reports failure.
                clsMem.Result = false;
                Trace("TCP_VoidTrans starts.", clsMem.VFI_TID);

                string PkdReq = "";


                // Called before the licence check, as in the other exchange methods.
                ClearResData(ref clsMem);

                //License
                if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                {
                    // Unlike GetAuth, the licence message here has no path added.
                    clsMem.VFI_RespCode = "Z1";
                    clsMem.VFI_RespMess = "Error on Load lic.";
                    SetError(ref clsMem);
                    Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                //Loading the Setting

                if (flgSysConfig == false)
                {
                    if (LoadSettings() == true)
                        flgSysConfig = true;
                    else
                    {
                        clsMem.VFI_RespCode = "Z2";
                        clsMem.VFI_RespMess = "Error on Load settings.";
                        SetError(ref clsMem);
                        Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                #region "Validation"
                // The padded id replaces VFI_TID in place and is the one sent in the void packet.
                if (!ValidateTid(ref clsMem.VFI_TID))
                {
                    clsMem.VFI_RespCode = "Z3";
                    clsMem.VFI_RespMess = "Terminal Number Missing";
                    SetError(ref clsMem);
                    Trace("TCP_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // A void also needs an amount above zero, checked with the same parse as GetAuth.
                if (!ValidateAmount(ref clsMem.VFI_Amount))
                {
                    clsMem.VFI_RespCode = "Z4";
                    clsMem.VFI_RespMess = "Zero Amount not allowed";
                    SetError(ref clsMem);
                    Trace("TCP_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // The ECR receipt is checked before the void receipt, so when both are blank Z5 is
                // reported, not ZB.
                if (!ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum))
                {
                    clsMem.VFI_RespCode = "Z5";
                    clsMem.VFI_RespMess = "ECR Receipt Number is must";
                    SetError(ref clsMem);
                    Trace("TCP_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                // The void receipt uses the same non-empty rule as the ECR receipt, with its own
                // code ZB.
                if (!ValidateECRRcptNum(ref clsMem.VFI_VoidReceiptNum))
                {
                    clsMem.VFI_RespCode = "ZB";
                    clsMem.VFI_RespMess = "Void Receipt Number is must";
                    SetError(ref clsMem);
                    Trace("TCP_VoidTrans Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                #endregion
                // A connect failure skips the packet, and control still goes to TCP_Close with
                // Result false.
                if (!GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
                {
                    Trace("TCP_VoidTrans Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    // The timestamp is set only after a successful connect, so a failed connect
                    // leaves VFI_TxnDateTime as ClearResData left it.
                    clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                    // The void packet is built only after TCP_InitTrans succeeds, as in GetAuth.
                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        // Packet order is code, ECR receipt, amount, void receipt, terminal id,
                        // "{0}", then opt-out.
                        PkdReq = strMsgType + "," + clsMem.VFI_ECRRcptNum + "," + clsMem.VFI_Amount + "," + clsMem.VFI_VoidReceiptNum + "," + clsMem.VFI_TID +
                            ",{0}," + clsMem.VFI_OptOut + ",";

                        // The void waits for its reply with Settings.TxnTimeout, the same timeout
                        // GetAuth uses.
                        if (!SendReqPkt(ref objSock, PkdReq, ref clsMem, Settings.Delay))
                        {
                            Trace("TCP_VoidTrans Exchange pos error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else if (!ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            Trace("TCP_VoidTrans process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // This is not final until TCP_Close below also succeeds.
                            clsMem.Result = true;
                        }
                    }
                }

                // A close failure overrides success, as in GetAuth.
                if (!TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
                {
                    Trace("TCP_VoidTrans disconnect Error.", clsMem.VFI_TID);
                    clsMem.Result = false;
                    return clsMem;
                }
                if (clsMem.Result)
                    Trace("TCP_VoidTrans success.", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                // Exceptions raised after the connect skip TCP_Close, because it sits inside the
                // try.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("TCP_VoidTrans Err:" + ex.ToString(), clsMem.VFI_TID);
            }

            return clsMem;
        }

        /// <summary>
        /// TCP_Settle
        /// </summary>
        clsMembers TCP_Settle(clsMembers clsMem, bool flgXml)
        {
            // The settle code is the first packet field and the type passed to ResPktProcess.
            string strMsgType = MsgType.CVFI_Settle;
            // A TcpClient is created here before validation, and GetSocket may replace it through
            // ref.
            System.Net.Sockets.TcpClient objClient = new System.Net.Sockets.TcpClient();
            System.Net.Sockets.Socket objSock = null;
            bool flgClient = false;

            try
            {
                clsMem.Result = false;
                Trace("TCP_Settle Starts", clsMem.VFI_TID);

                // It has no initial value. The compiler accepts this because it is read only after
                // the assignment inside the TCP_InitTrans branch.
                string PkdReq;

                ClearResData(ref clsMem);

                //License
                if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                {
                    clsMem.VFI_RespCode = "Z1";
                    clsMem.VFI_RespMess = "Error on Load lic.";
                    SetError(ref clsMem);
                    Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                //Loading the Setting

                if (flgSysConfig == false)
                {
                    if (LoadSettings() == true)
                        flgSysConfig = true;
                    else
                    {
                        clsMem.VFI_RespCode = "Z2";
                        clsMem.VFI_RespMess = "Error on Load settings.";
                        SetError(ref clsMem);
                        Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                #region "Validation"
                // The terminal id is the only field checked. A settle sends no amount or receipt.
                if (!ValidateTid(ref clsMem.VFI_TID))
                {
                    clsMem.VFI_RespCode = "Z3";
                    clsMem.VFI_RespMess = "Terminal Number Missing";
                    SetError(ref clsMem);
                    Trace("TCP_Settle Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }
                #endregion

                if (!GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
                {
                    Trace("TCP_Settle Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        // For the id "00000123" the packet reads "<code>,00000123,{0},".
                        PkdReq = strMsgType + "," + clsMem.VFI_TID + "," + "{0}" + ",";

                        // The reply wait after this send uses Settings.UploadTimeout rather than
                        // TxnTimeout, unlike GetAuth and void.
                        if (!SendReqPkt(ref objSock, PkdReq, ref clsMem, Settings.Delay))
                        {
                            Trace("TCP_Settle Exchange pos error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else if (!ResPktProcess(ref objSock, strMsgType, Settings.UploadTimeout, ref clsMem, flgXml))
                        {
                            Trace("TCP_Settle process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // As in the other exchanges, TCP_Close below can still turn this back
                            // to false.
                            clsMem.Result = true;
                        }
                    }
                }

                // The close runs on every non-exception path, including a failed connect.
                if (!TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
                {
                    Trace("TCP_Settle Disconnect Err", clsMem.VFI_TID);
                    clsMem.Result = false;
                    return clsMem;
                }
                if (clsMem.Result)
                    Trace("TCP_Settle Success", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                // A parse or socket exception is reported as 99 with the exception message.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("TCP_Settle :" + ex.ToString(), clsMem.VFI_TID);
            }

            return clsMem;
        }

        /// <summary>
        /// TCP_Report
        /// </summary>
        clsMembers TCP_Report(clsMembers clsMem, bool flgXml)
        {
            // The report code starts the packet and selects the reply handling in ResPktProcess.
            string strMsgType = MsgType.CVFI_Report;
            System.Net.Sockets.TcpClient objClient = new System.Net.Sockets.TcpClient();
            System.Net.Sockets.Socket objSock = null;
            bool flgClient = false;

            try
            {
                clsMem.Result = false;
                Trace("TCP_Report Starts", clsMem.VFI_TID);

                string PkdReq;

                // Runs before the licence check, so a licence failure also returns cleared
                // response fields.
                ClearResData(ref clsMem);

                //License

                if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                {
                    // This licence message adds GetCurrPath, as GetAuth does.
                    clsMem.VFI_RespCode = "Z1";
                    clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
                    SetError(ref clsMem);
                    Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                //Loading the Setting

                if (flgSysConfig == false)
                {
                    if (LoadSettings() == true)
                        flgSysConfig = true;
                    else
                    {
                        clsMem.VFI_RespCode = "Z2";
                        clsMem.VFI_RespMess = "Error on Load settings.";
                        SetError(ref clsMem);
                        Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                #region "Validation"
                // The padded terminal id goes into the report packet.
                if (!ValidateTid(ref clsMem.VFI_TID))
                {
                    clsMem.VFI_RespCode = "Z3";
                    clsMem.VFI_RespMess = "Terminal Number Missing";
                    SetError(ref clsMem);
                    Trace("VFI_Report Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                if (string.IsNullOrEmpty(clsMem.VFI_ReportType))
                {
                    // A null or empty report type becomes "0", which is accepted by the check
                    // below.
                    clsMem.VFI_ReportType = "0";
                }

                // The report type is trimmed but not padded, so "2" is sent as "2" and "02" as
                // "02".
                clsMem.VFI_ReportType = clsMem.VFI_ReportType.Trim();

                if (clsMem.VFI_ReportType.Length <= 0)
                {
                    clsMem.VFI_ReportType = "0";
                }

                // Zero is accepted here; only negative values are refused.
                if (Convert.ToInt32(clsMem.VFI_ReportType) < 0)
                {
                    // A non-numeric report type does not reach here. It throws in Convert.ToInt32
                    // and ends as code 99 with the exception message.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = "Zero Report not allowed";
                    SetError(ref clsMem);
                    Trace("VFI_Report Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }
                #endregion

                // A connect failure leaves Result false and still reaches TCP_Close.
                if (!GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
                {
                    Trace("TCP_Report Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    // The timestamp is set only once a socket exists.
                    clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        // With the id "00000123" and type "2" the packet reads
                        // "<code>,00000123,2,{0},".
                        PkdReq = strMsgType + "," + clsMem.VFI_TID + "," + clsMem.VFI_ReportType + "," + "{0}" + ",";

                        // A send failure here only traces; Result stays false.
                        if (!SendReqPkt(ref objSock, PkdReq, ref clsMem, Settings.Delay))
                        {
                            Trace("TCP_Report Exchange pos error.", clsMem.VFI_TID);
                        }
                        else if (!ResPktProcess(ref objSock, strMsgType, Settings.UploadTimeout, ref clsMem, flgXml))
                        {
                            // The report waits with Settings.UploadTimeout, as settle does.
                            Trace("TCP_Report process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // Success here can still be reversed by the close step below.
                            clsMem.Result = true;
                        }
                    }
                }

                // A failed close overrides the report result, as in the other exchanges.
                if (!TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
                {
                    Trace("TCP_Report Disconnect Err", clsMem.VFI_TID);
                    clsMem.Result = false;
                    return clsMem;
                }
                if (clsMem.Result)
                    Trace("TCP_Report Success", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                // Exceptions skip TCP_Close, because it is inside the try.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("TCP_Report :" + ex.ToString(), clsMem.VFI_TID);
            }

            return clsMem;
        }


        /// <summary>
        /// TCP_TxnStatus
        /// </summary>
        clsMembers TCP_TxnStatus(clsMembers clsMem, bool flgXml)
        {
            // The status code starts the packet and is passed to ResPktProcess.
            string strMsgType = MsgType.CVFI_TxnStatus;
            System.Net.Sockets.TcpClient objClient = new System.Net.Sockets.TcpClient();
            System.Net.Sockets.Socket objSock = null;
            bool flgClient = false;

            try
            {
                clsMem.Result = false;
                Trace("TCP_TxnStatus Starts", clsMem.VFI_TID);

                string PkdReq;

                // Runs before the licence check, so even an early return comes back with cleared
                // response fields.
                ClearResData(ref clsMem);

                //License

                if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                {
                    clsMem.VFI_RespCode = "Z1";
                    clsMem.VFI_RespMess = "Error on Load lic." + GetCurrPath();
                    SetError(ref clsMem);
                    Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    return clsMem;
                }

                //Loading the Setting

                if (flgSysConfig == false)
                {
                    if (LoadSettings() == true)
                        flgSysConfig = true;
                    else
                    {
                        clsMem.VFI_RespCode = "Z2";
                        clsMem.VFI_RespMess = "Error on Load settings.";
                        SetError(ref clsMem);
                        Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        return clsMem;
                    }
                }

                // No validation runs before connecting, so VFI_TID is not padded and
                // VFI_ECRRcptNum is not trimmed or checked.
                if (!GetSocket(ref clsMem, ref objSock, ref objClient, ref flgClient))
                {
                    Trace("TCP_TxnStatus Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                }
                else
                {
                    // Set after a successful connect, as in the other exchanges.
                    clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                    if (TCP_InitTrans(ref objSock, ref clsMem))
                    {
                        // The terminal id is not part of this packet; it is used only for tracing.
                        PkdReq = strMsgType + "," + clsMem.VFI_ECRRcptNum + "," + "{0}" + ",";

                        // A null VFI_ECRRcptNum is added as empty text by string concatenation,
                        // which gives "<code>,,{0},".
                        if (!SendReqPkt(ref objSock, PkdReq, ref clsMem, Settings.Delay))
                        {
                            Trace("TCP_TxnStatus Exchange pos error.", clsMem.VFI_TID);
                            // This branch sets Result to false. Report leaves it unchanged in its
                            // matching branch.
                            clsMem.Result = false;
                        }
                        else if (!ResPktProcess(ref objSock, strMsgType, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            Trace("TCP_TxnStatus process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // A status query waits with Settings.TxnTimeout, and this result is
                            // final only after TCP_Close.
                            clsMem.Result = true;
                        }
                    }
                }

                // The close runs on every non-exception path, including a failed connect.
                if (!TCP_Close(ref objClient, ref objSock, ref clsMem, flgClient))
                {
                    Trace("TCP_TxnStatus Disconnect Err", clsMem.VFI_TID);
                    clsMem.Result = false;
                    return clsMem;
                }
                if (clsMem.Result)
                    Trace("TCP_TxnStatus Success", clsMem.VFI_TID);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the socket steps, is reported as code 99 with
                // its message.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                SetError(ref clsMem);
                Trace("TCP_TxnStatus :" + ex.ToString(), clsMem.VFI_TID);
            }

            return clsMem;
        }

        #endregion
        //Core Part Ended
    }
}
