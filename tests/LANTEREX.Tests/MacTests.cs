/*
 * Checks the MAC on an init reply and the deciphering of card data. The private SessionKey and
 * TripleDES are called through reflection to compute the values the component should accept.
 * Component() sets the private transaction time as if an init had been sent. An accepted init
 * reply then opens the session whose MAC the card-data reply must also carry.
 */
using System.Reflection;
using System.Text;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class MacTests
    {
        const BindingFlags Inner = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Tid, When and TslNo are the three inputs the init reply's MAC is computed from.
        /// </summary>
        const string Tid = "12345678", When = "12151430", TslNo = "000042";

        static byte[] Frame(string payload)
        {
            return Encoding.ASCII.GetBytes("\x02" + payload + "\x03");
        }

        // TripleDES(tid, data, SessionKey(tslNo)): the MAC text, and with tid "" the card-data cipher.
        static string Encipher(ComLANTEREX com, string tid, string data, string tslNo)
        {
            // The key depends only on tslNo, so another sequence number gives another MAC.
            object key = typeof(ComLANTEREX).GetMethod("SessionKey", Inner).Invoke(com, new object[] { tslNo });
            return (string)typeof(ComLANTEREX).GetMethod("TripleDES", Inner).Invoke(com, new object[] { tid, data, key });
        }

        // A component that sent InitTrans at When, as the serial path does before the request.
        static ComLANTEREX Component()
        {
            var com = new ComLANTEREX();
            // The MAC is computed over this time, so a component without it could not match the
            // reply.
            typeof(ComLANTEREX).GetField("VFI_TxnDateTime", Inner).SetValue(com, When);
            return com;
        }

        static bool Process(ComLANTEREX com, string payload)
        {
            string type = "";
            byte[] frame = Frame(payload);
            return com.ProcessBlock(frame, frame.Length, ref type);
        }

        [Fact]
        public void Init_reply_is_accepted_only_with_the_MAC_of_its_TID_time_and_sequence_number()
        {
            // The reply carries only the first 8 characters of the enciphered text.
            string mac = Encipher(new ComLANTEREX(), Tid, When, TslNo).Substring(0, 8);
            Assert.True(Process(Component(), "01," + Tid + "," + TslNo + "," + mac + ","));

            // Four refusals: one changed character, all zeros, only seven characters, and the MAC
            // for sequence 000043.
            string changed = (mac[0] == 'A' ? "B" : "A") + mac.Substring(1);
            string otherSession = Encipher(new ComLANTEREX(), Tid, When, "000043").Substring(0, 8);
            foreach (string bad in new[] { changed, "00000000", mac.Substring(0, 7), otherSession })
                Assert.False(Process(Component(), "01," + Tid + "," + TslNo + "," + bad + ","), bad);
        }

        [Fact]
        public void Card_data_reply_deciphers_the_card_number_and_expiry_with_the_session_key()
        {
            // The same component handles both replies, since the init reply sets the session the
            // card-data reply is checked against.
            var com = Component();
            string mac = Encipher(com, Tid, When, TslNo).Substring(0, 8);
            Assert.True(Process(com, "01," + Tid + "," + TslNo + "," + mac + ","));

            // Enciphered with an empty tid as card data. On deciphering, the text splits at 'D'
            // into the card number and the following four digits, the expiry.
            string cipher = Encipher(com, "", "4111111111111111D2512FFF", TslNo);
            // The fields are code, message, cipher, cardholder name, check digits and the session
            // MAC.
            Assert.True(Process(com, "10,00,OK," + cipher + ",J SMITH,1111," + mac + ","));
            Assert.Equal("4111111111111111", com.GetSet_VFI_CardNum);
            Assert.Equal("2512", com.GetSet_VFI_Expiry);

            // The check field must be the card number's last four digits.
            Assert.False(Process(com, "10,00,OK," + cipher + ",J SMITH,0000," + mac + ","));

            // A cipher field that is not hex is refused.
            Assert.False(Process(com, "10,00,OK,NOTHEX,J SMITH,0000," + mac + ","));
        }
    }
}
