using System.IO;

// CGRegistry, ReportUser, DbPort's cache and the log writers are process-wide: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BriraTor.Tests
{
    /// <summary>Writes the registry settings that CGRegistry reads once per process, before its first use.</summary>
    static class TestSetup
    {
        public static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "BriraTorTestLogs");

        static TestSetup()
        {
            if (Directory.Exists(LogFolder)) Directory.Delete(LogFolder, true);
            var log = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\BriraTor\Logging");
            log.SetValue("LogFilePath", LogFolder);
            log.SetValue("LogLevel", "Debug");
            log.SetValue("LogSize", 2);
            log.SetValue("NoOfLogFiles", 2);
            log.Close();
        }

        public static void Init() { }
    }
}
