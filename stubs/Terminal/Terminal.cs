// Stand-in for the card-payment terminal, a device this machine lacks. It speaks the library's
// framing (STX, payload, ETX, LRC; ACK/NAK) on a TCP port, on a connection to the library's
// listener, or on one end of a virtual serial line, and answers each request in the layout the
// library's parsers read (ProcessBlock in src/ComLANTEREX.ProcessBlockMembers.cs, the Split members in
// src/ComLANTEREX.SplitMembers.cs). LRC, MAC and the card-data cipher come from the library's own members,
// called by reflection on a ComLANTEREX instance.
// Every value it returns comes from the request or from its own session state.
//
//   mono Terminal.exe --listen PORT | --connect HOST:PORT | --serial PATH
//                     [--tid TID] [--merchant NAME] [--wait MS]
//
// --wait: how long it waits for the card after "INSERT CARD" (a cancel 12 may come meanwhile).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace LANTEREX.Stubs
{
    /// <summary>
    /// Answers framed terminal requests on one stream at a time. Main opens a loopback listener, an
    /// outgoing connection or a serial file; Serve wraps it in a Link whose reader thread lets
    /// every read time out; each acknowledged frame goes to Handle, which replies through Send with
    /// up to three tries. All state is static and kept across connections. A logon (01) sets CurTid
    /// and a per-TID counter, CurTsl, which later approvals and card reads pass to the session-key
    /// cipher. A settlement (04) moves the TID to a new batch, so totals count only the open one.
    /// Counter numbers each stamped reply and seeds approval codes and RRNs.
    /// </summary>
    public static class Terminal
    {
        const byte STX = 2, ETX = 3, ACK = 6, NAK = 0x15;
        const char MessageFs = (char)0x1C;
        const string CardHolder = "STAND-IN/CARDHOLDER";

        static readonly ComLANTEREX Lib = new ComLANTEREX();

        // Session state.
        static readonly List<Txn> Txns = new List<Txn>();
        static readonly Dictionary<string, int> Seq = new Dictionary<string, int>();
        static readonly Dictionary<string, int> Batches = new Dictionary<string, int>();
        static int Counter, Logons;
        static string CurTid, CurTsl = "";
        static string Merchant = "STAND-IN MERCHANT";
        static int CardWait = 500;

        class Txn
        {
            public string Kind, Type, Ecr, Amount, Amount2, Org, Tid, Mac, Code, Mess, Approval = "",
                Rrn, Batch, MsgNo, When, Ac = "", Info = "", Tenor = "", Invoice = "";
            public bool Voided;
        }

        // ---- library members, by reflection ----
        static object Call(string name, Type[] sig, params object[] args)
        {
            var m = typeof(ComLANTEREX).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, sig, null);
            return m.Invoke(Lib, args);
        }
        static readonly Type S = typeof(string);
        static byte Lrc(byte[] buf, int len) => (byte)Call("GetLrc", new[] { typeof(byte[]), typeof(int) }, buf, len);
        static byte[] SessionKey(string tsl) => (byte[])Call("SessionKey", new[] { S }, tsl);
        static string Cipher(string plain, byte[] key) => (string)Call("TripleDES", new[] { S, S, typeof(byte[]) }, "", plain, key);
        static string Mac(string tid, string dt, string tsl)
        {
            string mac = (string)Call("CalculateMAC", new[] { S, S, S }, tid, dt, tsl);
            return mac.Length > 8 ? mac.Substring(0, 8) : mac;
        }

        // ---- link: a reader thread queues the bytes so reads can time out on any stream ----
        class Link
        {
            readonly Stream s;
            readonly BlockingCollection<int> q = new BlockingCollection<int>();
            public Link(Stream stream)
            {
                s = stream;
                new Thread(() =>
                {
                    var b = new byte[512];
                    try { int n; while ((n = s.Read(b, 0, b.Length)) > 0) for (int i = 0; i < n; i++) q.Add(b[i]); }
                    catch (Exception) { }
                    q.Add(-1);
                }) { IsBackground = true }.Start();
            }
            // A byte, -1 when the link is closed, -2 on timeout.
            public int Read(DateTime until)
            {
                int ms = until == DateTime.MaxValue ? Timeout.Infinite : Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds);
                if (!q.TryTake(out int v, ms)) return -2;
                if (v == -1) q.Add(-1);
                return v;
            }
            public void Write(params byte[] b) { s.Write(b, 0, b.Length); s.Flush(); }
        }

        // Next good frame's payload (ACKed), or null on timeout or a closed link. A bad LRC is NAKed.
        static string ReadFrame(Link l, int ms)
        {
            DateTime until = ms < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(ms);
            while (true)
            {
                int b;
                do { b = l.Read(until); if (b < 0) return null; } while (b != STX);
                var buf = new List<byte> { STX };
                do { b = l.Read(DateTime.Now.AddSeconds(3)); if (b < 0) return null; buf.Add((byte)b); } while (b != ETX);
                int lrc = l.Read(DateTime.Now.AddSeconds(3));
                if (lrc < 0) return null;
                byte[] frame = buf.ToArray();
                if (Lrc(frame, frame.Length) != lrc) { l.Write(NAK); continue; }
                l.Write(ACK);
                return Encoding.ASCII.GetString(frame, 1, frame.Length - 2);
            }
        }

        // Sends one frame and waits for the library's ACK; resends on NAK or silence, 3 times.
        static bool Send(Link l, string payload)
        {
            byte[] body = Encoding.ASCII.GetBytes((char)STX + payload + (char)ETX);
            byte[] frame = body.Concat(new[] { Lrc(body, body.Length) }).ToArray();
            Console.WriteLine("<< " + payload);
            for (int i = 0; i < 3; i++)
            {
                l.Write(frame);
                DateTime until = DateTime.Now.AddSeconds(3);
                int b;
                do { b = l.Read(until); } while (b >= 0 && b != ACK && b != NAK);
                if (b == ACK) return true;
                if (b == -1) return false;
            }
            return false;
        }

        // ---- card and merchant data derived from the TID ----
        static string Digits(string s, int n) => new string((s ?? "").Where(char.IsDigit).ToArray()).PadLeft(n, '0').Substring(0, n);
        static string Pan(string tid)
        {
            string body = "4" + Digits(tid, 14);
            int sum = 0;
            for (int i = 0; i < body.Length; i++)
            {
                int d = body[body.Length - 1 - i] - '0';
                if (i % 2 == 0) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            return body + (10 - sum % 10) % 10;
        }
        static string Masked(string pan) => pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4);
        static string Expiry() => DateTime.Now.AddYears(3).ToString("yyMM");
        static string Mid(string tid) => "MID" + Digits(tid, 12);
        static string Now() => DateTime.Now.ToString("yyyyMMddHHmmss");
        static string BatchOf(string tid) { Batches.TryGetValue(tid ?? "", out int b); return (b + 1).ToString("D6"); }

        static void Stamp(Txn t)
        {
            Counter++;
            t.MsgNo = Counter.ToString("D6");
            t.Rrn = DateTime.Now.ToString("yyMMdd") + Counter.ToString("D6");
            t.Batch = BatchOf(t.Tid);
            t.When = Now();
        }
        static void Approve(Txn t, string mess)
        {
            t.Code = "00";
            t.Mess = mess;
            t.Approval = ((Counter * 7919 + 100003) % 1000000).ToString("D6");
            t.Ac = Cipher(t.Ecr + t.Amount + t.Rrn, SessionKey(CurTsl)).PadRight(16, '0').Substring(0, 16);
        }

        // Fields [1..25] of the 02/03/11 layouts (SplitAuthData and SplitVoidData in src/), then the MAC.
        static string Auth(Txn t, string mac)
        {
            string pan = Pan(t.Tid);
            return string.Join(",", t.Code, t.Mess, t.Type, t.Ecr, t.Amount, Masked(pan), Expiry(), CardHolder, t.MsgNo, "VISA",
                "C", "O", "S", t.Approval, t.When, "VISA CREDIT", "A0000000031010", "0000000000", "E800", t.Ac, t.Info,
                t.Tid, t.Batch, Mid(t.Tid), t.Rrn, mac) + ",";
        }
        // 02/11: nine DCC fields, then EPP tenor and invoice.
        static string AuthEpp(Txn t, string mac) => Auth(t, mac) + ",,,,,,,,," + t.Tenor + "," + t.Invoice + ",";

        static Txn Find(string ecr) => Txns.LastOrDefault(x => x.Kind == "02" && x.Code == "00" && (x.Ecr == ecr || x.Rrn == ecr));
        static Txn Refusal(string kind, string tid, string code, string mess)
        {
            var t = new Txn { Kind = kind, Type = "", Ecr = "", Amount = "", Tid = tid, Code = code, Mess = mess };
            Stamp(t);
            return t;
        }

        static void Totals(string tid, out int dbc, out int crc, out long dba, out long cra)
        {
            dbc = crc = 0; dba = cra = 0;
            string batch = BatchOf(tid);
            foreach (var t in Txns.Where(x => x.Kind == "02" && x.Code == "00" && !x.Voided && x.Tid == tid && x.Batch == batch && x.Type != "03"))
            {
                long.TryParse(t.Amount, out long a);
                if (t.Type == "02") { crc++; cra += a; } else { dbc++; dba += a; }
            }
        }

        // ---- one request ----
        static void Handle(Link l, string req)
        {
            Console.WriteLine(">> " + req);
            bool imd = req.StartsWith("I");
            string[] f = req.Split(imd ? MessageFs : ',');
            string F(int i) => i < f.Length ? f[i] : "";
            string type = f[0];
            Txn t;
            switch (type)
            {
                case "01":
                    CurTid = F(1);
                    Seq.TryGetValue(CurTid, out int n);
                    Seq[CurTid] = ++n;
                    CurTsl = n.ToString("D6");
                    Send(l, "01," + CurTid + "," + CurTsl + "," + Mac(CurTid, F(2), CurTsl) + ",");
                    break;
                case "02":
                    t = new Txn { Kind = "02", Type = F(1), Ecr = F(2), Amount = F(3), Tid = F(4), Amount2 = F(5), Org = F(6), Mac = F(7) };
                    Send(l, "06,INSERT CARD,");
                    string c = ReadFrame(l, CardWait);
                    Stamp(t);
                    if (c != null && c.StartsWith("12"))
                    {
                        Thread.Sleep(300); // lets the cancel call take its ACK first
                        t.Code = "17"; t.Mess = "CANCELLED BY ECR";
                    }
                    else if ((t.Type == "04" || t.Type == "06") && Find(t.Org) == null)
                    {
                        t.Code = "25"; t.Mess = "ORIGINAL NOT FOUND";
                    }
                    else
                        Approve(t, "APPROVED");
                    Txns.Add(t);
                    Send(l, "02," + AuthEpp(t, t.Mac));
                    break;
                case "03":
                    var o = Find(F(3));
                    if (o == null || o.Voided)
                        t = Refusal("03", F(4), "25", o == null ? "ORIGINAL NOT FOUND" : "ALREADY VOIDED");
                    else
                    {
                        o.Voided = true;
                        t = new Txn { Kind = "03", Type = o.Type, Tid = F(4) };
                        Stamp(t);
                        Approve(t, "VOIDED");
                    }
                    t.Ecr = F(1); t.Amount = F(2);
                    Txns.Add(t);
                    Send(l, "03," + Auth(t, F(5)));
                    break;
                case "04":
                case "05":
                    // A detail report first sends the open batch's transactions as I05 print data,
                    // one frame each, and waits for the library's I05 answer after each.
                    if (type == "05" && F(2) == "2")
                    {
                        string open = BatchOf(F(1));
                        int seq = 0;
                        foreach (var d in Txns.Where(x => x.Kind == "02" && x.Code == "00" && x.Tid == F(1) && x.Batch == open))
                        {
                            Send(l, "I05" + MessageFs + ++seq + MessageFs + d.Ecr + " " + d.Type + " " + d.Amount + "\n" + MessageFs);
                            ReadFrame(l, 3000);
                        }
                    }
                    Totals(F(1), out int dbc, out int crc, out long dba, out long cra);
                    string rrn = DateTime.Now.ToString("yyMMdd") + (++Counter).ToString("D6");
                    string mess = type == "04" ? "SETTLED" : "REPORT " + F(2);
                    Send(l, string.Join(",", type, "00", mess, dbc, crc, dba, cra, F(1), BatchOf(F(1)), Mid(F(1)), rrn, F(type == "04" ? 2 : 3)) + ",");
                    if (type == "04")
                    {
                        Batches.TryGetValue(F(1), out int b);
                        Batches[F(1)] = b + 1;
                    }
                    break;
                case "07":
                    Send(l, "07," + (CardWait + 999) / 1000 + ",");
                    break;
                case "08":
                case "09":
                    o = Txns.LastOrDefault(x => x.Kind == "02" && x.Code == "00" && !x.Voided && x.Tid == F(1) && x.Type != "02");
                    if (o == null)
                        Send(l, type + (type == "08" ? ",NO TXN TO REVERSE," : ",NO TXN TO REFUND,"));
                    else if (type == "08")
                    {
                        o.Voided = true;
                        Send(l, "08,REVERSED " + o.Ecr + " " + o.Amount + ",");
                    }
                    else
                    {
                        t = new Txn { Kind = "02", Type = "02", Ecr = o.Ecr, Amount = o.Amount, Tid = o.Tid, Mac = F(2) };
                        Stamp(t);
                        Approve(t, "REFUNDED");
                        Txns.Add(t);
                        Send(l, "09,REFUNDED " + o.Ecr + " " + o.Amount + ",");
                    }
                    break;
                case "10":
                    string pan = Pan(F(1));
                    string plain = pan + "D" + Expiry();
                    plain = plain.PadRight((plain.Length + 7) / 8 * 8, 'F');
                    Send(l, "10,00,CARD READ," + Cipher(plain, SessionKey(CurTsl)) + "," + CardHolder + "," + pan.Substring(pan.Length - 4) + "," + F(2) + ",");
                    break;
                case "11":
                    o = Txns.LastOrDefault(x => x.Kind == "02" && x.Ecr == F(1));
                    t = o ?? Refusal("02", CurTid, "25", "TXN NOT FOUND");
                    Send(l, "11," + AuthEpp(t, F(2)));
                    break;
                case "12":
                    break; // no sale pending: the ACK is all the library waits for
                case "20":
                    Send(l, "20,00,KEYS LOADED," + (++Logons) + ",");
                    break;
                case "21":
                    // By ECR receipt number or RRN, else by the message number of the sale reply.
                    o = Find(F(1)) ?? Txns.LastOrDefault(x => x.Kind == "02" && x.Code == "00" && x.MsgNo == F(1));
                    t = o ?? Refusal("02", CurTid ?? "", "25", "");
                    string[] a = Auth(t, "").Split(',');
                    var r = new List<string> { "21", a[0] };
                    r.AddRange(a.Skip(2).Take(18));          // TransType .. EMV AC
                    r.AddRange(a.Skip(21).Take(4));          // TID, Batch, MID, RRN
                    r.AddRange(new string[9]);               // DCC group
                    r.AddRange(new[] { t.Tenor, t.Invoice, "", "", o == null ? "" : o.Voided ? "Y" : "N" });
                    Send(l, string.Join(",", r) + ",");
                    break;
                case "22":
                    Send(l, "22," + (CurTid ?? "") + "," + Mid(CurTid) + ",");
                    break;
                case "23":
                    string tid = f.Length > 3 ? F(1) : CurTid, mac = f.Length > 3 ? F(2) : F(1);
                    string ver = typeof(Terminal).Assembly.GetName().Version.ToString();
                    Send(l, string.Join(",", "23", "00", Mid(tid), tid, Merchant, "P" + Digits(tid, 8), CurTsl, "", "", "", "", "", "",
                        ver, "", BatchOf(tid), "", "", "", Now(), "", "", "", "", mac) + ",");
                    break;
                case "I01":
                case "I02":
                case "I03":
                case "I04":
                    o = Find(F(1));
                    if (o == null)
                    {
                        Send(l, "99,25,OFFER NOT FOUND,");
                        break;
                    }
                    if (type == "I01") o.Info = "DCC " + F(2);
                    if (type == "I02") o.Tenor = F(2);
                    if (type == "I03") o.Info = "EPP " + F(2);
                    if (type == "I04") o.Invoice = F(2);
                    Send(l, "02," + AuthEpp(o, o.Mac));
                    break;
                default:
                    Send(l, "99,12,INVALID REQUEST " + type + ",");
                    break;
            }
        }

        static void Serve(Stream s)
        {
            var l = new Link(s);
            string req;
            while ((req = ReadFrame(l, -1)) != null)
                Handle(l, req);
        }

        public static int Main(string[] args)
        {
            string listen = null, connect = null, serial = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--listen": listen = args[i + 1]; break;
                    case "--connect": connect = args[i + 1]; break;
                    case "--serial": serial = args[i + 1]; break;
                    case "--tid": CurTid = args[i + 1]; break;
                    case "--merchant": Merchant = args[i + 1]; break;
                    case "--wait": CardWait = int.Parse(args[i + 1]); break;
                }
            }
            if (listen != null)
            {
                var srv = new TcpListener(IPAddress.Loopback, int.Parse(listen));
                srv.Start();
                Console.WriteLine("READY");
                while (true)
                    using (var c = srv.AcceptTcpClient())
                    {
                        c.NoDelay = true;
                        Serve(c.GetStream());
                    }
            }
            if (connect != null)
            {
                int colon = connect.LastIndexOf(':');
                using (var c = new TcpClient(connect.Substring(0, colon), int.Parse(connect.Substring(colon + 1))))
                {
                    c.NoDelay = true;
                    Console.WriteLine("READY");
                    Serve(c.GetStream());
                }
                return 0;
            }
            if (serial != null)
            {
                using (var fs = new FileStream(serial, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                {
                    Console.WriteLine("READY");
                    Serve(fs);
                }
                return 0;
            }
            Console.Error.WriteLine("usage: Terminal.exe --listen PORT | --connect HOST:PORT | --serial PATH [--tid TID] [--merchant NAME] [--wait MS]");
            return 2;
        }
    }
}
