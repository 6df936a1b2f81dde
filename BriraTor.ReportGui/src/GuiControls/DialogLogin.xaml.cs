/*
 * Runs the report client's login window: the constructor picks the connection, pre-fills the
 * credentials and may arrange an automatic login, and each OK click (real or raised in
 * Window_Loaded) goes through DoLogin to LoginUser. LoginUser connects the shared
 * ReportUser.CurrentUser to the server and logs in, then turns every warning hint or
 * LoginException code into a status message and decides whether OK is enabled again. The dialog
 * keeps state across clicks. connected avoids reconnecting after the first successful ConnectSrv,
 * and verifyHintMessage makes the click after a warning accept the login without repeating it. A
 * successful login initializes Crystal Reports and sets DialogResult to true.
 */
using BriraTor.CGCommon;
using BriraTor.Registry;
using BriraTor.ReportLib;
using static BriraTor.ReportLib.DbPort;
using BriraTor.StatTools;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for DialogLogin.xaml
    /// </summary>
    public partial class DialogLogin : Window
    {
        /// <summary>
        /// Wraps the static ReportUser.CurrentUser, so the connection and login state built here
        /// live on the shared user object rather than on the dialog.
        /// </summary>
        private ReportUser currentUser
        {
            get
            {
                return ReportUser.CurrentUser;
            }
        }
        /// <summary>
        /// True only when the command line asks for auto register and also supplies a user name;
        /// Window_Loaded then presses OK by itself.
        /// </summary>
        private bool autoRegister = false;
        /// <summary>
        /// Can stay null when no connection matches and no default exists; the connection label is
        /// then left unchanged.
        /// </summary>
        private Connection connection;
        /// <summary>
        /// Set only after ConnectSrv returns or was already skipped; if ConnectSrv throws, this
        /// stays false and the next attempt connects again.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// Set when the server accepted the login but returned a warning hint; the next DoLogin
        /// then skips LoginUser and closes the dialog.
        /// </summary>
        private bool verifyHintMessage = false;
        /// <summary>
        /// Cast when the dialog is constructed, so the application's main window must be a
        /// MainWindow; it is used only to flag an expired password.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;


        public DialogLogin()
        {
            LogHandler.LogDebug(this, "DialogLogin", "Create DialogLogin (constructor)");
            InitializeComponent();
            this.Title = ReportGui.Properties.ReportLanguage.WIN_TITLE_MAIN_TEXT;

            //if Connection information is passed in by command line, then validate connection address provided
            //; otherwise use defaultConnection
            if (!String.IsNullOrWhiteSpace(ReportCommandLine.ConnectionAddress))
            {
                //Command line parameter is connection name we need to query from registry
                this.connection = CGRegistry.Connections.AllConnections.Find(c => { return c.Name == ReportCommandLine.ConnectionAddress; });
                // An unknown connection name from the command line is reported in red, but the
                // dialog still falls back to the default connection instead of stopping.
                if (this.connection == null)
                {
                    this.SetStatus(CGException.Format(String.Format(ReportGui.Properties.ReportLanguage.LOGIN_SUPPLIEDCONNECTIONNOTFOUND_FMT
                        , ReportCommandLine.ConnectionAddress), LoginException.ERROR_NUM_suppliedConnectionNotFound), true);
                    this.connection = CGRegistry.Connections.DefaultConnection;
                }
            }
            else
            {
                //no Connection is passed from command line, so we use default connection name, get the connection record.
                this.connection = CGRegistry.Connections.DefaultConnection;
            }

            if (this.connection != null)
                lbConnection.Content = GuiTools.ContentQuoteUnderscore(this.connection.Name);

            // Three cases: auto register with a user name pre-fills and flags the automatic login;
            // a user name without auto register only pre-fills; no user name loads the last user
            // id stored under "Report" and leaves the password empty.
            if (ReportCommandLine.AutoRegister && !String.IsNullOrWhiteSpace(ReportCommandLine.UserName))
            {
                this.tbUserName.Text = ReportCommandLine.UserName;
                this.pbPassword.Password = ReportCommandLine.Password;

                this.autoRegister = true;
            }
            else if (!ReportCommandLine.AutoRegister && !String.IsNullOrWhiteSpace(ReportCommandLine.UserName))
            {
                this.tbUserName.Text = ReportCommandLine.UserName;
                this.pbPassword.Password = ReportCommandLine.Password;
            }
            else
            {
                this.tbUserName.Text = CGRegistry.GetLatestUserId("Report");
            }


            // Puts the caret after the pre-filled name so typing appends to it.
            tbUserName.CaretIndex = tbUserName.Text.Length;

            // When a name is known but no password was given, for example a name read from the
            // registry, focus goes straight to the password box.
            if (this.tbUserName.Text != "" && this.pbPassword.Password == "")
            {
                this.pbPassword.Focus();
            }


        }
        /// <summary>
        /// Alerts are red and progress messages black; UpdateLayout applies the new text to the
        /// layout immediately.
        /// </summary>
        private void SetStatus(string str, bool isAlert = true)
        {
            if (isAlert)
                this.tbStatus.Foreground = Brushes.Red;
            else
                this.tbStatus.Foreground = Brushes.Black;

            tbStatus.Text = str;
            tbStatus.UpdateLayout();
        }

        /// <summary>
        /// Also hides the connection list that the no-default-connection error can show.
        /// </summary>
        private void ResetStatus()
        {
            tbStatus.Text = "";
            this.lbConnections.Visibility = System.Windows.Visibility.Collapsed;
            tbStatus.UpdateLayout();
        }


        /// <summary>
        /// Returns true only when the login succeeded with no warning hint; a hint, a login error
        /// or any other exception all return false and leave the message in the status text.
        /// </summary>
        private bool LoginUser(String userName, String password, String language)
        {
            try
            {
                LogHandler.LogDebug(this, "LoginUser", "Login user [userName, language]", userName, language);

                // The server connection is opened at most once per dialog, so a retry after a
                // rejected password reuses it.
                if (!this.connected)
                {
                    this.currentUser.ConnectSrv(connection, "report", "BriraTor Report"); //Note: "BriraTor Report" is a BriraTor recognized client type
                }
                this.connected = true;

                // Failures come back as exceptions; a returned hint means the login itself
                // succeeded.
                LoginHint loginHint = this.currentUser.Login(userName, password, language);
                LogHandler.LogDebug(this, "LoginUser", "Login success!");

                // Each warning hint re-enables OK so the user can read the message and confirm,
                // and that second click completes the login through DoLogin.
                switch (loginHint.ErrorCode)
                {
                    case LoginException.ERROR_NUM_licensesExceededAllowed:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_LICENSESEXCEEDEALLOWED_TEXT, loginHint.ErrorCode), true);
                        this.verifyHintMessage = true;
                        this.btnOk.IsEnabled = true;
                        break;
                    case LoginException.ERROR_NUM_pwdSoonToBeExpired:
                        // The days left are read from the hint cast to PasswordLoginHint, so this
                        // code is expected to come with that hint type.
                        PasswordLoginHint pwdLoginHint = loginHint as PasswordLoginHint;
                        SetStatus(CGException.Format(String.Format(ReportGui.Properties.ReportLanguage.LOGIN_PWDSOONTOBEEXPIRED_FMT, pwdLoginHint.PwdValidDays), loginHint.ErrorCode), true);
                        this.verifyHintMessage = true;
                        this.btnOk.IsEnabled = true;
                        break;
                    case LoginException.ERROR_NUM_passwordExpired:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_PWDEXPIRED_TEXT, loginHint.ErrorCode), true);
                        // The expired-password state is passed to the main window through its
                        // passwordExpired flag.
                        this.mainWindow.passwordExpired = true;
                        this.verifyHintMessage = true;
                        this.btnOk.IsEnabled = true;
                        break;
                    default:
                        break;
                }

                // A warning returns false so the dialog stays open to show it.
                if (this.verifyHintMessage)
                    return false;
                else
                    return true;
            }
            catch (LoginException ex)
            {
                LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", ex.Message, ex);

                // Only a rejected password, a refused connection and too many concurrent
                // connections re-enable OK here; for the other codes the button stays disabled
                // after btnOk_Click turned it off.
                switch (ex.ErrorCode)
                {
                    case LoginException.ERROR_NUM_passwordNotAccepted:
                        btnOk.IsEnabled = true;
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_INVALID_CREDENTIALS_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_noConnectionEndPoints:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_NOCONNECTIONENDPOINTS_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_connectionRefused:
                        btnOk.IsEnabled = true;
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_CONNECTIONPOINTSBUSY_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_failedToConnectToAgentServer:
                        // This message spans four lines, and its error code is added in brackets
                        // directly instead of through CGException.Format.
                        SetStatus(ReportGui.Properties.ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_1
                                   + Environment.NewLine + ReportGui.Properties.ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_2
                                   + Environment.NewLine + ReportGui.Properties.ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_3
                                   + Environment.NewLine + ReportGui.Properties.ReportLanguage.LOGIN_FAILEDTOCONNECT_TEXT_4
                                   + Environment.NewLine + String.Format("[{0}]", ex.ErrorCode)
                            , true);
                        break;
                    case LoginException.ERROR_NUM_noDefaultConnection:
                        // If the registry holds connections, their names are listed. Picking one
                        // enables OK, and btnOk_Click then makes it the default connection before
                        // retrying.
                        if (Registry.CGRegistry.Connections.AllConnections.Count > 0)
                        {
                            SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_NO_DEFAULT_CONN_TEXT, ex.ErrorCode)
                                + ". " + ReportGui.Properties.ReportLanguage.SELECT_CONNECTION_TEXT, true);
                            var connections = from c in CGRegistry.Connections.AllConnections
                                              select c.Name;
                            this.lbConnections.ItemsSource = connections;
                            this.lbConnections.Visibility = System.Windows.Visibility.Visible;
                            lbConnections.UpdateLayout();
                        }
                        else
                        {
                            // With no connections at all, the reported code is
                            // ERROR_NUM_noConnections rather than the caught exception's code.
                            SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_NOCONNECTIONS_TEXT, LoginException.ERROR_NUM_noConnections), true);
                        }
                        break;
                    case LoginException.ERROR_NUM_maxConcurrentConn:
                        btnOk.IsEnabled = true;
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_TOOMANYCLIENTS_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_licensesExceededDenied:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_LICENSESEXCEEDEDDENIED_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_protocolVersionNotSupported:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_PROTOCOLVERSIONNOTSUPPORTED_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_unknownClient:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_UNKNOWNCLIENTTYPE_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_accountLocked:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_ACCOUNTLOCKED_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_statAccessFunctionsMissing:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_ACCESSFUNCTIONSMISSING_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_noAreaAccess:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_ACCESSAREASMISSING_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_verifyStatDatabaseUserNotFound:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_STATDBUSERNOTFOUND_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_verifyStatDatabaseServiceMode:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_STATDBSERVICEMODE_TEXT, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_verifyStatDatabaseOtherError:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_STATDBOTHERERROR, ex.ErrorCode), true);
                        break;
                    case LoginException.ERROR_NUM_verifyStatDatabaseTooOld:
                        SetStatus(CGException.Format(ReportGui.Properties.ReportLanguage.LOGIN_STATDBTOOOLD, ex.ErrorCode), true);
                        break;
                    default:
                        // Codes not mapped above show the exception's own message.
                        SetStatus(ex.Message, true);
                        break;
                }
                return false;
            }
            catch (StoredProcedureException ex)
            {
                // Database errors from stored procedures are turned into text by
                // StoredProcedureReturnStatusText and shown inside the localized database error
                // format.
                string errorMessage = string.Format(ReportGui.Properties.ReportLanguage.LOGIN_DATABASE_ERROR_FMT, StoredProcedureReturnStatusText.MapToText(ex));
                SetStatus(errorMessage, isAlert: true);

                LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", errorMessage, ex);

                return false;
            }
            catch (Exception ex)
            {
                LogHandler.LogError(this, "LoginUser", "Login error [message, exception]", ex.Message, ex);
                SetStatus(ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Shows the logging-in text in black and refreshes before the blocking call so the text is
        /// painted; the wait cursor covers both the login and the Crystal Reports setup.
        /// </summary>
        private void DoLogin()
        {
            SetStatus(ReportGui.Properties.ReportLanguage.LOGGING_IN_TEXT, false);
            this.Refresh();
            using (new WaitCursor())
            {
                // Second click after a warning hint: the server already accepted the login, so the
                // dialog only initializes reports and closes.
                if (this.verifyHintMessage)
                {
                    InitCrystalReports();
                    this.DialogResult = true;
                    return;
                }

                // The language sent to the server is the current user's LangName.
                if (LoginUser(tbUserName.Text, pbPassword.Password, ReportUser.CurrentUser.LangName))
                {
                    InitCrystalReports();
                    // Setting DialogResult closes a window that was opened with ShowDialog.
                    this.DialogResult = true;
                }
            }
        }

        #region Control Events
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {

            // A selected item exists only after the no-default-connection error filled the list;
            // the chosen name replaces this dialog's connection and becomes the registry default.
            if (this.lbConnections.SelectedItem != null)
            {
                string selectItem = this.lbConnections.SelectedItem.ToString();
                this.connection = CGRegistry.Connections.AllConnections.Find(c => { return c.Name == selectItem; });
                if (this.connection != null)
                {
                    CGRegistry.Connections.DefaultConnection = this.connection;
                    lbConnection.Content = GuiTools.ContentQuoteUnderscore(this.connection.Name);
                }
            }

            // OK is disabled during the attempt to block a second submit; LoginUser re-enables it
            // only for outcomes that allow a retry or need confirmation.
            this.btnOk.IsEnabled = false;
            this.Refresh();
            DoLogin();
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.autoRegister)
            {
                // Raising the Click event runs the same path as a user click, including connection
                // selection and button disabling, once the window has loaded.
                this.btnOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }

        private void lbConnections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection leaves the button state unchanged.
            if (this.lbConnections.SelectedItem == null)
            {
                return;
            }

            this.btnOk.IsEnabled = true;
        }

        /// <summary>
        ///  init CR schema with first tailored report
        /// </summary>
        private static void InitCrystalReports()
        {
            // Crystal Reports is set up from the first cached tailored report, and only when at
            // least one exists; otherwise nothing is initialized.
            if (DbCache.AllTailoredReports.Count() > 0)
            {
                using (new WaitCursor())
                {
                    Utilities.InitCrystalReports(DbCache.AllTailoredReports[0]);
                }
            }
        }
    }
}
