/*
 * Runs the begin, commit and rollback steps of a report-server transaction as request/reply round
 * trips over the current user's server port. DoBegin stores the id from the reply, and the commit
 * and rollback requests send that id back, so they need a successful begin first.
 */
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// A database transaction on the report server. It begins when constructed; stored procedure
    /// calls join it by passing it to CallSpMsg.
    /// </summary>
    public class Transaction : BriraTor.CGCommon.CGTransaction
    {
        public string Id { get; private set; }

        protected override void DoBegin()
        {
            BeginTransReply reply = ReportUser.CurrentUser.SrvPort.sendAndWait(new BeginTransactionReq()) as BeginTransReply;
            // A reply of another type becomes null through the as cast and counts as a failure,
            // like an unsuccessful reply; only a non-null reply adds its Result to the message.
            if (reply == null || !reply.Success)
                throw new ReportException(this, "DoBegin", "Could not begin transaction" + (reply == null ? "" : ": " + reply.Result));
            Id = reply.Transaction;
        }

        protected override void DoCommit()
        {
            CommitTransReply reply = ReportUser.CurrentUser.SrvPort.sendAndWait(new CommitTransactionReq(Id)) as CommitTransReply;
            if (reply == null || !reply.Success)
                throw new ReportException(this, "DoCommit", "Could not commit transaction " + Id);
        }

        protected override void DoRollback()
        {
            RollbackTransReply reply = ReportUser.CurrentUser.SrvPort.sendAndWait(new RollbackTransactionReq(Id)) as RollbackTransReply;
            if (reply == null || !reply.Success)
                throw new ReportException(this, "DoRollback", "Could not roll back transaction " + Id);
        }
    }
}
