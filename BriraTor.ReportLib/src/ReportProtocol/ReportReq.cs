/*
 * Base for client requests, which mark themselves as requests and accept as a reply any reply
 * message that carries the same name. Also defines the transaction begin, commit and rollback
 * requests, each sending one key-value list as Data[0].
 */
using BriraTor.InformantAPI;

using BriraTor.ReportLib;

namespace BriraTor.ReportProtocol
    {
    public class ReportReq : ReportMsg
        {
        public ReportReq(string name) : base(name)
            {
            MessageType = "request";
            }

        // msg valid as a reply to this report message
        public override bool IsValidReply(SrvMsg msg)
            {
            // Matching is by name only, so any reply with this request's name qualifies, unlike
            // CallSpMsg, which compares request ids.
            return msg.MessageType == "reply"
                && msg.Name == Data.Name;
            }
        }

    public class BeginTransactionReq : ReportReq
        {
        /// <summary>
        /// Without an argument, the transaction opens on the cgAdm database.
        /// </summary>
        public BeginTransactionReq(string db = "cgAdm") : base("transactionBegin")
            {
            var kv = new KeyValueList();
            kv["database"] = new Literal (db);
            Data.Add(kv);	// data[0]
            }
        }

    public class CommitTransactionReq : ReportReq
        {
        public CommitTransactionReq(string transaction) : base("transactionCommit")
            {
            var kv = new KeyValueList();
            kv["transactionId"] = new Literal (transaction);
            Data.Add(kv);	// data[0]
            }
        }

    public class RollbackTransactionReq : ReportReq
        {
        public RollbackTransactionReq (string transaction) : base ("transactionRollback")
            {
            var kv = new KeyValueList ();
            kv ["transactionId"] = new Literal (transaction);
            Data.Add (kv);  // data[0]
            }
        }
    }
