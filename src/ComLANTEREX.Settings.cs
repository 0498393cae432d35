using System;
using System.Data;
using System.IO;
using System.Reflection;
using Microsoft.VisualBasic.CompilerServices;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// The Terminal rows of Settings.xml (TID, IP, Port): where the TCP path finds each terminal.
        /// </summary>
        internal DataTable TerminalTable = new DataTable();

        /// <summary>
        /// Remembers a successful licence check for this instance, as flgSysConfig remembers the
        /// loaded settings.
        /// </summary>
        private bool flgLicense;

        private const string SettingsFile = "\\Settings.xml";
        private const string LicenseFile = "\\LANTEREX.lic";

        /// <summary>
        /// Every job reads Settings.flgWaitRes before its own LoadSettings call, so the settings are
        /// loaded once here.
        /// </summary>
        public ComLANTEREX()
        {
            if (LoadSettings())
                flgSysConfig = true;
        }

        /// <summary>
        /// The folder of this library, without a trailing separator.
        /// </summary>
        internal string GetCurrPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Fills Settings and the terminal table from Settings.xml in the library folder. Returns
        /// false when the file is missing or cannot be read.
        /// </summary>
        internal bool LoadSettings()
        {
            DataSet objDSSetup = new DataSet();
            try
            {
                string strFilePath = GetCurrPath() + SettingsFile;
                if (!File.Exists(strFilePath))
                    return false;

                objDSSetup.ReadXml(strFilePath);
                DataRow objDR_Setup = objDSSetup.Tables["Setting"].Rows[0];

                Settings.PortName = Conversions.ToString(objDR_Setup["PortName"]);
                Settings.BaudRate = Conversions.ToInteger(objDR_Setup["BaudRate"]);
                Settings.Timeout = Conversions.ToShort(objDR_Setup["Timeout"]);
                Settings.TxnTimeout = Conversions.ToShort(objDR_Setup["TxnTimeout"]);
                Settings.UploadTimeout = Conversions.ToShort(objDR_Setup["UploadTimeout"]);
                Settings.Delay = Conversions.ToBoolean(objDR_Setup["Delay"]);
                Settings.DelayTimeout = Conversions.ToInteger(objDR_Setup["DelayTimeout"]);
                Settings.Trace = Conversions.ToBoolean(objDR_Setup["Trace"]);
                Settings.TracePath = Path.Combine(GetCurrPath(), Conversions.ToString(objDR_Setup["TracePath"]));
                Settings.flgWaitRes = Conversions.ToBoolean(objDR_Setup["flgWaitRes"]);
                Settings.flgDoEvent = Conversions.ToBoolean(objDR_Setup["flgDoEvent"]);
                Settings.SleepTime = Conversions.ToInteger(objDR_Setup["SleepTime"]);
                Settings.HSTimeout = Conversions.ToInteger(objDR_Setup["HSTimeout"]);
                Settings.flgLServer = Conversions.ToBoolean(objDR_Setup["flgLServer"]);
                Settings.LocalPort = Conversions.ToInteger(objDR_Setup["LocalPort"]);

                if (objDSSetup.Tables.Contains("Terminal"))
                    TerminalTable = objDSSetup.Tables["Terminal"];
                return true;
            }
            catch (Exception ex)
            {
                Trace("LoadSettings Err:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads the licence file from the library folder into Settings.LICData and checks that it
        /// was issued for this machine. A missing or foreign licence returns false with the reason
        /// in RespMess.
        /// </summary>
        internal bool ValidateLicense(ref string RespMess)
        {
            if (flgLicense)
                return true;
            try
            {
                string strFilePath = GetCurrPath() + LicenseFile;
                if (!File.Exists(strFilePath))
                {
                    RespMess = "Licence file not found: " + strFilePath;
                    return false;
                }
                Settings.LICData = File.ReadAllText(strFilePath).Trim();
                if (!string.Equals(Settings.LICData, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    RespMess = "Licence not issued for this machine.";
                    return false;
                }
                flgLicense = true;
                return true;
            }
            catch (Exception ex)
            {
                RespMess = ex.Message;
                Trace("ValidateLicense Err:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Writes the default Settings.xml into the library folder when none is there.
        /// </summary>
        public void Install()
        {
            try
            {
                string strFilePath = GetCurrPath() + SettingsFile;
                if (File.Exists(strFilePath))
                    return;
                using (Stream objDefault = typeof(ComLANTEREX).Assembly.GetManifestResourceStream("LANTEREX.Settings.xml"))
                using (FileStream objFileWrite = File.Create(strFilePath))
                {
                    objDefault.CopyTo(objFileWrite);
                }
            }
            catch (Exception ex)
            {
                Trace("Install Err:" + ex.Message);
            }
        }

        /// <summary>
        /// Removes the files that the library wrote into its folder.
        /// </summary>
        public void Uninstall()
        {
            try
            {
                File.Delete(GetCurrPath() + SettingsFile);
                File.Delete(GetCurrPath() + "\\TerminalInfo.xml");
            }
            catch (Exception ex)
            {
                Trace("Uninstall Err:" + ex.Message);
            }
        }

        /// <summary>
        /// Reloads the settings from Settings.xml.
        /// </summary>
        public bool VFI_DoSetup()
        {
            ClearResData();
            flgSysConfig = false;
            if (!LoadSettings())
            {
                VFI_RespCode = "Z2";
                VFI_RespMess = "Error on Load settings.";
                Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
                return false;
            }
            flgSysConfig = true;
            VFI_RespCode = "00";
            return true;
        }

        public bool VFI_DoSetup(ref string RespCode, ref string RespMess)
        {
            return WithResponse(VFI_DoSetup, ref RespCode, ref RespMess);
        }

        /// <summary>
        /// The licence check and the settings load that every job begins with.
        /// </summary>
        public bool VFI_Initialize()
        {
            ClearResData();
            if (!ValidateLicense(ref VFI_RespMess))
            {
                VFI_RespCode = "Z1";
                VFI_RespMess = "Error on Load lic." + GetCurrPath();
                Trace("VFI_Initialize Err:" + VFI_RespMess, VFI_TID);
                return false;
            }
            if (!flgSysConfig)
            {
                if (LoadSettings())
                {
                    flgSysConfig = true;
                }
                else
                {
                    VFI_RespCode = "Z2";
                    VFI_RespMess = "Error on Load settings.";
                    Trace("Error on Load Setting " + VFI_RespMess, VFI_TID);
                    return false;
                }
            }
            VFI_RespCode = "00";
            return true;
        }

        public bool VFI_InitializeAll()
        {
            return VFI_Initialize() && InitializePort();
        }

        public bool VFI_Deinitialize()
        {
            return DeinitializePort();
        }

        /// <summary>
        /// The counterpart of InitializePort: closes the serial port it holds, or ends the TCP
        /// listener thread.
        /// </summary>
        public bool DeinitializePort()
        {
            try
            {
                if (Settings.HSTimeout > 0)
                {
                    return Close_Port(ref Serial_Port);
                }
                if (SockTrd != null)
                {
                    StopReceive = true;
                    SockTrd.Join();
                    SockTrd = null;
                    StopReceive = false;
                    Trace("PORT Deinitialized.");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace("DeinitializePort Err:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Carries the ten values into Settings. flgSysConfig is set, so that the next job does not
        /// reload Settings.xml over them. A timeout that does not fit a short returns false.
        /// </summary>
        public bool SetSettings(string PortName, Int32 BaudRate, short Timeout, Int32 TxnTimeout, Int32 UploadTimeout, string TracePath, bool flgTrace, bool flgWaitRes, bool Delay, Int32 DelayTimeout)
        {
            try
            {
                Settings.TxnTimeout = Convert.ToInt16(TxnTimeout);
                Settings.UploadTimeout = Convert.ToInt16(UploadTimeout);
                Settings.PortName = PortName;
                Settings.BaudRate = BaudRate;
                Settings.Timeout = Timeout;
                Settings.TracePath = TracePath;
                Settings.Trace = flgTrace;
                Settings.flgWaitRes = flgWaitRes;
                Settings.Delay = Delay;
                Settings.DelayTimeout = DelayTimeout;
                flgSysConfig = true;
                return true;
            }
            catch (Exception ex)
            {
                Trace("SetSettings Err:" + ex.Message);
                return false;
            }
        }

        public bool GetSettings(ref string PortName, ref Int32 BaudRate, ref short Timeout, ref Int32 TxnTimeout, ref Int32 UploadTimeout, ref string TracePath, ref bool flgTrace, ref bool flgWaitRes, ref bool Delay, ref Int32 DelayTimeout)
        {
            PortName = Settings.PortName;
            BaudRate = Settings.BaudRate;
            Timeout = Settings.Timeout;
            TxnTimeout = Settings.TxnTimeout;
            UploadTimeout = Settings.UploadTimeout;
            TracePath = Settings.TracePath;
            flgTrace = Settings.Trace;
            flgWaitRes = Settings.flgWaitRes;
            Delay = Settings.Delay;
            DelayTimeout = Settings.DelayTimeout;
            return true;
        }
    }
}
