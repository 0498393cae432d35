/*
 * Tests the transport layer: a TCP job for a terminal absent from the settings, and a serial job
 * whose raw bytes the test itself reads and answers over a socat pseudo-terminal pair. In the
 * serial test, the test plays the terminal: it reads the request frame, checks its LRC, sends ACK
 * and a crafted reply, then waits for the job's result.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class LinkTests
    {
        /// <summary>
        /// Sets the private flgLicense so jobs get past the licence refusal.
        /// </summary>
        static ComLANTEREX Licensed()
        {
            var com = new ComLANTEREX();
            typeof(ComLANTEREX).GetField("flgLicense", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(com, true);
            return com;
        }

        [Fact]
        public void Tcp_job_for_a_terminal_missing_from_the_settings_answers_Z9()
        {
            // Settings.xml (flgWaitRes true) lists only terminal 00000001.
            var com = Licensed();
            string code = "", msg = "";
            // Terminal "4242" is not listed, so the job answers Z9 without connecting.
            com.VFI_GetReversal("4242", ref code, ref msg);
            Assert.Equal("Z9", code);
            Assert.Equal("Terminal not Connected", msg);
        }

        [Fact]
        public void Serial_job_sends_a_frame_with_xor_lrc_and_reads_the_reply_frame()
        {
            // A socat pty pair; the testhost preloads stubs/serial so that SerialPort opens ptys.
            var socat = Process.Start(new ProcessStartInfo("socat", "-d -d pty,raw,echo=0 pty,raw,echo=0")
                { RedirectStandardError = true, UseShellExecute = false });
            try
            {
                // The first pty goes to the library; the test opens the second itself.
                string lib = Pty(socat), term = Pty(socat);
                var com = Licensed();
                Assert.True(com.SetSettings(lib, 9600, 3, 5, 5, "trace", false, false, false, 0));
                var line = new SerialPort(term, 9600) { ReadTimeout = 5000 };
                line.Open();
                string code = "", msg = "";
                // Runs on a pool thread because the job blocks until the reply arrives. code and
                // msg are read only after job.Wait returns.
                var job = Task.Run(() => com.VFI_GetReversal("1", ref code, ref msg));

                var frame = new System.Collections.Generic.List<byte>();
                // Reads until the byte before last is ETX, so the frame ends with the LRC byte
                // that follows ETX.
                while (frame.Count < 2 || frame[frame.Count - 2] != 0x03)
                    frame.Add((byte)line.ReadByte());
                byte lrc = 0;
                // The LRC is the XOR of every byte before it, STX and ETX included.
                for (int i = 0; i < frame.Count - 1; i++) lrc ^= frame[i];
                // The request is an init frame of type 01 naming terminal 00000001, followed by an
                // 8-digit field and a trailing comma.
                Assert.Matches(@"^\x0201,00000001,\d{8},\x03$", Encoding.ASCII.GetString(frame.ToArray(), 0, frame.Count - 1));
                Assert.Equal(lrc, frame[frame.Count - 1]);

                // ACK, then a reply of a type the init does not take: RxBlock reads it and refuses it.
                byte[] reply = Encoding.ASCII.GetBytes("\u000299,05,BUSY,\u0003_");
                reply[reply.Length - 1] = 0;
                for (int i = 0; i < reply.Length - 1; i++) reply[reply.Length - 1] ^= reply[i];
                // ACK (0x06) is sent first, then the reply frame.
                line.Write(new byte[] { 0x06 }, 0, 1);
                line.Write(reply, 0, reply.Length);
                Assert.True(job.Wait(10000));
                line.Close();
                Assert.Equal("99", code);
                // The reply's type 99 is not the 01 that the init expects. The code becomes "99"
                // and the message names both types.
                Assert.Equal("Invalid Response(99-01) from Device", msg);
            }
            finally
            {
                socat.Kill();
            }
        }

        // The path of the next pty that socat -d -d reports.
        internal static string Pty(Process socat)
        {
            // socat -d -d logs each pty path on stderr; the path runs from "/dev/pts/" to the end
            // of the line.
            string l = socat.StandardError.ReadLine();
            return l.Substring(l.IndexOf("/dev/pts/"));
        }
    }
}
