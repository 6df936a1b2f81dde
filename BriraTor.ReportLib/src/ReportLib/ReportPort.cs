/*
 * A report-server port that turns incoming API messages into typed SrvMsg objects. It serves one
 * blocking request at a time and keeps the link alive with periodic pings. sendAndWait posts a
 * DelayedRequest to the port, which sends it and records it as DelayedReq. Each reply passes
 * through handleMsgFromSrv and CGReportProtocol.HandleApiMessage into handleInternal. There it
 * either completes or extends the pending request, resets the ping counter, or goes to MsgHandler
 * on the owner's thread. A successful init reply starts the keep-alive timer.
 */
using System;
using System.Linq;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;
using System.Threading;

namespace BriraTor.ReportLib
{
    public class ReportPort : CGPort
    {
        #region type definitions
        /// <summary>
        /// Pairs a ReportMsg with a time limit. Reply matching, completeness checks and chunk
        /// collection are all passed on to the wrapped message.
        /// </summary>
        protected class DelayedRequest : CGMsgHandler.Request<SrvMsg>
        {
            public DelayedRequest(ReportMsg msg, double timelimit)
                : base(null, timelimit)
            {
                this.ReqMsg = msg;
            }

            public virtual bool IsValidReply(SrvMsg msg)
            {
                return ReqMsg.IsValidReply(msg);
            }

            public virtual bool ReplyComplete(SrvMsg msg)
            {
                return ReqMsg.ReplyComplete(msg);
            }

            public virtual void AddChunk(SrvMsg msg)
            {
                ReqMsg.AddChunk(msg);
            }

            public virtual int ChunkCount()
            {
                return ReqMsg.ChunkCount();
            }

            public virtual SrvMsg GetChunks()
            {
                return ReqMsg.GetChunks();
            }

            public virtual string ResultFormat()
            {
                return ReqMsg.ResultFormat();
            }


            public ReportMsg ReqMsg { get; private set; }


            /// <summary>
            /// Hides the base GetResult only to return the result typed as SrvMsg.
            /// </summary>
            public new SrvMsg GetResult()
            {
                return base.GetResult() as SrvMsg;
            }

            public override string ToString()
            {
                return base.ToString() + ReqMsg.ToString();
            }
        }

        public delegate void ReportMsgHandler(SrvMsg Msg);
        #endregion // type definitions
        #region public interface
        public ReportPort(CGMsgHandler owner, bool CreateStarted, double timeoutMilliSec = DefaultTimeoutMilliSec)
            : base(owner, false, timeoutMilliSec)
        {
            // Any DelayedRequest event that arrives through the context becomes the pending
            // request that handleInternal matches replies against.
            Context.EventHandler += delegate(object from, CGMsgHandler.EventMsg msg)
            {
                if (msg is DelayedRequest)
                    DelayedReq = msg as DelayedRequest;
            };
            // The base is built stopped, so Start runs only after the event handler above is
            // attached.
            if (CreateStarted)
                Start();
        }

        /// <summary>
        /// Blocks in GetResult until a reply is set on the request. It returns null if GetResult
        /// throws or if a newer request cancels this one with a null reply.
        /// </summary>
        public SrvMsg sendAndWait(ReportMsg msg, double timelimit)
        {
            var request = new DelayedRequest(msg, timelimit);
            // The send and the DelayedReq assignment are posted to the port rather than done here,
            // so they run in the same context that handles replies.
            Post(new CGMsgHandler.EventMsg<DelayedRequest>(doSendAndWait, request));
            try
            {
                return request.GetResult();
            }
            catch (Exception e)
            {
                LogHandler.LogError(this, "sendAndWait", "Could not get result on message to server", msg, e);
                return null;
            }
        }

        public SrvMsg sendAndWait(ReportMsg msg)
        {
            return sendAndWait(msg, Timeout);
        }

        public ReportMsgHandler MsgHandler
        {
            get
            {
                lock (mhLocker)
                    return fMsgHandler;
            }
            set
            {
                lock (mhLocker)
                    fMsgHandler = value;
            }
        }
        #endregion // public interface

        #region overridden operations ...
        protected override void handleMsgFromSrv(InformantMsg apiMsg)
        {
            LogApiMsg("handleMsgFromSrv", apiMsg);
            SrvMsg srvMsg = CGReportProtocol.HandleApiMessage(apiMsg);
            // The handler is read again inside the lambda with a null check, because it can be
            // cleared between this test and the moment the owner runs the code.
            if (!handleInternal(srvMsg) && MsgHandler != null)
                Owner.RunCode(() => MsgHandler?.Invoke(srvMsg));
        }

        private void LogApiMsg(string method, InformantMsg apiMsg)
        {
            switch (apiMsg.Data.Name)
            {
                // spResult messages are not logged, while all other names are logged at debug
                // level.
                case "spResult":
                    return; // Too many of these messages
            }
            LogHandler.LogDebug(this, method, "New message from server.", apiMsg);
        }

        protected override void handleIncompleteRequestFromSrv(string faultyRequest)
        {
            LogHandler.LogError(this, "handleIncompleteRequestFromSrv", "Could not handle message from server.", faultyRequest);
            // The server receives an InvalidRequestReply carrying the text it sent.
            doSendToSrv(new InvalidRequestReply(faultyRequest));
        }
        #endregion // overridden operations
        #region private stuff
        private readonly object mhLocker = new object();
        private ReportMsgHandler fMsgHandler = null;
        private Timer keepAlive = null;
        private int keepAliveCount = 0;

        private DelayedRequest DelayedReq { get; set; }

        /// <summary>
        /// Returns true when the message was used here and must not reach MsgHandler.
        /// </summary>
        private bool handleInternal(SrvMsg msg)
        {
            if (msg is InitReqReply && (msg as InitReqReply).Success)
            {
                // There is no return here, so the same init reply can still complete a pending
                // request below.
                startKeepAlive((msg as InitReqReply).PingTime);
            }
            if (DelayedReq != null && DelayedReq.IsValidReply(msg))
            {
                if (DelayedReq.ReplyComplete(msg))
                {
                    // For "splitFlatList" results, the final message is added as the last chunk
                    // and the gathered chunks form the reply. Any other format replies with the
                    // final message alone.
                    if (DelayedReq.ResultFormat() != "splitFlatList") // may have been sent in chunks
                    {
                        DelayedReq.Reply(msg);
                    }
                    else
                    {
                        DelayedReq.AddChunk(msg);
                        DelayedReq.Reply(DelayedReq.GetChunks());
                    }
                    // Clearing the request stops later messages from matching it.
                    DelayedReq = null;
                }
                else
                {
                    // A partial reply is stored as a chunk and the request stays pending.
                    DelayedReq.AddChunk(msg);
                }
                return true;
            }
            if (msg is KeepAliveReply)
            {
                handleKeepAliveReply();
                return true;
            }
            return false;
        }

        private void doSendAndWait(DelayedRequest request)
        {
            // Only one request is tracked, so an older one gets a null reply and its waiting
            // caller is released.
            if (DelayedReq != null) // Should never happen! Cancel previous request to avoid deadlock
            {
                DelayedReq.Reply(null);
                LogHandler.LogError(this, "doSendAndWait", "New delayed request before previous is answered!", DelayedReq, request);
            }
            doSendToSrv(request.ReqMsg);
            DelayedReq = request;
        }

        private void startKeepAlive(int timeout)
        {
            // The callback runs on a timer thread, so the work is passed to the port through
            // RunCode. A new link starts with no missed pings and replaces the previous timer.
            keepAliveCount = 0;
            keepAlive?.Dispose();
            // The ping interval arrives in seconds and is used in milliseconds for both the first
            // tick and the period, so 30 gives 30000 ms.
            keepAlive = new Timer(delegate(object s)
            {
                RunCode(() => handleKeepAlive());
            },
            this, timeout * 1000, timeout * 1000);
        }

        private void handleKeepAliveReply()
        {
            keepAliveCount = 0;
        }

        private void handleKeepAlive()
        {
            // The counter is reset only by a KeepAliveReply. With no replies, ticks 1 to 4 each
            // send a ping and raise the count to 4, and tick 5 disconnects.
            if (keepAliveCount > 3)
            {
                // The timer is stopped before the disconnect so no further pings go out.
                keepAlive.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                LogHandler.LogError(this, "handleKeepAlive", "Missing three consecutive keep alive messages.");
                handleDisconnected(activeHost);
            }
            else
            {
                doSendToSrv(new KeepaliveRequest());
                keepAliveCount++;
            }
        }
        #endregion // private stuff
    }

}
