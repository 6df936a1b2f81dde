using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BriraTor.CGCommon;
using BriraTor.Registry;
using BriraTor.ReportLib;

namespace BriraTor.Tests
{
    /// <summary>
    /// A fresh report server stand-in for each test, in the registry connection that CGRegistry reads, and the
    /// process' one ReportUser connected to it as the program connects it.
    /// </summary>
    public class StandIn : IDisposable
    {
        /// <summary>Runs the client's posted work and keeps what it throws (a lost connection throws there).</summary>
        public class RecordingContext : SynchronizationContext
        {
            public readonly List<Exception> Errors = new List<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { lock (Errors) Errors.Add(e); }
                });
            }
        }

        public static readonly RecordingContext Context = new RecordingContext();
        public readonly ReportServer.ReportServer Server;

        /// <summary>The ping time the server hands the client; each connection's timer outlives it, so an hour by default.</summary>
        public StandIn(int pingSeconds = 3600)
        {
            TestSetup.Init();
            Server = new ReportServer.ReportServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReportServer.data"));
            Server.PingSeconds = pingSeconds;
            Server.Start(0);
            var connections = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\BriraTor\Connections\");
            connections.SetValue("DefaultConnection", "standin");
            if (Array.IndexOf(connections.GetSubKeyNames(), "standin") >= 0)
                connections.DeleteSubKeyTree("standin");
            var point = connections.CreateSubKey(@"standin\127.0.0.1");
            point.SetValue("Port", Server.Port);
            point.Close();
            connections.Close();
            if (ReportUser.CurrentUser == null)
                new ReportUser(new CGMsgHandler(Context), "english", new AssemblyInfo(typeof(StandIn).Assembly));
            lock (Context.Errors) Context.Errors.Clear();
        }

        public static ReportUser User { get { return ReportUser.CurrentUser; } }

        bool connected;

        /// <summary>Connects once to this server, as the login dialog does, then logs in.</summary>
        public LoginHint Login(string user, string password)
        {
            if (!connected)
                User.ConnectSrv(new Connections().DefaultConnection, "report", "BriraTor Report");
            connected = true;
            return User.Login(user, password, "english");
        }

        /// <summary>Stops the server and waits until the client has handled the lost connection.</summary>
        public void Dispose()
        {
            Server.Stop();
            for (int i = 0; connected && i < 100 && Context.Errors.Count == 0; i++)
                Thread.Sleep(50);
        }
    }
}
