/*
 * Checks how replies become properties, XML and JSON. A full approved authorisation frame with a
 * correct MAC goes through ProcessBlock1, and the same frame with a zero MAC is refused. Jobs
 * refused for lack of a licence still return XML or JSON that carries the code.
 */
using System;
using System.Reflection;
using System.Text;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class ResponseTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        // An approved sale reply with the 26 mandatory data fields; the MAC is field 26.
        static byte[] AuthFrame(string mac)
        {
            // Fields are comma-separated, with a comma before ETX. Counting from "00" as field 1,
            // the MAC is field 26 and the terminal id 00000001 is field 22.
            return Encoding.ASCII.GetBytes("\x02" + "02,00,APPROVED,01,000123,1000,476173******0119,2712,TEST CARD,000045,VISA,C,CHIP,PIN,A1B2C3," +
                "20261215140000,VISA CREDIT,A0000000031010,0000000000,E800,1234567890ABCDEF,,00000001,000007,000000000012345,123456789012," + mac + ",\x03");
        }

        [Fact]
        public void ProcessBlock1_of_an_approved_auth_reply_fills_the_properties_and_the_xml()
        {
            var com = new ComLANTEREX();
            // Sets the sequence number and time as an accepted init would; the expected MAC is
            // computed from the same values.
            typeof(ComLANTEREX).GetField("VFI_TslNo", Hidden).SetValue(com, "000001");
            typeof(ComLANTEREX).GetField("VFI_TxnDateTime", Hidden).SetValue(com, "12151400");
            // Passing explicit parameter types selects the three-string overload of CalculateMAC.
            var calc = typeof(ComLANTEREX).GetMethod("CalculateMAC", Hidden, null, new[] { typeof(string), typeof(string), typeof(string) }, null);
            string mac = ((string)calc.Invoke(com, new object[] { "00000001", "12151400", "000001" })).Substring(0, 8);

            byte[] frame = AuthFrame(mac);
            string type = "";
            Assert.True(com.ProcessBlock1(frame, frame.Length, ref type, true));
            // The reply type is returned through the ref argument.
            Assert.Equal("02", type);
            Assert.Equal("00", com.GetSet_VFI_RespCode);
            Assert.Equal("A1B2C3", com.GetSet_VFI_ApprovalCode);
            Assert.Equal("123456789012", com.GetSet_VFI_RetRefNo);
            string xml = com.GetSet_VFI_XmlRespData;
            // The XML is one line, with elements separated by single spaces.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?> <Response ", xml);
            Assert.Contains(" <RespCode>00</RespCode> <RespMess>APPROVED</RespMess> ", xml);
            Assert.Contains("<ApprovalCode>A1B2C3</ApprovalCode>", xml);
            Assert.Contains("<IsDCC></IsDCC> <IsEPP>0</IsEPP>", xml);
            Assert.EndsWith(" </Response>", xml);
        }

        [Fact]
        public void ProcessBlock_of_an_auth_reply_with_a_zero_mac_is_refused_and_wiped()
        {
            var com = new ComLANTEREX();
            byte[] frame = AuthFrame("00000000");
            string type = "";
            // With no session set up, the zero MAC is refused. ApprovalCode is wiped to null,
            // while TID keeps "00000001".
            Assert.False(com.ProcessBlock(frame, frame.Length, ref type));
            Assert.Null(com.GetSet_VFI_ApprovalCode);
            Assert.Equal("00000001", com.GetSet_VFI_TID);
        }

        [Fact]
        public void Xml_job_refused_by_the_licence_returns_the_default_xml_with_the_code()
        {
            var com = new ComLANTEREX();
            // Without a licence the job does not run, but the XML form still returns the default
            // response, with Z1 as both RespCode and FailureCode.
            string xml = com.VFI_GetAuth_Xml("1", "00000001", "1000", "", "", "", "000123", "", "", "", "");
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?> <Response ", xml);
            Assert.Contains(" <RespCode>Z1</RespCode> ", xml);
            Assert.Contains(" <FailureCode>Z1</FailureCode> ", xml);
            Assert.Equal("Z1", com.GetSet_VFI_RespCode);
        }

        [Fact]
        public void Json_job_refused_by_the_licence_returns_json_naming_the_code()
        {
            var com = new ComLANTEREX();
            string json = com.VFI_Settle_Json("00000001");
            Assert.StartsWith("{", json);
            Assert.Contains("\"VFI_RespCode\":\"Z1\"", json);
            // The refused JSON still echoes the terminal it was asked about.
            Assert.Contains("\"VFI_TID\":\"00000001\"", json);
        }
    }
}
