/*
 * Represents a filter saved in the database under a display name, with info text, a type such as
 * personal or global, creator and timestamps, and a published flag. Instances come from the
 * default constructor or from a database row, and Clone and Copy duplicate one through CopyFields.
 * The protected AddToDb, ChangeInDb and DelInDb pass the filter to stored procedures, spreading
 * its serialized value string over eight parameters, and write an admin log entry for global
 * filters. AddToCache and RemoveFromCache keep DbPort.DbCache.AllFilters in step, sorted by
 * display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BriraTor.CGCommon;
using BriraTor.ReportProtocol;
using BriraTor.InformantAPI;
namespace BriraTor.ReportLib
{
    /// <summary>
    /// Filter stored in database and visible for users
    /// </summary>
    public class NamedFilter : Filter
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public NamedFilter()
        {
            // A new in-memory filter starts as personal and unpublished, with no creator and both
            // timestamps read from the local clock; AddToDb later overwrites the creator and
            // timestamps once the row exists.
            this.InfoText = "";
            this.FilterType = NamedFilterType.personal;
            this.CreatorAgentName = "";
            this.CreateTime = DateTime.Now;
            this.LastChangedTime = DateTime.Now;
            this.Published = false;
            this.PublishedAreas = new List<OrgArea>();
        }

        /// <summary>
        /// Constructor from database row
        /// </summary>
        public NamedFilter(KeyValueList dbRow) : base (dbRow["filter_id"].ToInt(), dbRow["gui_description"].ToString() )
        {
            this.InfoText = dbRow["info_text"].ToString();
            // Throws if filter_type holds text that is not a NamedFilterType member name, compared
            // case-sensitively.
            this.FilterType = (NamedFilterType) Enum.Parse(typeof(NamedFilterType), dbRow["filter_type"].ToString());
            this.CreatorAgentName = dbRow["creator_agent_name"].ToString();
            this.CreateTime = CGDateTime.DbDateTimeToDateTime( dbRow["create_time"].ToString() );
            this.LastChangedTime = CGDateTime.DbDateTimeToDateTime(dbRow["last_changed_time"].ToString());
            this.Published = dbRow["published"].ToBool();
            // The row carries no area data, so PublishedAreas starts empty here even when
            // published is true.
            this.PublishedAreas = new List<OrgArea>();
        }
    

        /// <summary>
        /// The duplicate records this instance as Original; because it is built with the default
        /// constructor and CopyFields skips Published and PublishedAreas, it is always unpublished
        /// with an empty area list.
        /// </summary>
        public override Filter Clone()
        {
            NamedFilter nf = new NamedFilter();
            nf.CopyFields(this);
            nf.Original = this; 
            return nf;
        }

        /// <summary>
        /// Builds on Clone, then clears Id and Original, so the result refers neither to the stored
        /// row nor to the filter it came from.
        /// </summary>
        public NamedFilter Copy()
        {
            NamedFilter nf = Clone() as NamedFilter; //set as new
            nf.Id = 0;
            nf.Original = null;
            return nf;
        }

        protected override void CopyFields(CGObject template)
        {
            // Expects a NamedFilter template; base fields are copied first, then the named-filter
            // fields, leaving Published and PublishedAreas at whatever this instance already
            // holds.
            NamedFilter nft = template as NamedFilter;
            base.CopyFields(template);

            this.InfoText = nft.InfoText;
            this.FilterType = nft.FilterType;
            this.CreatorAgentName = nft.CreatorAgentName;
            this.CreateTime = nft.CreateTime;
            this.LastChangedTime = nft.LastChangedTime;
            
        }


        #region Properties

        public string InfoText { get; set; }
        public NamedFilterType FilterType { get; set; }
        public string CreatorAgentName { get; private set; }
        public DateTime CreateTime { get; private set; }
        public DateTime LastChangedTime { get; private set; }

        /// <summary>
        /// Can only be set when persistent
        /// </summary>
        public bool Published { get; set; }

        /// <summary>
        /// Published to orgareas
        /// </summary>
        public List<OrgArea> PublishedAreas { get; set; }

        #endregion
              
        /// <summary>
        /// Two filters match when the base content, InfoText and FilterType agree; creator,
        /// timestamps and publishing state play no part.
        /// </summary>
        public override bool SameContent(object obj)
        {
            NamedFilter nft = obj as NamedFilter;
            if (!base.SameContent(nft)) return false;
 
            if (this.InfoText != nft.InfoText ||
                this.FilterType != nft.FilterType)
                return false;
            //all same
            return true;
        }


        #region CRUD

        /// <summary>
        /// Add to database
        /// </summary>
        protected override void AddToDb()
        {
            //Audit
            string wid = ReportUser.CurrentUser.UserName;
            string wlng = ReportUser.CurrentUser.LangName;

            string xmlStr = this.ToValueString();

            int startFrom = 0;
            string s0 = "";
            string s1 = "";
            string s2 = "";            
            string s3 = "";            
            string s4 = "";
            string s5 = "";
            string s6 = "";
            string s7 = "";
            // Each call gets the running offset and a chunk size of 8000, and its return value
            // becomes the offset for the next slot, so s0 to s7 take consecutive pieces of xmlStr;
            // eight slots of 8000 reach offset 64,000.
            startFrom = assignSubString(ref s0, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s1, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s2, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s3, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s4, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s5, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s6, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s7, xmlStr, startFrom, 8000);
            
            // The parameters are positional: name, info text, type, the eight chunks, then the
            // interval string, with the new Id coming back as an output parameter.
            CallSpMsg spc = new CallSpMsg("ReportFilterAdd3");
            spc.Params.Add(new Literal(this.GuiName));
            spc.Params.Add(new Literal(this.InfoText));
            spc.Params.Add(new Literal(this.FilterType.ToString() ));
            spc.Params.Add(new Literal(s0));
            spc.Params.Add(new Literal(s1));
            spc.Params.Add(new Literal(s2));
            spc.Params.Add(new Literal(s3));
            spc.Params.Add(new Literal(s4));
            spc.Params.Add(new Literal(s5));
            spc.Params.Add(new Literal(s6));
            spc.Params.Add(new Literal(s7));
            spc.Params.Add(new Literal(this.ToIntervalString()));
         
            spc.AddOutParam("Id", DbType.INT);
            SpResult spr = DbPort.RunSp(spc);
            // The database key replaces the in-memory Id, so later ChangeInDb and DelInDb calls
            // address this row.
            this.Id = spr["Id"].ToInt();

            //Audit
            CreatorAgentName = wid;
            // Creator and both timestamps are set from the current user and the local clock, not
            // read back from the database.
            CreateTime = DateTime.Now;
            LastChangedTime = DateTime.Now;

            //Admin log
            if (FilterType == NamedFilterType.global) ReportAdminLog.LogFilterCreate(this);
          
        }//eof AddToDb


        /// <summary>
        /// Change record in database
        /// </summary>
        protected override void ChangeInDb()
        {
            //Audit
            string wid = ReportUser.CurrentUser.UserName;
            string wlng = ReportUser.CurrentUser.LangName;

            string xmlStr = this.ToValueString();

            int startFrom = 0;
            string s0 = "";
            string s1 = "";
            string s2 = "";
            string s3 = "";
            string s4 = "";
            string s5 = "";
            string s6 = "";
            string s7 = "";
            startFrom = assignSubString(ref s0, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s1, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s2, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s3, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s4, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s5, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s6, xmlStr, startFrom, 8000);
            startFrom = assignSubString(ref s7, xmlStr, startFrom, 8000);
            
            // The Id comes first to select the row; unlike the add call, FilterType is not sent,
            // so a changed type is not passed to ReportFilterChange3.
            CallSpMsg spc = new CallSpMsg("ReportFilterChange3");
            spc.Params.Add(new Num(this.Id));
            spc.Params.Add(new Literal(this.GuiName));
            spc.Params.Add(new Literal(this.InfoText));
            spc.Params.Add(new Literal(s0));
            spc.Params.Add(new Literal(s1));
            spc.Params.Add(new Literal(s2));
            spc.Params.Add(new Literal(s3));
            spc.Params.Add(new Literal(s4));
            spc.Params.Add(new Literal(s5));
            spc.Params.Add(new Literal(s6));
            spc.Params.Add(new Literal(s7));            
            spc.Params.Add(new Literal(this.ToIntervalString()));
            
            // Afterwards only LastChangedTime is updated locally, and a global filter also gets a
            // modify entry in the admin log.
            SpResult spr = DbPort.RunSp(spc);

            //Audit
            LastChangedTime = DateTime.Now;
            //Admin log
            if ( FilterType == NamedFilterType.global) ReportAdminLog.LogFilterModify(this);
            
        }//eof ChangeInDb


      

        /// <summary>
        /// Delete in database
        /// </summary>
        protected override void DelInDb()
        {
            // Deletion is by Id alone; for a global filter the admin log entry is written after
            // the procedure runs, using the names still held in memory.
            CallSpMsg spc = new CallSpMsg("ReportFilterDel");
            spc.Params.Add(new Num(this.Id));
            
            SpResult spr = DbPort.RunSp(spc);

            //Admin log
            if (FilterType == NamedFilterType.global) ReportAdminLog.LogFilterDelete(this);
            
        }//eof DelInDb

      
       #endregion

        #region Cache

        /// <summary>
        /// Remove from cache
        /// </summary>
        protected override void RemoveFromCache()
        {
            // Cache entries are matched by DbName, not by Id or by reference.
            DbPort.DbCache.AllFilters.RemoveByDBName(this.DbName);
        }

        protected override void AddToCache()
        {
            DbPort.DbCache.AllFilters.Add(this);
            // The whole list is re-sorted after each add using string.CompareTo on GuiName, which
            // is culture-sensitive, so the new filter lands in display-name order.
            DbPort.DbCache.AllFilters.Sort(
                delegate(NamedFilter t1, NamedFilter t2)
                {
                    return t1.GuiName.CompareTo(t2.GuiName);
                }
             );
        }
        #endregion





    }//eof 
}
