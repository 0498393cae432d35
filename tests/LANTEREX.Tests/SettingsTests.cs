/*
 * Checks settings handling: the SetSettings/GetSettings round trip, VFI_DoSetup reading
 * Settings.xml, the licence refusal, and Install/Uninstall writing and removing the file. Tests
 * that change Settings.xml run inside WithSettingsFile, which restores its text afterwards,
 * because JobTests and LinkTests read the same file.
 */
using System.IO;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class SettingsTests
    {
        static readonly string LibDir = Path.GetDirectoryName(typeof(ComLANTEREX).Assembly.Location);
        /// <summary>
        /// Settings.xml lies in the same directory as the library assembly.
        /// </summary>
        static readonly string SettingsPath = Path.Combine(LibDir, "Settings.xml");

        static void WithSettingsFile(System.Action body)
        {
            // Throws before running body if the file is missing. Otherwise the saved text is
            // written back in finally, even if body throws.
            string saved = File.ReadAllText(SettingsPath);
            try { body(); }
            finally { File.WriteAllText(SettingsPath, saved); }
        }

        [Fact]
        public void SetSettings_then_GetSettings_gives_back_the_values_and_refuses_a_timeout_past_short()
        {
            var com = new ComLANTEREX();
            // The order is port, baud, timeout, transaction and upload timeouts, trace path,
            // flgTrace, flgWaitRes, delay flag and delay timeout.
            Assert.True(com.SetSettings("/dev/ttyUSB3", 19200, 7, 90, 240, "/tmp/lx", true, false, true, 2));

            string port = null, trace = null; int baud = 0, txn = 0, upload = 0, delayTimeout = 0; short timeout = 0;
            // flgWaitRes starts true, so reading back false proves GetSettings wrote it.
            bool flgTrace = false, flgWaitRes = true, delay = false;
            Assert.True(com.GetSettings(ref port, ref baud, ref timeout, ref txn, ref upload, ref trace, ref flgTrace, ref flgWaitRes, ref delay, ref delayTimeout));
            Assert.Equal(new object[] { "/dev/ttyUSB3", 19200, (short)7, 90, 240, "/tmp/lx", true, false, true, 2 },
                new object[] { port, baud, timeout, txn, upload, trace, flgTrace, flgWaitRes, delay, delayTimeout });

            // A transaction timeout of 40000 is past short.MaxValue (32767), so SetSettings
            // refuses it.
            Assert.False(com.SetSettings("/dev/ttyUSB3", 19200, 7, 40000, 240, "/tmp/lx", true, false, true, 2));
        }

        [Fact]
        public void DoSetup_loads_the_written_Settings_xml_and_answers_Z2_when_it_is_missing()
        {
            WithSettingsFile(() =>
            {
                // Each Replace only takes effect if the file holds exactly these elements,
                // TxnTimeout 180 and flgWaitRes true.
                string xml = File.ReadAllText(SettingsPath).Replace("<TxnTimeout>180</TxnTimeout>", "<TxnTimeout>45</TxnTimeout>")
                    .Replace("<flgWaitRes>true</flgWaitRes>", "<flgWaitRes>false</flgWaitRes>");
                File.WriteAllText(SettingsPath, xml);
                var com = new ComLANTEREX();
                string code = "", mess = "";
                // DoSetup rereads the edited file into a fresh component.
                Assert.True(com.VFI_DoSetup(ref code, ref mess));

                string port = null, trace = null; int baud = 0, txn = 0, upload = 0, delayTimeout = 0; short timeout = 0;
                bool flgTrace = false, flgWaitRes = true, delay = false;
                com.GetSettings(ref port, ref baud, ref timeout, ref txn, ref upload, ref trace, ref flgTrace, ref flgWaitRes, ref delay, ref delayTimeout);
                Assert.Equal(45, txn);
                Assert.False(flgWaitRes);

                // Deleting the file makes DoSetup answer Z2; WithSettingsFile writes it back
                // afterwards.
                File.Delete(SettingsPath);
                Assert.False(com.VFI_DoSetup(ref code, ref mess));
                Assert.Equal("Z2", code);
            });
        }

        [Fact]
        public void A_job_without_a_licence_answers_Z1()
        {
            var com = new ComLANTEREX();
            string code = "", mess = "";
            // No licence flag is set here, so the job is refused with Z1 before any connection.
            Assert.False(com.VFI_Settle("00000001", ref code, ref mess));
            Assert.Equal("Z1", code);
            Assert.StartsWith("Error on Load lic.", mess);
            // VFI_Initialize is refused the same way and leaves Z1 in RespCode.
            Assert.False(com.VFI_Initialize());
            Assert.Equal("Z1", com.GetSet_VFI_RespCode);
        }

        [Fact]
        public void Install_writes_Settings_xml_where_none_is_and_Uninstall_removes_it()
        {
            WithSettingsFile(() =>
            {
                var com = new ComLANTEREX();
                // Uninstall removes the file, Install writes a default one containing <Setting>,
                // and WithSettingsFile then restores the original text.
                com.Uninstall();
                Assert.False(File.Exists(SettingsPath));
                com.Install();
                Assert.Contains("<Setting>", File.ReadAllText(SettingsPath));
            });
        }
    }
}
