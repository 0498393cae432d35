/*
 * Parses the delimited fields of a reprint response into the shared VFI_ transaction fields,
 * computes and checks a MAC over terminal data, appends trace lines to daily log files, and
 * exposes the VFI_ fields to callers through GetSet_ properties. SplitReprint fills the fields
 * that the read-only properties later return, while the setter properties fill request-side values
 * such as amount, receipt number and terminal id. The parameterless CalculateMAC and VerifyMAC
 * read VFI_TID, VFI_TxnDateTime, VFI_TslNo and VFI_MAC, so those must be set first, and a rejected
 * MAC calls ClearData on that same state. Apart from MacEquals, LogTrace and the properties, every
 * method here catches its own exceptions and reports failure through its return value or the
 * response fields.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

using System.Security.Cryptography;
namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// Reads a response that has already been split into an array, starting at index 1, so
        /// element 0 is skipped. The 23 fields from the response code to the retrieval reference
        /// number are required. With fewer than 24 elements the indexer throws, and the outer catch
        /// marks the failure. Any fields assigned before the throw keep their new values. The later
        /// fields are optional and are read in groups, each guarded by a length test. Returns true
        /// whenever no exception escapes the required reads, whether or not any optional group was
        /// present.
        /// </summary>
        private bool SplitReprint(string[] TFields)
        {
            bool SplitReprintRet = default;
            int i;
            try
            {
                i = 1;
                VFI_RespCode = TFields[i];
                i = i + 1;
                VFI_TransType = TFields[i];
                i = i + 1;
                VFI_ECRRcptNum = TFields[i];
                i = i + 1;
                VFI_Amount = TFields[i];
                i = i + 1;
                VFI_CardNum = TFields[i];
                i = i + 1;
                VFI_Expiry = TFields[i];
                i = i + 1;
                VFI_CHName = TFields[i];
                i = i + 1;
                VFI_MessNum = TFields[i];
                i = i + 1;
                VFI_CardSchemeName = TFields[i];
                i = i + 1;
                VFI_TransSource = TFields[i];
                i = i + 1;
                VFI_AuthMode = TFields[i];
                i = i + 1;
                VFI_CHVerification = TFields[i];
                i = i + 1;
                VFI_ApprovalCode = TFields[i];
                i = i + 1;
                VFI_DateTime = TFields[i];
                i = i + 1;
                VFI_EMV_Label = TFields[i];
                i = i + 1;
                VFI_EMV_AID = TFields[i];
                i = i + 1;
                VFI_EMV_TVR = TFields[i];
                i = i + 1;
                VFI_EMV_TSI = TFields[i];
                i = i + 1;
                VFI_EMV_AC = TFields[i];
                i = i + 1;
                VFI_TID = TFields[i];
                i = i + 1;
                VFI_Batch = TFields[i];
                i = i + 1;
                VFI_MID = TFields[i];
                i = i + 1;
                VFI_RetRefNo = TFields[i];
                // After the retrieval reference number i is 24, the index of the first optional
                // field, so every optional index below is fixed relative to this count.
                i = i + 1;

                // These eleven optional fields are blanked first, so a response without them does
                // not leave values from an earlier parse behind. The loyalty, redeemed amount,
                // void flag, coupon, QR voucher and AddInfo fields further down are not blanked
                // and keep their previous values when absent.
                VFI_ExchRate = "";
                VFI_PYCAmount = "";
                VFI_MarkUp = "";
                VFI_PYCCurr = "";
                VFI_PYCCurrName = "";
                VFI_OptOut = "";
                VFI_QPSVeps = "";
                VFI_CashAmount = "";
                VFI_EMV_CID = "";
                VFI_Epp_Tenor = "";
                VFI_Epp_Invoice = "";
                // The group of nine fields at indices 24 to 32 is read only when the array has at
                // least 34 elements (Length > 33), one more than the group needs. Each later test
                // likewise asks for one element beyond the fields it reads. Whenever the array has
                // more than 24 elements, its last element is therefore never stored.
                if (TFields.Length > i + 9)
                {
                    VFI_ExchRate = TFields[i];
                    i = i + 1;
                    VFI_PYCAmount = TFields[i];
                    i = i + 1;
                    VFI_MarkUp = TFields[i];
                    i = i + 1;
                    VFI_PYCCurr = TFields[i];
                    i = i + 1;
                    VFI_PYCCurrName = TFields[i];
                    i = i + 1;
                    VFI_OptOut = TFields[i];
                    i = i + 1;
                    VFI_QPSVeps = TFields[i];
                    i = i + 1;
                    VFI_CashAmount = TFields[i];
                    i = i + 1;
                    VFI_EMV_CID = TFields[i];
                    i = i + 1;
                    // After the nine fields i is 33, so VFI_Epp_Tenor and VFI_Epp_Invoice at
                    // indices 33 and 34 need at least 36 elements.
                    if (TFields.Length > i + 2)
                    {
                        VFI_Epp_Tenor = TFields[i];
                        i = i + 1;
                        VFI_Epp_Invoice = TFields[i];
                        i = i + 1;
                        // VFI_Loyalty and VFI_RedeemedAmount at indices 35 and 36 need at least 38
                        // elements.
                        if (TFields.Length > i + 2)
                        {
                            VFI_Loyalty = TFields[i];
                            i = i + 1;
                            VFI_RedeemedAmount = TFields[i];
                            i = i + 1;
                            // From here each field is read singly. VFI_VoidFlag at index 37 needs
                            // at least 39 elements, and each following field moves both the index
                            // and the required length up by one.
                            if (TFields.Length > i + 1)
                            {
                                VFI_VoidFlag = TFields[i];
                                i = i + 1;
                                if (TFields.Length > i + 1)
                                {
                                    VFI_CouponMessage = TFields[i];
                                    i = i + 1;
                                    // The coupon text has its FieldFs separators replaced by
                                    // MessageFs. A failure here, such as a null message, is
                                    // swallowed, and the field keeps the raw value it was just
                                    // given.
                                    try
                                    {
                                        VFI_CouponMessage = VFI_CouponMessage.Replace(FieldFs, MessageFs);
                                    }
                                    catch (Exception exc)
                                    {
                                        ProjectData.SetProjectError(exc);
                                        ProjectData.ClearProjectError();
                                    }
                                    // VFI_QRVoucherNo sits at index 39, then VFI_AddInfo1 through
                                    // VFI_AddInfo10 at indices 40 through 49, so VFI_AddInfo10 is
                                    // read only from arrays of at least 51 elements.
                                    if (TFields.Length > i + 1)
                                    {
                                        VFI_QRVoucherNo = TFields[i];
                                        i = i + 1;
                                        if (TFields.Length > i + 1)
                                        {
                                            VFI_AddInfo1 = TFields[i];
                                            i = i + 1;
                                            if (TFields.Length > i + 1)
                                            {
                                                VFI_AddInfo2 = TFields[i];
                                                i = i + 1;
                                                if (TFields.Length > i + 1)
                                                {
                                                    VFI_AddInfo3 = TFields[i];
                                                    i = i + 1;
                                                    if (TFields.Length > i + 1)
                                                    {
                                                        VFI_AddInfo4 = TFields[i];
                                                        i = i + 1;
                                                        if (TFields.Length > i + 1)
                                                        {
                                                            VFI_AddInfo5 = TFields[i];
                                                            i = i + 1;
                                                            if (TFields.Length > i + 1)
                                                            {
                                                                VFI_AddInfo6 = TFields[i];
                                                                i = i + 1;
                                                                if (TFields.Length > i + 1)
                                                                {
                                                                    VFI_AddInfo7 = TFields[i];
                                                                    i = i + 1;
                                                                    if (TFields.Length > i + 1)
                                                                    {
                                                                        VFI_AddInfo8 = TFields[i];
                                                                        i = i + 1;
                                                                        if (TFields.Length > i + 1)
                                                                        {
                                                                            VFI_AddInfo9 = TFields[i];
                                                                            i = i + 1;
                                                                            if (TFields.Length > i + 1)
                                                                            {
                                                                                VFI_AddInfo10 = TFields[i];
                                                                                i = i + 1;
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

                // VFI_RespMess is not taken from TFields, so this test sees whatever value it held
                // before the call.
                try
                {
                    if ((VFI_RespMess ?? "") == "System Error")
                    {
                        // A non-zero numeric code rebuilds the message from the code and the
                        // approval code: code "05" with approval "123456" gives "05 APPROVAL
                        // 123456". A code of "00" leaves the message unchanged. A non-numeric code
                        // makes Conversions.ToInteger throw, which is swallowed with the message
                        // unchanged.
                        if (Conversions.ToInteger(VFI_RespCode) != 0)
                        {
                            VFI_RespMess = VFI_RespCode + " APPROVAL " + VFI_ApprovalCode;
                        }
                    }
                }
                catch (Exception exc1)
                {
                    ProjectData.SetProjectError(exc1);
                    ProjectData.ClearProjectError();
                }


                // Reached whenever the required reads succeed. Exceptions inside the two nested
                // try blocks are caught there and do not prevent it.
                SplitReprintRet = true;
            }
            catch (Exception exc2)
            {
                // The partially filled fields stay as they are, and the code "99" with the
                // exception text marks the failure for callers. The trace goes to the file of
                // whatever VFI_TID holds, which is still the previous value if the failure came
                // before index 20.
                ProjectData.SetProjectError(exc2);
                VFI_RespCode = "99";
                VFI_RespMess = exc2.Message;
                Trace("Process Block Err - " + VFI_RespMess, VFI_TID);
                ProjectData.ClearProjectError();
            }

            return SplitReprintRet;
        }

        /// <summary>
        /// Hex-encodes the whole array through the ranged overload. A null array throws on
        /// Data.Length, and the result is then "".
        /// </summary>
        private string ByteToBytestr(byte[] Data)
        {
            string ByteToBytestrRet = "";
            try
            {
                ByteToBytestrRet = ByteToBytestr(Data, 0, Data.Length);
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                ProjectData.ClearProjectError();
            }
            return ByteToBytestrRet;
        }
        private string ByteToBytestr(byte[] Data, int iStart, int iLen)
        {
            string ByteToBytestrRet = "";
            try
            {
                // BitConverter.ToString gives dash-separated pairs such as "0A-1B-FF" for bytes
                // 10, 27 and 255, and removing the dashes yields "0A1BFF", two uppercase hex
                // digits per byte. An empty array gives "". A null array or a range past the end
                // throws, the exception is swallowed, and "" is returned.
                ByteToBytestrRet = BitConverter.ToString(Data, iStart, iLen).Replace("-", "");
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                ProjectData.ClearProjectError();
            }
            return ByteToBytestrRet;
        }
        /// <summary>
        /// Reads the message type starting at StartingIndex. The first byte chooses the length of
        /// the plain read, and the Llen argument is overwritten before that read. The chosen number
        /// of bytes is then decoded as ASCII. A packet too short for the index or the chosen length
        /// throws, the exception is swallowed, and the result keeps whatever it held before the
        /// throw.
        /// </summary>
        private string GetMsgType(byte[] RxPkt, int StartingIndex, int Llen)
        {
            string GetMsgTypeRet = "";
            try
            {

                // triple Des decryption
                if (flgEnc)
                {
                    GetMsgTypeRet = (InvTripleDESPkt(Encoding.ASCII.GetString(RxPkt, StartingIndex, 16))).Substring(0, Llen);
                }

                // Strings.Asc gives the character code of the first character of
                // MsgType.CVFI_Imd_RptFile. A matching leading byte selects that constant's
                // length, and any other byte selects the length of CVFI_Imd_RptType2.
                if (RxPkt[StartingIndex] == Strings.Asc(MsgType.CVFI_Imd_RptFile.Substring(0, 1)))
                {
                    Llen = MsgType.CVFI_Imd_RptFile.Length;
                }
                else
                {
                    Llen = CVFI_Imd_RptType2.Length;
                }

                GetMsgTypeRet = Encoding.ASCII.GetString(RxPkt, StartingIndex, Llen);
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                ProjectData.ClearProjectError();
            }
            return GetMsgTypeRet;
        }

        /// <summary>
        /// Computes the MAC for the current transaction from the shared fields. TripleDES is given
        /// the terminal id, the transaction date-time and the key that SessionKey returns for
        /// VFI_TslNo. The steps mirror the three-argument overload below.
        /// </summary>
        private string CalculateMAC()
        {
            string CalculateMACRet = "";
            try
            {
                CalculateMACRet = TripleDES(VFI_TID, VFI_TxnDateTime, SessionKey(VFI_TslNo));
                // An empty or null result becomes "00", which the padding below turns into
                // "00000000".
                if ((CalculateMACRet ?? "") == "")
                {
                    CalculateMACRet = "00";
                }

                // Results shorter than eight characters are right-padded with '0', so "A1B2"
                // becomes "A1B20000". Longer results keep their full length, and VerifyMAC
                // compares only as many characters as were received.
                CalculateMACRet = CalculateMACRet.PadRight(8, '0');

            }
            catch (Exception exc)
            {
                // If TripleDES or SessionKey throws, the trace records the VB error description
                // and the method returns "".
                ProjectData.SetProjectError(exc);
                Trace("MAC Calculation Error: " + Information.Err().Description, VFI_TID);
                ProjectData.ClearProjectError();
            }
            return CalculateMACRet;
        }
        private bool VerifyMAC()
        {
            bool VerifyMACRet = default;
            try
            {
                // Checks VFI_MAC against a MAC computed from VFI_TID, VFI_TxnDateTime and
                // VFI_TslNo by calling the four-argument overload. An exception there ends in
                // false here as well.
                VerifyMACRet = VerifyMAC(VFI_TID, VFI_TxnDateTime, VFI_TslNo, VFI_MAC);
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("MAC Verify Error: " + Information.Err().Description, VFI_TID);
                ProjectData.ClearProjectError();
                VerifyMACRet = false;
            }
            return VerifyMACRet;
        }
        // 3DES Modifications
        private string CalculateMAC(string TerminalId, string MacData, string POSSN)
        {
            // Both verifying overloads use this parameter form of the MAC calculation. TripleDES
            // receives TerminalId, MacData and the key that SessionKey returns for POSSN. Empty
            // results become "00", and short results are padded to eight characters with '0'.
            string CalculateMACRet = "";
            try
            {
                CalculateMACRet = TripleDES(TerminalId, MacData, SessionKey(POSSN));
                if ((CalculateMACRet ?? "") == "")
                {
                    CalculateMACRet = "00";
                }

                CalculateMACRet = CalculateMACRet.PadRight(8, '0');

            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                // TerminalId also names the trace file. On failure the method returns "", and the
                // verifying overloads turn that into "00".
                Trace("MAC Calculation Error: " + Information.Err().Description, TerminalId);
                ProjectData.ClearProjectError();
            }
            return CalculateMACRet;
        }
        /// <summary>
        /// Returns true only when the received MAC has length MacLen, is not all zeros, and matches
        /// the locally computed MAC. Every rejection calls ClearData, so the parsed transaction
        /// fields are wiped.
        /// </summary>
        private bool VerifyMAC(string TerminalId, string MacData, string POSSN, string strRecvMAC)
        {
            bool VerifyMACRet = default;
            try
            {
                // The received MAC must have exactly MacLen characters. A null strRecvMAC throws
                // here instead and ends in the catch, which returns false without calling
                // ClearData.
                if (strRecvMAC.Length != MacLen)
                {
                    Trace("MAC Failed.", TerminalId);
                    ClearData();
                    return VerifyMACRet;
                }

                // Trimming trailing '0' characters leaves nothing only for an all-zero MAC, so
                // "0000" is rejected while "00A0" goes on to the comparison.
                if (strRecvMAC.TrimEnd('0').Length < 1)
                {
                    Trace("MAC Failed 0.", TerminalId);
                    ClearData();
                    return VerifyMACRet;
                }

                string strCalcMAC = CalculateMAC(TerminalId, MacData, POSSN);
                // A failed calculation yields "" here, which becomes "00" and then all zeros after
                // padding. Because an all-zero received MAC was already rejected above, a failed
                // calculation can never verify.
                if ((strCalcMAC ?? "") == "")
                {
                    strCalcMAC = "00";
                }

                // The computed MAC is padded to the received length and then cut to it. Only the
                // first strRecvMAC.Length characters are compared.
                strCalcMAC = strCalcMAC.PadRight(strRecvMAC.Length, '0');
                // With a received MAC of "1A2B" and a computed "1A2B9C0D", only "1A2B" is
                // compared, so the check passes.
                if (!MacEquals(strCalcMAC.Substring(0, strRecvMAC.Length), strRecvMAC))
                {
                    Trace("MAC Verification Failed.", TerminalId);
                    ClearData();
                    return VerifyMACRet;
                }

                VerifyMACRet = true;
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("MAC Verify Error: " + Information.Err().Description, TerminalId);
                ProjectData.ClearProjectError();
                VerifyMACRet = false;
            }
            return VerifyMACRet;
        }
        private bool VerifyMAC(string TerminalId, string MacData, string POSSN, string strRecvMAC, string strReqType)
        {
            bool VerifyMACRet = default;
            try
            {
                // These length and all-zero checks run before the request type is looked at, so
                // they apply to every request type, including the ones that skip computation.
                if (strRecvMAC.Length != MacLen)
                {
                    Trace("MAC Failed.", TerminalId);
                    ClearData();
                    return VerifyMACRet;
                }

                if (strRecvMAC.TrimEnd('0').Length < 1)
                {
                    Trace("MAC Failed 0.", TerminalId);
                    ClearData();
                    return VerifyMACRet;
                }


                // No MAC for "I05" reqests
                if ((strReqType.Substring(0, 1) ?? "") == (MsgType.CVFI_Imd_RptFile.Substring(0, 1) ?? ""))
                {
                    // The test at the branch compares only the first character of strReqType. Any
                    // request type starting with the same character as MsgType.CVFI_Imd_RptFile is
                    // therefore accepted here without computing a MAC. An empty strReqType makes
                    // Substring throw, and the catch returns false.
                    VerifyMACRet = true;
                }
                else
                {
                    // Every other request type follows the four-argument overload exactly:
                    // compute, map an empty result to "00", pad with '0' and compare the first
                    // strRecvMAC.Length characters.
                    string strCalcMAC = CalculateMAC(TerminalId, MacData, POSSN);
                    if ((strCalcMAC ?? "") == "")
                    {
                        strCalcMAC = "00";
                    }

                    strCalcMAC = strCalcMAC.PadRight(strRecvMAC.Length, '0');
                    if (!MacEquals(strCalcMAC.Substring(0, strRecvMAC.Length), strRecvMAC))
                    {
                        Trace("MAC Verification Failed.", TerminalId);
                        ClearData();
                        return VerifyMACRet;
                    }

                    VerifyMACRet = true;
                }
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("MAC Verify Error: " + Information.Err().Description, TerminalId);
                ProjectData.ClearProjectError();
                VerifyMACRet = false;
            }
            return VerifyMACRet;
        }

        /// <summary>
        /// Compares two strings by folding all differences together instead of returning at the
        /// first mismatch. diff starts as the XOR of the lengths, which is non-zero whenever they
        /// differ. Each position over the shorter length ORs in the XOR of its two characters, so
        /// any difference leaves a set bit. For "AB12" against "AB13", '2' XOR '3' is 1, so the
        /// result is false. Null is treated as "", so null equals "".
        /// </summary>
        private static bool MacEquals(string a, string b)
        {
            a = a ?? "";
            b = b ?? "";
            int diff = a.Length ^ b.Length;
            for (int k = 0; k < a.Length && k < b.Length; k++)
            {
                diff |= a[k] ^ b[k];
            }
            return diff == 0;
        }

        /// <summary>
        /// Trace data exchanged with Host
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool Trace(string msg)
        {
            bool TraceRet = default;
            try
            {
                // Passes an empty ID, so the file name is only the date stamp followed by ".tlf".
                TraceRet = Trace(msg, "");
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                ProjectData.ClearProjectError();
                TraceRet = false;
            }
            return TraceRet;
        }
        private bool Trace(string strMessage, string ID)
        {
            // Appends one time-stamped line to a per-day, per-ID file under Settings.TracePath.
            // With ID "T1", for example, the file name is the current yyyyMMdd stamp followed by
            // "T1.tlf". Returns false when creating the directory or writing the line fails.
            bool TraceRet = default;

            // Trace data exchanged with Host
            StreamWriter objWriter = null;
            try
            {
                // With tracing switched off nothing is written and true is still returned, so
                // callers cannot tell the two cases apart.
                if (!Settings.Trace)
                {
                    return TraceRet = true;
                }

                // The directory is created on first use, so a missing trace folder does not make
                // the write fail.
                if (!Directory.Exists(Settings.TracePath))
                {
                    Directory.CreateDirectory(Settings.TracePath);
                }

                // The second constructor argument true opens the file in append mode, so lines
                // from several calls on the same day and ID accumulate in one file. The path is
                // joined with a literal backslash.
                objWriter = new StreamWriter(Settings.TracePath + @"\" + DateAndTime.Now.ToString("yyyyMMdd") + ID + ".tlf", true);
                // Each line starts with the local time in HH:mm:ss.fff format, followed by a
                // space.
                objWriter.WriteLine(Strings.Format(DateAndTime.Now, "HH:mm:ss.fff") + " " + strMessage ?? "");
                objWriter.Flush();
                objWriter.Close();
                TraceRet = true;
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                ProjectData.ClearProjectError();
                TraceRet = false;
            }
            finally
            {
                try
                {
                    // Also runs when WriteLine or Flush threw before Close, releasing the file
                    // handle. Any error raised while disposing is swallowed.
                    objWriter?.Dispose();
                }
                catch (Exception exc1)
                {
                    ProjectData.SetProjectError(exc1);
                    ProjectData.ClearProjectError();
                }
            }
            return TraceRet;
        }

        private bool LogTrace(string msg)
        {
            // Discards msg and returns true, so the LogTrace calls in the property accessors below
            // write nothing anywhere.
            return true;
        }

        /// <summary>
        /// From here on, properties expose the VFI_ fields to callers. Logging getters call
        /// LogTrace before returning, and setters store the value and then call LogTrace.
        /// Properties without a setter cannot be changed by callers through these members.
        /// SplitReprint overwrites the receipt number with the value from index 3.
        /// </summary>
        public string GetSet_VFI_ECRRcptNum
        {
            get
            {
                LogTrace("Get VFI_ECRRcptNum : " + VFI_ECRRcptNum);
                return VFI_ECRRcptNum;
            }

            set
            {
                VFI_ECRRcptNum = value;
                LogTrace("Set VFI_ECRRcptNum : " + VFI_ECRRcptNum);
            }
        }

        /// <summary>
        /// Settable by callers, but SplitReprint overwrites it with the value from index 2 of a
        /// reprint response.
        /// </summary>
        public string GetSet_VFI_TransType
        {
            get
            {
                LogTrace("Get VFI_TransType : " + VFI_TransType);
                return VFI_TransType;
            }

            set
            {
                VFI_TransType = value;
                LogTrace("Set VFI_TransType : " + VFI_TransType);
            }
        }

        /// <summary>
        /// SplitReprint overwrites this with the value from index 4.
        /// </summary>
        public string GetSet_VFI_Amount
        {
            get
            {
                LogTrace("Get VFI_Amount : " + VFI_Amount);
                return VFI_Amount;
            }

            set
            {
                VFI_Amount = value;
                LogTrace("Set VFI_Amount : " + VFI_Amount);
            }
        }

        /// <summary>
        /// Read-only. VFI_CashAmount comes from index 31 of a reprint response and is "" when that
        /// optional group is absent.
        /// </summary>
        public string GetSet_VFI_CashAmount
        {
            get
            {
                LogTrace("Get VFI_CashAmount : " + VFI_CashAmount);
                return VFI_CashAmount;
            }
        }

        /// <summary>
        /// SplitReprint overwrites this with the value from index 5.
        /// </summary>
        public string GetSet_VFI_CardNum
        {
            get
            {
                LogTrace("Get VFI_CardNum : " + VFI_CardNum);
                return VFI_CardNum;
            }

            set
            {
                VFI_CardNum = value;
                LogTrace("Set VFI_CardNum : " + VFI_CardNum);
            }
        }

        public string GetSet_VFI_Expiry
        {
            get
            {
                LogTrace("Get VFI_Expiry : " + VFI_Expiry);
                return VFI_Expiry;
            }
        }

        public string GetSet_VFI_CHName
        {
            get
            {
                LogTrace("Get VFI_CHName : " + VFI_CHName);
                return VFI_CHName;
            }
        }


        /// <summary>
        /// SplitReprint overwrites this with the value from index 8.
        /// </summary>
        public string GetSet_VFI_MessNum
        {
            get
            {
                LogTrace("Get VFI_MessNum : " + VFI_MessNum);
                return VFI_MessNum;
            }

            set
            {
                VFI_MessNum = value;
                LogTrace("Set VFI_MessNum : " + VFI_MessNum);
            }
        }

        public string GetSet_VFI_CardSchemeName
        {
            get
            {
                LogTrace("Get VFI_CardSchemeName : " + VFI_CardSchemeName);
                return VFI_CardSchemeName;
            }
        }

        public string GetSet_VFI_TransSource
        {
            get
            {
                LogTrace("Get VFI_TransSource : " + VFI_TransSource);
                return VFI_TransSource;
            }
        }

        public string GetSet_VFI_AuthMode
        {
            get
            {
                LogTrace("Get VFI_AuthMode : " + VFI_AuthMode);
                return VFI_AuthMode;
            }
        }

        public string GetSet_VFI_CHVerification
        {
            get
            {
                LogTrace("Get VFI_CHVerification : " + VFI_CHVerification);
                return VFI_CHVerification;
            }
        }

        /// <summary>
        /// SplitReprint stores the code from index 1, or "99" when parsing fails.
        /// </summary>
        public string GetSet_VFI_RespCode
        {
            get
            {
                LogTrace("Get VFI_RespCode : " + VFI_RespCode);
                return VFI_RespCode;
            }
        }

        /// <summary>
        /// SplitReprint sets this to the exception text when parsing fails, or rebuilds it with the
        /// approval code in the "System Error" case.
        /// </summary>
        public string GetSet_VFI_RespMess
        {
            get
            {
                LogTrace("Get VFI_RespMess : " + VFI_RespMess);
                return VFI_RespMess;
            }
        }

        public string GetSet_VFI_ApprovalCode
        {
            get
            {
                LogTrace("Get VFI_ApprovalCode : " + VFI_ApprovalCode);
                return VFI_ApprovalCode;
            }
        }

        public string GetSet_VFI_DateTime
        {
            get
            {
                LogTrace("Get VFI_DateTime : " + VFI_DateTime);
                return VFI_DateTime;
            }
        }

        /// <summary>
        /// The EMV label, AID, TVR, TSI and AC fields come from indices 15 through 19 of a reprint
        /// response.
        /// </summary>
        public string GetSet_VFI_EMV_Label
        {
            get
            {
                LogTrace("Get VFI_EMV_Label : " + VFI_EMV_Label);
                return VFI_EMV_Label;
            }
        }

        public string GetSet_VFI_EMV_AID
        {
            get
            {
                LogTrace("Get VFI_EMV_AID : " + VFI_EMV_AID);
                return VFI_EMV_AID;
            }
        }

        public string GetSet_VFI_EMV_TVR
        {
            get
            {
                LogTrace("Get VFI_EMV_TVR : " + VFI_EMV_TVR);
                return VFI_EMV_TVR;
            }
        }

        public string GetSet_VFI_EMV_TSI
        {
            get
            {
                LogTrace("Get VFI_EMV_TSI : " + VFI_EMV_TSI);
                return VFI_EMV_TSI;
            }
        }

        public string GetSet_VFI_EMV_AC
        {
            get
            {
                LogTrace("Get VFI_EMV_AC : " + VFI_EMV_AC);
                return VFI_EMV_AC;
            }
        }

        public string GetSet_VFI_TIPAmount
        {
            get
            {
                LogTrace("Get VFI_TIPAmount : " + VFI_TIPAmount);
                return VFI_TIPAmount;
            }

            set
            {
                VFI_TIPAmount = value;
                LogTrace("Set VFI_TIPAmount : " + VFI_TIPAmount);
            }
        }

        public string GetSet_VFI_PreauthComplAmount
        {
            get
            {
                LogTrace("Get VFI_PreauthComplAmount : " + VFI_PreauthComplAmount);
                return VFI_PreauthComplAmount;
            }

            set
            {
                VFI_PreauthComplAmount = value;
                LogTrace("Set VFI_PreauthComplAmount : " + VFI_PreauthComplAmount);
            }
        }

        public string GetSet_VFI_VoidReceiptNum
        {
            get
            {
                LogTrace("Get VFI_VoidReceiptNum : " + VFI_VoidReceiptNum);
                return VFI_VoidReceiptNum;
            }

            set
            {
                VFI_VoidReceiptNum = value;
                LogTrace("Set VFI_VoidReceiptNum : " + VFI_VoidReceiptNum);
            }
        }

        public string GetSet_VFI_OrgionalRcptNum
        {
            get
            {
                LogTrace("Get VFI_OrgionalRcptNum : " + VFI_OrgionalRcptNum);
                return VFI_OrgionalRcptNum;
            }

            set
            {
                VFI_OrgionalRcptNum = value;
                LogTrace("Set VFI_OrgionalRcptNum : " + VFI_OrgionalRcptNum);
            }
        }

        /// <summary>
        /// VFI_DBCount, VFI_DBAmount, VFI_CRCount and VFI_CRAmount are read-only here and are not
        /// filled by SplitReprint.
        /// </summary>
        public string GetSet_VFI_DBCount
        {
            get
            {
                LogTrace("Get VFI_DBCount : " + VFI_DBCount);
                return VFI_DBCount;
            }
        }

        public string GetSet_VFI_DBAmount
        {
            get
            {
                LogTrace("Get VFI_DBAmount : " + VFI_DBAmount);
                return VFI_DBAmount;
            }
        }

        public string GetSet_VFI_CRCount
        {
            get
            {
                LogTrace("Get VFI_CRCount : " + VFI_CRCount);
                return VFI_CRCount;
            }
        }

        public string GetSet_VFI_CRAmount
        {
            get
            {
                LogTrace("Get VFI_CRAmount : " + VFI_CRAmount);
                return VFI_CRAmount;
            }
        }

        public string GetSet_VFI_AdditionalInfo
        {
            get
            {
                LogTrace("Get VFI_AdditionalInfo : " + VFI_AdditionalInfo);
                return VFI_AdditionalInfo;
            }
        }

        public string GetSet_VFI_ReportType
        {
            get
            {
                LogTrace("Get VFI_ReportType : " + VFI_ReportType);
                return VFI_ReportType;
            }

            set
            {
                VFI_ReportType = value;
                LogTrace("Set VFI_ReportType : " + VFI_ReportType);
            }
        }

        /// <summary>
        /// SplitReprint overwrites this with the value from index 20. The value also selects the
        /// trace file for parse and MAC errors, and it is one of the inputs to the parameterless
        /// MAC methods.
        /// </summary>
        public string GetSet_VFI_TID
        {
            get
            {
                LogTrace("Get VFI_TID : " + VFI_TID);
                return VFI_TID;
            }

            set
            {
                VFI_TID = value;
                LogTrace("Set VFI_TID : " + VFI_TID);
            }
        }

        public string GetSet_VFI_MID
        {
            get
            {
                LogTrace("Get VFI_MID : " + VFI_MID);
                return VFI_MID;
            }
        }

        public string GetSet_VFI_Batch
        {
            get
            {
                LogTrace("Get VFI_Batch : " + VFI_Batch);
                return VFI_Batch;
            }
        }

        public string GetSet_VFI_EMV_CID
        {
            get
            {
                LogTrace("Get VFI_EMV_CID : " + VFI_EMV_CID);
                return VFI_EMV_CID;
            }
        }

        /// <summary>
        /// The exchange rate through the EMV CID properties map to indices 24 through 32 and read
        /// as "" when a reprint response lacks that group.
        /// </summary>
        public string GetSet_VFI_ExchRate
        {
            get
            {
                LogTrace("Get VFI_ExchRate : " + VFI_ExchRate);
                return VFI_ExchRate;
            }
        }

        public string GetSet_VFI_PYCAmount
        {
            get
            {
                LogTrace("Get VFI_PYCAmount : " + VFI_PYCAmount);
                return VFI_PYCAmount;
            }
        }

        public string GetSet_VFI_MarkUp
        {
            get
            {
                LogTrace("Get VFI_MarkUp : " + VFI_MarkUp);
                return VFI_MarkUp;
            }
        }

        public string GetSet_VFI_PYCCurr
        {
            get
            {
                LogTrace("Get VFI_PYCCurr : " + VFI_PYCCurr);
                return VFI_PYCCurr;
            }
        }

        public string GetSet_VFI_PYCCurrName
        {
            get
            {
                LogTrace("Get VFI_PYCCurrName : " + VFI_PYCCurrName);
                return VFI_PYCCurrName;
            }
        }

        /// <summary>
        /// Settable by callers, although SplitReprint replaces it with the value from index 29 or
        /// blanks it.
        /// </summary>
        public string GetSet_VFI_OptOut
        {
            get
            {
                LogTrace("Get VFI_OptOut : " + VFI_OptOut);
                return VFI_OptOut;
            }

            set
            {
                VFI_OptOut = value;
                LogTrace("Set VFI_OptOut : " + VFI_OptOut);
            }
        }

        public string GetSet_VFI_QPSVeps
        {
            get
            {
                LogTrace("Get VFI_QPSVeps : " + VFI_QPSVeps);
                return VFI_QPSVeps;
            }
        }

        /// <summary>
        /// SplitReprint overwrites this with the value from index 23, the last required field.
        /// </summary>
        public string GetSet_VFI_RetRefNo
        {
            get
            {
                LogTrace("Get VFI_RetRefNo : " + VFI_RetRefNo);
                return VFI_RetRefNo;
            }

            set
            {
                VFI_RetRefNo = value;
                LogTrace("Set VFI_RetRefNo : " + VFI_RetRefNo);
            }
        }

        public string GetSet_CurrentInstruction
        {
            get
            {
                // Returns the last instruction stored through Set_CurrentInstruction.
                LogTrace("Get strCurrentInstruction : " + strInstruction);
                return strInstruction;
            }
        }

        internal string Set_CurrentInstruction
        {
            set
            {
                // The handler is copied to a local before the null check, so an unsubscribe
                // between the check and the call cannot turn the call into a null invocation. With
                // no subscriber, only the value is stored.
                strInstruction = value;
                LogTrace("Set strCurrentInstruction : " + strInstruction);
                getPOSCurrentInstructionEventHandler evnt = getPOSCurrentInstructionEvent;
                if (evnt is object)
                {
                    evnt(strInstruction);
                }
            }
        }

        /// <summary>
        /// VFI_Epp_Tenor and VFI_Epp_Invoice come from indices 33 and 34 and are "" when the
        /// response is shorter than 36 elements.
        /// </summary>
        public string GetSet_VFI_Epp_Tenor
        {
            get
            {
                LogTrace("Get VFI_Epp_Tenor : " + VFI_Epp_Tenor);
                return VFI_Epp_Tenor;
            }
        }

        public string GetSet_VFI_Epp_Invoice
        {
            get
            {
                LogTrace("Get VFI_Epp_Invoice : " + VFI_Epp_Invoice);
                return VFI_Epp_Invoice;
            }
        }

        public string GetSet_VFI_Redeemedpoints
        {
            get
            {
                // Returns VFI_RedeemedPoints, which SplitReprint does not set. The redeemed amount
                // from index 36 is exposed by GetSet_VFI_RedeemedAmount.
                LogTrace("Get VFI_Redeemedpoints : " + VFI_RedeemedPoints);
                return VFI_RedeemedPoints;
            }
        }

        public string GetSet_VFI_RedeemedAmount
        {
            get
            {
                LogTrace("Get VFI_RedeemedAmount : " + VFI_RedeemedAmount);
                return VFI_RedeemedAmount;
            }
        }

        public string GetSet_VFI_VoucherNo
        {
            get
            {
                LogTrace("Get VFI_VoucherNo : " + VFI_VoucherNo);
                return VFI_VoucherNo;
            }

            set
            {
                VFI_VoucherNo = value;
                LogTrace("Set VFI_VoucherNo : " + VFI_VoucherNo);
            }
        }

        public string GetSet_VFI_CouponMessage
        {
            get
            {
                // Returns the coupon text from index 38 after SplitReprint has applied the
                // FieldFs-to-MessageFs substitution.
                LogTrace("Get VFI_CouponMessage : " + VFI_CouponMessage);
                return VFI_CouponMessage;
            }
        }

        public string GetSet_VFI_Surcharge
        {
            get
            {
                LogTrace("Get VFI_Surcharge : " + VFI_Surcharge);
                return VFI_Surcharge;
            }

            set
            {
                VFI_Surcharge = value;
                LogTrace("Set VFI_Surcharge : " + VFI_Surcharge);
            }
        }

        public string GetSet_VFI_CompAmount
        {
            get
            {
                LogTrace("Get VFI_CompAmount : " + VFI_CompAmount);
                return VFI_CompAmount;
            }

            set
            {
                VFI_CompAmount = value;
                LogTrace("Set VFI_CompAmount : " + VFI_CompAmount);
            }
        }

        public string GetSet_VFI_AddInInfo1
        {
            get
            {
                // The AddInInfo1 to AddInInfo5 properties are plain read-write wrappers without
                // logging. Their backing fields are separate from the read-only AddInfo fields
                // that SplitReprint fills.
                return VFI_AddInInfo1;
            }

            set
            {
                VFI_AddInInfo1 = value;
            }
        }
        public string GetSet_VFI_AddInInfo2
        {
            get
            {
                return VFI_AddInInfo2;
            }

            set
            {
                VFI_AddInInfo2 = value;
            }
        }

        public string GetSet_VFI_AddInInfo3
        {
            get
            {
                return VFI_AddInInfo3;
            }

            set
            {
                VFI_AddInInfo3 = value;
            }
        }

        public string GetSet_VFI_AddInInfo4
        {
            get
            {
                return VFI_AddInInfo4;
            }

            set
            {
                VFI_AddInInfo4 = value;
            }
        }

        public string GetSet_VFI_AddInInfo5
        {
            get
            {
                return VFI_AddInInfo5;
            }

            set
            {
                VFI_AddInInfo5 = value;
            }
        }

        public string GetSet_VFI_AddInfo1
        {
            get
            {
                // AddInfo1 through AddInfo10 come from indices 40 through 49 of a reprint
                // response. They keep their earlier values when the response is shorter, because
                // SplitReprint does not blank them.
                return VFI_AddInfo1;
            }
        }

        public string GetSet_VFI_AddInfo2
        {
            get
            {
                return VFI_AddInfo2;
            }
        }

        public string GetSet_VFI_AddInfo3
        {
            get
            {
                return VFI_AddInfo3;
            }
        }

        public string GetSet_VFI_AddInfo4
        {
            get
            {
                return VFI_AddInfo4;
            }
        }

        public string GetSet_VFI_AddInfo5
        {
            get
            {
                return VFI_AddInfo5;
            }
        }

        public string GetSet_VFI_AddInfo6
        {
            get
            {
                return VFI_AddInfo6;
            }
        }

        public string GetSet_VFI_AddInfo7
        {
            get
            {
                return VFI_AddInfo7;
            }
        }

        public string GetSet_VFI_AddInfo8
        {
            get
            {
                return VFI_AddInfo8;
            }
        }

        public string GetSet_VFI_AddInfo9
        {
            get
            {
                return VFI_AddInfo9;
            }
        }

        public string GetSet_VFI_AddInfo10
        {
            get
            {
                return VFI_AddInfo10;
            }
        }

        public string GetSet_VFI_VASRefId
        {
            get
            {
                LogTrace("Get VFI_VASRefId : " + VFI_VASRefId);
                return VFI_VASRefId;
            }

            set
            {
                VFI_VASRefId = value;
                LogTrace("Set VFI_VASRefId : " + VFI_VASRefId);
            }
        }

        public string GetSet_VFI_QRVoucherNo
        {
            get
            {
                // Comes from index 39 of a reprint response and keeps its earlier value when that
                // index is not read.
                LogTrace("Get VFI_QRVoucherNo : " + VFI_QRVoucherNo);
                return VFI_QRVoucherNo;
            }
        }

        public string GetSet_VFI_XmlRespData
        {
            get
            {
                LogTrace("Get XmlRespData : " + VFI_XmlRespData);
                return VFI_XmlRespData;
            }
        }

        public string GetSet_VFI_MerchantName
        {
            get
            {
                // The merchant name, address lines and POS application version are read-only here
                // and are not set by SplitReprint.
                LogTrace("Get VFI_MerchantName : " + VFI_MerchantName);
                return VFI_MerchantName;
            }
        }

        public string GetSet_VFI_Address1
        {
            get
            {
                LogTrace("Get VFI_Address1 : " + VFI_Address1);
                return VFI_Address1;
            }
        }

        public string GetSet_VFI_Address2
        {
            get
            {
                LogTrace("Get VFI_Address2 : " + VFI_Address2);
                return VFI_Address2;
            }
        }

        public string GetSet_VFI_Address3
        {
            get
            {
                LogTrace("Get VFI_Address3 : " + VFI_Address3);
                return VFI_Address3;
            }
        }

        public string GetSet_VFI_POSApplicationVersion
        {
            get
            {
                LogTrace("Get VFI_POSApplicationVersion : " + VFI_POSApplicationVersion);
                return VFI_POSApplicationVersion;
            }
        }
    }
}
