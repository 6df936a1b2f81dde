/*
 * Holds the one user session with the server for the whole process. The constructor creates and
 * starts the ReportPort, attaches its callbacks and records itself as CurrentUser. ConnectSrv
 * opens the connection, trying each connection point until an InitReq succeeds. Login then
 * exchanges ConnectClientReq and registerReq over that port, verifies the statistics database
 * through a stored procedure and fills the database cache. Failures are raised as LoginException
 * codes, with connection failures ranked so that the most serious reason is reported.
 */
using System;
using System.Linq;
using System.Text;
using BriraTor.CGCommon;
using BriraTor.Crypto;
using BriraTor.Registry;
using BriraTor.ReportProtocol;
using BriraTor.InformantAPI;


namespace BriraTor.ReportLib {
    /// <summary>
    /// Process-wide single instance: the constructor throws if one already exists, and nothing
    /// ever clears fCurrentUser, so only one ReportUser can be built per process.
    /// </summary>
    public class ReportUser {
        /// <summary>
        /// Assigned once, at the end of the constructor, and read through CurrentUser.
        /// </summary>
        private static ReportUser fCurrentUser;

        #region Public members
        public AssemblyInfo AssemblyInfo { get; private set; }
        public static ReportUser CurrentUser {
            get {
                return fCurrentUser;
            }
        }

        public String LangName { get; private set; }
        public String Password { get; private set; }
        public ReportPort SrvPort { get; private set; }
        public String UserName { get; private set; }

        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string OrgAreaName { get; private set; }

        /// <summary>
        /// A new instance has ReportId, FilterId, CollectionId and LayoutId set to 0 and
        /// StandardReport set to true; only JobId comes from the caller.
        /// </summary>
        public class JobInformation {
            public JobInformation(int jobId)
            {
                this.JobId = jobId;
                this.ReportId = 0;
                this.StandardReport = true;
                this.FilterId = 0;
                this.CollectionId = 0;
                this.LayoutId = 0;
            }

            public int JobId { get; set; }

            public int ReportId { get; set; }
            public bool StandardReport { get; set; }
            public int FilterId { get; set; }
            public int CollectionId { get; set; }
            public int LayoutId { get; set; }                          
        }

        public JobInformation JobInfo { get; private set; }

        /// <summary>
        /// codePage, isoCharSet, currentEncoding and publicKey are filled from the
        /// ConnectClientReply in LoginToSrv.
        /// </summary>
        public int codePage { get; set; }
        public string isoCharSet { get; set; }

        public System.Text.Encoding currentEncoding { get; set; }


        public string publicKey { get; private set; }

        public string OnlineHelpBaseUrl { get; private set; }

        #endregion

        //
        // Constructor.
        public ReportUser(CGMsgHandler msgHandler, String langName, AssemblyInfo assemblyInfo, int jobId = 0) {
            // The check comes before the port is created, so a second construction attempt starts
            // no port.
            if (fCurrentUser != null) {
                throw new Exception("ReportUser is a singleton pattern class");
            }

            SrvPort = new ReportPort(msgHandler, false, 30000d);

            // A lost connection is routed to handleLostSocket, and unsolicited server messages go
            // to handleNewMsg.
            SrvPort.ConnectionLost = handleLostSocket;
            SrvPort.MsgHandler = handleNewMsg;

            SrvPort.Start();

            UserName = "";
            Password = "";
            LangName = langName;
            AssemblyInfo = assemblyInfo;
            JobInfo = new JobInformation(jobId);
            Connected = false;
            fCurrentUser = this;
        }


        /// <summary>
        /// Steps run in order, and any exception stops the rest, so a failed database check leaves
        /// the cache unfilled. The returned hint comes only from LoginToSrv.
        /// </summary>
        public LoginHint Login(String userName, String password, String langName)
        {
            UserName = userName;
            Password = password;
            LangName = langName;

            LoginHint hint = LoginToSrv();

            // Verify stat database
            VerifyStatDatabase();

            DbPort.FillDbCache();

            return hint;
        }

        //
        // Call this method after successful registerReq when password has been changed by the user on the server
        public void SetPassword(String newpassword)
        {
            // Only the stored copy changes; LoginToSrv encrypts this value on the next login.
            Password = newpassword;
        }

        public void FillFromDb()
        {
            CallSpMsg spMsg = new CallSpMsg("AgentGetByCurrent");
            MetaList metaList = DbPort.GetDataSet(spMsg);
            // With several rows the last one wins; with none, the names keep their previous
            // values.
            foreach (KeyValueList kvl in metaList)
            {
                kvl.AllowNonExistingKeys = false;
                FirstName = kvl["first_name"].ToString();
                LastName = kvl["last_name"].ToString();
                OrgAreaName = kvl["orgarea_name"].ToString();
            }
        }

        private void VerifyStatDatabase()
        {
            CallSpMsg spMsg;
            try
            {
                // Verify stat database
                // And check that the stat db is not too old
                spMsg = new CallSpMsg("ReportVerifyUser2");
                spMsg.Params.Add(new Literal("11.0.0.0"));
                // Server-side failures arrive as StoredProcedureException, whose ReturnStatus
                // picks the login error code below.
                DbPort.RunSp(spMsg);
            }
            catch (StoredProcedureException spe)
            {
                // A LoginException thrown here is not caught by the general catch that follows,
                // because one catch clause never catches what a sibling clause throws, so the
                // specific code reaches the caller.
                switch (spe.ReturnStatus)
                {
                    case StoredProcedureReturnStatus.userDoesNotExist:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseUserNotFound);
                    case StoredProcedureReturnStatus.dbTooOld:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseTooOld);
                    case StoredProcedureReturnStatus.serviceMode:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseServiceMode);
                    default:
                        throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseOtherError);
                }
            }
            catch (System.Exception)
            {
                throw new LoginException(this, "CheckDataSource", LoginException.ERROR_NUM_verifyStatDatabaseOtherError);
            }
        }

        #region Connection code

        /// <summary>
        /// Set by ConnectSrv and cleared by handleLostSocket; connectedHost holds the address of
        /// the successful attempt.
        /// </summary>
        private Boolean Connected { get; set; }
        private string connectedHost { get; set; }

        public void ConnectSrv(Connection conn, String clientType, String clientName)
        {

            if (conn == null)
                throw new LoginException(this, "ConnectSrv", LoginException.ERROR_NUM_noDefaultConnection);

            // This local list drives the whole loop, even if conn.ConnectionPoints is replaced
            // from a reply.
            ConnectionPointList connPoints = conn.ConnectionPoints;
            if (connPoints.Count() == 0)
                throw new LoginException(this, "ConnectSrv", LoginException.ERROR_NUM_noConnectionEndPoints);

            // A repeated call first drops the current connection and then starts over.
            if (Connected)
            {
                LogHandler.LogError(this, "ConnectSrv", "Connecting socket when already connected!");
                SrvPort.Disconnect();
                Connected = false;
            }

            // Starts as the plain connect failure and is replaced only by ranked InitReq results.
            int codeMajorProblem = LoginException.ERROR_NUM_failedToConnectToAgentServer;
            while (connPoints.Count > 0)
            {
                ConnectionPointList.ConnectionPoint connPoint = connPoints.Next();
                connectedHost = "";
                // If Connect fails or the reply is not an InitReqReply, the next point is tried
                // and the error code stays unchanged.
                if (SrvPort.Connect(connPoint.Adress, connPoint.Port))
                {
                    InitReqReply reply =
                        SrvPort.sendAndWait(new InitReq(clientType, clientName)) as InitReqReply;
                    if (reply != null)
                    {
                        // The list sent by the server replaces the stored one only when the two
                        // differ.
                        if (!ConnectionPointList.ComparesEqual(conn.ConnectionPoints, reply.ConnectionPoints))
                        {
                            LogHandler.LogDebug(this, "ConnectSrv", "Save new list of connection points in registry");
                            conn.ConnectionPoints = reply.ConnectionPoints;
                        }

                        Connected = reply.Success;
                        if (Connected)
                        {
                            connectedHost = connPoint.Adress;
                            OnlineHelpBaseUrl = reply.OnlineHelpBaseUrl;
                            break;
                        }
                        else
                        {

                            // Enum.Parse throws ArgumentException if Result names no LoginResult
                            // member.
                            LoginResult result = (LoginResult)Enum.Parse(typeof(LoginResult), reply.Result);
                            codeMajorProblem = PrioritizeInitReqResult(codeMajorProblem, result);
                            LogHandler.LogDebug(this, "ConnectSrv", "Login result was not ok: " + result);
                        }
                    }
                }

            }

            if (!Connected)
            {
                LogHandler.LogError(this, "ConnectSrv", "Connection to BriraTor Agent Server failed for default connection " + conn.Name);
                throw new LoginException(this, "ConnectSrv", codeMajorProblem);
            }

        }

        /// <summary>
        /// A loss reported for any host other than the current one is ignored, for example a point
        /// abandoned during ConnectSrv. For the current host, the flag is cleared and a
        /// ReportException is thrown out of the ConnectionLost callback.
        /// </summary>
        private void handleLostSocket(string host)
        {
            LogHandler.LogDebug(this, "handleLostSocket", "host: " + host);

            if (!Connected || connectedHost != host)
            {
                LogHandler.LogDebug(this, "handleLostSocket", "Discard lost socket since it is from a host we have stopped using: " + host);
                return;
            }

            Connected = false;
            throw new ReportException(this, "handleLostSocket", 14012,
              "Report lost connection with BriraTor Server");
        }

        /// <summary>
        /// Logs messages from the server that are not handled.
        /// </summary>
        /// <param name="apiMsg">The message received from the server.</param>
        private void handleNewMsg(SrvMsg apiMsg)
        {
            
                LogHandler.LogError(this, "handleNewMsg", "Unhandled message from BriraTor Server", apiMsg);
            

        }

        /// <summary>
        /// Ranks failures as maxConcurrentConn, then connectionRefused, then
        /// protocolVersionNotSupported, then unknownClient, then the initial connect failure; a new
        /// result replaces only a lower-ranked code. For example, unknownClient followed by
        /// connectionRefused gives connectionRefused, and a later unknownClient keeps it. Any other
        /// result, ok included, throws ReportException.
        /// </summary>
        private int PrioritizeInitReqResult(int majorProblem, LoginResult newResult)
        {
            switch (newResult)
            {
                case LoginResult.maxConcurrentConn:
                    return LoginException.ERROR_NUM_maxConcurrentConn;
                case LoginResult.connectionRefused:
                    if (majorProblem != LoginException.ERROR_NUM_maxConcurrentConn)
                        return LoginException.ERROR_NUM_connectionRefused;
                    return majorProblem;
                case LoginResult.protocolVersionNotSupported:
                    if (majorProblem != LoginException.ERROR_NUM_maxConcurrentConn &&
                        majorProblem != LoginException.ERROR_NUM_connectionRefused)
                        return LoginException.ERROR_NUM_protocolVersionNotSupported;
                    return majorProblem;
                case LoginResult.unknownClient:
                    if (majorProblem != LoginException.ERROR_NUM_maxConcurrentConn &&
                        majorProblem != LoginException.ERROR_NUM_connectionRefused &&
                        majorProblem != LoginException.ERROR_NUM_protocolVersionNotSupported)
                        return LoginException.ERROR_NUM_unknownClient;
                    return majorProblem;
            }
            throw new ReportException(this, "PrioritizeInitReqResult", "Unknown result from initReq");
        }

        private LoginHint LoginToSrv()
        {
            LoginResult result = LoginResult.ok;
            LoginResult connectResult = LoginResult.ok;
            LoginResult registerResult = LoginResult.ok;
            int pwdValidDays = 0;

            // The reply supplies the challenge timestamp used to encrypt the password, plus the
            // server's public key, code page and character set.
            SrvMsg connectMsg = SrvPort.sendAndWait(new ConnectClientReq());
            if (connectMsg is ConnectClientReply)
            {
                ConnectClientReply ccr = connectMsg as ConnectClientReply;
                this.publicKey = ccr.PublicKey;
                this.codePage = ccr.codePage;
                this.isoCharSet = ccr.isoCharSet;
                this.currentEncoding = System.Text.Encoding.GetEncoding(codePage);
                String challenge = ccr.Timestamp;
                // The password is encrypted with the challenge using code page 28591, not the
                // server's codePage.
                String encryptedPassword = CGMD5Crypto.Encrypt(Password, challenge, System.Text.Encoding.GetEncoding(28591));
                connectResult = (LoginResult)Enum.Parse(typeof(LoginResult), ccr.Result);
                // A successful connect may still carry licensesExceededAllowed. That result is
                // kept and returned only if no password condition applies.
                if (ccr.Success)
                {
                    if (connectResult == LoginResult.licensesExceededAllowed)
                        LogHandler.LogDebug(this, "LoginToSrv", connectResult.ToString());
                    SrvMsg registerMsg = SrvPort.sendAndWait(new registerReq(UserName, encryptedPassword));
                    if (registerMsg is RegisterClientReply)
                    {
                        RegisterClientReply rcr = registerMsg as RegisterClientReply;

                        registerResult = (LoginResult)Enum.Parse(typeof(LoginResult), rcr.Result);

                        // Precedence of the returned result is passwordExpired, then
                        // pwdSoonToBeExpired with its day count, then licensesExceededAllowed,
                        // then ok. Any other register result throws LoginException.
                        if ((registerResult == LoginResult.ok) || (registerResult == LoginResult.passwordExpired))
                        {
                            if (registerResult == LoginResult.passwordExpired)
                                result = LoginResult.passwordExpired;
                            else if (rcr.AllertPwdEnds)
                            {
                                result = LoginResult.pwdSoonToBeExpired;
                                pwdValidDays = rcr.PwdValidDays;
                            }
                            else if (connectResult == LoginResult.licensesExceededAllowed)
                                result = LoginResult.licensesExceededAllowed;
                            else
                                result = LoginResult.ok;

                            // The registry and the logger are updated once the server accepts the
                            // user, including when the password has expired.
                            CGRegistry.SetLatestUserId("Report", UserName);
                            LogHandler.LogDebug(this, "LoginToSrv", "Successful login to BriraTor Server.");

                            // Tell the logger which user logged in
                            LogHandler.SetUserName(this.UserName);
                        }
                        else
                        {
                            throw new LoginException(this, "LoginToSrv", registerResult);
                        }
                    }
                    else
                    {
                        // Login failed
                        LogHandler.LogError(this, "LoginToSrv", "No reply on registerClient!");
                        throw new LoginException(this, "LoginToSrv", LoginException.ERROR_NUM_failedToConnectToAgentServer);
                    }
                }
                else
                {
                    throw new LoginException(this, "LoginToSrv", connectResult);
                }
            }
            else
            {
                LogHandler.LogError(this, "LoginToSrv", "No reply on connectClient!");
                throw new LoginException(this, "LoginToSrv", LoginException.ERROR_NUM_failedToConnectToAgentServer);
            }
            // Only the soon-to-expire case returns a PasswordLoginHint, which also carries the
            // remaining days.
            return (result == LoginResult.pwdSoonToBeExpired) ?
                new PasswordLoginHint(LoginException.MapResultToErrorNum(result), pwdValidDays) :
                new LoginHint(LoginException.MapResultToErrorNum(result));
        }

        #endregion
    } // public class Report
}
