/*
 * Message types passed through LogHandler. The base records the creating thread and the local
 * time, and the subclasses carry a user name, a stop signal, or a log entry whose ToString builds
 * the multi-line block that the file loggers write.
 */
using System;
using System.Collections.Generic;

namespace BriraTor.CGCommon
{
    public class LogInfo : EventArgs
    {
        public LogInfo() 
        {
            // Captured at construction, so these describe the thread and moment of the logging
            // call, not of the write.
            ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            Time = System.DateTime.Now;
        }

        public int ThreadId { get; private set; }
        public DateTime Time { get; private set; }
    }

    public class LogInfoSetUserName : LogInfo
    {
        public string UserName { get; private set; }
        public LogInfoSetUserName(string u)
        {
            UserName = u;
        }
    }

    public class LogInfoLogStop : LogInfo
    {

    }
    
    public class LogInfoMsg : LogInfo
    {
        public LogInfoMsg() : base()
        {
        }
        public LogLevel LogLvl { get; set; }
        public string LogText { get; set; }
        public Arguments Args { get; set; }
        public string Method { get; set; }
        public string Module { get; set; }

        public override string ToString()
        {
            string loglvl = LogLvl.ToString();

            // Milliseconds follow a colon in this time format. Each field goes on its own line,
            // and the block starts with "++++".
            string str = "++++ " + "<Time>: " + Time.ToString("yyyy-MM-dd HH:mm:ss:fff")
                         + "\n" + "<LogLevel>: " + loglvl + "\n" + "<Module>: " + Module;
            str += "\n" + "<Method>: " + Method +"\n";
            str += "<Description>: " + LogText + "\n";
            str += "<Arguments>: " + Args + "\n";
            str += "<ThreadId>: " + ThreadId + "\n";
            return str;
        }
        
        public class Arguments
        {
            public Arguments(List<object> ArgList = null)
            {
                if (ArgList == null)
                {
                    Args = new List<object>();
                }
                else
                {
                    // The caller's list instance is kept, not copied, so later changes to it show
                    // up in ToString.
                    Args = ArgList;
                }
            }

            public List<object> Args { get; private set; }

            public override string ToString()
            {
                string StrResult = "";
                if (Args != null)
                {
                    Args.ForEach(delegate(Object Item)
                    {
                        // Null items print as empty text; e.g. [1, null, "x"] gives "1, , x" once
                        // the trailing ", " is trimmed.
                        StrResult += (Item != null ? Item.ToString() : "") + ", ";
                    });
                    StrResult = StrResult.TrimEnd(' ').TrimEnd(',');
                }
                return StrResult;
            }
        }
    }
}
