using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    /// <summary>
    /// The stand-in terminal (stubs/Terminal), run by mono on a free loopback port for the tests
    /// of this class.
    /// </summary>
    public sealed class TerminalProcess : IDisposable
    {
        public readonly int Port;
        readonly Process proc;

        public TerminalProcess()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(TerminalProcess).Assembly.Location), "Terminal.exe");
            proc = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" --listen " + Port + " --wait 1500")
                { UseShellExecute = false, RedirectStandardOutput = true }
            };
            var ready = new ManualResetEventSlim();
            proc.OutputDataReceived += (s, e) => { if (e.Data == "READY") ready.Set(); };
            proc.Start();
            proc.BeginOutputReadLine();
            if (!ready.Wait(30000))
                throw new Exception("stand-in terminal did not start");
        }

        public void Dispose()
        {
            try { proc.Kill(); } catch (Exception) { }
            proc.Dispose();
        }
    }

    /// <summary>
    /// Jobs end to end over TCP client mode: the library dials the stand-in terminal for each job.
    /// Settings.xml beside the test dll maps TID 00000001 to 127.0.0.1; the port is set per test.
    /// </summary>
    public class JobTests : IClassFixture<TerminalProcess>
    {
        const string Tid = "00000001";
        readonly ComLANTEREX com = new ComLANTEREX();
        string code = "", msg = "";

        public JobTests(TerminalProcess terminal)
        {
            typeof(ComLANTEREX).GetField("flgLicense", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(com, true);
            var table = (DataTable)typeof(ComLANTEREX).GetField("TerminalTable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(com);
            table.Rows[0]["Port"] = terminal.Port.ToString();
        }

        // A receipt number not used by another test of this run.
        static int next = (int)(DateTime.Now.Ticks % 100000) * 10;
        static string Receipt() => Interlocked.Increment(ref next).ToString();

        [Fact]
        public void Sale_is_approved_with_the_amount_and_receipt_echoed()
        {
            string ecr = Receipt();
            Assert.True(com.VFI_GetAuth("1", Tid, "1250", "0", "", ecr, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("APPROVED", msg);
            Assert.Equal("1250", com.GetSet_VFI_Amount);
            Assert.Equal(ecr, com.GetSet_VFI_ECRRcptNum);
            Assert.Equal(Tid, com.GetSet_VFI_TID);
            Assert.Matches("^[0-9]{6}$", com.GetSet_VFI_ApprovalCode);
            Assert.Equal("INSERT CARD", com.getCurrentInstruction());
        }

        [Fact]
        public void Settle_counts_the_sales_of_the_batch()
        {
            com.VFI_GetAuth("1", Tid, "300", "0", "", Receipt(), ref code, ref msg);
            Assert.True(com.VFI_Settle(Tid, ref code, ref msg));
            Assert.Equal("00", code);
            Assert.Equal("SETTLED", msg);
            Assert.True(int.Parse(com.GetSet_VFI_DBCount) >= 1);
            Assert.True(long.Parse(com.GetSet_VFI_DBAmount) >= 300);
            Assert.Equal(Tid, com.GetSet_VFI_TID);
        }
    }
}
