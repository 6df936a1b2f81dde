/*
 * Parses the server's answer to connectClient from the key-value list in Data[0]: result,
 * timestamp, license status, public key and character set settings.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class ConnectClientReply : SrvMsg
        {
        //! result is "ok" if all went well.
        public string Result { get; private set; }

        public bool Success
            {
            get
                {
                // A license-exceeded result that the server still allows counts as success.
                return Result == "ok" || Result == "licensesExceededAllowed";
                }
            }

        public string Timestamp { get; set; }

        public bool ValidLicense { get; set; }

        public string PublicKey { get; set; }

        public int codePage { get; set; }

        public string isoCharSet { get; set; }

        public ConnectClientReply (InformantMsg apiMsg) : base(apiMsg)
            {
            var data = apiMsg.Data [0] as KeyValueList;

            Result = data ["result"].ToString ();
            Timestamp = data ["timeStamp"].ToString ();
            // Any licenseStatus other than "valid" leaves this false.
            ValidLicense = data ["licenseStatus"].ToString () == "valid";
            PublicKey = data["publicKey"].ToString();
            // 28591 is passed to ToInt as the fallback code page.
            codePage = data["codePage"].ToInt(28591);
            isoCharSet = data["isoCharSet"].ToString();
            }
        }
    }
