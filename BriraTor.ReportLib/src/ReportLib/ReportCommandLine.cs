using System;
using System.Linq;
using System.Windows;

namespace BriraTor.ReportLib
{
    public static class ReportCommandLine
    {
        // A number of properties are managed in this class.
        // The connectionAddress, userName and password can be set on the command line and are intended
        // as an easy way to test the program when the automatic login feature in the future does not work.

        public static bool AutoRegister { get; private set; }
        public static string UserName { get; private set; }
        public static string Password { get; private set; }
        public static string ConnectionAddress { get; private set; }
        public static int JobId { get; private set; }
        public static string Language { get; private set; }
        public static string Folder { get; private set; }

        // -autoregister enables auto register feature using user name and password supplied in this command line
        // -l <user name> sets the user name to use on the next login attempt
        // -p <password> sets the password to use on the next login attempt
        // -c <connection address> 
        // -job <job id> jobid for where the report was started from
        // -lang <language> language to tell server
        // -folder <folder> initial folder

        public static void Parse(StartupEventArgs e) {
            // Every value is reset first so a second Parse call does not keep options from an
            // earlier command line.
            AutoRegister = false;
            UserName = "";
            Password = "";
            ConnectionAddress = "";
            JobId = 0;
            Language = "";
            Folder = "";
            // Parse command line
            for (int i = 0; i != e.Args.Length; i++) {

                // Option names are matched case-insensitively; unknown arguments are ignored.
                switch (e.Args[i].ToLower()) {
                    case "-autoregister":
                        AutoRegister = true;
                        break;
                    case "-l":
                        UserName = ParseArg(i + 1, e.Args);
                        break;
                    case "-p":
                        Password = ParseArg(i + 1, e.Args);
                        break;
                    case "-c":
                        ConnectionAddress = ParseArg(i + 1, e.Args);
                        break;
                    case "-job" :
                        // A missing or non-numeric job id leaves JobId at 0 rather than failing
                        // startup.
                        try { JobId = Convert.ToInt32(ParseArg(i + 1, e.Args)); }
                        catch (Exception) { JobId = 0; };
                        break;
                    case "-lang":
                        // The language is stored lowercased; the user name, password and address
                        // keep their case.
                        Language = ParseArg(i + 1, e.Args).ToLower();
                        break;
                    case "-folder":
                        Folder = ParseArg(i + 1, e.Args);
                        break;

                }
            }
        }

        // Extracts a command line argument parameter
        // A valid argument parameter:
        // * must exist on an index higher than the command option
        // * must not start with a minus sign
        // If an invalid parameter is encountered an empty string is returned
        private static string ParseArg(int iArg, string[] Args)
        {
            string sRet = "";

            // Example: for "-l" as the last argument, or "-l -p x", the user name is empty.
            if (iArg <= Args.Length - 1)
                if (!Args[iArg].StartsWith("-"))
                    sRet = Args[iArg];

            return sRet;
        }
    }
}
