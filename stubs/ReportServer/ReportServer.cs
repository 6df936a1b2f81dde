// Stand-in for the BriraTor report server: listens on 127.0.0.1, speaks the client's wire protocol
// (initRequest, connectClient, registerClient, keepAlive, changePassword, transactions,
// callStoredProc) and answers from the in-memory tables of its data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BriraTor.Crypto;
using BriraTor.InformantAPI;

namespace BriraTor.ReportServer
{
    public partial class ReportServer
    {
        public const int PwdWarnDays = 14;
        public Tables Db { get; private set; }
        public int Port { get; private set; }
        public string PublicKey { get; private set; }
        public int PingSeconds { get; set; } = 120;
        readonly string secretKey;
        TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly Dictionary<string, List<Action>> transactions = new Dictionary<string, List<Action>>();
        int counter;

        public ReportServer(string dataFile)
        {
            Db = Tables.Load(dataFile);
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var p = rsa.ExportParameters(true);
                string n = ToBig(p.Modulus).ToString();
                PublicKey = "{" + n + "," + ToBig(p.Exponent) + "}";
                secretKey = "{" + n + "," + ToBig(p.D) + "}";
            }
        }

        static BigInteger ToBig(byte[] bigEndian)
        {
            return new BigInteger(bigEndian.Reverse().Concat(new byte[] { 0 }).ToArray());
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
            lock (clients)
            {
                clients.ForEach(c => c.Close());
                clients.Clear();
            }
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportServer.data");
            var server = new ReportServer(data);
            server.Start(port);
            Console.WriteLine("BriraTor report server stand-in listening on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients)
                        clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // listener stopped
        }

        /// <summary>One client connection: what it has logged in as, and its last challenge.</summary>
        class Session
        {
            public NetworkStream Stream;
            public string Challenge = "";
            public Row User;
        }

        void Serve(TcpClient client)
        {
            var s = new Session { Stream = client.GetStream() };
            var parser = new InformantProtocol();
            parser.CompleteMessage = msg => Handle(s, msg);
            var buf = new byte[8192];
            try
            {
                int n;
                while ((n = s.Stream.Read(buf, 0, buf.Length)) > 0)
                    parser.Parse(buf.Take(n).ToArray());
            }
            catch (Exception) { } // connection closed
            lock (clients)
                clients.Remove(client);
            client.Close();
        }

        static void Send(Session s, string name, params MetaItem[] items)
        {
            var msg = new InformantMsg { MessageType = "reply" };
            msg.Data = new MetaList(name);
            foreach (var i in items)
                msg.Data.Add(i);
            var bytes = Encoding.UTF8.GetBytes(msg.ToString());
            s.Stream.Write(bytes, 0, bytes.Length);
        }

        public static KeyValueList Kv(params object[] keyValues)
        {
            var kv = new KeyValueList();
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
                kv[(string)keyValues[i]] = keyValues[i + 1] as VarValue ?? new Literal(keyValues[i + 1].ToString());
            return kv;
        }

        static Identifier Id(string s) { return new Identifier(s); }

        void Handle(Session s, InformantMsg msg)
        {
            var head = msg.Data.Length() > 0 ? msg.Data[0] as KeyValueList : null;
            head = head ?? new KeyValueList();
            switch (msg.Data.Name)
            {
                case "initRequest":
                    var points = new ValueList();
                    points.Add(new Literal("127.0.0.1"));
                    points.Add(new Num(Port));
                    Send(s, "initRequest", Kv("result", Id("ok"), "timeoutRequestToServer", new Num(10),
                        "serverPingTime", new Num(PingSeconds), "encryptedTcpAgent", new Num(0),
                        "onlineHelpBaseUrl", "http://127.0.0.1/help/"), points);
                    break;
                case "connectClient":
                    s.Challenge = DateTime.Now.ToString("yyyyMMddHHmmss") + Interlocked.Increment(ref counter);
                    Send(s, "connectClient", Kv("result", Id("ok"), "timeStamp", s.Challenge, "licenseStatus", Id("valid"),
                        "publicKey", PublicKey, "codePage", new Num(28591), "isoCharSet", "iso-8859-1"));
                    break;
                case "registerClient":
                    Send(s, "registerClient", Register(s, head["userName"].ToString(), head["password"].ToString()));
                    break;
                case "keepAlive":
                    Send(s, "keepAlive");
                    break;
                case "changePassword":
                    Send(s, "changePassword", Kv("result", Id(ChangePassword(s, head["currentPassword"].ToString(), head["newPassword"].ToString()))));
                    break;
                case "transactionBegin":
                    string tid = "T" + Interlocked.Increment(ref counter);
                    lock (Db.Lock)
                        transactions[tid] = new List<Action>();
                    Send(s, "transactionBegin", Kv("result", Id("ok"), "transactionId", tid));
                    break;
                case "transactionCommit":
                case "transactionRollback":
                    bool known;
                    lock (Db.Lock)
                    {
                        List<Action> undo;
                        known = transactions.TryGetValue(head["transactionId"].ToString(), out undo);
                        if (known && msg.Data.Name == "transactionRollback")
                            for (int i = undo.Count - 1; i >= 0; i--)
                                undo[i]();
                        transactions.Remove(head["transactionId"].ToString());
                    }
                    Send(s, msg.Data.Name, Kv("result", Id(known ? "ok" : "otherError")));
                    break;
                case "callStoredProc":
                    CallStoredProc(s, msg, head);
                    break;
            }
        }

        KeyValueList Register(Session s, string userName, string hash)
        {
            Row user;
            lock (Db.Lock)
                user = Db.First("users", "user_name", userName);
            if (user == null || CGMD5Crypto.Encrypt(user["password"], s.Challenge, Encoding.GetEncoding(28591)) != hash)
                return Kv("result", Id("passwordNotAccepted"));
            if (user["locked"] == "1")
                return Kv("result", Id("accountLocked"));
            s.User = user;
            if (user["pwd_valid_until"] == "")
                return Kv("result", Id("ok"));
            int days = (int)(DateTime.ParseExact(user["pwd_valid_until"], "yyyyMMdd", null) - DateTime.Today).TotalDays;
            if (days < 0)
                return Kv("result", Id("passwordExpired"));
            return days <= PwdWarnDays ? Kv("result", Id("ok"), "pwdValidDays", new Num(days)) : Kv("result", Id("ok"));
        }

        string ChangePassword(Session s, string current, string next)
        {
            if (s.User == null)
                return "otherError";
            var rsa = new RSACrypto(PublicKey, secretKey);
            lock (Db.Lock)
            {
                if (rsa.Decrypt(current) != s.User["password"])
                    return "invalidCurrentPassword";
                string pwd = rsa.Decrypt(next);
                if (pwd == s.User["password"])
                    return "passwordAlreadyUsed";
                if (pwd.Length < 4)
                    return "passwordTooWeak";
                Db.Update(s.User, new Row { ["password"] = pwd, ["pwd_valid_until"] = DateTime.Today.AddDays(90).ToString("yyyyMMdd") }, null);
            }
            return "ok";
        }
    }
}
