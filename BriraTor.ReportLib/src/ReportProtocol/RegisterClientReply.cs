using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class RegisterClientReply : SrvMsg
        {
        public string Result { get; private set; }
        public bool Success
            {
            get
                {
                return Result == "ok";
                }
            }

        // true if login password is about to expire
        public bool AllertPwdEnds { get; private set; }

        // number of days the login password is still valid
        public int PwdValidDays { get; private set; }
        
        public RegisterClientReply(InformantMsg apiMsg) : base(apiMsg)
            {
            var data = apiMsg.Data[0] as KeyValueList;

            Result = data ["result"].ToString();
            // The alert is raised just by the presence of pwdValidDays. When the key is absent,
            // PwdValidDays stays 0.
            AllertPwdEnds = data.ContainsKey("pwdValidDays");
            if (AllertPwdEnds)
                PwdValidDays = data ["pwdValidDays"].ToInt();
            }
        }
    }
