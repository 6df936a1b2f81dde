/*
 * Builds the registerClient request, sending the user name and password as literals in one
 * key-value list.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class registerReq : ReportReq
        {
        //! Constructor
        public registerReq(string username, string pwd) : base("registerClient")
            {
            var kvList = new KeyValueList();
            kvList ["userName"] = new Literal(username);
            kvList ["password"] = new Literal(pwd);

            Data.Add(kvList);
            }
        }
    }
