/*
 * Runs single requests against a payment terminal and returns the clsMembers that holds each
 * outcome. When Settings.flgWaitRes is set, a method hands the work to its TCP_ counterpart and
 * then calls SetResData. Otherwise every method follows one serial sequence: ClearResData,
 * ValidateLicense, LoadSettings, Open_Port on the shared Serial_Port field, SendReqPkt,
 * ResPktProcess, then Close_Port. LoadSettings runs only until it first succeeds, which is
 * recorded in the shared flgSysConfig. Failures go into VFI_RespCode as Z1, Z2, Z3, Z6, Z7, or 99
 * for exceptions, and the serial path calls SetxmlResData in finally.
 */
using Microsoft.VisualBasic;
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Management;

namespace LANTEREX
{
    public partial class ComLANTEREX
    {
        #region Private Methods

        /// <summary>
        /// Runs the log-on request (ID "20") and fills clsMem with the response code, message and
        /// Result. When Settings.flgWaitRes is set, the work goes to TCP_KeyLogOn instead and the
        /// serial steps below are skipped.
        /// </summary>
        private clsMembers VFI_KeyLogOn(clsMembers clsMem,bool flgXml)
        {
            // This branch returns before the try/finally below, so SetxmlResData is not called for
            // it. An exception from TCP_KeyLogOn or SetResData is reported as code "99", as in the
            // serial path.
            if (Settings.flgWaitRes == true)
            {
                // Only the TCP call and SetResData are guarded here, so on this path no license
                // check, settings load or port step runs at all.
                try
                {
                    // If TCP_KeyLogOn throws, clsMem is not reassigned and the caller's own object
                    // receives the 99 code below; otherwise the object it returns replaces clsMem.
                    clsMem = TCP_KeyLogOn(clsMem,flgXml);
                    // Runs only after TCP_KeyLogOn has returned, and works on the object that call
                    // returned.
                    SetResData( clsMem);
                }
                catch (Exception e)
                {
                    // The short exception message goes to VFI_RespMess. Trace gets e.ToString(),
                    // which also includes the exception type and stack trace.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = e.Message;
                    SetError(ref clsMem);
                    Trace("VFI_POSLogOn :" + e.ToString(), clsMem.VFI_TID);
                }
                // clsMem.Result is not assigned on this path, so its value is whatever
                // TCP_KeyLogOn or SetResData left in it.
                return clsMem;
            }

                // Stays false unless the exchange and Close_Port both succeed. It is copied into
                // clsMem.Result only after the finally block.
                bool Result = false;
                // Declared before the try so the finally block can pass it to SetxmlResData even
                // when an exception is thrown early.
                string VFI_ID = MsgType.CVFI_KeyLogOn;
                try
                {
                Trace("VFI_POSLogOn Starts", clsMem.VFI_TID);
                // The response fields must be cleared before ValidateLicense runs. ValidateLicense
                // writes into VFI_RespMess by ref, so clearing afterwards would wipe its
                // message.
                ClearResData(ref clsMem);
                    // If the license check fails, the settings and port steps are skipped, so
                    // Close_Port is not reached. The Z1 text then overwrites whatever
                    // ValidateLicense wrote into VFI_RespMess through ref.
                    if (!ValidateLicense(ref clsMem.VFI_RespMess) )
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // flgSysConfig is shared by every request in this class. Once LoadSettings
                        // succeeds it is not called again, and a failure leaves the flag false so
                        // that the next request tries again.
                        if (!flgSysConfig)
                        {
                        if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                        else 
                        { 
                            // With the settings not loaded, the flgSysConfig check below is false.
                            // No port is opened and Result stays false.
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref  clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                           
                        }

                        if (flgSysConfig)
                        {
                        // Open_Port takes Serial_Port by ref and can replace the shared field. The
                        // Z6 branch sets only the code and message, with no SetError call, and
                        // then falls through to Close_Port with Result still false.
                        if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                            Trace("VFI_POSLogOn Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                        else
                        {
                            // The literal {0} is passed to SendReqPkt exactly as written, because
                            // this method does no formatting. The packet is VFI_ID, a comma, {0},
                            // and a final comma.
                            string ReqPkt = VFI_ID + ",{0}," ;


                            // Settings.Delay is passed straight through. The response is read only
                            // when the send succeeds, so a Z7 failure never reaches ResPktProcess.
                            if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                                Trace("VFI_POSLogOn Exchange pos error.", clsMem.VFI_TID);
                                Result = false;
                            }
                            else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                                // No code is set on this branch. Any detail about the failure is
                                // whatever ResPktProcess wrote into clsMem through ref, and
                                // Settings.TxnTimeout and flgXml are handed to it unchanged.
                                Trace("VFI_POSLogOn process error.", clsMem.VFI_TID);
                                Result = false;
                            }
                            else
                            {
                                // This is the only place Result becomes true, after both the send
                                // and the response processing have succeeded.
                                Result = true;
                            }

                        }

                        // Close_Port runs after every attempt to open the port, including a failed
                        // one, and receives the current Result. This call uses the two-argument
                        // overload, while the other requests also pass clsMem.
                        if (!Close_Port(ref Serial_Port, Result))
                        {
                            Trace("VFI_POSLogOn Disconnect Err", clsMem.VFI_TID);
                            // A failed close turns a successful exchange into a failure. The
                            // response fields that ResPktProcess filled stay in clsMem.
                            Result = false;
                        }
                        else if (Result)
                        {
                        // The success line is logged only when both the exchange and the close
                        // succeeded.
                        Trace("VFI_POSLogOn Success", clsMem.VFI_TID);
                        }
                        }
                    }

                }
            catch (Exception excep)
                {
                    // Any exception thrown inside the try ends up here, including one from
                    // Open_Port, SendReqPkt or Close_Port. The local Result keeps the value it had
                    // when the exception was thrown.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref clsMem);
                    Trace("VFI_POSLogOn :" + excep.ToString(), clsMem.VFI_TID);

                }
            finally
            {
                // On the serial path this runs on every outcome: license failure, settings
                // failure, port error, success or exception. The response data is keyed by VFI_ID.
                SetxmlResData(VFI_ID, ref  clsMem);
            }
                // This is assigned after finally, so the caller sees the local flag regardless of
                // anything SetxmlResData does to clsMem.Result.
                clsMem.Result = Result;

            return clsMem;
        }

        /// <summary>
        /// Requests the terminal and merchant identifiers. Unlike the other requests here, it takes
        /// no flgXml, calls ResPktProcess without one, and keeps its success flag directly in
        /// clsMem.Result rather than in a local variable.
        /// </summary>
        private clsMembers VFI_GetTidMid(clsMembers clsMem)
        {

                // As in the other requests, the flgWaitRes path returns early and skips
                // SetxmlResData.
                if (Settings.flgWaitRes == true)
                {
                try
                {
                    // TCP_GetTidMid takes only clsMem, so no XML flag reaches the TCP path for
                    // this request.
                    clsMem = TCP_GetTidMid(clsMem);
                    SetResData(clsMem);
                }
                catch (Exception e)
                { 
                    // If TCP_GetTidMid throws, clsMem is still the caller's object, and it
                    // receives the 99 code and the message.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = e.Message;
                    SetError(ref clsMem);
                    Trace("VFI_GetTidMid :" + e.ToString(), clsMem.VFI_TID);
                }
                return clsMem;
                }

            // Declared before the try so the finally block can use it as the SetxmlResData key.
            string VFI_ID = MsgType.CVFI_GetTidMid;

            try
                {
                Trace("VFI_GetTidMid Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                // The fixed Z1 text replaces whatever ValidateLicense wrote into VFI_RespMess
                // through ref.
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode="Z1";
                        clsMem.VFI_RespMess="Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // Because of operator precedence this reads as (!flgSysConfig) == true,
                        // which is the same test as !flgSysConfig in the other requests.
                        if (!flgSysConfig == true)
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                            else
                            {
                                clsMem.VFI_RespCode = "Z2";
                                clsMem.VFI_RespMess = "Error on Load settings.";
                                SetError(ref  clsMem);
                                Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            }
                        }

                        if (flgSysConfig)
                        {
                        // On a Z6 failure, Close_Port below still runs. It reads clsMem.Result,
                        // which on this path has not been set by the exchange and holds whatever
                        // value it had before.
                        if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetTidMid Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                            string ReqPkt =  VFI_ID + ",{0}," ;

                        // The packet that is sent is VFI_ID followed by a single comma, with no
                        // other field.
                        ReqPkt = VFI_ID + ",";

                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_GetTidMid Exchange pos error.", clsMem.VFI_TID);
                            // This method has no local flag, so the result is written straight to
                            // clsMem.Result, and Close_Port below reads it from there.
                            clsMem.Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem))
                        {
                            // ResPktProcess is called here without flgXml, using the overload that
                            // takes four arguments.
                            Trace("VFI_GetTidMid process error.", clsMem.VFI_TID);
                            clsMem.Result = false;
                        }
                        else
                        {
                            // This is the only place in the serial path where clsMem.Result
                            // becomes true.
                            clsMem.Result = true;
                        }
                    }

                // This three-argument Close_Port also receives clsMem by ref, so it can add to the
                // response fields.
                if (!Close_Port(ref Serial_Port, clsMem.Result, ref clsMem))
                    {
                        Trace("VFI_GetTidMid Disconnect Err", clsMem.VFI_TID);
                        // Clears a success flag set above when the port fails to close.
                        clsMem.Result = false;
                    }
                    else if (clsMem.Result)
                    {
                    Trace("VFI_GetTidMid Success", clsMem.VFI_TID);
                    }
                        }
                    }

                }
            catch (Exception excep)
                {
                    // An exception sets only the code and message, so clsMem.Result keeps whatever
                    // value it held when the exception was thrown.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref clsMem);
                    Trace("VFI_GetTidMid :" + excep.ToString(), clsMem.VFI_TID);
                }
            finally 
            {
                // No assignment follows the finally block. The caller gets clsMem.Result as set
                // above, or as SetxmlResData leaves it.
                SetxmlResData(VFI_ID, ref clsMem);
            }

            return clsMem;
        }

        /// <summary>
        /// Asks the terminal to reprint a receipt (request "21"), identified by
        /// VFI_OrgionalRcptNum.
        /// </summary>
        private clsMembers VFI_GetReprint(clsMembers clsMem,bool flgXml)
        {
                if (Settings.flgWaitRes ==true)
                {
                try
                {
                    // TCP_GetReprint receives flgXml, and the object it returns replaces clsMem
                    // before SetResData runs.
                    clsMem = TCP_GetReprint(clsMem, flgXml);
                    SetResData(clsMem);
                }
                catch (Exception e)
                { 
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = e.Message;
                    SetError(ref clsMem);
                    Trace("VFI_GetReprint :" + e.ToString(), clsMem.VFI_TID);
                }
                return clsMem;
                }

            // Starts false and becomes true only when the send, the response processing and the
            // port close all succeed.
            bool Result = false;
                string VFI_ID = MsgType.CVFI_Reprint;

                try
                {
                Trace("VFI_GetReprint Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                // If the license check fails, no settings load or port step runs and Close_Port is
                // not reached.
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode="Z1";
                        clsMem.VFI_RespMess="Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // This is the same shared flag the other requests use, so a successful
                        // load by any of them makes this request skip LoadSettings.
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                            else 
                            { 
                                clsMem.VFI_RespCode="Z2";
                                clsMem.VFI_RespMess="Error on Load settings.";
                                SetError(ref  clsMem);
                                Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            }
                           
                        }

                    if (flgSysConfig)
                    {
                    // On failure, Z6 is set without SetError, and the Close_Port call below runs
                    // with Result still false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetReprint Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                            // The receipt number sits between two commas. With a
                            // VFI_OrgionalRcptNum of "000123" the packet is VFI_ID + ",000123,". A
                            // null number concatenates as empty text and gives VFI_ID + ",,".
                            string ReqPkt = VFI_ID + "," + clsMem.VFI_OrgionalRcptNum + ",";

                        // Settings.Delay goes to SendReqPkt unchanged, and a failed send stops
                        // before any response is read.
                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_GetReprint Exchange pos error.", clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // No code is set here. Whatever ResPktProcess wrote into clsMem
                            // through ref describes the failure.
                            Trace("VFI_GetReprint process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                // Also runs when Open_Port failed, and in that case Result is still false.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_GetReprint Disconnect Err", clsMem.VFI_TID);
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_GetReprint Success", clsMem.VFI_TID);
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    // Only the code and message are set here. The local Result is copied into
                    // clsMem.Result after the finally block.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError(ref clsMem);
                    Trace("VFI_GetReprint :" + excep.ToString(), clsMem.VFI_TID);
                }

            finally
            {
                // Keyed by VFI_ID, as in VFI_KeyLogOn. The offer and invoice requests below use
                // CVFI_Imd_RptType2 instead.
                SetxmlResData(VFI_ID, ref clsMem);
            }

            // The flag is copied after SetxmlResData, so it overrides any Result value that call
            // might write.
            clsMem.Result = Result;

            return clsMem;
        }

        /// <summary>
        /// Sends VFI_DCC_OptIn together with VFI_AddInInfo1 under message type CVFI_Imd_DCC. On
        /// both paths it stores the XML response data under CVFI_Imd_RptType2.
        /// </summary>
        private clsMembers VFI_SelectedDCCOffer(clsMembers clsMem, bool flgXml)
        {
                if (Settings.flgWaitRes == true)
                {
            try
            {
                    clsMem = TCP_SelectDCCOffer(clsMem, flgXml);
                    // On this path SetxmlResData runs before SetResData. Both run only if
                    // TCP_SelectDCCOffer returns without throwing.
                    SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
                    SetResData(clsMem);
            }
            catch (Exception e)
            {
                // If TCP_SelectDCCOffer throws, neither SetxmlResData nor SetResData has run for
                // this request.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = e.Message;
                SetError(ref clsMem);
                Trace("VFI_GetDCCOffer :" + e.ToString(), clsMem.VFI_TID);
            }
                    return clsMem;
                }

            // Declared outside the try but assigned only after the port has opened.
            string ReqPkt;
                bool Result = false;
                // VFI_ID is the message type in the packet. The XML key in finally is a different
                // constant.
                string VFI_ID = MsgType.CVFI_Imd_DCC;  
                try
                {
                Trace("VFI_GetDCCOffer Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode="Z1";
                        clsMem.VFI_RespMess="Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // The parentheses make this the same negated test used by the other
                        // requests.
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                            else
                            {
                                clsMem.VFI_RespCode = "Z2";
                                clsMem.VFI_RespMess = "Error on Load settings.";
                                SetError(ref  clsMem);
                                Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                           
                        }

                    if (flgSysConfig)
                    {
                    // Z6 sets only the code and message, and Close_Port below still runs with
                    // Result false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetTidMid Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                        // Fields are separated by MessageFs instead of the comma used in the
                        // log-on, TID and reprint packets. The layout is VFI_ID, then AddInInfo1,
                        // then DCC_OptIn, each followed by one MessageFs. A null field
                        // concatenates as empty text and leaves two separators next to each other.
                        ReqPkt = VFI_ID + MessageFs.ToString() + clsMem.VFI_AddInInfo1 + MessageFs.ToString() + clsMem.VFI_DCC_OptIn + MessageFs.ToString();

                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            // At this point VFI_RespMess has just been set to "Send Error", so
                            // that text is what gets appended to the log line.
                            Trace("VFI_GetDCCOffer Exchange pos error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // No code is set here. Whatever ResPktProcess wrote into clsMem
                            // through ref stands.
                            Trace("VFI_GetDCCOffer process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                // Runs after every attempt to open the port, and a failed close forces Result to
                // false.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_GetDCCOffer Disconnect Err", clsMem.VFI_TID);
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_GetDCCOffer Success", clsMem.VFI_TID);
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    // The local Result keeps the value it had when the exception was thrown and is
                    // copied into clsMem.Result below.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref  clsMem);
                    Trace("VFI_GetDCCOffer :" + excep.ToString(), clsMem.VFI_TID);
                }
            finally
            {
                // The key is CVFI_Imd_RptType2, matching the flgWaitRes path above, rather than
                // VFI_ID.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }

            // Copied after finally, so this local value is what the caller sees in clsMem.Result.
            clsMem.Result = Result;

            return clsMem;
        }

        /// <summary>
        /// Sends the chosen instalment-plan tenor (request "I02") using VFI_EPP_TenorIndex. It
        /// has the same field layout and XML key as the currency-conversion request.
        /// </summary>
        private clsMembers VFI_SelectEPPOffer(clsMembers clsMem, bool flgXml)
        {
                if (Settings.flgWaitRes == true)
                {
            try
            {
                    // Here SetResData runs before SetxmlResData, which is the reverse of the order
                    // in VFI_SelectedDCCOffer.
                    clsMem = TCP_SelectEPPOffer(clsMem, flgXml);
                    SetResData(clsMem);
                    SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }
            catch (Exception e)
            {
                // If TCP_SelectEPPOffer throws, clsMem is still the object that was passed in, and
                // it receives the 99 code.
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = e.Message;
                SetError(ref clsMem);
                Trace("VFI_GetEPPOffer :" + e.ToString(), clsMem.VFI_TID);
            }
                    return clsMem;
                }

            string ReqPkt;
                bool Result = false;
                // This message type goes into the packet, while CVFI_Imd_RptType2 is the XML key
                // used in finally.
                string VFI_ID = MsgType.CVFI_Imd_EPP;

                try
                {
                Trace("VFI_GetEPPOffer Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                // The Z1 text overwrites whatever ValidateLicense wrote through ref, and the port
                // steps are skipped.
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode="Z1";
                        clsMem.VFI_RespMess="Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref  clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                           
                        }

                    if (flgSysConfig)
                    {
                    // Z6 sets only the code and message, and Close_Port still runs with Result
                    // false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetTidMid Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // VFI_EPP_TenorIndex takes the slot that VFI_DCC_OptIn fills in the DCC
                        // packet. For an AddInInfo1 of "A" and a tenor index of "3", VFI_ID is
                        // followed by MessageFs, "A", MessageFs, "3", MessageFs.
                        ReqPkt = VFI_ID + MessageFs.ToString() + clsMem.VFI_AddInInfo1 + MessageFs.ToString() + clsMem.VFI_EPP_TenorIndex + MessageFs.ToString();

                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_GetEPPOffer Exchange pos error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // ResPktProcess sets any failure detail in clsMem through ref, and no
                            // code is added here.
                            Trace("VFI_GetEPPOffer process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                // A failed close makes the request fail even after a successful exchange.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_GetEPPOffer Disconnect Err", clsMem.VFI_TID);
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_GetEPPOffer Success", clsMem.VFI_TID);
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    // The exception message becomes VFI_RespMess, and SetError is applied as on
                    // the other failure paths.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref  clsMem);
                    Trace("VFI_GetEPPOffer :" + excep.ToString(), clsMem.VFI_TID);
                }
            finally
            {
                // Uses the same CVFI_Imd_RptType2 key as the DCC, EPP confirmation and invoice
                // requests, not VFI_ID.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }

            clsMem.Result = Result;

            return clsMem;
        }

        /// <summary>
        /// Confirms an instalment tenor using message type CVFI_Imd_EPPSelection. Its serial packet
        /// carries the same AddInInfo1 and VFI_EPP_TenorIndex fields as VFI_SelectEPPOffer and
        /// differs from it only in the message type.
        /// </summary>
        private clsMembers VFI_ConfirmEPPOffer(clsMembers clsMem, bool flgXml)
        {
                if (Settings.flgWaitRes == true)
                {
            try
            {
                    // The object returned by TCP_ConfirmEPPOffer replaces clsMem before SetResData
                    // runs.
                    clsMem = TCP_ConfirmEPPOffer(clsMem, flgXml);
                    SetResData(clsMem);
                    // This path uses the single-argument SetxmlResData overload. It passes a local
                    // copy of CVFI_Imd_RptType2 by ref and does not pass clsMem, so the constant
                    // itself is not changed.
                    string CVFI = CVFI_Imd_RptType2;
                    SetxmlResData(ref  CVFI);
            }
            catch (Exception e)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = e.Message;
                SetError(ref clsMem);
                Trace("VFI_ConfirmEPPOffer :" + e.ToString(), clsMem.VFI_TID);
            }
                    return clsMem;
                }


            string ReqPkt;
                bool Result = false;
                // Goes into the packet, while the finally block keys the XML data on
                // CVFI_Imd_RptType2.
                string VFI_ID = MsgType.CVFI_Imd_EPPSelection;

                try
                {
                Trace("VFI_ConfirmEPPOffer Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                // On a license failure the settings and port steps are skipped, so Close_Port does
                // not run.
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                    SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        // Shares flgSysConfig with the other requests, so LoadSettings runs only
                        // until one of them succeeds.
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                            else
                            {
                                clsMem.VFI_RespCode = "Z2";
                                clsMem.VFI_RespMess = "Error on Load settings.";
                                SetError(ref  clsMem);
                                Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                           
                        }

                    if (flgSysConfig)
                    {
                    // Z6 sets no SetError here, and the Close_Port call below still runs with
                    // Result false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_ConfirmEPPOffer Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                        // Uses the same three-field MessageFs layout as VFI_SelectEPPOffer, with
                        // only the message type at the front being different.
                        ReqPkt = VFI_ID + MessageFs.ToString() + clsMem.VFI_AddInInfo1 + MessageFs.ToString() + clsMem.VFI_EPP_TenorIndex + MessageFs.ToString();

                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_ConfirmEPPOffer Exchange pos error.", clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // No code is set here, and any detail comes from what ResPktProcess
                            // wrote into clsMem.
                            Trace("VFI_ConfirmEPPOffer process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                // Close_Port receives the current Result, and a failed close resets it to false.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_ConfirmEPPOffer Disconnect Err", clsMem.VFI_TID);
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_ConfirmEPPOffer Success", clsMem.VFI_TID);
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref  clsMem);
                    Trace("VFI_ConfirmEPPOffer :" + excep.ToString(), clsMem.VFI_TID);
                }
            finally
            {
                // Runs on every serial outcome and uses the two-argument overload, unlike the TCP
                // path above.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
            }

            // Set after finally, so the caller sees this local flag.
            clsMem.Result = Result;
            return clsMem;
        }

        /// <summary>
        /// Sends VFI_EPPMerchantInvoiceNo under message type CVFI_Imd_MerchantInvoice. It follows
        /// the same serial sequence and XML key as the other EPP requests.
        /// </summary>
        private clsMembers VFI_EPPMerchantInvoice(clsMembers clsMem, bool flgXml)
        {
                if (Settings.flgWaitRes == true)
                {
            try
            {
                    // The object returned by TCP_EPPMerchantInvoice replaces clsMem, and this path
                    // then uses the single-argument SetxmlResData with a local copy of the key, as
                    // VFI_ConfirmEPPOffer does.
                    clsMem = TCP_EPPMerchantInvoice(clsMem,flgXml);
                    SetResData(clsMem);
                    string CVFI = CVFI_Imd_RptType2;
                    SetxmlResData(ref  CVFI);
            }
            catch (Exception e)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = e.Message;
                SetError(ref clsMem);
                Trace("VFI_EPPMerchantInvoice :" + e.ToString(), clsMem.VFI_TID);
            }
                    return clsMem;
                }


               string ReqPkt;
                bool Result = false;
                // The message type is sent in the packet, and CVFI_Imd_RptType2 remains the XML
                // key.
                string VFI_ID = MsgType.CVFI_Imd_MerchantInvoice;
                try
                {
                Trace("VFI_EPPMerchantInvoice Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                // The Z1 text replaces whatever ValidateLicense wrote through ref, and no port is
                // opened.
                if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);

                    }
                    else
                    {
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                        else
                        {
                            clsMem.VFI_RespCode = "Z2";
                            clsMem.VFI_RespMess = "Error on Load settings.";
                            SetError(ref  clsMem);
                            Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        }
                           
                        }

                    if (flgSysConfig)
                    {
                    // Z6 sets only the code and message, and Close_Port below still runs with
                    // Result false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_EPPMerchantInvoice Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                        // The layout is "I04", then AddInInfo1, then VFI_EPPMerchantInvoiceNo,
                        // each followed by MessageFs. The invoice number is sent exactly as given.
                        ReqPkt = VFI_ID + MessageFs.ToString() + clsMem.VFI_AddInInfo1 + MessageFs.ToString() + clsMem.VFI_EPPMerchantInvoiceNo + MessageFs.ToString();

                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_EPPMerchantInvoice Exchange pos error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem,flgXml))
                        {
                            // No code is set here, so the failure detail is whatever ResPktProcess
                            // left in clsMem.
                            Trace("VFI_EPPMerchantInvoice process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                // A failed close resets Result to false even after a successful exchange.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_EPPMerchantInvoice Disconnect Err", clsMem.VFI_TID);
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_EPPMerchantInvoice Success", clsMem.VFI_TID);
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref  clsMem);
                    Trace("VFI_EPPMerchantInvoice :" + excep.ToString(), clsMem.VFI_TID);
                }
                finally
                {
                // Keyed on CVFI_Imd_RptType2 and run on every serial outcome, including
                // exceptions.
                SetxmlResData(CVFI_Imd_RptType2, ref clsMem);
                }

            clsMem.Result = Result;
            return clsMem;
        }

        /// <summary>
        /// Reads terminal information (request "23"). This is the only request here that checks the
        /// terminal ID and runs VFI_InitTrans before sending.
        /// </summary>
        private clsMembers VFI_GetTerminalInfo(clsMembers clsMem, bool flgXml)
        {
                if (Settings.flgWaitRes == true)
                {
            try
            {
                    // TCP_GetTerminalInfo receives flgXml, and its result replaces clsMem before
                    // SetResData runs.
                    clsMem = TCP_GetTerminalInfo(clsMem, flgXml);
                    SetResData(clsMem);
            }
            catch (Exception e)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = e.Message;
                SetError(ref clsMem);
                Trace("VFI_GetTerminalInfo :" + e.ToString(), clsMem.VFI_TID);
            }
                    return clsMem;
                }


            // Starts empty because the packet is built only after VFI_InitTrans succeeds.
            string ReqPkt="";
                bool Result = false;
                // Used in the packet and also as the SetxmlResData key in finally.
                string VFI_ID = MsgType.CVFI_TerminalInfo;

                try
                {
                Trace("VFI_GetTerminalInfo Starts", clsMem.VFI_TID);
                ClearResData(ref clsMem);
                    // If the license check fails, neither the terminal ID check nor any port step
                    // runs.
                    if (!ValidateLicense(ref clsMem.VFI_RespMess))
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref  clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                        if (!(flgSysConfig == true))
                        {
                            if (LoadSettings()==true)
                            {
                                flgSysConfig = true;
                            }
                            else
                            {
                                clsMem.VFI_RespCode = "Z2";
                                clsMem.VFI_RespMess = "Error on Load settings.";
                                SetError(ref  clsMem);
                                Trace("Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            }
                           
                        }

                    if (flgSysConfig)
                    {
                    // ValidateTid receives VFI_TID by ref, so it can rewrite the terminal ID
                    // before the ID is sent or logged. On failure Z3 is set, and neither Open_Port
                    // nor Close_Port runs.
                    if (!ValidateTid(ref clsMem.VFI_TID))
                        {
                            clsMem.VFI_RespCode = "Z3";
                            clsMem.VFI_RespMess = "Terminal Number Missing";
                            SetError(ref  clsMem);
                        Trace("VFI_GetTerminalInfo Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                    {
                    // On failure Z6 is set without SetError, and Close_Port below still runs with
                    // Result false.
                    if (!Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem))
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                        Trace("VFI_GetAuth Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                    }
                    else
                        {
                        // The timestamp is set before VFI_InitTrans, which receives clsMem.
                        // The "MMddHHmm" format has no year or seconds; for example, 14 March at
                        // 15:30 gives "03141530".
                        clsMem.VFI_TxnDateTime = DateAndTime.Now.ToString("MMddHHmm");

                        // If VFI_InitTrans fails, nothing is sent, no error code is set here,
                        // and control still reaches Close_Port.
                        if(VFI_InitTrans(ref Serial_Port, ref clsMem))
                        {
                            // The packet is VFI_ID, a comma, the literal {0}, and a comma, the
                            // same layout as the log-on request. No formatting happens in this
                            // method.
                            ReqPkt = VFI_ID + ",{0},";

                        // Runs only after VFI_InitTrans has succeeded on the already open
                        // Serial_Port.
                        if (!SendReqPkt(ref Serial_Port, ReqPkt, ref clsMem, Settings.Delay))
                            {
                                clsMem.VFI_RespCode = "Z7";
                                clsMem.VFI_RespMess = "Send Error";
                                SetError(ref  clsMem);
                            Trace("VFI_GetTerminalInfo Exchange pos error." + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            Result = false;
                            }
                        else if (!ResPktProcess(Serial_Port, VFI_ID, Settings.TxnTimeout, ref clsMem, flgXml))
                        {
                            // No code is set here, so any detail is what ResPktProcess wrote into
                            // clsMem through ref.
                            Trace("VFI_GetTerminalInfo process error.", clsMem.VFI_TID);
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }

                    }
                    
                // Reached only after the TID check passes, and whether or not the port opened or
                // VFI_InitTrans succeeded.
                if (!Close_Port(ref Serial_Port, Result, ref clsMem))
                    {
                        Trace("VFI_GetTerminalInfo Disconnect Err", clsMem.VFI_TID);
                        // A failed close resets Result to false, and the response fields stay in
                        // clsMem.
                        Result = false;
                    }
                    else if (Result)
                    {
                    Trace("VFI_GetTerminalInfo Success", clsMem.VFI_TID);
                    }
                    }
                    }
                    }

                }
            catch (Exception excep)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = excep.Message;
                    SetError (ref clsMem);
                    Trace("VFI_GetTerminalInfo :" + excep.ToString(), clsMem.VFI_TID);
                }
            finally
            {
                // Keyed by VFI_ID and run on every serial outcome, including a Z3 terminal ID
                // failure.
                SetxmlResData(VFI_ID, ref clsMem);
            }

            // If VFI_InitTrans failed, Result was never set to true. The caller then gets false,
            // with whatever VFI_InitTrans wrote into clsMem.
            clsMem.Result = Result;
            return clsMem;
        }
        #endregion
    }
}
