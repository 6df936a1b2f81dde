/*
 * Turns login results into numbered exceptions that derive from ReportException. The integer
 * constants are the error numbers. MapResultToErrorNum translates a LoginResult value into one of
 * those numbers, and the LoginResult constructors call it before passing the number to the base
 * class. The other constructors pass a caller-supplied code, a message, or both straight to
 * ReportException, identifying the origin either by an object or by a module name.
 */
using System.Linq;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// 
    /// Wrapper around LoginResult enum from Chronos
    /// LoginResult is the eventual return result from a T-Server login attempt
    ///
    /// (ERROR_NUM_<Memeber Name of LoginResult> = ((LoginResult).<Memeber Name of LoginResult>), 
    /// </summary>
    public class LoginException : ReportException
    {
        /// <summary>
        /// Each constant holds the error number for the LoginResult member named in its suffix. All
        /// values are distinct, so a code identifies exactly one result. The values are not in
        /// numeric order and fall in the 12xxx, 14xxx and 24xxx ranges. ERROR_NUM_noConnections,
        /// ERROR_NUM_suppliedConnectionNotFound and ERROR_NUM_verifyStatDatabaseUserNotFound are
        /// never returned by MapResultToErrorNum, so they reach an exception only through the
        /// int-code constructors.
        /// </summary>
        public const int ERROR_NUM_noDefaultConnection = 24011; // LoginResult.noDefaultConnection,
        public const int ERROR_NUM_noConnections = 14000; // LoginResult.noConnections,
        public const int ERROR_NUM_suppliedConnectionNotFound = 14001; // LoginResult.suppliedConnectionNotFound,
        public const int ERROR_NUM_noConnectionEndPoints = 14019; // LoginResult.noConnectionEndPoints,
        public const int ERROR_NUM_failedToConnectToAgentServer = 14003;
        public const int ERROR_NUM_pwdSoonToBeExpired = 24012; // LoginResult.pwdSoonToBeExpired,
        public const int ERROR_NUM_statAccessFunctionsMissing = 24001; // LoginResult.statAccessFunctionsMissing,
        public const int ERROR_NUM_noAreaAccess = 24002;
        public const int ERROR_NUM_verifyStatDatabaseUserNotFound = 24006; // LoginResult.verifyStatDatabaseUserNotFound,
        public const int ERROR_NUM_verifyStatDatabaseServiceMode = 24007; // LoginResult.verifyStatDatabaseServiceMode,
        public const int ERROR_NUM_verifyStatDatabaseOtherError = 24008; // LoginResult.verifyStatDatabaseOtherError,
        public const int ERROR_NUM_verifyStatDatabaseTooOld = 24022;
        public const int ERROR_NUM_passwordExpired = 24027; // LoginResult.passwordExpired,
        public const int ERROR_NUM_maxConcurrentConn = 14027; // LoginResult.maxConcurrentConn,
        public const int ERROR_NUM_connectionRefused = 14002; // LoginResult.connectionRefused,
        public const int ERROR_NUM_protocolVersionNotSupported = 14028; // LoginResult.protocolVersionNotSupported,
        public const int ERROR_NUM_unknownClient = 14029; // LoginResult.unknownClient,
        public const int ERROR_NUM_licensesExceededAllowed = 24009; // LoginResult.licensesExceededAllowed,
        public const int ERROR_NUM_licensesExceededDenied = 24010; // LoginResult.licensesExceededDenied,
        public const int ERROR_NUM_notConnected = 14011; //  LoginResult.notConnected,
        public const int ERROR_NUM_passwordNotAccepted = 12019; //  LoginResult.passwordNotAccepted,
        public const int ERROR_NUM_accountLocked = 14026; // LoginResult.accountLocked

        /// <summary>
        /// Every constructor forwards its arguments unchanged to the matching ReportException
        /// constructor. Overloads taking object source or string module differ only in how the
        /// origin is given, and the int code, message or both may be supplied.
        /// </summary>
        public LoginException(object source, string method, int code, string msg)
            : base(source, method, code, msg) { }
        public LoginException(string module, string method, int code, string msg)
            : base(module, method, code, msg) { }

        public LoginException(object source, string method, string msg)
            : base(source, method, msg) { }

        public LoginException(string module, string method, string msg)
            : base(module, method, msg) { }

        public LoginException(object source, string method, int code)
            : base(source, method, code) { }

        public LoginException(string module, string method, int code)
            : base(module, method, code) { }

        /// <summary>
        /// Because MapResultToErrorNum is static, it can run inside the base-constructor call
        /// before the object exists. The exception stores the mapped number, not the LoginResult
        /// itself.
        /// </summary>
        public LoginException(object source, string method, LoginResult r)
            : base(source, method, MapResultToErrorNum(r)) { }

        public LoginException(string module, string method, LoginResult r)
            : base(module, method, MapResultToErrorNum(r)) { }

        /// <summary>
        /// Returns the constant whose suffix matches the enum member name. For example,
        /// LoginResult.passwordExpired yields 24027 and LoginResult.connectionRefused yields 14002.
        /// The method has no side effects, so it can also be called on its own to compare a stored
        /// code with a result.
        /// </summary>
        static public int MapResultToErrorNum(LoginResult lr)
        {
            switch (lr)
            {
                case LoginResult.noDefaultConnection:
                    return ERROR_NUM_noDefaultConnection;
                case LoginResult.noConnectionEndPoints:
                    return ERROR_NUM_noConnectionEndPoints;
                case LoginResult.failedToConnectToAgentServer:
                    return ERROR_NUM_failedToConnectToAgentServer;
                case LoginResult.pwdSoonToBeExpired:
                    return ERROR_NUM_pwdSoonToBeExpired;
                case LoginResult.passwordExpired:
                    return ERROR_NUM_passwordExpired;
                case LoginResult.statAccessFunctionsMissing:
                    return ERROR_NUM_statAccessFunctionsMissing;
                case LoginResult.noAreaAccess:
                    return ERROR_NUM_noAreaAccess;
                case LoginResult.verifyStatDatabaseServiceMode:
                    return ERROR_NUM_verifyStatDatabaseServiceMode;
                case LoginResult.verifyStatDatabaseOtherError:
                    return ERROR_NUM_verifyStatDatabaseOtherError;
                case LoginResult.verifyStatDatabaseTooOld:
                    return ERROR_NUM_verifyStatDatabaseTooOld;
                case LoginResult.maxConcurrentConn:
                    return ERROR_NUM_maxConcurrentConn;
                case LoginResult.connectionRefused:
                    return ERROR_NUM_connectionRefused;
                case LoginResult.protocolVersionNotSupported:
                    return ERROR_NUM_protocolVersionNotSupported;
                case LoginResult.unknownClient:
                    return ERROR_NUM_unknownClient;
                case LoginResult.licensesExceededAllowed:
                    return ERROR_NUM_licensesExceededAllowed;
                case LoginResult.licensesExceededDenied:
                    return ERROR_NUM_licensesExceededDenied;
                case LoginResult.notConnected:
                    return ERROR_NUM_notConnected;
                case LoginResult.passwordNotAccepted:
                    return ERROR_NUM_passwordNotAccepted;
                case LoginResult.accountLocked:
                    return ERROR_NUM_accountLocked;
                // Any LoginResult without a case here, including values not listed above, maps to
                // ERROR_NUM_unCategorized instead of throwing, so every input produces a number.
                default:
                    return ERROR_NUM_unCategorized;
            }
        }
    }
}
