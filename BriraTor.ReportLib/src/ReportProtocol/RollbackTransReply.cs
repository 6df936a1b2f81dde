/*
 * Reads the result of a transaction rollback from the key-value list in Data[0]; Success holds
 * only when that result equals "ok".
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class RollbackTransReply : SrvMsg
        {
        //! result is "ok" if all went well.
        public string Result { get; private set; }

        public bool Success
            {
            get
                {
                return Result == "ok";
                }
            }

        public RollbackTransReply(InformantMsg apiMsg) : base(apiMsg)
            {
            var data = apiMsg.Data[0] as KeyValueList;

            Result = data ["result"].ToString();
            }
        }
    }
