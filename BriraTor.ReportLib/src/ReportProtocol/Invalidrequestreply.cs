using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    //! This is a reply that the protocol constructs when an invalid message is received from the server.
    public class InvalidRequestReply : ReportMsg
        {
        public InvalidRequestReply(string msg) : base("")
            {
            // Marked as a reply carrying the received text, so it passes through the same handling
            // as server replies.
            MessageStatus = "invalidDataFormatInRequest";
            MessageType = "reply";
            Data.Add(new Literal(msg));
            }
        }
    }
