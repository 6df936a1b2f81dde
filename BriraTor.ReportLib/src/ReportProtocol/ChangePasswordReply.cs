/*
 * Reads the result of a changePassword request from the key-value list in Data[0]; Success is true
 * only when that result equals "ok".
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class ChangePasswordReply : SrvMsg
        {
        public string Result { get; private set; }

        public bool Success
            {
            get
                {
                return Result == "ok";
                }
            }
        public ChangePasswordReply (InformantMsg apiMsg) : base(apiMsg)
            {
            var data = apiMsg.Data [0] as KeyValueList;
            Result = data["result"].ToString();
            }
        }
    }
