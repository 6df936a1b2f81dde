/*
 * Builds a changePassword request that carries the current and new passwords as literals in one
 * key-value list.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class ChangePasswordReq : ReportReq
        {
        //! Constructor
        public ChangePasswordReq(string currentPassword, string newPassword) : base("changePassword")
            {
            var kvList = new KeyValueList ();

            kvList ["currentPassword"] = new Literal (currentPassword);
            kvList ["newPassword"]     = new Literal (newPassword);

            Data.Add(kvList);
            }
        }
    }
