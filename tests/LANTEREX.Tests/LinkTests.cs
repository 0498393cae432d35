using System.Reflection;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class LinkTests
    {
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
            com.VFI_GetReversal("4242", ref code, ref msg);
            Assert.Equal("Z9", code);
            Assert.Equal("Terminal not Connected", msg);
        }
    }
}
