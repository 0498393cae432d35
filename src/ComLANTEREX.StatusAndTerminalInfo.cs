/*
 * Checks the terminal connection, cancels a running transaction, and keeps merchant details in a
 * TerminalInfo.xml file in the component's directory. VFI_Status and VFI_TxnCancel hand off to
 * their TCP_ counterparts when Settings.flgWaitRes is set. Otherwise they validate the license,
 * load settings once per instance through flgSysConfig, and use Serial_Port. A failed step records
 * a Z code and stops the later steps without throwing. SaveInfo pulls merchant values out of an
 * XML string with getNode and SaveTermInfo writes them to the file, which CreateInfoFile seeds
 * from a template when it is absent; GetTerminalInfo reads them back.
 */
using System;
using Microsoft.CSharp;
using Microsoft.VisualBasic.CompilerServices;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.IO.Ports;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {

        #region "VFI Functions"

        private clsMembers VFI_Status(clsMembers clsMem)
        {

            // The TCP path builds the "CS" reply and copies it onto the component itself. An
            // exception becomes code 99.
            if (Settings.flgWaitRes)
            {
                try
                {

                    clsMem = TCP_Status(clsMem);
                    SetxmlResData("CS", ref clsMem);
                    SetResData(clsMem);

                    return clsMem;
                }
                catch (Exception ex)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = ex.Message;
                    SetError(ref clsMem);
                    Trace("VFI_TermStatus :" + ex.ToString(), clsMem.VFI_TID);
                }
                return clsMem;
            }
            else
            {

                bool blnRes = false;
                bool blnProceed = true;

                try
                {
                    Trace("VFI_TermStatus Starts", clsMem.VFI_TID);

                    // Clears any earlier reply values but keeps request fields such as VFI_TID for
                    // the traces below.
                    ClearResData(ref clsMem);

                    // Each failed check sets a Z code and clears blnProceed, so later steps are
                    // skipped. The finally block still builds the reply.
                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        blnProceed = false;
                    }



                    if (blnProceed && flgSysConfig == false)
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
                            blnProceed = false;
                        }
                    }


                    if (blnProceed)
                    {
                        // Failing to open the port is reported as Z6, "Port Error".
                        if (Open_Port(ref Serial_Port, Settings.PortName, Settings.BaudRate, ref clsMem) == false)
                        {
                            clsMem.VFI_RespCode = "Z6";
                            clsMem.VFI_RespMess = "Port Error";
                            Trace("VFI_TermStatus Connect Error." + clsMem.VFI_RespMess, clsMem.VFI_TID);

                        }
                        else
                        {
                            // The MMddHHmm format gives eight digits: month, day, hour and minute.
                            clsMem.VFI_TxnDateTime = System.DateTime.Now.ToString("MMddHHmm");
                            // The handshake alone decides success. On success the code becomes 00
                            // and the "CS" XML is built from clsMem.
                            if (VFI_InitTrans(ref Serial_Port, ref clsMem))
                            {
                                clsMem.VFI_RespCode = "00";
                                clsMem.VFI_RespMess = "Connection Success";
                                clsMem.VFI_XmlRespData = GenerateXml(clsMem, null, 0, "CS");
                                blnRes = true;
                            }
                        }


                        // Close_Port runs after every open attempt, successful or not. A failed
                        // close turns an otherwise successful check into false.
                        if (Close_Port(ref Serial_Port, blnRes, ref clsMem) == false)
                        {
                            Trace("VFI_TermStatus Disconnect Err", clsMem.VFI_TID);
                            blnRes = false;
                        }
                        else if (blnRes)
                        {
                            Trace("VFI_TermStatus Success", clsMem.VFI_TID);
                        }
                    }

                }
                catch (Exception ex)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = ex.Message;
                    SetError(ref clsMem);
                    Trace("VFI_TermStatus :" + ex.ToString(), clsMem.VFI_TID);
                }
                finally
                {
                    // Runs on every path, early failures and exceptions included, so a reply is
                    // always built.
                    SetxmlResData("CS", ref clsMem);
                }

                // True only when the handshake succeeded and the port closed without error.
                clsMem.Result = blnRes;
                return clsMem;
            }
        }
        /// <summary>
        /// Cancel the transaction
        /// </summary>
        /// <returns>True/False</returns>
        public bool VFI_TxnCancel(clsMembers clsMem)
        {
            // The TCP path reports only clsMem.Result. An exception records code 99 and returns
            // false.
            if (Settings.flgWaitRes)
            {

                try
                {
                    clsMem = TCP_TxnCancel(clsMem);
                    return clsMem.Result;
                }
                catch (Exception ex)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = ex.Message;
                    SetError(ref clsMem);
                    Trace("VFI_TxnCancel :" + ex.ToString(), clsMem.VFI_TID);
                }
                return false;
            }
            else
            {

                bool blnRes = false;
                bool blnProceed = true;
                string strCmdCode;

                strCmdCode = MsgType.CVFI_TxnCancel;

                try
                {
                    //---Assigns the Cancel flag to identify cancel Transaction 
                    flgCancel = true;
                    Trace("VFI_TxnCancel Starts", clsMem.VFI_TID);
                    // A generic failure is set first, so any path that sets no code of its own
                    // still reports 99. The license check may replace the message through its ref
                    // argument.
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = "System Error";

                    if (ValidateLicense(ref clsMem.VFI_RespMess) == false)
                    {
                        clsMem.VFI_RespCode = "Z1";
                        clsMem.VFI_RespMess = "Error on Load lic.";
                        SetError(ref clsMem);
                        Trace("VFI_TxnCancel Error on Load lic " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        blnProceed = false;
                    }

                    if (blnProceed && flgSysConfig == false)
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
                            Trace("VFI_TxnCancel Error on Load Setting " + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            blnProceed = false;
                        }
                    }

                    // The receipt number is passed by ref, so the validator can rewrite it before
                    // it is sent. A failure gives Z5.
                    if (blnProceed && ValidateECRRcptNum(ref clsMem.VFI_ECRRcptNum) == false)
                    {
                        clsMem.VFI_RespCode = "Z5";
                        clsMem.VFI_RespMess = "ECR Receipt Number is must";
                        SetError(ref clsMem);
                        Trace("VFI_TxnCancel Err :" + clsMem.VFI_RespMess, clsMem.VFI_TID);
                        blnProceed = false;
                    }

                    if (blnProceed)
                    {
                        // This path opens and closes no port; it sends on Serial_Port as it
                        // stands, waiting Settings.Delay.
                        if (SendReqPkt(ref Serial_Port, strCmdCode, ref clsMem, Settings.Delay) == false)
                        {
                            Trace("VFI_TxnCancel Exchange pos error." + clsMem.VFI_RespCode + clsMem.VFI_RespMess, clsMem.VFI_TID);
                            blnRes = false;
                        }
                        else
                        {
                            blnRes = true;
                        }
                        Trace("VFI_TxnCancel Success", clsMem.VFI_TID);
                    }


                }
                catch (Exception ex)
                {
                    clsMem.VFI_RespCode = "99";
                    clsMem.VFI_RespMess = ex.Message;
                    SetError(ref clsMem);
                    Trace("VFI_TxnCancel :" + ex.ToString(), clsMem.VFI_TID);
                }

                // Reached on every path, because the catch does not rethrow, so the cancel flag
                // never stays set after this call.
                flgCancel = false;
                return blnRes;

            }
        }
        #endregion
        #region "myFunctions"

        /// <summary>
        /// Returns true with all five outputs empty when the file is absent. Otherwise it reads the
        /// first row of the first table. A missing table, row or column throws, is traced, and
        /// returns false, possibly with some outputs already set.
        /// </summary>
        private bool GetTerminalInfo(ref string MerchantName, ref string MerchantAddressLine1, ref string MerchantAddressLine2, ref string MerchantAddressLine3, ref string APPVersion)
        {
            bool blnRes = false;
            string strFilePath;
            DataSet objDSSetup = new DataSet();

            try
            {

                strFilePath = GetCurrPath() + "\\TerminalInfo.xml";

                if (!System.IO.File.Exists(strFilePath))
                {
                    MerchantName = "";
                    MerchantAddressLine1 = "";
                    MerchantAddressLine2 = "";
                    MerchantAddressLine3 = "";
                    APPVersion = "";
                }
                else
                {
                    objDSSetup.ReadXml(strFilePath);

                    DataRow objDR_Setup = objDSSetup.Tables[0].Rows[0];


                    MerchantName = Conversions.ToString(objDR_Setup["MerchantName"]);
                    MerchantAddressLine1 = Conversions.ToString(objDR_Setup["MerchantAddressLine1"]);
                    MerchantAddressLine2 = Conversions.ToString(objDR_Setup["MerchantAddressLine2"]);
                    MerchantAddressLine3 = Conversions.ToString(objDR_Setup["MerchantAddressLine3"]);
                    APPVersion = Conversions.ToString(objDR_Setup["APPVersion"]);
                }
                blnRes = true;
            }
            catch (Exception ex)
            {
                Trace("GetTerminalInfo" + ex.Message, VFI_TID);
                Trace("GetTerminalInfo" + ex.ToString(), VFI_TID);
            }

            return blnRes;
        }
        private void SaveTermInfo(string MerchantName, string MerchantAddressLine1, string MerchantAddressLine2, string MerchantAddressLine3, string APPVersion)
        {
            DataSet objDSSetup = new DataSet();

            string strFilePath;
            try
            {

                strFilePath = GetCurrPath() + "\\TerminalInfo.xml";

                if (!System.IO.File.Exists(strFilePath))
                {
                    // Creates the one-row template, so the read below always finds a table.
                    CreateInfoFile(strFilePath);
                }
                objDSSetup.ReadXml(strFilePath);
                foreach (DataRow objDR_Setup in objDSSetup.Tables[0].Rows)
                {
                    if (!string.IsNullOrEmpty(MerchantName))
                        objDR_Setup["MerchantName"] = MerchantName;
                    if (!string.IsNullOrEmpty(MerchantAddressLine1))
                        objDR_Setup["MerchantAddressLine1"] = MerchantAddressLine1;
                    objDR_Setup["MerchantAddressLine2"] = MerchantAddressLine2;
                    objDR_Setup["MerchantAddressLine3"] = MerchantAddressLine3;
                    if (!string.IsNullOrEmpty(APPVersion))
                        objDR_Setup["APPVersion"] = APPVersion;
                }

                // Rewrites the whole file from the DataSet.
                objDSSetup.WriteXml(strFilePath);
            }
            catch (Exception ex)
            {
                Trace("SaveInfo" + ex.Message, VFI_TID);
                Trace("SaveInfo" + ex.ToString(), VFI_TID);
            }
        }

        private void SaveInfo(string XmlData)
        {
            try
            {
                // Null or empty input returns without touching the file.
                if (XmlData == null)
                {
                    return;
                }
                if (XmlData.Length < 1)
                {
                    return;
                }
                string MerchantName = "";
                string MerchantAddressLine1 = "";
                string MerchantAddressLine2 = "";
                string MerchantAddressLine3 = "";
                string APPVersion = "";
                // A tag missing from the input yields an empty string, which SaveTermInfo then
                // handles by its per-column rules.
                MerchantName = getNode(XmlData, "MerchantName");
                MerchantAddressLine1 = getNode(XmlData, "MerchantAddressLine1");
                MerchantAddressLine2 = getNode(XmlData, "MerchantAddressLine2");
                MerchantAddressLine3 = getNode(XmlData, "MerchantAddressLine3");
                APPVersion = getNode(XmlData, "AppVersion");
                SaveTermInfo(MerchantName, MerchantAddressLine1, MerchantAddressLine2, MerchantAddressLine3, APPVersion);

            }
            catch (Exception ex)
            {
                Trace("SaveInfox" + ex.Message, VFI_TID);
                Trace("SaveInfox" + ex.ToString(), VFI_TID);
            }
        }
        /// <summary>
        /// A plain text search, not an XML parse. It finds the first "&lt;tag&gt;" and returns the
        /// text up to the next '&lt;'. For "&lt;MerchantName&gt;Shop&lt;/MerchantName&gt;", the
        /// index moves past the 14-character opening tag and "Shop" is returned. A missing tag, or
        /// no later '&lt;', yields an empty string, and entities are left undecoded.
        /// </summary>
        private string getNode(string strData, string strTag)
        {
            string strResult;

            int i;
            strResult = "";
            try
            {
                i = strData.IndexOf("<" + strTag + ">");

                if (i >= 0)
                {
                    // Skips the tag name plus its two angle brackets; an overflow throws and also
                    // yields an empty string.
                    i = checked(i + (strTag.Length + 2));
                    strData = strData.Substring(i);
                    i = strData.IndexOf("<");

                    if (i >= 0)
                    {
                        strResult = strData.Substring(0, i);
                    }
                }
            }
            catch (Exception ex)
            {

            }
            return strResult;
        }
        private bool CreateInfoFile(string strPath)
        {
            StreamWriter objFileWrite = null;

            String strData;
            bool blnRes = false;

            try
            {

                // The element names match the columns GetTerminalInfo and SaveTermInfo use, and
                // the single TerminalInfo row becomes Tables[0].Rows[0].
                strData = "<?xml version=\"1.0\" standalone=\"yes\"?><NewDataSet> <TerminalInfo> <MerchantName></MerchantName> <MerchantAddressLine1></MerchantAddressLine1> <MerchantAddressLine2></MerchantAddressLine2> <MerchantAddressLine3></MerchantAddressLine3> <APPVersion></APPVersion> </TerminalInfo> </NewDataSet>";
                // The false argument overwrites any existing file instead of appending to it.
                objFileWrite = new StreamWriter(strPath, false);
                objFileWrite.Write(strData);
                objFileWrite.Flush();
                objFileWrite.Close();
                blnRes = true;
            }
            catch (Exception ex)
            {

            }

            try
            {
                objFileWrite.Dispose();
            }
            catch (Exception ex)
            {

            }



            return blnRes;

        }
        #endregion
    }
}
