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

        internal bool ValidateLicense(ref string RespMess) { throw new NotImplementedException(); }
        public void Install() { throw new NotImplementedException(); }
        public void Uninstall() { throw new NotImplementedException(); }
        public bool VFI_DoSetup() { throw new NotImplementedException(); }
        public bool VFI_DoSetup(ref string RespCode, ref string RespMess) { throw new NotImplementedException(); }
        public bool VFI_InitializeAll() { throw new NotImplementedException(); }
        public bool VFI_Initialize() { throw new NotImplementedException(); }
        public bool VFI_Deinitialize() { throw new NotImplementedException(); }
        public bool DeinitializePort() { throw new NotImplementedException(); }
        public bool SetSettings(string PortName, Int32 BaudRate, short Timeout, Int32 TxnTimeout, Int32 UploadTimeout, string TracePath, bool flgTrace, bool flgWaitRes, bool Delay, Int32 DelayTimeout) { throw new NotImplementedException(); }
        public bool GetSettings(ref string PortName, ref Int32 BaudRate, ref short Timeout, ref Int32 TxnTimeout, ref Int32 UploadTimeout, ref string TracePath, ref bool flgTrace, ref bool flgWaitRes, ref bool Delay, ref Int32 DelayTimeout) { throw new NotImplementedException(); }
    }
}
