/*
 * Checks, without any terminal, ComLANTEREX's field table, its frame parser and its hex helper.
 * Each test builds a fresh component, feeds it values or ASCII frames, and reads the public
 * GetSet_ properties back.
 */
using System.Text;
using LANTEREX;
using Xunit;

namespace LANTEREX.Tests
{
    public class FieldTests
    {
        /// <summary>
        /// Wraps the payload between STX (0x02) and ETX (0x03) with no LRC byte after it.
        /// ProcessBlock still accepts such frames in these tests.
        /// </summary>
        static byte[] Frame(string payload)
        {
            return Encoding.ASCII.GetBytes("\x02" + payload + "\x03");
        }

        [Fact]
        public void SetFieldValue_then_GetFieldValue_round_trips_and_refuses_ids_out_of_range()
        {
            var com = new ComLANTEREX();
            // Field id 3 is the amount field, so the value also shows in GetSet_VFI_Amount.
            short id = 3;
            string amount = "1250";
            Assert.True(com.VFI_SetFieldValue(ref id, ref amount));
            Assert.Equal("1250", com.VFI_GetFieldValue(ref id));
            Assert.Equal("1250", com.GetSet_VFI_Amount);

            // Id 38 is outside the field table. The set is refused with false, and the get answers
            // "-1" instead of throwing.
            short bad = 38;
            string v = "x";
            Assert.False(com.VFI_SetFieldValue(ref bad, ref v));
            Assert.Equal("-1", com.VFI_GetFieldValue(ref bad));
        }

        [Fact]
        public void ProcessBlock_reads_acknowledgement_and_display_frames_and_refuses_an_empty_packet()
        {
            var com = new ComLANTEREX();
            string type = "";
            // A type "99" acknowledgement: its second and third fields become RespCode and
            // RespMess.
            byte[] ack = Frame("99,00,ACCEPTED,");
            Assert.True(com.ProcessBlock(ack, ack.Length, ref type));
            Assert.Equal("00", com.GetSet_VFI_RespCode);
            Assert.Equal("ACCEPTED", com.GetSet_VFI_RespMess);

            // A type "07" frame carries one field, which lands in AdditionalInfo.
            byte[] wait = Frame("07,30,");
            Assert.True(com.ProcessBlock(wait, wait.Length, ref type));
            Assert.Equal("30", com.GetSet_VFI_AdditionalInfo);

            // An empty packet of length 0 is refused rather than parsed.
            Assert.False(com.ProcessBlock(new byte[0], 0, ref type));
        }

        [Fact]
        public void ByteStrToByte_turns_hex_into_bytes_and_leaves_an_odd_length_unwritten()
        {
            var com = new ComLANTEREX();
            Assert.Equal(new byte[] { 0x0A, 0xFF }, com.ByteStrToByte("0AFF"));
            // An odd-length string yields a single byte left at zero, not 0x0A.
            Assert.Equal(new byte[] { 0x00 }, com.ByteStrToByte("0AF"));
        }
    }
}
