/*
 * Wraps a server message without reading any of its fields.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol {
    public class UnregisterMsg : SrvMsg {
        public UnregisterMsg(InformantMsg apiMsg) : base(apiMsg) {
        }
    }

}
