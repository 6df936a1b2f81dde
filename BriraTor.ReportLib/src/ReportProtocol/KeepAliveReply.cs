/*
 * Wraps a server reply message without reading any of its fields.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class KeepAliveReply : SrvMsg
        {
        public KeepAliveReply(InformantMsg apiMsg) : base(apiMsg)
            {
            }
        }
    }
