/*
 * Writes connection keys into the current user's registry and checks what Connections and
 * CGRegistry read back. Under Mono only, it then checks the sync from the machine key inside a new
 * AppDomain, where CGRegistry's static constructor runs again. The second test logs to TestSetup's
 * folder, writes enough debug entries to roll the files over, and checks the file count and
 * contents. The connection keys the first test adds are deleted again, and the earlier
 * DefaultConnection value is put back when there was one.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BriraTor.CGCommon;
using BriraTor.Registry;
using Xunit;

namespace BriraTor.Tests
{
    public class RegistryLogTests
    {
        /// <summary>
        /// Creates one subkey per address under the named connection, each holding the same Port;
        /// CreateSubKey also opens an existing key, so a rerun overwrites instead of failing.
        /// </summary>
        static void SetConnection(string name, int port, params string[] addresses)
        {
            var conn = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\BriraTor\Connections\" + name);
            foreach (var address in addresses)
                conn.CreateSubKey(address).SetValue("Port", port);
            conn.Close();
        }

        [Fact]
        public void ConnectionsAndLatestUserComeFromTheRegistry()
        {
            TestSetup.Init();
            // Mono's registry keeps key names in lower case, and caches a key by the path as written: write it as CGRegistry reads it.
            SetConnection("regtesta", 4711, "127.0.0.1", "127.0.0.2");
            SetConnection("regtestb", 4712, "127.0.0.3");
            // Uses the same path text as SetConnection, trailing backslash included, because Mono
            // caches keys by the path as written.
            var root = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\BriraTor\Connections\");
            var oldDefault = root.GetValue("DefaultConnection");
            root.SetValue("DefaultConnection", "regtestb");

            // Created only after the writes, so what it reads includes both connections and the
            // new default.
            var connections = new Connections();
            Assert.Equal("regtestb", connections.DefaultConnection.Name);
            var points = connections.AllConnections.First(c => c.Name == "regtesta").ConnectionPoints;
            // The addresses are sorted before comparing, so subkey order does not matter.
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, points.Select(p => p.Adress).OrderBy(a => a));
            Assert.All(points, p => Assert.Equal(4711, p.Port));
            // Next hands out the points in turn: two points allow two calls, and the third throws
            // ArgumentOutOfRangeException.
            Assert.NotNull(points.Next());
            Assert.NotNull(points.Next());
            Assert.Throws<ArgumentOutOfRangeException>(() => points.Next());

            if (oldDefault != null) root.SetValue("DefaultConnection", oldDefault);
            root.DeleteSubKeyTree("regtesta");
            root.DeleteSubKeyTree("regtestb");

            CGRegistry.SetLatestUserId("regtestapp", "anna");
            Assert.Equal("anna", CGRegistry.GetLatestUserId("regtestapp"));
            // An app with no stored user gives an empty string, not null.
            Assert.Equal("", CGRegistry.GetLatestUserId("RegTestNoApp"));

            // A machine update syncs in the static constructor: run it in a fresh AppDomain, with Mono's machine hive in
            // a folder of the test's (MONO_REGISTRY_PATH). Under Windows this would write HKLM.
            if (Type.GetType("Mono.Runtime") == null) return;
            // MONO_REGISTRY_PATH is set before the callback runs, so the machine hive written
            // inside the domain lands in this temporary folder.
            var machineHive = Path.Combine(Path.GetTempPath(), "BriraTorTestMachine");
            var oldHive = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", machineHive);
            // A new domain has its own statics, so CGRegistry initialises again there; the
            // connection names come back through SetData and GetData.
            var domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(SyncFromMachineWithoutConnections);
                Assert.Contains("regtestc", (string[])domain.GetData("names"));
            }
            finally
            {
                // Unloading the domain, restoring the variable and deleting the hive folder happen
                // even when the assertion fails.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", oldHive);
                if (Directory.Exists(machineHive)) Directory.Delete(machineHive, true);
            }
        }

        // The machine key has a newer timestamp and the user's log settings, but no connections; the culture has
        // another calendar. The user's connections stay.
        static void SyncFromMachineWithoutConnections()
        {
            // Timestamps use the yyyyMMdd HH:mm:ss text form; the machine's is a year later than
            // the user's sync stamp written below.
            var machine = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\BriraTor\");
            machine.SetValue("LatestUpdate", "20240101 10:00:00");
            var machineLog = machine.CreateSubKey("Logging");
            var user = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BriraTor\", true);
            user.SetValue("LatestSyncToLocalMachine", "20230101 10:00:00");
            user.CreateSubKey(@"Connections\regtestc").Close();
            var userLog = user.OpenSubKey("Logging");
            // Copies every logging value of the user into the machine key, so the machine and user
            // log settings match.
            foreach (var name in userLog.GetValueNames())
                machineLog.SetValue(name, userLog.GetValue(name));
            // Under Mono, closing a key closes every open key of its path: close these before CGRegistry opens its own.
            foreach (var key in new[] { userLog, user, machineLog, machine })
                key.Close();

            var culture = Thread.CurrentThread.CurrentCulture;
            // A culture with another calendar checks that the stored timestamps are read
            // independently of the current culture; finally restores the original culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ar-SA");
            try { AppDomain.CurrentDomain.SetData("names", CGRegistry.Connections.AllConnections.Select(c => c.Name).ToArray()); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
            // Removes the sync stamp and regtestc, so later runs start again from the user's own
            // keys.
            user = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BriraTor\", true);
            user.DeleteValue("LatestSyncToLocalMachine");
            user.Close();
            var connections = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\BriraTor\Connections\", true);
            connections.DeleteSubKeyTree("regtestc");
            connections.Close();
        }

        [Fact]
        public void LogWritesTheConfiguredFolderAndKeepsTheFileCount()
        {
            // The folder comes from the registry value TestSetup writes before CGRegistry first
            // reads its settings.
            var folder = TestSetup.LogFolder;
            Assert.Equal(folder, CGRegistry.LogSettings.LogFilePath);
            var assembly = new AssemblyInfo(typeof(RegistryLogTests).Assembly);
            var owner = new CGMsgHandler();
            // Both log writers share one owner; the error logged before SetUserName goes to the
            // startup log, and the entries after it go to files whose names carry the user name.
            new StartupLog(owner, assembly, 0);
            new Log(owner, assembly, 0);
            LogHandler.LogError("ModuleAsText", "Method", "first entry");
            LogHandler.SetUserName("logtester");
            // Sixty entries of 41 or 42 characters are meant to fill more than one file at LogSize
            // 2; with NoOfLogFiles 2, only two user files may remain.
            for (int i = 0; i < 60; i++)
                LogHandler.LogDebug(this, "Fill", new string('x', 40) + i);
            LogHandler.StopAll();
            string[] logs = null;
            string all = "";
            // Polls every 100 ms for up to about ten seconds, until the last entry, x59, has
            // reached a file.
            for (int i = 0; i < 100 && !all.Contains("x59"); i++)
            {
                Thread.Sleep(100);
                logs = Directory.GetFiles(folder, "*logtester*.log");
                all = string.Join("", logs.Select(File.ReadAllText));
            }
            Assert.Equal(2, logs.Length);
            Assert.Contains("<Module>: RegistryLogTests", all);
            Assert.Contains("x59", all);
            // Single requires exactly one .log file besides the two user files: the startup log.
            var startup = Directory.GetFiles(folder, "*.log").Except(logs).Single();
            Assert.Contains("<Module>: ModuleAsText", File.ReadAllText(startup));
        }
    }
}
