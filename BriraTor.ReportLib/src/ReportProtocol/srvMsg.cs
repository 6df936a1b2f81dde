/*
 * Typed wrappers around a received InformantMsg. SrvMsg exposes the message's type and name, and
 * each reply subclass reads its fields from the first data element as a KeyValueList when it is
 * constructed.
 */
using System;
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
{
    /***********************************************************************
     * Base messages
     **********************************************************************/
    public class SrvMsg
    {
        /// <summary>
        /// SrvMsg constructor
        /// </summary>
        /// <param name="apiMsg">The message that created this object</param>
        public SrvMsg(InformantMsg apiMsg)
        {
            ApiMsg = apiMsg;
        }

        /// <summary>
        /// The message that created this object
        /// </summary>
        public InformantMsg ApiMsg { get; set; }

        /// <summary>
        /// The InformantMsg type
        /// </summary>
        public string MessageType { get { return ApiMsg.MessageType; } }

        /// <summary>
        /// The InformantMsg name
        /// </summary>
        public string Name { get { return ApiMsg.Data.Name; } }

        /// <summary>
        /// Convert to string
        /// </summary>
        public override string ToString()
        {
            // Falls back to the default type name when no API message is attached.
            if (ApiMsg != null)
                return ApiMsg.ToString();
            return base.ToString();
        }
    }

    public class BeginTransReply : SrvMsg
    {
        public BeginTransReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // The reply fields are read from the first data element, and "result" and
            // "transactionId" are read from it here.
            var kvp = apiMsg.Data[0] as KeyValueList;
            Result = kvp["result"].ToString();
            Transaction = kvp["transactionId"].ToString();
        }

        public string Result { get; private set; }

        /// <summary>
        /// Success holds only for the exact text "ok"; any other result, including a different
        /// case, counts as failure.
        /// </summary>
        public bool Success { get { return Result == "ok"; } }

        public string Transaction { get; private set; }
    }

    public class CommitTransReply : SrvMsg
    {
        public CommitTransReply(InformantMsg apiMsg)
            : base(apiMsg)
        {
            // Only the "result" key is read from a commit reply.
            var kvp = apiMsg.Data[0] as KeyValueList;
            Result = kvp["result"].ToString();
        }

        public string Result { get; private set; }

        public bool Success { get { return Result == "ok"; } }
    }
}
