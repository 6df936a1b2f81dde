/*
 * Parses the server's reply to initRequest. The result, timeout, ping interval, encryption flag
 * and help URL come from the key-value list in Data[0]. The connection points come from the flat
 * list in Data[1].
 */
using System;
using BriraTor.Registry;
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class InitReqReply : SrvMsg
        {
        //! result is "ok" if the server completed the <b>initRequest</b> successfully.
        public string Result { get; private set; }
        public bool Success
            {
            get
                {
                return Result == "ok";
                }
            }

        public ConnectionPointList ConnectionPoints { get; private set; }

        public int Timeout { get; private set; }
        
        // 120 means the server expects a message at least once every 2 minutes.
        public int PingTime { get; private set; }

        public bool Encrypt { get; private set; }

        public string OnlineHelpBaseUrl { get; private set; }

        //! Constructor
        public InitReqReply(InformantMsg apiMsg) : base(apiMsg)
            {
            var data = apiMsg.Data[0] as KeyValueList;

            Result = data ["result"].ToString();
            // The second argument is passed to ToInt as the fallback: 10 for the timeout and 120
            // seconds for the ping time.
            Timeout = data ["timeoutRequestToServer"].ToInt(10);
            PingTime = data ["serverPingTime"].ToInt(120);

            ConnectionPoints = new ConnectionPointList();
            // Parsing of connection points starts at index 0, the first host.
            AddConPoints(apiMsg.Data[1] as ValueList, 0);

            Encrypt = data ["encryptedTcpAgent"].ToBool();
            OnlineHelpBaseUrl = data["onlineHelpBaseUrl"].ToString();
            }

        void AddConPoints(ValueList list, int index)
            {
            // Consumes the flat list two items at a time, host then port, and recurses on the next
            // pair. For [hostA, 1000, hostB, 2000, extra] it adds two points and ignores the
            // unpaired last item.
            if (index + 1 < list.Count)
                {
                var host = list[index].ToString();
                var port = (list[index + 1] as Num).ToInt();
                ConnectionPoints.Add(host, port);
                AddConPoints(list, index + 2);
                }
            }
        }
    }
