using System;
using System.Collections;
using System.IO.Ports;
using System.Net.Sockets;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        internal byte[] TripleDES_(string POSSN) { throw new NotImplementedException(); }
        internal string TripleDES(string TerminalId, string MacData, byte[] key) { throw new NotImplementedException(); }
        internal string InvTripleDES(string TerminalId, string cipherHex, string keyHex) { throw new NotImplementedException(); }
        internal string InvTripleDESPkt(string data) { throw new NotImplementedException(); }
        internal string EncryPkt(string data) { throw new NotImplementedException(); }
        internal string DecryPkt(string data) { throw new NotImplementedException(); }
    }
}
