/*
 * Maps incoming API messages to typed reply classes and reports this host's IPv4 address.
 */
using System.Net;
using System.Net.Sockets;
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
{
    public static class CGReportProtocol
    {
        /// <summary>
        /// Translate an API message to an application specific (server generated) message
        /// </summary>
        /// <param name="apiMsg">Parsed received datagram</param>
        /// <returns>receiver message if correct format</returns>
        public static SrvMsg HandleApiMessage(InformantMsg apiMsg)
        {
            // Dispatch uses the message's data name. Unknown names still produce a plain SrvMsg,
            // so callers always receive an object, and the caller's type checks decide how it is
            // handled.
            switch (apiMsg.Data.Name)
            {
                case "connectClient":
                    return new ConnectClientReply(apiMsg);
                case "encrypt":
                    return new EncryptMsg(apiMsg);
                case "initRequest":
                    return new InitReqReply(apiMsg);
                case "keepAlive":
                    return new KeepAliveReply(apiMsg);
                case "registerClient":
                    return new RegisterClientReply(apiMsg);
                case "spResult":
                    return new SpResult(apiMsg);
                case "transactionBegin":
                    return new BeginTransReply(apiMsg);
                case "transactionCommit":
                    return new CommitTransReply(apiMsg);
                case "transactionRollback":
                    return new RollbackTransReply(apiMsg);
                case "unregisterClient":
                    return new UnregisterMsg(apiMsg);
                case "changePassword":
                    return new ChangePasswordReply(apiMsg);
                default:
                    return new SrvMsg(apiMsg);
            }
        }

        public static string MyIPAddress()
        {
            // "?" is returned when the host has no IPv4 address.
            string ipDefault = "?";

            IPHostEntry host;
            host = Dns.GetHostEntry(Dns.GetHostName());
            // No loop break, so with several IPv4 addresses the last one listed wins.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipDefault = ip.ToString();
                }
            }
            return ipDefault;

        }
    }
}
