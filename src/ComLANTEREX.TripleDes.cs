using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Security.Cryptography;
using System.Text;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        // The project's own 24-byte 3DES master key, as hex. Session keys and the packet cipher use it.
        private const string MasterKey = "3B7A0C5E91D2468FC4E8127D5A9B3F607E21D9A4B8053C6F";

        /// <summary>
        /// The session key of a terminal sequence number: the number, left-padded with '0' to 24
        /// characters, enciphered under MasterKey. CBC with a zero IV, because ECB would give equal
        /// key parts for a short number, which 3DES refuses as a weak key. "" gives a key too.
        /// </summary>
        internal byte[] SessionKey(string POSSN)
        {
            byte[] SessionKeyRet = null;
            try
            {
                byte[] master = new byte[24];
                ByteStrToByte(MasterKey, ref master, 0);
                byte[] data = Encoding.ASCII.GetBytes((POSSN ?? "").PadLeft(24, '0'));
                using (var des = new TripleDESCryptoServiceProvider { Key = master, Mode = CipherMode.CBC, IV = new byte[8], Padding = PaddingMode.Zeros })
                {
                    byte[] enc = des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                    SessionKeyRet = new byte[24];
                    Array.Copy(enc, enc.Length - 24, SessionKeyRet, 0, 24);
                }
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("Session Key Error: " + exc.Message, VFI_TID);
                ProjectData.ClearProjectError();
            }
            return SessionKeyRet;
        }

        /// <summary>
        /// Enciphers TerminalId + MacData under key (ECB, zero padding) and returns it as upper-case
        /// hex, 16 characters per 8 bytes. The MAC is its first MacLen characters. With TerminalId ""
        /// it is also how the terminal enciphers the card data of reply 10; InvTripleDES reverses it.
        /// </summary>
        internal string TripleDES(string TerminalId, string MacData, byte[] key)
        {
            string TripleDESRet = "";
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(TerminalId + MacData);
                using (var des = new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.Zeros })
                {
                    TripleDESRet = ByteToBytestr(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("3DES Error: " + exc.Message, TerminalId);
                ProjectData.ClearProjectError();
            }
            return TripleDESRet;
        }

        /// <summary>
        /// Deciphers cipherHex under keyHex (both hex, ECB, zero padding) into its ASCII text without
        /// the zero padding, e.g. "1234567890123456D2512FFF". "" when either is not whole hex, the
        /// key is refused or the cipher is not whole blocks. The callers pass "" as TerminalId.
        /// </summary>
        internal string InvTripleDES(string TerminalId, string cipherHex, string keyHex)
        {
            string InvTripleDESRet = "";
            try
            {
                byte[] key = new byte[keyHex.Length / 2];
                byte[] data = new byte[cipherHex.Length / 2];
                if (ByteStrToByte(keyHex, ref key, 0) && ByteStrToByte(cipherHex, ref data, 0))
                {
                    using (var des = new TripleDESCryptoServiceProvider { Key = key, Mode = CipherMode.ECB, Padding = PaddingMode.Zeros })
                    {
                        InvTripleDESRet = Encoding.ASCII.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length)).TrimEnd('\0');
                    }
                }
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("3DES Decrypt Error: " + exc.Message, VFI_TID);
                ProjectData.ClearProjectError();
                InvTripleDESRet = "";
            }
            return InvTripleDESRet;
        }

        /// <summary>
        /// Deciphers packet hex made by EncryPkt; given the first 16 characters it yields the first
        /// 8 characters of the plain packet (GetMsgType). "" on failure.
        /// </summary>
        internal string InvTripleDESPkt(string data)
        {
            byte[] master = new byte[24];
            ByteStrToByte(MasterKey, ref master, 0);
            return InvTripleDES("", data, ByteToBytestr(master));
        }

        /// <summary>
        /// The whole-packet cipher (only when flgEnc): the payload enciphered under MasterKey as
        /// upper-case hex, so the frame never carries STX or ETX inside.
        /// </summary>
        internal string EncryPkt(string data)
        {
            byte[] master = new byte[24];
            ByteStrToByte(MasterKey, ref master, 0);
            return TripleDES("", data, master);
        }

        /// <summary>
        /// Reverses EncryPkt on a received STX..ETX frame text and returns the plain frame, still
        /// with STX and ETX, as ProcessBlock expects. "" on failure.
        /// </summary>
        internal string DecryPkt(string data)
        {
            string DecryPktRet = "";
            try
            {
                string plain = InvTripleDESPkt(data.Substring(1, data.Length - 2));
                if (plain != "")
                {
                    DecryPktRet = (char)STX[0] + plain + (char)ETX[0];
                }
            }
            catch (Exception exc)
            {
                ProjectData.SetProjectError(exc);
                Trace("Packet Decrypt Error: " + exc.Message, VFI_TID);
                ProjectData.ClearProjectError();
            }
            return DecryPktRet;
        }
    }
}
