/*
 * A connectClient request with no payload beyond its name and request type.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class ConnectClientReq : ReportReq
        {
        public ConnectClientReq () : base("connectClient")
            {
            }
        }
    }
