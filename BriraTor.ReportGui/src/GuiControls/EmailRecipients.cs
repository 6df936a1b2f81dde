/*
 * Validates e-mail recipient text. IsValidEmailAddressList splits a semicolon-separated string and
 * requires each trimmed entry to pass the IsValidEmailAddress pattern check.
 */
using System;
using System.Text.RegularExpressions;

namespace BriraTor.ReportGui.GuiControls
{
    public static class EmailRecipients
    {
        public static bool IsValidEmailAddressList(string sRecipients)
        {
            if (String.IsNullOrWhiteSpace(sRecipients))
            {
                return false;
            }

            String [] slist = sRecipients.Split(';');
            for (int i = 0; i < slist.Length; i++)
            {
                if ((String.IsNullOrEmpty(slist[i].ToString().Trim())) || (!IsValidEmailAddress(slist[i].ToString().Trim())))
                {
                    return false;            
                }
            }
            return true;            
        }
        public static bool IsValidEmailAddress(string sEmail)
        {
            if (sEmail == null)
            {
                return false;
            }

            return Regex.IsMatch(sEmail, @"
                    ^
                    [-_+a-zA-Z0-9][-._+a-zA-Z0-9]*
                    @
                    [-.a-zA-Z0-9]+
                    (\.[-.a-zA-Z0-9]+)*
                    \.
                    (
                    com|edu|info|gov|int|mil|net|org|biz|
                    name|museum|coop|aero|pro
                    |
                    [a-zA-Z]{2}
                    )
                    $", RegexOptions.IgnorePatternWhitespace);
        }
    }
}
