/*
 * Tests the login and connection layer against a StandIn server. It covers what a login puts in
 * the cache, each refused login or password hint by error code, an unreachable connection point,
 * repeated reconnects, a request time limit, a password change and the keep-alive ping.
 * StandIn.User and StandIn.Context are static. A connection, its errors and its ping can therefore
 * outlive one StandIn instance, which is why the keep-alive test waits for the ping to give up
 * before it ends.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using BriraTor.CGCommon;
using BriraTor.Crypto;
using BriraTor.Registry;
using BriraTor.ReportLib;
using BriraTor.ReportProtocol;
using Xunit;

namespace BriraTor.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Returns the ErrorCode of the LoginException, or of any subclass, that the login must
        /// throw. Logins that succeed with a hint return the hint instead, as bob and carol do
        /// below.
        /// </summary>
        static int Refusal(StandIn server, string user, string password)
        {
            return Assert.ThrowsAny<LoginException>(() => server.Login(user, password)).ErrorCode;
        }

        [Fact]
        public void LoginFillsTheCacheAndTheUsersNames()
        {
            using (var server = new StandIn())
            {
                var hint = server.Login("alice", "secret");
                Assert.IsNotType<PasswordLoginHint>(hint);
                Assert.Equal("Alice", StandIn.User.FirstName);
                Assert.Equal("Andersson", StandIn.User.LastName);
                var cache = DbPort.DbCache;
                Assert.Equal("Brira Demo AB", cache.GlobalParams["companyName"]);
                Assert.True(cache.AccessFunctions.HasAccessFunction(AccessRight.own, "statReport"));
                // Areas, report names and tailored report ids are sorted before comparing, so any
                // server order is accepted.
                Assert.Equal(new[] { "oldarea", "sales", "support" }, cache.ReportAccessAreas.Select(a => a.DbName).OrderBy(n => n));
                Assert.Equal(2, cache.AllCollections.Count);
                Assert.Contains(cache.AllCollections[0].Units, u => u.TimeUnit == DatabaseCache.TimeUnits.Day);
                Assert.Equal(new[] { "Agent workbook", "Queue overview" }, cache.AllStdReports.Select(r => r.GuiName).OrderBy(n => n));
                Assert.Equal(new[] { "10", "12" }, cache.AllTailoredReports.Select(r => r.DbName).OrderBy(n => n));
                Assert.Equal(3, cache.AllTailoredReports.Single(r => r.Id == 10).Formulas.Count);
                Assert.Equal(3, cache.AllFilters.Count);
                Assert.Equal(4, cache.AllJobs.Count);
                Assert.NotEmpty(cache.AllTailoredLayouts);
                Assert.Contains(cache.AllFormulaFormats, f => f.DbName == "none");
                Assert.NotEmpty(cache.AllTerms);
            }
        }

        [Fact]
        public void RefusedLoginsAndPasswordHints()
        {
            using (var server = new StandIn())
            {
                // Each user stands for one outcome. Two of them log in but get a hint carrying an
                // error code; one hint is a PasswordLoginHint with five valid days left.
                Assert.Equal(12019, Refusal(server, "alice", "wrong"));
                Assert.Equal(24027, server.Login("bob", "bobpwd").ErrorCode);
                var soon = Assert.IsType<PasswordLoginHint>(server.Login("carol", "carolpwd"));
                Assert.Equal(24012, soon.ErrorCode);
                Assert.Equal(5, soon.PwdValidDays);
                Assert.Equal(14026, Refusal(server, "dave", "davepwd"));
                Assert.Equal(24007, Refusal(server, "erik", "erikpwd"));
                Assert.Equal(24006, Refusal(server, "ulla", "ullapwd"));
                Assert.Equal(24001, Refusal(server, "frank", "frankpwd"));
                Assert.Equal(24002, Refusal(server, "gina", "ginapwd"));
            }
        }

        [Fact]
        public void NoReachableConnectionPointIsRefused()
        {
            int port;
            // A StandIn is started and disposed only to learn a port it no longer serves. The
            // registry connection entry then points at that port, so the connect has nothing to
            // reach.
            using (var closed = new StandIn())
                port = closed.Server.Port;
            var connections = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BriraTor\Connections\standin\127.0.0.1", true);
            connections.SetValue("Port", port);
            connections.Close();
            var error = Assert.ThrowsAny<LoginException>(() =>
                StandIn.User.ConnectSrv(new Connections().DefaultConnection, "report", "BriraTor Report"));
            Assert.Equal(14003, error.ErrorCode);
        }

        [Fact]
        public void ConnectingAgainKeepsTheNewConnection()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // Each reconnect closes a connection with a read pending, which may end once the next is open.
                for (int i = 0; i < 5; i++)
                    StandIn.User.ConnectSrv(new Connections().DefaultConnection, "report", "BriraTor Report");
                // The pause lets the closed connections' pending reads end. The last connection
                // must still be connected, with no error recorded.
                Thread.Sleep(500);
                Assert.True(StandIn.User.SrvPort.Connected);
                Assert.Empty(StandIn.Context.Errors);
            }
        }

        [Fact]
        public void ARequestOutlastingItsTimeLimitFails()
        {
            // The worker's limit is shorter than the one-second sleep, so Call must throw. Stop
            // ends the worker thread afterwards.
            var worker = new CGThread(null, true, 100);
            Assert.Throws<CGException>(() => worker.Call(_ => Thread.Sleep(1000), null));
            worker.Stop();
        }

        static string ChangePassword(string current, string next)
        {
            // As DialogChangePwd builds the request.
            var latin1 = Encoding.GetEncoding(28591);
            // Both passwords are encoded with the single-byte code page 28591, so ä becomes one
            // byte, then encrypted with the public key held by StandIn.User. The reply's Result is
            // a status word.
            var rsa = new RSACrypto(StandIn.User.publicKey);
            var request = new ChangePasswordReq(rsa.Encrypt(latin1.GetBytes(current)), rsa.Encrypt(latin1.GetBytes(next)));
            return ((ChangePasswordReply)StandIn.User.SrvPort.sendAndWait(request)).Result;
        }

        [Fact]
        public void ChangedPasswordLogsInNextTime()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                Assert.Equal("invalidCurrentPassword", ChangePassword("wrong", "n3w-Pässword"));
                Assert.Equal("ok", ChangePassword("secret", "n3w-Pässword"));
                // After the change, the old password gets the same refusal code as a wrong one,
                // and the new password logs in.
                Assert.Equal(12019, Refusal(server, "alice", "secret"));
                server.Login("alice", "n3w-Pässword");
            }
        }

        [Fact]
        public void KeepAliveIsAnsweredAndALostServerIsReported()
        {
            // The event is set by any log message from handleKeepAlive, which these tests treat as
            // the ping having given up. The subscription is dropped at the end of the second
            // block.
            var pingsGivenUp = new ManualResetEventSlim();
            var logReader = new CGMsgHandler(StandIn.Context);
            LogHandler.Subscribe(logReader, info => { if ((info as LogInfoMsg)?.Method == "handleKeepAlive") pingsGivenUp.Set(); });
            using (var server = new StandIn(pingSeconds: 1))
            {
                server.Login("alice", "secret");
                // Six and a half seconds of one-second pings must raise no error, and a
                // stored-procedure call then shows the connection still answers.
                Thread.Sleep(6500);
                Assert.Empty(StandIn.Context.Errors);
                Assert.Equal("Alice", DbPort.GetDataSet(new CallSpMsg("AgentGetByCurrent")).OfType<InformantAPI.KeyValueList>().Single()["first_name"].ToString());
                server.Server.Stop();
                // Polls for up to five seconds until the stopped server's missed pings raise an
                // error. Exactly one ReportException must result.
                for (int i = 0; i < 50 && StandIn.Context.Errors.Count == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal(14012, Assert.IsType<ReportException>(StandIn.Context.Errors.Single()).ErrorCode);
                // The port's one-second ping outlives this server (the program connects once): once it has
                // given up on the missed pings, it cannot drop a later test's connection.
                Assert.True(pingsGivenUp.Wait(20000));
            }
            // A new connection after that pings afresh: its first tick does not drop it.
            pingsGivenUp.Reset();
            using (var server = new StandIn(pingSeconds: 1))
            {
                server.Login("alice", "secret");
                // Two and a half seconds covers the new connection's first ticks; any error here
                // would mean the earlier ping state dropped it.
                Thread.Sleep(2500);
                Assert.Empty(StandIn.Context.Errors);
                server.Server.Stop();
                Assert.True(pingsGivenUp.Wait(20000));
                LogHandler.UnSubscribe(logReader);
            }
        }
    }
}
