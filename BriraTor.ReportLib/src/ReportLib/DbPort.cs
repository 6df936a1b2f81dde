/*
 * Stored procedures the client calls (the report server answers each one by name).
 * In-params in order: L = literal, N = num. "tx" = may carry a transactionId. Every result is
 * keyValueList (one kv per row) except StatRptDispatcherI (splitFlatList). resultCode 2 = ok,
 * any other number is a StoredProcedureReturnStatus and makes the client throw.
 * Booleans are nums 1/0; dates are L "yyyyMMdd HH:mm:ss" (date "yyyyMMdd", time "HH:mm").
 * Lists inside one column or param: comma separated, no spaces ("a,b,c"; "" = empty):
 *   media_list = "media:direction,..." (call/email/chat : incoming/outgoing/campaign),
 *   unit_list = "time_unit:sp_name,...", term/grouping lists = term names, published_areas and
 *   report-id lists = orgarea names / ids. Report ids are unique over standard AND tailored reports.
 * Filter strings (Filter.ToValueString / ToIntervalString, also stored as filter_values/_intervals):
 *   values    <filter><term name="t"><value>v</value>...</term>...</filter>   ("" when none)
 *   intervals <intervals><term name="t" include="1" lower="a" upper="b" />...</intervals> ("" when none)
 *   Filter.ToValueStringOrgArea = the values string holding only the org_gui_description term.
 * Binary layouts (.rpt bytes) travel as one literal in base64: column layout_object.
 *
 * -- built by name in ReportUser, ParamList, ReportAdminLog, NamedFilter, ReportJob, CrystalControl, ReportExcel --
 * ReportVerifyUser2      [L minVersion "11.0.0.0"]                      -> status only (5/62/63)
 * AgentGetByCurrent      []                                             -> first_name,last_name,orgarea_name
 * ParamGetByAppCurrent   [L "report"]                                   -> param_name,param_value
 * AdminLogAdd            [L orgarea,L "statReport",L category,L operation,L guiName,L dbName,L workplace]
 * ReportFilterAdd3       [L gui,L info,L filter_type,L s0..s7,L intervals] out Id INT
 * ReportFilterChange3    [N id,L gui,L info,L s0..s7,L intervals]
 * ReportFilterDel        [N id]
 * RptSrvJobAdd3          [33 params, in ReportJob.AddToDb's order] out Id INT, agent_orgarea_gui_desc
 *                        (param 4 = filter id, 0 = none/inline; 5-12 inline values, 13 intervals)
 * RptSrvJobChange3       [N id, the 33 of Add3, L creator_agent_name] = owner, whose org area the job takes
 * RptSrvJobDel           [N id]
 * StatRptDispatcherI     [L spName,L period,L orgArea,L areaList,L errandList,L language] splitFlatList
 *
 * -- FillDbCache loaders (all []: the current user's view) --
 * ReportTimeUnitGet            -> time_unit,gui_description  (names day,week,month,current)
 * ReportAccessFunctionGetByCurrent -> right_name,right_gui_description,object_class_name,
 *                                 object_class_gui_description   (none -> LoginException 24001)
 * ReportOrgAreaGetByCurrent    -> orgarea_name,gui_description,existing,direct_access (none -> 24002)
 * ReportSubAreaGetByCurrent    -> orgarea_name,subarea_name,gui_description,existing
 * ReportFormulaFormatGet       -> format_name,gui_description,alignment (must hold "none")
 * ReportTermGet                -> term_name,gui_description,column_term,dimensional_term,term_datatype,
 *                                 time_unit,current_config_filtering,historic_config_filtering,
 *                                 manual_config_filtering,data_formula_macro,group_formula_macro,
 *                                 totaling_formula_macro,term_category,format_name
 * ReportStatCollectionGet      -> collection_id,gui_description,collection_name,info_text,stat_perspective,
 *                                 orgarea_collection,has_arealist_param,has_errandlist_param,
 *                                 has_language_param,supports_tailored_reports,unit_list,media_list,term_list
 * ReportStdLayoutTypeGet       -> layout_id,gui_description,layout_type,layout_subtype
 * ReportStdReportGet           -> report_id,gui_description,info_text,published,published_areas,
 *                                 collection_id,layout_id,media_list,time_units (list),term_list
 * ReportTailoredLayoutGet      -> layout_id,gui_description,layout_type,layout_subtype,max_formulas,max_width
 * ReportTailoredReportGet      -> report_id,gui_description,info_text,published,published_areas,
 *                                 collection_id,time_unit,layout_id,global,builtin,creator_agent_name,
 *                                 create_time,last_changed_agent_name,last_changed_time,media_list,
 *                                 grouping_list,disable_page_header,disable_group_header,
 *                                 disable_group_separator,disable_group_footer,enable_group_page_break,
 *                                 disable_totaling,disable_drill_down,wide_columns
 * ReportTailoredFormulaGet     -> report_id,formula_no,gui_description,formula_type (simple/complex),
 *                                 format_name,data_formula,group_formula,totaling_formula
 *                                 (internal representation; simple: data_formula only)
 * ReportFilterGet              -> filter_id,gui_description,info_text,filter_type,creator_agent_name,
 *                                 create_time,last_changed_time,published,published_areas,
 *                                 filter_values,filter_intervals
 * ReportFavoriteGetByCurrent   -> report_id            ReportLatestGetByCurrent -> report_id (newest first)
 * RptSrvJobGet                 -> the columns ReportJob(KeyValueList) reads + report_id,filter_id (0 = none
 *                                 or inline),filter_values,filter_intervals    (also GetReportJobs);
 *                                 the jobs whose report the user sees
 * ReportXmlSchemaGet           -> xml_schema  (the StatRptDispatcher XML schema text)
 *
 * -- on demand --
 * ReportStdReportLayoutGet     [N report_id,L time_unit]   -> layout_object (base64)
 * ReportTailoredLayoutObjectGet [N layout_id]              -> layout_object (base64)
 * ReportTailoredReportAdd      [L gui,L info,N collection_id,L time_unit,N layout_id,N global,
 *                               N 8 flags (order as ReportTailoredReportGet),L media_list,L grouping_list]
 *                               out Id INT
 * ReportTailoredReportChange   [N id, then the params of Add]  (drops the report's formulas)
 * ReportTailoredReportDel      [N id]
 * ReportTailoredFormulaAdd     [N report_id,N formula_no,L gui,L formula_type,L format_name,
 *                               L data,L group,L totaling]   (after Add/Change, one per formula, tx)
 * ReportFavoriteSave           [L report-id list]          ReportLatestSave [L report-id list]
 * ReportFilterGetValueSet      [L orgarea,L subarea (GUI names),L filterMode now/ever,L term_name] -> value
 * ReportPublicationAdd / Del   [N report_id,L orgarea_name] tx
 * ReportFilterPublicationAdd / Del [N filter_id,L orgarea_name] tx
 * ReportJobGetValidOwners      [N job_id,L org values string] -> user_name,first_name,last_name,
 *                                 orgarea_name,orgarea_gui_desc
 * ReportJobLogGet              [L job gui name ("" = all),L from,L to day 23:59:59 ("" = open)] -> event_type,
 *                                 event_time,event_text,job_gui_description,creator_agent_name,last_run_ok
 * ReportLegacyGetStoredProcColumns [L spName] -> the ReportTermGet columns, in column order
 * RptSrvJobEnableSchedule      [N job_id,N enabled,L next start or ""]
 * RptSrvJobStartManual         [N job_id]
 */
using System;
using System.Collections.Generic;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;
using BriraTor.ReportProtocol;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// The client's stored procedure calls over the report server connection, and the cache of
    /// what they load.
    /// </summary>
    public static class DbPort
    {
        public static DatabaseCache DbCache { get; private set; } = new DatabaseCache();

        /// <summary>
        /// Sends the call and waits for its result. No reply gives StoredProcedureException with
        /// timeout; any result code but ok gives StoredProcedureException with that status.
        /// </summary>
        public static SpResult RunSp(CallSpMsg msg)
        {
            SpResult spr = ReportUser.CurrentUser.SrvPort.sendAndWait(msg) as SpResult;
            if (spr == null)
                throw new StoredProcedureException(msg.SpName, StoredProcedureReturnStatus.timeout);
            if (spr.Result != (int)StoredProcedureReturnStatus.ok)
                throw new StoredProcedureException(msg.SpName, (StoredProcedureReturnStatus)spr.Result);
            return spr;
        }

        /// <summary>
        /// The result rows of the call (one KeyValueList per row).
        /// </summary>
        public static MetaList GetDataSet(CallSpMsg msg)
        {
            return RunSp(msg).DataSet;
        }

        /// <summary>
        /// Loads the cache and the user's names after login.
        /// </summary>
        public static void FillDbCache()
        {
            ReportUser.CurrentUser.FillFromDb();
            DatabaseCache cache = new DatabaseCache();
            DbCache = cache;
            cache.Fill();
        }

        public static List<string> ReportFilterGetValueSet(string orgArea, string subArea, string filterMode, string termName)
        {
            CallSpMsg spc = new CallSpMsg("ReportFilterGetValueSet");
            spc.Params.Add(new Literal(orgArea));
            spc.Params.Add(new Literal(subArea));
            spc.Params.Add(new Literal(filterMode));
            spc.Params.Add(new Literal(termName));
            List<string> result = new List<string>();
            foreach (KeyValueList row in GetDataSet(spc))
                result.Add(row["value"].ToString());
            return result;
        }

        public static void ReportPublicationAdd(Transaction tran, int reportId, string orgAreaName)
        {
            runIdName("ReportPublicationAdd", tran, reportId, orgAreaName);
        }

        public static void ReportPublicationDel(Transaction tran, int reportId, string orgAreaName)
        {
            runIdName("ReportPublicationDel", tran, reportId, orgAreaName);
        }

        public static void ReportFilterPublicationAdd(Transaction tran, int filterId, string orgAreaName)
        {
            runIdName("ReportFilterPublicationAdd", tran, filterId, orgAreaName);
        }

        public static void ReportFilterPublicationDel(Transaction tran, int filterId, string orgAreaName)
        {
            runIdName("ReportFilterPublicationDel", tran, filterId, orgAreaName);
        }

        private static void runIdName(string procName, Transaction tran, int id, string name)
        {
            CallSpMsg spc = new CallSpMsg(procName, tran);
            spc.Params.Add(new Num(id));
            spc.Params.Add(new Literal(name));
            RunSp(spc);
        }

        /// <summary>
        /// The users who may own the job; orgValueString is Filter.ToValueStringOrgArea() or "".
        /// </summary>
        public static List<ReportJobValidOwner> ReportJobGetValidOwners(int jobId, string orgValueString)
        {
            CallSpMsg spc = new CallSpMsg("ReportJobGetValidOwners");
            spc.Params.Add(new Num(jobId));
            spc.Params.Add(new Literal(orgValueString));
            List<ReportJobValidOwner> result = new List<ReportJobValidOwner>();
            foreach (KeyValueList row in GetDataSet(spc))
            {
                result.Add(new ReportJobValidOwner(row["user_name"].ToString(), row["first_name"].ToString(),
                    row["last_name"].ToString(), row["orgarea_name"].ToString(), row["orgarea_gui_desc"].ToString()));
            }
            return result;
        }

        /// <summary>
        /// Log rows of one job ("" = all) from a time up to the end of the To day (the day is
        /// included whole, as the log window gives it as 00:00:00); a null time leaves that end open.
        /// </summary>
        public static List<ReportJobLogItem> ReportJobLogGet(string jobName, DateTime? from, DateTime? to)
        {
            CallSpMsg spc = new CallSpMsg("ReportJobLogGet");
            spc.Params.Add(new Literal(jobName));
            spc.Params.Add(new Literal(from.HasValue ? CGDateTime.DateTimeToDbDateTime(from.Value) : ""));
            spc.Params.Add(new Literal(to.HasValue ? CGDateTime.DateTimeToDbDateTime(to.Value.Date.AddDays(1).AddSeconds(-1)) : ""));
            List<ReportJobLogItem> result = new List<ReportJobLogItem>();
            foreach (KeyValueList row in GetDataSet(spc))
            {
                result.Add(new ReportJobLogItem(
                    (JobLogEventType)Enum.Parse(typeof(JobLogEventType), row["event_type"].ToString()),
                    CGDateTime.DbDateTimeToDateTime(row["event_time"].ToString()),
                    row["event_text"].ToString(),
                    row["job_gui_description"].ToString(),
                    row["creator_agent_name"].ToString(),
                    row["last_run_ok"].ToBool()));
            }
            return result;
        }

        /// <summary>
        /// The columns of a statistics procedure, as terms in column order.
        /// </summary>
        public static LegacyStoredProc ReportLegacyGetStoredProcColumns(string spName)
        {
            CallSpMsg spc = new CallSpMsg("ReportLegacyGetStoredProcColumns");
            spc.Params.Add(new Literal(spName));
            LegacyStoredProc result = new LegacyStoredProc();
            result.SpName = spName;
            result.terms = DbCache.MakeTerms(GetDataSet(spc));
            return result;
        }

        /// <summary>
        /// nextStart is null when the schedule is disabled.
        /// </summary>
        public static void RptSrvJobEnableSchedule(int jobId, bool enabled, DateTime? nextStart)
        {
            CallSpMsg spc = new CallSpMsg("RptSrvJobEnableSchedule");
            spc.Params.Add(new Num(jobId));
            spc.Params.Add(new Num(enabled ? 1 : 0));
            spc.Params.Add(new Literal(nextStart.HasValue ? CGDateTime.DateTimeToDbDateTime(nextStart.Value) : ""));
            RunSp(spc);
        }

        public static void RptSrvJobStartManual(int jobId)
        {
            CallSpMsg spc = new CallSpMsg("RptSrvJobStartManual");
            spc.Params.Add(new Num(jobId));
            RunSp(spc);
        }
    }
}
