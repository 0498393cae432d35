using System;
using System.Collections;
using System.Data;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using Microsoft.VisualBasic.CompilerServices;

namespace LANTEREX
{
    public partial class ComLANTEREX : ComLANTEREX._ComLANTEREX
    {
        /// <summary>
        /// The live sockets, one DictionaryEntry (Key = 8-character TID, Value = Socket) each: those
        /// the listener accepted, and those a job in progress dialled (so that a cancel can borrow
        /// it). Lock it before use; the listener thread writes it too.
        /// </summary>
        internal ArrayList LiveSockets = new ArrayList();

        /// <summary>
        /// LRC of a frame: the XOR of buf[0..len-1], i.e. STX, the payload and ETX.
        /// </summary>
        internal byte GetLrc(byte[] buf, int len)
        {
            byte Lrc = 0;
            for (int i = 0; i < len; i++)
                Lrc ^= buf[i];
            return Lrc;
        }

        #region "Serial link"
        /// <summary>
        /// Opens the port with the given name and baud rate and the SerialPort defaults for the rest
        /// (8 data bits, no parity, one stop bit, no handshake). A port that is already open, as
        /// InitializePort leaves it when HSTimeout > 0, is kept. The callers of this form set Z6.
        /// </summary>
        internal bool Open_Port(ref SerialPort Port, string PortName, int BaudRate, ref clsMembers clsMem)
        {
            return Open_Port(ref Port, PortName, BaudRate, ref clsMem.VFI_RespCode, ref clsMem.VFI_RespMess);
        }

        /// <summary>
        /// As above; on failure it sets Z6 "Port Error" itself.
        /// </summary>
        internal bool Open_Port(ref SerialPort Port, string PortName, int BaudRate, ref string RespCode, ref string RespMess)
        {
            try
            {
                if (Port != null && Port.IsOpen)
                    return true;

                Port = new SerialPort(PortName, BaudRate);
                // Reads only follow BytesToRead > 0, so the timeouts only bound a stuck line.
                Port.ReadTimeout = Settings.Timeout * 1000;
                Port.WriteTimeout = Settings.Timeout * 1000;
                Port.Open();
                Trace("Port Opened " + PortName, VFI_TID);
                return true;
            }
            catch (Exception ex)
            {
                RespCode = "Z6";
                RespMess = "Port Error";
                Trace("Open_Port Err :" + PortName + " " + ex.Message, VFI_TID);
            }
            return false;
        }

        /// <summary>
        /// Closes the port after a job, unless InitializePort holds it open (HSTimeout > 0). A port
        /// that never opened is fine. flgOk is the job's exchange result; it does not change the
        /// close.
        /// </summary>
        internal bool Close_Port(ref SerialPort Port, bool flgOk, ref clsMembers clsMem)
        {
            return Close_Port(ref Port, flgOk);
        }

        internal bool Close_Port(ref SerialPort Port, bool flgOk)
        {
            if (Settings.HSTimeout > 0)
                return true;
            return Close_Port(ref Port);
        }

        /// <summary>
        /// Closes and disposes the port whatever holds it (Dispose, DeinitializePort).
        /// </summary>
        internal bool Close_Port(ref SerialPort Port)
        {
            try
            {
                if (Port != null)
                {
                    if (Port.IsOpen)
                        Port.Close();
                    Port.Dispose();
                    Port = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                Trace("Close_Port Err :" + ex.Message, VFI_TID);
            }
            return false;
        }

        /// <summary>
        /// The instance form of ExchangePkt (ComLANTEREX.XmlAndSerialLink.cs): Z8 goes to VFI_RespCode/VFI_RespMess.
        /// </summary>
        internal bool ExchangePkt(ref SerialPort Port, byte[] TxPkt, short Len)
        {
            return ExchangePkt(ref Port, TxPkt, Len, ref VFI_RespCode, ref VFI_RespMess);
        }

        /// <summary>
        /// Runs the clsMembers form (ComLANTEREX.XmlAndSerialLink.cs) for the instance's terminal and copies its
        /// code and message back.
        /// </summary>
        internal bool ExchangePkt(ref SerialPort Port, byte[] TxPkt, short Len, ref string RespCode, ref string RespMess)
        {
            clsMembers clsMem = new clsMembers();
            clsMem.VFI_TID = VFI_TID;
            clsMem.VFI_RespCode = RespCode;
            clsMem.VFI_RespMess = RespMess;
            bool flgExchange = ExchangePkt(ref Port, TxPkt, Len, ref clsMem);
            RespCode = clsMem.VFI_RespCode;
            RespMess = clsMem.VFI_RespMess;
            return flgExchange;
        }

        /// <summary>
        /// The instance form of RxBlock (ComLANTEREX.XmlAndSerialLink.cs): the failure text goes to RespMess; the
        /// callers set the code.
        /// </summary>
        internal int RxBlock(ref SerialPort Port, ref byte[] RxPkt, ref DateTime dtTimeout, ref string RespMess, string strMsgType)
        {
            clsMembers clsMem = new clsMembers();
            clsMem.VFI_TID = VFI_TID;
            clsMem.VFI_RespCode = VFI_RespCode;
            clsMem.VFI_RespMess = RespMess;
            int iRet = RxBlock(ref Port, ref RxPkt, ref dtTimeout, strMsgType, ref clsMem);
            RespMess = clsMem.VFI_RespMess;
            return iRet;
        }
        #endregion

        /// <summary>
        /// Traces msg followed by the first len bytes of data in hex.
        /// </summary>
        internal void Trace(string msg, byte[] data, int len, string ID)
        {
            Trace(msg + ByteToBytestr(data, 0, len), ID);
        }

        #region "TCP link"
        /// <summary>
        /// The terminal's socket for a TCP job. Under the listener (flgLServer) it is the socket
        /// the terminal connected with, and flgClient is false so that TCP_Close keeps it open.
        /// Otherwise the terminal is dialled at the IP and Port of its Terminal row from
        /// Settings.LocalPort (0 = any), and flgClient is true. An unknown or unconnected terminal
        /// gives Z9 "Terminal not Connected"; a failed dial keeps TCP_Connect's code. The callers
        /// call TCP_Close on every path.
        /// </summary>
        internal bool GetSocket(ref clsMembers clsMem, ref Socket Sock, ref TcpClient PConn, ref bool flgClient)
        {
            bool flgGetSocket = false;
            try
            {
                string strIP = "";
                bool bLocalSrvSocket = false;
                // The caller's fresh TcpClient is never used: TCP_Connect makes its own. flgClient
                // stays true unless a listener socket is handed out, so that TCP_Close closes
                // whatever a failure leaves.
                flgClient = true;
                if (PConn != null)
                    PConn.Close();

                if (!GetIPFromTids(clsMem.VFI_TID, ref strIP, ref bLocalSrvSocket))
                {
                    clsMem.VFI_RespCode = "Z9";
                    clsMem.VFI_RespMess = "Terminal not Connected";
                    Trace("GetSocket: unknown terminal " + clsMem.VFI_TID, clsMem.VFI_TID);
                }
                else if (bLocalSrvSocket)
                {
                    if (GetLiveSocket(clsMem.VFI_TID, ref Sock))
                    {
                        flgClient = false;
                        flgGetSocket = true;
                    }
                    else
                    {
                        clsMem.VFI_RespCode = "Z9";
                        clsMem.VFI_RespMess = "Terminal not Connected";
                    }
                }
                else
                {
                    int iPort = Conversions.ToInteger(GetTerminalRow(clsMem.VFI_TID)["Port"]);
                    if (TCP_Connect(clsMem, ref PConn, ref Sock, strIP, iPort, Settings.LocalPort))
                    {
                        string strTid = clsMem.VFI_TID;
                        ValidateTid(ref strTid);
                        lock (LiveSockets)
                            LiveSockets.Add(new DictionaryEntry(strTid, Sock));
                        flgGetSocket = true;
                    }
                }
            }
            catch (Exception ex)
            {
                clsMem.VFI_RespCode = "99";
                clsMem.VFI_RespMess = ex.Message;
                Trace("GetSocket Err :" + ex.ToString(), clsMem.VFI_TID);
            }
            if (!flgGetSocket) SetError(ref clsMem);
            return flgGetSocket;
        }

        /// <summary>
        /// The live socket of a terminal: the one it connected to the listener with, or the one a
        /// job in progress dialled. A socket whose peer has gone is dropped.
        /// </summary>
        internal bool GetLiveSocket(string tid, ref Socket Sock)
        {
            try
            {
                ValidateTid(ref tid);
                lock (LiveSockets)
                {
                    for (int i = LiveSockets.Count - 1; i >= 0; i--)
                    {
                        DictionaryEntry objEntry = (DictionaryEntry)LiveSockets[i];
                        if (Operators.CompareString((string)objEntry.Key, tid, false) != 0)
                            continue;
                        Socket objSock = (Socket)objEntry.Value;
                        if (chkConnection(ref objSock, tid))
                        {
                            Sock = objSock;
                            return true;
                        }
                        LiveSockets.RemoveAt(i);
                        objSock.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace("GetLiveSocket Err :" + ex.Message, tid);
            }
            return false;
        }

        /// <summary>
        /// The IP of the terminal's Terminal row in Settings.xml (TIDs compared as ValidateTid
        /// makes them), and whether the terminal reaches us through the listener (flgLServer).
        /// False for an unknown terminal.
        /// </summary>
        internal bool GetIPFromTids(string tid, ref string ip, ref bool bLocalSrvSocket)
        {
            try
            {
                DataRow objRow = GetTerminalRow(tid);
                if (objRow == null)
                    return false;
                ip = Conversions.ToString(objRow["IP"]);
                bLocalSrvSocket = Settings.flgLServer;
                return true;
            }
            catch (Exception ex)
            {
                Trace("GetIPFromTids Err :" + ex.Message, tid);
            }
            return false;
        }

        private DataRow GetTerminalRow(string tid)
        {
            ValidateTid(ref tid);
            foreach (DataRow objRow in TerminalTable.Rows)
            {
                string strTid = Conversions.ToString(objRow["TID"]);
                ValidateTid(ref strTid);
                if (Operators.CompareString(strTid, tid, false) == 0)
                    return objRow;
            }
            return null;
        }

        /// <summary>
        /// Reads and traces what is left on the socket, and forgets the socket. Sock may be null.
        /// </summary>
        internal void EmptySocket(Socket Sock, ref ArrayList lst)
        {
            string strTid = "";
            try
            {
                lock (lst)
                {
                    for (int i = lst.Count - 1; i >= 0; i--)
                    {
                        DictionaryEntry objEntry = (DictionaryEntry)lst[i];
                        if (objEntry.Value == Sock)
                        {
                            strTid = (string)objEntry.Key;
                            lst.RemoveAt(i);
                        }
                    }
                }
                if (Sock == null)
                    return;
                byte[] tmpBuffer = new byte[1025];
                while (Sock.Available > 0)
                {
                    int iSize = Sock.Receive(tmpBuffer);
                    Trace("Junk ", tmpBuffer, iSize, strTid);
                }
            }
            catch (Exception ex)
            {
                Trace("EmptySocket Err :" + ex.Message, strTid);
            }
        }

        /// <summary>
        /// The listener thread (InitializePort, flgWaitRes and flgLServer). It listens on
        /// Settings.LocalPort and keeps each terminal that connects against the TID of the Terminal
        /// row with its remote IP, replacing an older socket of that terminal. It polls, so that it
        /// ends soon after StopReceive is set, and then closes what it accepted.
        /// </summary>
        internal void Start_TcpListener()
        {
            TcpListener objListener = null;
            try
            {
                // InitializePort starts a foreground thread; a host that never ends the listener
                // must still be able to exit.
                System.Threading.Thread.CurrentThread.IsBackground = true;
                objListener = new TcpListener(IPAddress.Any, Settings.LocalPort);
                objListener.Start();
                Trace("Listening on port " + Conversions.ToString(((IPEndPoint)objListener.LocalEndpoint).Port));

                while (!StopReceive)
                {
                    if (!objListener.Pending())
                    {
                        System.Threading.Thread.Sleep(50);
                        continue;
                    }
                    Socket objSock = objListener.AcceptSocket();
                    string strIP = ((IPEndPoint)objSock.RemoteEndPoint).Address.ToString();
                    string strTid = null;
                    foreach (DataRow objRow in TerminalTable.Rows)
                    {
                        if (Operators.CompareString(Conversions.ToString(objRow["IP"]), strIP, false) == 0)
                        {
                            strTid = Conversions.ToString(objRow["TID"]);
                            ValidateTid(ref strTid);
                            break;
                        }
                    }
                    if (strTid == null)
                    {
                        Trace("Unknown terminal " + strIP + " refused.");
                        objSock.Close();
                        continue;
                    }
                    // As TCP_Connect sets a dialled socket.
                    objSock.NoDelay = true;
                    objSock.ReceiveTimeout = 100;
                    objSock.SendTimeout = 100;
                    lock (LiveSockets)
                    {
                        for (int i = LiveSockets.Count - 1; i >= 0; i--)
                        {
                            DictionaryEntry objEntry = (DictionaryEntry)LiveSockets[i];
                            if (Operators.CompareString((string)objEntry.Key, strTid, false) == 0)
                            {
                                ((Socket)objEntry.Value).Close();
                                LiveSockets.RemoveAt(i);
                            }
                        }
                        LiveSockets.Add(new DictionaryEntry(strTid, objSock));
                    }
                    Trace("Terminal connected from " + strIP, strTid);
                }
            }
            catch (Exception ex)
            {
                Trace("Start_TcpListener Err :" + ex.ToString());
            }

            try
            {
                if (objListener != null)
                    objListener.Stop();
                lock (LiveSockets)
                {
                    foreach (DictionaryEntry objEntry in LiveSockets)
                        ((Socket)objEntry.Value).Close();
                    LiveSockets.Clear();
                }
                Trace("Listener stopped.");
            }
            catch (Exception ex)
            {
                Trace("Start_TcpListener Err :" + ex.Message);
            }
        }
        #endregion
    }
}
