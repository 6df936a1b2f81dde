/*
 * Starts the report application either as a scheduled job or as an interactive window, and sends
 * unhandled errors to either a message box or the Windows event log. App_Startup parses the
 * command line and takes a named mutex. It creates the loggers only when this process created that
 * mutex, picks a language, and then either sleeps and runs the job or opens MainWindow with an
 * optional report file. The static batchMode flag, set on the job path, decides how ShowMessage
 * reports errors. shuttingDownAfterException lets only the first fatal error be shown before
 * shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using BriraTor.CGCommon;
using BriraTor.ReportGui.Properties;
using BriraTor.ReportLib;
using System.Diagnostics;
using System.Globalization;

namespace BriraTor.ReportGui
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held in a static field so the named mutex stays referenced for the whole process; it is
        /// requested as initially owned by the starting thread.
        /// </summary>
        static Mutex mutex;
        /// <summary>
        /// Set only on the job path of App_Startup; ShowMessage and the choice of unhandled-error
        /// text read it.
        /// </summary>
        static bool batchMode = false;
        /// <summary>
        /// Once set, every later dispatcher exception is marked handled and dropped without a
        /// message.
        /// </summary>
        public static bool shuttingDownAfterException = false;

        public App()
        {
            this.Dispatcher.UnhandledException += new DispatcherUnhandledExceptionEventHandler(OnDispatcherUnhandledException);
        }

   
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs eventArgs)
        {
            string errorMessage;

            int exitCode = ReportException.ERROR_NUM_unCategorized;

            // Null when the exception is not a CGException, so the error-code check below only
            // applies to CGCommon exceptions.
            CGCommon.CGException ex = eventArgs.Exception as CGCommon.CGException;


            if (shuttingDownAfterException) // suppress presenting more than one errormessage
            {
                eventArgs.Handled = true;
                return;
            }

            // Log-write errors and exceptions whose Source is System.Printing are reported and
            // marked handled without setting the shutdown flag, so the application keeps running;
            // every other exception falls through to shutdown.
            if (ex is CGCommon.CGLogException)
            {
                ShowMessage(CGCommon.CGException.Format(ReportLanguage.ERROR_WRITING_LOG_FILE_TEXT, ex.ErrorCode));
                eventArgs.Handled = true;
                return;
            }
            else if (eventArgs.Exception.Source == "System.Printing")
            {
                ShowMessage(eventArgs.Exception.Message);
                eventArgs.Handled = true;
                return;
            }
            else
              shuttingDownAfterException = true;

            // Error code 14012 gets the socket-lost text and also becomes the process exit code;
            // every other error exits with the uncategorized code, and in batch mode the text
            // includes the job id.
            if (ex != null && ex.ErrorCode == 14012)
            {
                errorMessage = CGCommon.CGException.Format(ReportLanguage.ERROR_SOCKET_LOST_TEXT, ex.ErrorCode);
                exitCode = 14012;
            }
            else if (batchMode == false)
                errorMessage = String.Format(ReportLanguage.UNHANDLED_ERROR_FMT, eventArgs.Exception.Message);
            else
                errorMessage = String.Format(ReportLanguage.UNHANDLED_JOB_ERROR_FMT,
                    ReportCommandLine.JobId.ToString(), eventArgs.Exception.Message);

            // If LogError throws, the message is not shown either, but the empty catch lets the
            // handled flag, exit code and shutdown below still run.
            try
            {
                CGCommon.LogHandler.LogError("App", "OnDispatcherUnhandledException", errorMessage);
                ShowMessage(errorMessage);
            }
            catch
            {
            }

            eventArgs.Handled = true;

            Environment.ExitCode = exitCode;

            Application.Current.Shutdown();
        }

        private static void ShowMessage(string errorMessage)
        {
            // Batch mode writes to the Application event log under the source BriraTor Report
            // instead of opening a dialog, registering that source first when it does not exist
            // yet.
            if (batchMode == false)
                MessageBox.Show(errorMessage, "", MessageBoxButton.OK, MessageBoxImage.Error);
            else
            {
                string sSource = "BriraTor Report";
                string sLog = "Application";

                if (EventLog.SourceExists(sSource) == false)
                    EventLog.CreateEventSource(sSource, sLog);

                EventLog.WriteEntry(sSource, errorMessage, EventLogEntryType.Error, 1);
            }
        }

        private void App_Startup(object sender, StartupEventArgs e)
        {

            AssemblyInfo ass = new AssemblyInfo(Assembly.GetExecutingAssembly());

            // Parsed first because JobId, Language and the job path below all read the parsed
            // values.
            ReportCommandLine.Parse(e);

            bool createdNew;

            string sMutexName;
            CGMsgHandler msgHandler;

            if (ReportCommandLine.JobId > 0)
            {
                // Each job id gets its own mutex name, so different jobs each create their
                // loggers, while a second run of the same job started while the first holds the
                // mutex sees createdNew false and skips them; interactive runs share the plain
                // name.
                sMutexName = @"Local\TelriTia" + ReportCommandLine.JobId.ToString();

                mutex = new Mutex(true, sMutexName, out createdNew);

                msgHandler = new CGMsgHandler(null, 30000);

                if (createdNew)
                {
                    try
                    {
                        // A StartupLog failure is ignored, but a failure constructing Log
                        // propagates out of App_Startup.
                        new StartupLog(msgHandler, ass, ReportCommandLine.JobId);
                    }
                    catch { }

                    new Log(msgHandler, ass, ReportCommandLine.JobId);
                }
            }
            else
            {
                sMutexName = @"Local\TelriTia";
                mutex = new Mutex(true, sMutexName, out createdNew);

                msgHandler = new CGMsgHandler(null, 30000);

                if (createdNew)
                {
                    try
                    {
                        new StartupLog(msgHandler, ass, 0);
                    }
                    catch { }

                    new Log(msgHandler, ass, 0);
                }
            }


            string language;

            // An explicit command-line language also sets the UI culture; otherwise the language
            // is inferred from the current UI culture without changing it. For example, no
            // argument on a Finnish UI gives "finnish", and any other culture falls back to
            // "english"; English uses the invariant culture.
            if (ReportCommandLine.Language == "swedish")
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("sv-SE");
                language = "swedish";
            }

            else if (ReportCommandLine.Language == "finnish")
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fi-FI");
                language = "finnish";
            }
            else if (ReportCommandLine.Language == "english")
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("");
                language = "english";
            }
            else if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "sv")
                language = "swedish";

            else if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fi")
                language = "finnish";

            else
                language = "english";

            // Makes every WPF element default to the current (not UI) culture, so bound dates and
            // numbers format in the regional style; this metadata override can be applied only
            // once per process.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), 
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));


            if (ReportCommandLine.JobId > 0)
            {
                // in order to minimize the risk of parallell executions of jobs the jobs executes a random sleep in 1 to 29 seconds
                Random ran = new Random();
                int seconds = ran.Next(1, 30);
                LogHandler.Log("App", "App_Startup", "Sleep " + seconds.ToString() + " seconds", LogLevel.Debug, new List<object>()); 
                Thread.Sleep(seconds * 1000);

                // batchMode becomes true only after ReportUser is built, so anything raised before
                // this point is reported through a message box.
                new ReportUser(msgHandler, language, ass, ReportCommandLine.JobId);
                batchMode = true;


                try
                {
                    // A CGException from the job sets the exit code to its error code and shuts
                    // down; other exceptions propagate out of App_Startup.
                    JobExecution.RunJob();
                }
                catch (CGCommon.CGException ex)
                {
                    Environment.ExitCode = ex.ErrorCode;
                    Application.Current.Shutdown();
                }

            }
            else
            {
                new ReportUser(msgHandler, language, ass, 0);

                string reportName = null;

                // Exactly one argument containing ".rpt", such as "sales.rpt", is taken as the
                // report to open; any other argument list passes null.
                if ((e.Args.Count() == 1) && e.Args[0].Contains(@".rpt") == true)
                    reportName = e.Args[0];


                new MainWindow(reportName);
            }
        }

        private void App_exit(object sender, ExitEventArgs e)
        {
            // Stops every log handler when the application exits, including after the shutdowns
            // triggered above.
            LogHandler.StopAll();
        }

    }
}
