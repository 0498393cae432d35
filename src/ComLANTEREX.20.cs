using System;
using System.Collections;
using System.IO.Ports;
using System.Net.Sockets;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        internal ArrayList Arraylists = new ArrayList();
        internal byte GetLrc(byte[] buf, int len) { throw new NotImplementedException(); }
        internal bool Open_Port(ref SerialPort Port, string PortName, int BaudRate, ref clsMembers clsMem) { throw new NotImplementedException(); }
        internal bool Open_Port(ref SerialPort Port, string PortName, int BaudRate, ref string RespCode, ref string RespMess) { throw new NotImplementedException(); }
        internal bool Close_Port(ref SerialPort Port, bool flgOk, ref clsMembers clsMem) { throw new NotImplementedException(); }
        internal bool Close_Port(ref SerialPort Port, bool flgOk) { throw new NotImplementedException(); }
        internal bool Close_Port(ref SerialPort Port) { throw new NotImplementedException(); }
        internal bool ExchangePkt(ref SerialPort Port, byte[] TxPkt, short Len) { throw new NotImplementedException(); }
        internal bool ExchangePkt(ref SerialPort Port, byte[] TxPkt, short Len, ref string RespCode, ref string RespMess) { throw new NotImplementedException(); }
        internal int RxBlock(ref SerialPort Port, ref byte[] RxPkt, ref DateTime dtTimeout, ref string RespMess, string strMsgType) { throw new NotImplementedException(); }
        internal void Trace(string msg, byte[] data, int len, string ID) { throw new NotImplementedException(); }
        internal bool GetSocket(ref clsMembers clsMem, ref Socket Sock, ref TcpClient PConn, ref bool flgClient) { throw new NotImplementedException(); }
        internal bool GetScocket(string tid, ref Socket Sock) { throw new NotImplementedException(); }
        internal bool GetIPFromTids(string tid, ref string ip, ref bool bLocalSrvSocket) { throw new NotImplementedException(); }
        internal void EmptyScocket(Socket Sock, ref ArrayList lst) { throw new NotImplementedException(); }
        internal void Start_TcpListener() { throw new NotImplementedException(); }
    }
}
