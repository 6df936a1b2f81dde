/*
 * Builds an initRequest that reports the machine's IP address as the workplace id, the client type
 * as an identifier, the product name, and the file version from the current user's assembly info.
 */
using BriraTor.InformantAPI;
using BriraTor.ReportLib;

namespace BriraTor.ReportProtocol
    {
    //! Sent by client to get general connection information and setup.
    public class InitReq : ReportReq
        {
        public InitReq (string clientType, string clientName) : base("initRequest")
            {
            var kvList = new KeyValueList ();
            kvList ["workPlaceId"] = new Literal (CGReportProtocol.MyIPAddress ());
            kvList ["client"] = new Identifier (clientType);
            kvList ["product"] = new Literal (clientName);
            kvList ["version"] = new Literal (ReportUser.CurrentUser.AssemblyInfo.FileVersion);
            Data.Add (kvList);
            }
        }
    }
