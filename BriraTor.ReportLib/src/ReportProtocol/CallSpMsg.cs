/*
 * Builds a callStoredProc request and gathers its reply. The constructor places a key-value header
 * as Data[0], holding the procedure name, the request id, an optional transaction id and the
 * result format. Input and output parameter lists are appended to Data only when first used.
 * Replies are matched to this call by request id. Each SpResult chunk passed to AddChunk is merged
 * into one SpChunkedResult, which GetChunks returns.
 */
using System.Linq;
using BriraTor.InformantAPI;
using BriraTor.ReportLib;

namespace BriraTor.ReportProtocol
    {
    public class CallSpMsg : ReportMsg
        {
        public enum ParamFormat
            {
            tildeList
            }

        string resultFormat;
        /// <summary>
        /// Reads the procedure name back from the header that the constructor filled.
        /// </summary>
        public string SpName { get { return kvList ["name"].ToString(); } }
        protected KeyValueList kvList { get; private set; }
        MetaList inParams;

        public MetaList Params
            {
            get
                {
                // The list is created and appended on first access only, so its position in Data
                // depends on whether Params or OutParams is touched first.
                if (inParams == null)
                    {
                    inParams = new MetaList("inParams");
                    Data.Add (inParams);
                    }

                return inParams;
                }
            }

        MetaList outP;

        protected MetaList OutParams
            {
            get
                {
                if (outP == null)
                    {
                    outP = new MetaList("outParams");
                    Data.Add(outP);
                    }

                return outP;
                }
            }

        string reqId;
        static int reqIdCounter;
        SpChunkedResult resultList;

        public CallSpMsg(string procName, Transaction tran = null, string resultFormat = null) : base("callStoredProc")
            {
            // Ids come from a counter shared by all instances: the first call gets "0" and the
            // next "1". Replies carry the id back for IsValidReply to compare.
            reqId = reqIdCounter++.ToString ();
            kvList = new KeyValueList ();
            kvList ["name"] = new Literal (procName);
            kvList ["requestId"] = new Literal (reqId);
            if (tran != null)
                {
                kvList ["transactionId"] = new Literal (tran.Id);
                }
            if (resultFormat != null)
                {
                this.resultFormat = resultFormat;
                kvList ["resultFormat"] = new Identifier (this.resultFormat);
                }
            else
                {
                // Without an explicit format, the server is asked for keyValueList.
                this.resultFormat = "keyValueList";
                kvList ["resultFormat"] = new Identifier (this.resultFormat);
                }
            // The header must stay the first entry, because AddInParam with a format looks up
            // Data[0] to add its marker.
            Data.Add (kvList); // data[0]
            resultList = null;
            }

        public override string ResultFormat ()
            {
            return resultFormat;
            }

        // msg valid as a reply to this report message
        public override bool IsValidReply(SrvMsg msg)
            {
            var sp = msg as SpResult;

            if (sp == null)
                return false;
            else
                return reqId == sp.reqId;
            }

        // msg valid as a reply and last part of the result
        public override bool ReplyComplete(SrvMsg msg)
            {
            var sp = msg as SpResult;
            if (sp == null)
                return false;

            // Only the last-part flag is checked here; matching the request id is left to
            // IsValidReply.
            return sp.LastPart;
            }

        // Add a chunk to the list of chunks (sub-msgs) that return before the complete result is returned.
        public override void AddChunk(SrvMsg msg)
            {
            if (resultList == null)
                {
                // The first chunk becomes the result object itself, keeping its header, output
                // parameters and data set.
                resultList = new SpChunkedResult (msg.ApiMsg);
                }
            else
                {
                // Later chunks contribute only their data set, Data[2]; AddDataSet drops its
                // element 0 before appending.
                MetaList ml = msg.ApiMsg.Data[2] as MetaList;
                resultList.AddDataSet(ml);
                }
            }

        public override int ChunkCount()
            {
            // Counts the items in the accumulated data set list, or returns zero before any chunk
            // has arrived.
            if (resultList == null)
                return 0;
            else
                return resultList.DataSetCount ();
            }

        public override SrvMsg GetChunks()
            {
            return resultList;
            }

        public void AddInParam(VarValue param)
            {
            Params.Add(param);
            }

        public void AddInParam(MetaItem param, ParamFormat format)
            {
            Params.Add (param);
            // The count is taken after the add, so it is the 1-based position: the first parameter
            // gets the key "param1" and the second gets "param2".
            var paramNo = Params.Count ();
            var kv = Data[0] as KeyValueList;
            kv["param" + paramNo] = new Identifier(format.ToString());
            }

        public void AddOutParam (string name, DbType type)
            {
            var param = new KeyValueList();
            param["name"] = new Literal (name);
            // The type travels as the text of the enum member's name.
            param["type"] = new Literal(type.ToString ());
            OutParams.Add(param);
            }
        }
    }
