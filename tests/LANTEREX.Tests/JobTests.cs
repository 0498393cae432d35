/*
 * Runs every ComLANTEREX job end to end against Terminal.exe, which is started under mono as a
 * child process. A class fixture starts one listening terminal for the whole class. Each test's
 * constructor grants the licence and points terminal 00000001's settings row at that terminal's
 * port, using reflection on private fields. Tests then call a VFI_ job, check the returned code
 * and message, and read results from the GetSet_ properties; several jobs act on a sale made just
 * before by its receipt number. Failure tests retarget the port to nothing or to a silent
 * listener, or switch the component to serial or listener mode.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    /// <summary>
    /// The stand-in terminal (stubs/Terminal), run by mono with the given link arguments; it waits
    /// 1 s for the card, so that a cancel can come meanwhile.
    /// </summary>
    public class TerminalProcess : IDisposable
    {
        /// <summary>
        /// The mono child process; Dispose kills it.
        /// </summary>
        readonly Process proc;

        /// <summary>
        /// Blocks until the child prints the line READY, or throws after 30 s, so no job dials
        /// before the terminal accepts connections. link is passed through as command-line
        /// arguments ahead of "--wait 1000".
        /// </summary>
        public TerminalProcess(string link)
        {
            Link = link;
            // Terminal.exe must sit in the same directory as the test assembly.
            string exe = Path.Combine(Path.GetDirectoryName(typeof(TerminalProcess).Assembly.Location), "Terminal.exe");
            proc = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + link + " --wait 1000")
                { UseShellExecute = false, RedirectStandardOutput = true }
            };
            var ready = new ManualResetEventSlim();
            // Runs on a reader thread once BeginOutputReadLine starts. It is attached before
            // reading begins, so the READY line cannot be missed.
            proc.OutputDataReceived += (s, e) => { if (e.Data == "READY") ready.Set(); };
            proc.Start();
            proc.BeginOutputReadLine();
            if (!ready.Wait(30000))
                throw new Exception("stand-in terminal did not start");
        }

        public readonly string Link;
        /// <summary>
        /// Takes the text after the last space. For "--listen 5000" this yields 5000; it is read
        /// only for the fixture's --listen form.
        /// </summary>
        public int Port => int.Parse(Link.Substring(Link.LastIndexOf(' ') + 1));

        /// <summary>
        /// Binding port 0 lets the operating system pick an unused loopback port. The port is read
        /// and released before return, so it is only likely, not certain, to stay free.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill throws if the process has already exited. That is ignored so the handle is
            // still disposed.
            try { proc.Kill(); } catch (Exception) { }
            proc.Dispose();
        }
    }

    /// <summary>
    /// The terminal that the TCP client mode tests dial.
    /// </summary>
    public sealed class ListeningTerminal : TerminalProcess
    {
        /// <summary>
        /// "--listen &lt;free port&gt;" makes the terminal wait for the library to dial it, which
        /// is the TCP client mode.
        /// </summary>
        public ListeningTerminal() : base("--listen " + FreePort()) { }
    }

    /// <summary>
    /// Jobs end to end against the stand-in terminal, over TCP client mode unless the test says
    /// otherwise: the library dials the terminal for each job. Settings.xml beside the test dll
    /// maps TID 00000001 to 127.0.0.1; each test sets the port.
    /// </summary>
    public class JobTests : IClassFixture<ListeningTerminal>
    {
        /// <summary>
        /// Must match the only terminal listed in Settings.xml beside the test dll.
        /// </summary>
        const string Tid = "00000001";
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly ComLANTEREX com = new ComLANTEREX();
        /// <summary>
        /// Passed by ref to each job and overwritten by it. Each test instance starts them empty,
        /// which the listener test's polling loop relies on.
        /// </summary>
        string code = "", msg = "";

        /// <summary>
        /// xUnit builds a new JobTests, and so a new component, for every test. The fixture
        /// terminal is shared, so its batch and the receipts it remembers persist across tests.
        /// </summary>
        public JobTests(ListeningTerminal terminal)
        {
            // Setting the private flgLicense makes jobs skip the Z1 licence refusal that
            // SettingsTests and ResponseTests expect.
            typeof(ComLANTEREX).GetField("flgLicense", Hidden).SetValue(com, true);
            SetPort(terminal.Port);
        }

        void SetPort(int port)
        {
            // Row 0 of the private TerminalTable is the Settings.xml entry for Tid; only its Port
            // column is changed.
            var table = (DataTable)typeof(ComLANTEREX).GetField("TerminalTable", Hidden).GetValue(com);
            table.Rows[0]["Port"] = port.ToString();
        }

        void Setting(string name, object value)
        {
            object settings = typeof(ComLANTEREX).GetField("Settings", Hidden).GetValue(com);
            // Writes a private field of the private Settings object. The value's type must match
            // the field exactly, so Timeout needs a short.
            settings.GetType().GetField(name, Hidden).SetValue(settings, value);
        }

        // A receipt number not used by another test of this run.
        static int next = (int)(DateTime.Now.Ticks % 100000) * 10;
        /// <summary>
        /// If Ticks % 100000 is 4321, next starts at 43210 and the first receipt is "43211".
        /// Interlocked keeps receipts distinct even when tests call this from several threads.
        /// </summary>
        static string Receipt() => Interlocked.Increment(ref next).ToString();

        /// <summary>
        /// Runs a type "1" sale, asserts approval, and returns its receipt number for later void,
        /// status, reprint or offer jobs.
        /// </summary>
        string Sale(string amount)
        {
            string ecr = Receipt();
            Assert.True(com.VFI_GetAuth("1", Tid, amount, "0", "", ecr, ref code, ref msg));
            Assert.Equal("00", code);
            return ecr;
        }

        [Fact]
        public void Sale_is_approved_with_the_amount_and_receipt_echoed_after_an_instruction()
        {
            string ecr = Receipt(), shown = null;
            // The event receives the terminal's instruction text while the job runs.
            com.getPOSCurrentInstruction += text => shown = text;
            // The arguments are the transaction type, terminal, amount, a second amount, an
            // original receipt (empty here) and the new receipt number.
            Assert.True(com.VFI_GetAuth("1", Tid, "1250", "0", "", ecr, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("APPROVED", msg);
            Assert.Equal("1250", com.GetSet_VFI_Amount);
            Assert.Equal(ecr, com.GetSet_VFI_ECRRcptNum);
            Assert.Equal(Tid, com.GetSet_VFI_TID);
            Assert.Matches("^[0-9]{6}$", com.GetSet_VFI_ApprovalCode);
            // getCurrentInstruction still holds the last instruction after the job has ended.
            Assert.Equal("INSERT CARD", com.getCurrentInstruction());
            Assert.Equal("INSERT CARD", shown);

            // The export form sends the receipt number it is given.
            ecr = Receipt();
            // This long overload returns only a bool; its results are read from the properties.
            Assert.True(com.VFI_GetAuth("1", Tid, "200", "0", "0", "", ecr, "", "", "", "", "", "", "", ""));
            Assert.Equal(ecr, com.GetSet_VFI_ECRRcptNum);
        }

        [Fact]
        public void Refund_and_completion_types_are_answered_about_their_original()
        {
            Assert.True(com.VFI_GetAuth("2", Tid, "700", "0", "", Receipt(), ref code, ref msg));
            Assert.Equal("00", code);
            // The one-digit type "2" comes back as the two-digit TransType "02".
            Assert.Equal("02", com.GetSet_VFI_TransType);

            string auth = Receipt();
            // The type "4" job that follows names this receipt as its original in the fifth
            // argument.
            Assert.True(com.VFI_GetAuth("3", Tid, "900", "0", "", auth, ref code, ref msg));
            // A completion amount with a decimal point, as the sale amount may have.
            Assert.True(com.VFI_GetAuth("4", Tid, "900", "8.50", auth, Receipt(), ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("04", com.GetSet_VFI_TransType);

            // Receipt "4711" was never issued to the terminal, so the completion gets code "25".
            com.VFI_GetAuth("4", Tid, "900", "850", "4711", Receipt(), ref code, ref msg);
            Assert.Equal("25", code);
            Assert.Equal("ORIGINAL NOT FOUND", msg);
        }

        [Fact]
        public void Void_of_a_sale_is_approved_once()
        {
            string sale = Sale("410"), ecr = Receipt();
            // The void names the sale's receipt and amount and carries its own new receipt, which
            // is echoed back.
            Assert.True(com.VFI_VoidTrans(Tid, "410", sale, ecr, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("VOIDED", msg);
            Assert.Equal(ecr, com.GetSet_VFI_ECRRcptNum);

            // The terminal remembers voided receipts, so a second void of the same sale is
            // refused.
            com.VFI_VoidTrans(Tid, "410", sale, Receipt(), ref code, ref msg);
            Assert.Equal("25", code);
            Assert.Equal("ALREADY VOIDED", msg);
        }

        [Fact]
        public void Settle_counts_the_sales_of_the_batch()
        {
            Sale("300");
            Assert.True(com.VFI_Settle(Tid, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("SETTLED", msg);
            // The batch is shared with other tests' sales, so only lower bounds can be checked.
            Assert.True(int.Parse(com.GetSet_VFI_DBCount) >= 1);
            Assert.True(long.Parse(com.GetSet_VFI_DBAmount) >= 300);
            Assert.Equal(Tid, com.GetSet_VFI_TID);
        }

        [Fact]
        public void Reports_plain_xml_summary_and_detail()
        {
            // The detail report's lines come as I05 print data before the reply.
            string sale = Sale("830");
            // Type "2" is the detail report. Its print lines are gathered into XmlRespData, with
            // this sale appearing as its receipt, "01" and the amount.
            Assert.True(com.VFI_Report(Tid, "2", ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Contains(sale + " 01 830", com.GetSet_VFI_XmlRespData);

            // For type "0" the reply message is "REPORT " plus the type; the summary and detail
            // Xml forms answer with types 1 and 2.
            Assert.True(com.VFI_Report(Tid, "0", ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("REPORT 0", msg);
            Assert.Contains("<RespMess>REPORT 0</RespMess>", com.VFI_Report_Xml(Tid, "0"));
            Assert.Contains("<RespMess>REPORT 1</RespMess>", com.VFI_SummaryReport_Xml(Tid, ""));
            Assert.Contains("<RespMess>REPORT 2</RespMess>", com.VFI_DetailReport_Xml(Tid, ""));
        }

        [Fact]
        public void Txn_status_answers_about_the_sale_or_refuses_an_unknown_receipt()
        {
            string sale = Sale("520");
            Assert.True(com.VFI_TxnStatus(Tid, sale, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("520", com.GetSet_VFI_Amount);

            // Receipt "4712" was never issued, so the terminal answers "25".
            com.VFI_TxnStatus(Tid, "4712", ref code, ref msg);
            Assert.Equal("25", code);
            Assert.Equal("TXN NOT FOUND", msg);
        }

        [Fact]
        public void Status_finds_the_terminal()
        {
            // Only connects and asks the terminal; it has no transaction side effects.
            Assert.True(com.VFI_Status(Tid, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("Connection Success", msg);
        }

        [Fact]
        public void Wait_time_is_the_terminals_card_wait()
        {
            Assert.True(com.VFI_GetWaitTime(Tid, ref code, ref msg));
            // The terminal was started with "--wait 1000", which is reported as "1".
            Assert.Equal("1", com.GetSet_VFI_AdditionalInfo);
        }

        [Fact]
        public void Reversal_reverses_the_last_sale()
        {
            string sale = Sale("630");
            // Reversal takes no receipt: the terminal acts on its last sale, so the Sale just
            // before decides what is reversed.
            Assert.True(com.VFI_GetReversal(Tid, ref code, ref msg));
            Assert.Equal("REVERSED " + sale + " 630", com.GetSet_VFI_AdditionalInfo);
        }

        [Fact]
        public void Refund_09_refunds_the_last_sale()
        {
            string sale = Sale("640");
            // As with reversal, the refund applies to the terminal's last sale.
            Assert.True(com.VFI_GetRefund(Tid, ref code, ref msg));
            Assert.Equal("REFUNDED " + sale + " 640", com.GetSet_VFI_AdditionalInfo);
        }

        [Fact]
        public void Card_data_is_deciphered_with_the_session_key()
        {
            // The reply's card data is enciphered, and the component deciphers it with the session
            // key before filling CardNum and Expiry.
            Assert.True(com.VFI_GetCardData(Tid, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Matches("^4[0-9]{15}$", com.GetSet_VFI_CardNum);
            Assert.Matches("^[0-9]{4}$", com.GetSet_VFI_Expiry);
        }

        [Fact]
        public async Task Cancel_during_a_sale_makes_the_terminal_decline_it()
        {
            string ecr = Receipt(), saleCode = "", saleMsg = "";
            // The sale runs on a pool thread. The main thread polls every 20 ms until INSERT CARD
            // is shown, then cancels inside the terminal's 1 s card wait. The IsCompleted check
            // stops the loop if the sale ends first.
            var sale = Task.Run(() => com.VFI_GetAuth("1", Tid, "770", "0", "", ecr, ref saleCode, ref saleMsg));
            while (com.getCurrentInstruction() != "INSERT CARD" && !sale.IsCompleted)
                Thread.Sleep(20);
            // The cancel runs while the sale job is still open on the same component. The sale
            // itself still returns true, but with code "17".
            Assert.True(com.VFI_TxnCancel(Tid, ecr));
            Assert.True(await sale);
            Assert.Equal("17", saleCode);
            Assert.Equal("CANCELLED BY ECR", saleMsg);
        }

        [Fact]
        public void Key_logon_and_tid_mid()
        {
            // KeyLogOn returns only a bool; its code, message and the numeric AddInfo1 are read
            // from the properties.
            Assert.True(com.VFI_KeyLogOn(Tid));
            Assert.Equal("00", com.GetSet_VFI_RespCode);
            Assert.Equal("KEYS LOADED", com.GetSet_VFI_RespMess);
            Assert.Matches("^[0-9]+$", com.GetSet_VFI_AddInfo1);

            // VFI_GetTidMid() asks about the component's terminal; the sale sets it, and its init
            // is the terminal's latest.
            Sale("100");
            // The parameterless form uses the terminal left on the component by the preceding
            // sale.
            Assert.True(com.VFI_GetTidMid());
            Assert.Equal(Tid, com.GetSet_VFI_TID);
            Assert.Equal("MID0000" + Tid, com.GetSet_VFI_MID);
        }

        [Fact]
        public void Reprint_of_a_sale_and_of_an_unknown_receipt()
        {
            string sale = Sale("810");
            // Captured before the reprints overwrite the properties.
            string approval = com.GetSet_VFI_ApprovalCode, messNum = com.GetSet_VFI_MessNum;
            // Each reprint must reproduce the sale's code, amount and approval code.
            void Reprinted(bool result)
            {
                Assert.True(result);
                Assert.Equal("00", com.GetSet_VFI_RespCode);
                Assert.Equal("810", com.GetSet_VFI_Amount);
                Assert.Equal(approval, com.GetSet_VFI_ApprovalCode);
            }
            Reprinted(com.VFI_GetReprint(Tid, sale));
            // By the message number of the sale reply, through both forms.
            Reprinted(com.VFI_GetReprint(Tid, messNum));
            // The parameterless form reads MessNum from the property, so it is set explicitly
            // before the call.
            com.GetSet_VFI_MessNum = messNum;
            Reprinted(com.VFI_GetReprint());

            // Receipt "4713" is unknown, so RespCode becomes "25".
            com.VFI_GetReprint(Tid, "4713");
            Assert.Equal("25", com.GetSet_VFI_RespCode);
        }

        [Fact]
        public void Dcc_and_epp_selections_for_a_sale()
        {
            string sale = Sale("920");
            // Every selection names the sale's receipt. After all four, Amount still shows the
            // sale's 920.
            Assert.True(com.VFI_SelectedDCCOffer(Tid, sale, "1"));
            Assert.Equal("DCC 1", com.GetSet_VFI_AdditionalInfo);
            Assert.True(com.VFI_SelectEPPOffer(Tid, sale, "6"));
            Assert.Equal("6", com.GetSet_VFI_Epp_Tenor);
            Assert.True(com.VFI_ConfirmEPPOffer(Tid, sale, "Y"));
            Assert.Equal("EPP Y", com.GetSet_VFI_AdditionalInfo);
            Assert.True(com.VFI_EPPMerchantInvoice(Tid, sale, "INV77"));
            Assert.Equal("INV77", com.GetSet_VFI_Epp_Invoice);
            Assert.Equal("920", com.GetSet_VFI_Amount);

            com.VFI_SelectedDCCOffer(Tid, "4714", "1");
            Assert.Equal("25", com.GetSet_VFI_RespCode);
        }

        [Fact]
        public void Terminal_info_carries_the_merchant_and_the_session_mac()
        {
            Assert.True(com.VFI_GetTerminalInfo(Tid));
            Assert.Equal("00", com.GetSet_VFI_RespCode);
            Assert.Equal(Tid, com.GetSet_VFI_TID);
            Assert.Equal("MID0000" + Tid, com.GetSet_VFI_MID);
            Assert.Equal("STAND-IN MERCHANT", com.GetSet_VFI_MerchantName);

            // VFI_GetTerminalInfo_Xml also writes TerminalInfo.xml beside the library; the finally
            // deletes it whatever the asserts do.
            string info = Path.Combine(Path.GetDirectoryName(typeof(ComLANTEREX).Assembly.Location), "TerminalInfo.xml");
            try
            {
                Assert.Contains("<MerchantName>STAND-IN MERCHANT</MerchantName>", com.VFI_GetTerminalInfo_Xml(Tid));
                Assert.Contains("<MerchantName>STAND-IN MERCHANT</MerchantName>", File.ReadAllText(info));
            }
            finally
            {
                File.Delete(info);
            }
        }

        [Fact]
        public void Json_and_xml_forms()
        {
            string ecr = Receipt();
            // The JSON form takes the type, terminal, amount, receipt and an empty string; it
            // returns properties named with the VFI_ prefix.
            string json = com.VFI_GetAuth_Json("1", Tid, "330", ecr, "");
            Assert.Contains("\"VFI_RespCode\":\"00\"", json);
            Assert.Contains(ecr, json);
            Assert.Contains("<RespMess>SETTLED</RespMess>", com.VFI_Settle_Xml(Tid));
        }

        [Fact]
        public void Refusals_before_and_after_the_terminal()
        {
            // These three refusals come before the terminal is contacted: amount "0" gives Z4, an
            // empty receipt gives Z5, and type "15" is an invalid type.
            com.VFI_GetAuth("1", Tid, "0", "0", "", Receipt(), ref code, ref msg);
            Assert.Equal("Z4", code);
            com.VFI_GetAuth("1", Tid, "100", "0", "", "", ref code, ref msg);
            Assert.Equal("Z5", code);
            com.VFI_GetAuth("15", Tid, "100", "0", "", Receipt(), ref code, ref msg);
            Assert.Equal("Invalid Trans Type", msg);

            // A peer that takes the connection and never answers.
            var mute = new TcpListener(IPAddress.Loopback, 0);
            // The listener is started but never accepts. The operating system still completes
            // connections into its backlog, so the library connects and then hears nothing until
            // Timeout ends the job with Z8.
            mute.Start();
            try
            {
                SetPort(((IPEndPoint)mute.LocalEndpoint).Port);
                Setting("Timeout", (short)1);
                Assert.False(com.VFI_Settle(Tid, ref code, ref msg));
                Assert.Equal("Z8", code);
            }
            finally
            {
                // Stopping the listener drops the connection still waiting in its backlog.
                mute.Stop();
            }
        }

        // Every job, where the terminal is not there: none may report itself done.
        void Every_job_fails()
        {
            // Only each job's bool is checked here; the caller decides which code to check
            // afterwards.
            Assert.False(com.VFI_GetAuth("1", Tid, "100", "0", "", Receipt(), ref code, ref msg));
            Assert.False(com.VFI_VoidTrans(Tid, "100", "1", Receipt(), ref code, ref msg));
            Assert.False(com.VFI_Settle(Tid, ref code, ref msg));
            Assert.False(com.VFI_Report(Tid, "0", ref code, ref msg));
            Assert.False(com.VFI_TxnStatus(Tid, "1", ref code, ref msg));
            Assert.False(com.VFI_Status(Tid, ref code, ref msg));
            Assert.False(com.VFI_GetWaitTime(Tid, ref code, ref msg));
            Assert.False(com.VFI_GetReversal(Tid, ref code, ref msg));
            Assert.False(com.VFI_GetRefund(Tid, ref code, ref msg));
            Assert.False(com.VFI_GetCardData(Tid, ref code, ref msg));
            Assert.False(com.VFI_KeyLogOn(Tid));
            // GetTidMid fails too, because it asks the same unreachable terminal.
            Assert.False(com.VFI_GetTidMid());
            Assert.False(com.VFI_GetReprint(Tid, "1"));
            Assert.False(com.VFI_SelectedDCCOffer(Tid, "1", "1"));
            Assert.False(com.VFI_SelectEPPOffer(Tid, "1", "6"));
            Assert.False(com.VFI_ConfirmEPPOffer(Tid, "1", "Y"));
            Assert.False(com.VFI_EPPMerchantInvoice(Tid, "1", "INV1"));
            Assert.False(com.VFI_GetTerminalInfo(Tid));
        }

        [Fact]
        public void Jobs_fail_when_nothing_answers_on_the_terminals_port()
        {
            // A port just released has no listener, so every dial is refused.
            SetPort(TerminalProcess.FreePort());
            Every_job_fails();
        }

        [Fact]
        public void Jobs_fail_when_the_serial_port_does_not_open()
        {
            // SetSettings takes port, baud, timeout, transaction and upload timeouts, trace path,
            // three flags and a delay timeout. A serial device that does not open makes every job
            // fail.
            Assert.True(com.SetSettings("/dev/ttyLANTEREX0", 9600, 3, 30, 30, "trace", false, false, false, 0));
            Every_job_fails();
            // Only the last job's code is checked; it is Z6.
            Assert.Equal("Z6", com.GetSet_VFI_RespCode);
        }

        [Fact]
        public void Sale_and_settle_through_the_listener()
        {
            int port = TerminalProcess.FreePort();
            // flgLServer makes InitializePort listen on LocalPort. The terminal dials in with
            // --connect, and jobs then use that connection instead of dialing out.
            Setting("flgLServer", true);
            Setting("LocalPort", port);
            Assert.True(com.InitializePort());
            try
            {
                using (new TerminalProcess("--connect 127.0.0.1:" + port))
                {
                    // Polls Status up to 100 times, 50 ms apart (about 5 s), until the terminal
                    // has connected and a status answers "00".
                    for (int i = 0; i < 100 && code != "00"; i++)
                    {
                        Thread.Sleep(50);
                        com.VFI_Status(Tid, ref code, ref msg);
                    }
                    string sale = Sale("1100");
                    Assert.Equal(sale, com.GetSet_VFI_ECRRcptNum);
                    Assert.True(com.VFI_Settle(Tid, ref code, ref msg));
                    Assert.Equal("SETTLED", msg);
                }
            }
            finally
            {
                // Closes the listener even if an assert failed.
                com.DeinitializePort();
            }
        }

        [Fact]
        public void Sale_reprint_detail_report_and_settle_over_the_serial_stand_in()
        {
            // A socat pty pair; the testhost preloads stubs/serial so that SerialPort opens ptys.
            var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
            { RedirectStandardError = true, UseShellExecute = false });
            try
            {
                // Pty reads socat's stderr in order. The first pty is handed to the library and
                // the second to Terminal.exe's --serial.
                string lib = LinkTests.Pty(socat), line = LinkTests.Pty(socat);
                using (new TerminalProcess("--serial " + line))
                {
                    Assert.True(com.SetSettings(lib, 9600, 3, 30, 30, "trace", false, false, false, 0));
                    string sale = Sale("1200");
                    Assert.Equal("1200", com.GetSet_VFI_Amount);
                    Assert.Equal(sale, com.GetSet_VFI_ECRRcptNum);
                    // Reprint by the sale's message number, and the detail report's print data.
                    Assert.True(com.VFI_GetReprint());
                    Assert.Equal("00", com.GetSet_VFI_RespCode);
                    Assert.Equal(sale, com.GetSet_VFI_ECRRcptNum);
                    Assert.True(com.VFI_Report(Tid, "2", ref code, ref msg));
                    Assert.Contains(sale + " 01 1200", com.GetSet_VFI_XmlRespData);
                    Assert.True(com.VFI_Settle(Tid, ref code, ref msg));
                    Assert.Equal("SETTLED", msg);
                }
            }
            finally
            {
                // Killing socat removes both ptys.
                socat.Kill();
            }
        }
    }
}
