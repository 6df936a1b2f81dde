/*
 * Base for log writer threads. The constructor stores the assembly info, derives a short program
 * name and reads the log file count, size limit, path and level from the registry log settings.
 * Start writes a startup banner with OS, product and version through the subclass's doLog,
 * subscribes doLog to LogHandler and then starts the thread. Stop unsubscribes before stopping the
 * thread.
 */
using System;
using System.Threading;
using BriraTor.Registry;

namespace BriraTor.CGCommon
{
    public abstract class LogBase:CGThread
    {
        private AssemblyInfo assemblyInfo;

        public LogBase(CGMsgHandler owner, AssemblyInfo ass) : base(owner, false, DefaultTimeoutMilliSec) {
            assemblyInfo = ass;
            // Example: a product "BriraTor Server" gives the short name "Server".
            programShortName = assemblyInfo.Product.Replace("BriraTor ", "");
            Context.IsBackground = false;
           // Settings are read only here, so registry changes made after construction do not reach
           // this instance.
           ReadConfigurations();
       }

       public override void Stop()
       {
           // Unsubscribes first, so LogHandler stops handing messages to this writer before its
           // thread stops.
           LogHandler.UnSubscribe(this);
           base.Stop();
       }

       public override void Start()
       {
            // A second Start on a running instance throws instead of writing another banner or
            // subscribing twice.
            if (IsAlive)
                throw new ThreadStateException("Log thread already started.");

           // The banner goes through doLog on the calling thread before subscribing, so it comes
           // ahead of any message delivered by LogHandler.
           doLogHeader();
           LogHandler.Subscribe(this, doLog);
           base.Start();
       }

       /// <summary>
       /// These are filled once by ReadConfigurations for subclasses to use.
       /// </summary>
       protected int numOfLogFiles { get; set; }
       protected int maxLogFileSize { get; set; }
       protected string logFilePath { get; set; }
       protected LogLevel logLevel { get; set; }
       protected string programShortName { get; set; }

       protected abstract void doLog(string logMsg);

        private void doLogHeader()
        {
            string programName = assemblyInfo.Product;
            string programVersion = assemblyInfo.FileVersion;
            string operatingSystem = Environment.OSVersion.VersionString;

            doLog("#############################################################");
            doLog("##   Startup ");
            doLog("##   System : " + "    " + operatingSystem);
            doLog("##   Product: " + "    " + programName);
            doLog("##   Version: " + "    " + programVersion);
            doLog("#############################################################");
            doLog("");
        }

        private void ReadConfigurations()
        {
            numOfLogFiles = CGRegistry.LogSettings.NumberOfLogFiles;
            maxLogFileSize = CGRegistry.LogSettings.MaxLogFileSize;
            logFilePath = CGRegistry.LogSettings.LogFilePath;
            logLevel = CGRegistry.LogSettings.LogLevel;
        }

        protected abstract void doLog(LogInfo task);
    }
}
