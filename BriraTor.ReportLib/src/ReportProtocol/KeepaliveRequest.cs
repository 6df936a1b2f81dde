/*
 * A keepAlive message marked as a request, carrying no data.
 */
namespace BriraTor.ReportProtocol
    {
    public class KeepaliveRequest : ReportMsg
        {
        public KeepaliveRequest () : base("keepAlive")
            {
            MessageType = "request";
            }
        }
    }
