using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    /// <summary>
    /// Base for client messages. By default no reply is accepted, so request types must override
    /// IsValidReply.
    /// </summary>
    public class ReportMsg : InformantMsg
        {
        public ReportMsg(string name)
            {
            // The literal "E" is always added first, ahead of any data a subclass adds.
            AddVarValue(new Literal("E"));
            Data.Name = name;
            }

        /// <summary>
        /// Returns true if the msg parameter is a result of a request from this object.
        /// Not to be confused with msg.IsReply()
        /// </summary>
        public virtual bool IsValidReply(SrvMsg msg)
            {
            return false;
            }

        /// <summary>
        /// Must be called by the protocol object in case this is a multi chunk result.
        /// It will produce and return the result after having added all the results.
        /// </summary>
        public virtual bool ReplyComplete(SrvMsg msg)
            {
            // By default a reply is complete as soon as it is valid, so only one chunk is
            // expected.
            return IsValidReply(msg);
            }

        // The format of the result table. May only be called if there is a result.
        public virtual string ResultFormat()
        {
        return "";
        }

        // Add a chunk to the list of chunks (sub-msgs) that return before the complete result is returned.
        public virtual void AddChunk(SrvMsg msg)
            {
            }

        /// <summary>
        /// The chunk hooks do nothing here; only multi-chunk requests override them.
        /// </summary>
        public virtual int ChunkCount()
            {
            return 0;
            }

        public virtual SrvMsg GetChunks()
            {
            return null;
            }
	    }
    }
