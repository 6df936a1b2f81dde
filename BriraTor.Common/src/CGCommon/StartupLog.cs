/*
 * Writes every LogInfoMsg, whatever its level, to one file named after the program, the Windows
 * account and, when given, the job. The constructor creates or empties that file before calling
 * Start. Entries are appended without size limits or rotation. A user-name or stop message makes
 * it call Stop.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Text;

namespace BriraTor.CGCommon
{
    public class StartupLog : LogBase
    {
        private string windowsUser;
        private string logFileName;

        public StartupLog(CGMsgHandler owner, AssemblyInfo assemblyInfo, int jobId = 0) : base(owner, assemblyInfo)
        {     
            // Without a path no file is set up and Start is not called.
            if (string.IsNullOrWhiteSpace(logFilePath))
            {
                return;
            }

            string domainUser = WindowsIdentity.GetCurrent().Name;

            int lastIndex = domainUser.LastIndexOf('\\');
            if (lastIndex > -1)
            {
                windowsUser = domainUser.Substring(lastIndex+1);
            }
            else
            {
                windowsUser = domainUser;
            }

            string fileName;
            if (jobId > 0)
            {
                // Example: "ABC", "user1" and job 7 give "ABC_user1_7_ABC.log"; unlike Log, there
                // is no file number.
                fileName = programShortName + "_" + windowsUser + "_" + jobId + "_" + programShortName + ".log";
            }
            else
            {
                fileName = programShortName + "_" + windowsUser + "_" + programShortName + ".log";
            }

            logFileName = Path.Combine(logFilePath, fileName);
            InitLogFile(); 
            Start();
        }
 
        protected override void doLog(LogInfo task)
        {
            // No level check here, unlike Log, so debug entries are written too.
            if (task is LogInfoMsg)
            {
                LogInfoMsg li = task as LogInfoMsg;
                doLog(li.ToString());
            }
            else if (task is LogInfoSetUserName || task is LogInfoLogStop)
            {
                Stop();
            }
        }

        protected override void doLog(string logMsg)
        {
            Write("\n" + logMsg);
        }

        private void InitLogFile()
        {
            string path = Path.GetDirectoryName(logFileName);
            if(!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e)
                {
                    Stop();
                    throw new CGLogException(this, "InitLogFile", "Could not create log directory", e);
                }
            }
            try
            {
                // File.Create truncates an existing file, so each construction starts an empty
                // log. The stream is disposed at once so that Write can open the file.
                using (File.Create(logFileName))
                {
                }
            }
            catch (Exception e)
            {
                Stop();
                throw new CGLogException(this, "InitLogFile", "Could not create log file", e);
            }
        }

        private void Write(string logString)
        {
            try
            {
                // Appends to the single file; failures call Stop and surface as CGLogException.
                using (StreamWriter sw = new StreamWriter(logFileName, true, Encoding.UTF8))
                {
                    sw.Write(logString);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Stop();
                throw new CGLogException(this, "Write", "Could not write to log file", e);
            }
        }
    }
}
