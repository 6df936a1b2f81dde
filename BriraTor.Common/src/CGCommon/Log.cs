/*
 * Writes log messages to a rotating set of numbered files per user, and per job when a job id is
 * given. Messages that arrive before a LogInfoSetUserName are held in memory. That message fixes
 * the file names, picks the current file number from an ini file or by scanning file creation
 * times, and replays the held messages. Each write estimates the new size against maxLogFileSize
 * and, when over, moves to the next number modulo numOfLogFiles, empties that file and saves the
 * number to the ini file. I/O failures call Stop and are rethrown as CGLogException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace BriraTor.CGCommon
{
    public class Log : LogBase
    {
        /// <summary>
        /// Messages queued while the user name is unknown; the LogInfoSetUserName branch replays
        /// them in order and then clears the list.
        /// </summary>
        private List<string> buffer;
        private string userName;
        private int jobId;
        private string iniFileName;
        /// <summary>
        /// string.Format pattern with {0} for the file number, set together with iniFileName when
        /// the user name arrives.
        /// </summary>
        private string logFileNameTemplate;
        /// <summary>
        /// Number of the file now being written; read by doLog, advanced by ChangeCurrentLogFile
        /// and saved in the ini file.
        /// </summary>
        private int currentLogFileNumber;

        public  Log(CGMsgHandler owner, AssemblyInfo assemblyInfo, int jobId = 0) : base(owner, assemblyInfo)
        {
            // A None or Undefined level, a blank path, or a zero size or file count disables this
            // logger: the early returns leave buffer unset and Start uncalled.
            if (logLevel == LogLevel.None)
            {
                return;
            }
            if (logLevel == LogLevel.Undefined || string.IsNullOrWhiteSpace(logFilePath) || maxLogFileSize == 0 || numOfLogFiles == 0)
            {
                return;
            }

            buffer = new List<string>();
            userName = "";
            this.jobId = jobId;
            Start();
        }
  
        protected override void doLog(LogInfo task)
        {
            if (task is LogInfoMsg)
            {
                LogInfoMsg li = task as LogInfoMsg;

                // Error messages are always written, but Debug messages only when the configured
                // level is Debug, so a level of Error drops debug output.
                if ((li.LogLvl == LogLevel.Debug && logLevel == LogLevel.Debug) || li.LogLvl == LogLevel.Error)
                {
                    doLog(li.ToString());
                }
            }
            else if (task is LogInfoSetUserName)
            {
                LogInfoSetUserName li = task as LogInfoSetUserName;
                // The name is stored first because doLog(string) queues whenever userName is
                // empty; only with a non-empty name does the replay below reach the file.
                userName = li.UserName;
                if (jobId > 0)
                {
                    // Example: programShortName "ABC", user "user1" and job 7 give the ini file
                    // "ABC_user1_7_log.ini" and the template "ABC_user1_7_ABC_{0}.log"; without a
                    // job the "_7" part is left out.
                    iniFileName = programShortName + "_" + userName + "_" + jobId + "_log.ini";
                    logFileNameTemplate = programShortName + "_" + userName + "_" + jobId + "_" + programShortName + "_{0}.log";
                }
                else
                {
                    iniFileName = programShortName + "_" + userName + "_log.ini";
                    logFileNameTemplate = programShortName + "_" + userName + "_" + programShortName + "_{0}.log";
                }
                // Must run before the replay so that currentLogFileNumber names the right file.
                GetCurrentLogFile();
                foreach (string s in buffer)
                {
                    doLog(s);
                }
                buffer.Clear();
            }
            else if (task is LogInfoLogStop)
            {
                Stop();
            }
        }

        protected override void doLog(string logMsg)
        {
            if (string.IsNullOrEmpty(userName))
            {
                // No file name can be built yet, so the message waits in the buffer.
                buffer.Add(logMsg);
            }
            else
            {
                string fileName;
                string logFileName;
                if (jobId > 0)
                {
                    // Gives the same name as logFileNameTemplate with the current number, e.g.
                    // "ABC_user1_7_ABC_2.log". The leading newline separates this entry from the
                    // previous one.
                    fileName = programShortName + "_" + userName + "_" + jobId + "_" + programShortName + "_" +
                                        currentLogFileNumber + ".log";
                    logFileName = Path.Combine(logFilePath, fileName);
                    Write(logFileName, "\n" + logMsg);
                }
                else
                {
                    fileName = programShortName + "_" + userName + "_" + programShortName + "_" +
                                        currentLogFileNumber + ".log";
                    logFileName = Path.Combine(logFilePath, fileName);
                    Write(logFileName, "\n" + logMsg);
                }
            }
        }

        private void GetCurrentLogFile()
        {
           int logNumberFromIni = GetCurrentLogFileFromIniFile();
           
           // 0 means the ini file is missing or unreadable, and a number above numOfLogFiles lies
           // outside the rotation; both cases scan the files and save the result.
           if (logNumberFromIni == 0 || logNumberFromIni > numOfLogFiles)
            {
                int newLogNumber = FindNewestLogFile();
                currentLogFileNumber = newLogNumber;
                WriteCurrentLogFileNumberToIniFile();
            }
            else
            {
                currentLogFileNumber = logNumberFromIni;
            }
        }

        private int FindNewestLogFile()
        {
            // This local hides the field of the same name; the caller stores the returned number.
            int currentLogFileNumber = 1;
            DateTime creationTime;
            bool end = false;

            string logFileName = string.Format(logFileNameTemplate, currentLogFileNumber);
            string logFilePathString = Path.Combine(logFilePath, logFileName);

            FileInfo fileInfo = new FileInfo(logFilePathString);
            // If file 1 does not exist, numbering starts at 1.
            if (fileInfo.Exists)
            {
                creationTime = fileInfo.CreationTime;
            }
            else
            {
                return currentLogFileNumber;
            }

            int tempCurrentLogFileNumber = 2; 
            // Walks 2, 3, … while each file exists and is newer than the one before; the first
            // missing or older file ends the chain. Example: with five files, where 1 to 3 were
            // created in order and 4 is older than 3, the result is 3.
            while (!end && tempCurrentLogFileNumber <= numOfLogFiles)
            {
                logFileName = string.Format(logFileNameTemplate, tempCurrentLogFileNumber);
                logFilePathString = Path.Combine(logFilePath, logFileName);

                fileInfo = new FileInfo(logFilePathString);
                if (fileInfo.Exists)
                {
                    if (fileInfo.CreationTime > creationTime)
                    {
                        creationTime = fileInfo.CreationTime;
                        currentLogFileNumber = tempCurrentLogFileNumber;
                        tempCurrentLogFileNumber++;
                    }
                    else
                    {
                        end = true;
                    }
                }
                else
                {
                    end = true;
                }
            }
            return currentLogFileNumber;
        }

        private int GetCurrentLogFileFromIniFile()
        {
            int logNumber = 0;
            string iniFileNamePath = Path.Combine(logFilePath, iniFileName);
            FileInfo iniFileInfo = new FileInfo(iniFileNamePath);
            if (iniFileInfo.Exists)
            {
                using (StreamReader sr = new StreamReader(iniFileNamePath))
                {
                    try
                    {
                        // ReadLine returns null on an empty file and int.Parse then throws. The
                        // empty catch leaves 0 for that case and for any non-numeric text, which
                        // sends GetCurrentLogFile to the scan.
                        logNumber = int.Parse(sr.ReadLine());
                    }
                    catch { }
                    sr.Close();
                }
            }
            return logNumber;
        }
       
        private void WriteCurrentLogFileNumberToIniFile()
        {
            string iniFileNamePath = Path.Combine(logFilePath, iniFileName);
            try
            {
                // The directory may not exist yet when this runs before any log write.
                CheckIfExistsOrCreateDirectory(logFilePath);

                FileInfo iniFileInfo = new FileInfo(iniFileNamePath);
                if (!iniFileInfo.Exists)
                {
                    using (FileStream fs = iniFileInfo.Create())
                    {
                        fs.Close();
                    }
                    // Refresh updates the Exists value, which was cached before Create ran.
                    iniFileInfo.Refresh();
                }
                if (iniFileInfo.Exists)
                {
                    // append false overwrites the file, so it holds just the one number on its
                    // first line, as GetCurrentLogFileFromIniFile reads it.
                    using (StreamWriter sw = new StreamWriter(iniFileNamePath, false))
                    {
                        sw.WriteLine(currentLogFileNumber);
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure here, including directory creation, calls Stop and surfaces as
                // CGLogException with the original exception inside.
                Stop();
                throw new CGLogException(this, "WriteCurrentLogFileNumberToIniFile", "Could not write to inifile", e);
            }
        }

        private void CheckIfExistsOrCreateDirectory(string directoryString)
        {
            if (!Directory.Exists(directoryString))
            {
                Directory.CreateDirectory(directoryString);
            }
        }

        private string ChangeCurrentLogFile()
        {
            // Cycles through 1..numOfLogFiles: with 3 files, 1 gives 2, 2 gives 3, and 3 gives (3
            // % 3) + 1 = 1.
            currentLogFileNumber = (currentLogFileNumber % numOfLogFiles) + 1;
            string fileName = string.Format(logFileNameTemplate, currentLogFileNumber);

            string logFilePathString = Path.Combine(logFilePath, fileName);

            FileInfo fileInfo = new FileInfo(logFilePathString);
            if (fileInfo.Exists)
            {
                // A file left from an earlier cycle is emptied by deleting and re-creating it. Its
                // creation time is set explicitly so that FindNewestLogFile sees it as the newest
                // in the chain. A missing file is created later by the append in Write.
                fileInfo.Delete();
                using (FileStream fs = fileInfo.Create())
                {
                    fs.Close();
                }
                fileInfo.CreationTime = DateTime.Now;
            }

            WriteCurrentLogFileNumberToIniFile();
            return logFilePathString;
        }

        private void Write(string fileName, string logString)
        {
            string logFileNameToWrite = fileName;
            try
            {
                CheckIfExistsOrCreateDirectory(Path.GetDirectoryName(fileName));
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    long logFileLength = fileInfo.Length;
                    // Size estimate at two bytes per character, although the text is written as
                    // UTF-8. Example: maxLogFileSize 500 gives a limit of 500000; a 499000-byte
                    // file plus a 600-character message (1200) goes over it and rotates.
                    int logStringSize = logString.Length * 2;

                    if (logFileLength + logStringSize > maxLogFileSize * 1000)
                    {
                        // Only an existing file can trigger rotation. The entry then goes to the
                        // new path, and the field already holds its number for later calls.
                        logFileNameToWrite = ChangeCurrentLogFile();
                    }
                }
                
                // Opening with append true creates a missing file and adds to an existing one.
                using (StreamWriter sw = new StreamWriter(logFileNameToWrite, true, Encoding.UTF8))
                {
                    sw.Write(logString);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception e)
            {
                Stop();
                throw new CGLogException(this, "Write", "Could not write to logfile", e);
            }
        }
    }
}
