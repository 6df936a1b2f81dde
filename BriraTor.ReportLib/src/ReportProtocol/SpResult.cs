/*
 * Parses stored procedure replies: Data[0] holds the header fields, Data[1] the output parameters
 * and Data[2] the data set. SpChunkedResult starts from the first reply and appends the rows of
 * later chunks, so CallSpMsg can hand back one combined result.
 */
using BriraTor.InformantAPI;

namespace BriraTor.ReportProtocol
    {
    public class SpResult : SrvMsg
        {
        // result sent from server
        public string SpName { get; private set; }
        internal string reqId;
        public bool LastPart { get; private set; }
        public bool Complete { get; private set; }
        public int Result { get; private set; }
        public string Transaction { get; private set; }
        public string ResultFormat { get; private set; }

        protected KeyValueList outParams;
        public MetaList DataSet { get; private set; }

        /// <summary>
        /// Looks up an output parameter by name in the key-value list taken from Data[1].
        /// </summary>
        public VarValue this [string key] {
            get { return outParams [key]; }
            }

        public SpResult(InformantMsg apiMsg) : base(apiMsg)
            {
            var kvList = apiMsg.Data[0] as KeyValueList;
            SpName = kvList["name"].ToString();
            reqId = kvList["requestId"].ToString();
            LastPart = kvList["lastPart"].ToBool();
            Complete = kvList["resultComplete"].ToBool();
            Result = kvList["resultCode"].ToInt();
            Transaction = kvList["transactionId"].ToString();
            ResultFormat = kvList["resultFormat"].ToString();
            outParams = apiMsg.Data[1] as KeyValueList;
            DataSet = apiMsg.Data[2] as MetaList;
            }
        }

    public class SpChunkedResult : SpResult
        {
        public MetaList DataSetList { get; private set; }

        public SpChunkedResult(InformantMsg apiMsg) : base(apiMsg)
        {
        DataSetList = new MetaList();
        // This is the same MetaList object that DataSet refers to, so rows appended later also
        // show up through DataSet.
        DataSetList = apiMsg.Data[2] as MetaList;
        }

        public void AddDataSet(MetaList metaList)
            {
            // The loop starts at 1, skipping element 0 of each later chunk; a chunk with three
            // items adds two.
            for (int i = 1; i < metaList.Length(); i++)
                {
                DataSetList.Add(metaList[i]);
                }
            }

        public int DataSetCount()
            {
            return DataSetList.Length();
            }
        }
    }
