/*
 * Carries an error code from a login attempt, with a subclass that also records how many days the
 * password stays valid.
 */
namespace BriraTor.ReportLib
    {
    public class LoginHint
        {
        public int ErrorCode { get; private set; }

        public LoginHint (int code)
            {
            ErrorCode = code;
            }
        }

    public class PasswordLoginHint : LoginHint
        {
        public int PwdValidDays { get; private set; }

        public PasswordLoginHint (int code, int days) : base (code)
            {
            PwdValidDays = days;
            }
        }
    }
