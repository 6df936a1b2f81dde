/*
 * Writes audit entries when global tailored reports, global filters and scheduled report jobs are
 * created, modified or deleted. Each public Log method fills shared static properties with an
 * area, category, names and operation, then calls AddToDb, which reads them back into an
 * AdminLogAdd stored-procedure call. The fields must therefore be set before AddToDb runs, and all
 * callers share one set of them.
 */
using BriraTor.ReportProtocol;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    public static class ReportAdminLog
    {
        /// <summary>
        /// Sent as the object class of every entry written here.
        /// </summary>
        private const string ObjectClassName = "statReport";
        private static string OrgArea { get; set; }
        private static string ObjectCategory { get; set; }
        private static string Operation { get; set; }
        private static string ObjectGuiDescription { get; set; }
        private static string ObjectName { get; set; }
        /// <summary>
        /// Recomputed on each read from CGReportProtocol.MyIPAddress rather than stored.
        /// </summary>
        private static string WorkPlaceId
        {
             get { return CGReportProtocol.MyIPAddress(); }
        }
              
       
 
        public static void LogReportCreate(TailoredReport t)
        {
            // Reports and filters carry no org area, so an empty string is logged for them.
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "new";
            AddToDb();
        }

        public static void LogReportModify(TailoredReport t)
        {
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "modify";
            AddToDb();
        }

        public static void LogReportDelete(TailoredReport t)
        {
            OrgArea = "";
            ObjectCategory = "Global tailored report";
            ObjectGuiDescription = t.GuiName;
            ObjectName = t.DbName;
            Operation = "delete";
            AddToDb();
        }



        public static void LogFilterCreate(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "new";
            AddToDb();
        }

        public static void LogFilterModify(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "modify";
            AddToDb();
        }

        public static void LogFilterDelete(Filter f)
        {
            OrgArea = "";
            ObjectCategory = "Global filter";
            ObjectGuiDescription = f.GuiName;
            ObjectName = f.DbName;
            Operation = "delete";
            AddToDb();
        }

                
        public static void LogScheduledJobCreate(ReportJob j)
        {
            // Scheduled jobs are logged under their own org area name, unlike reports and filters.
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "new";
            AddToDb();
        }

        public static void LogScheduledJobModify(ReportJob j)
        {
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "modify";
            AddToDb();
        }

        public static void LogScheduledJobDelete(ReportJob j)
        {
            OrgArea = j.OrgAreaName;
            ObjectCategory = "Scheduled report";
            ObjectGuiDescription = j.GuiName;
            ObjectName = j.DbName;
            Operation = "delete";
            AddToDb();
        }

        /// <summary>
        /// The parameters are positional for AdminLogAdd: area, class, category, operation, display
        /// name, database name, then workplace.
        /// </summary>
        private static void AddToDb()
        {
            CallSpMsg cs = new CallSpMsg("AdminLogAdd");
            cs.Params.Add(new Literal(OrgArea));
            cs.Params.Add(new Literal(ObjectClassName));
            cs.Params.Add(new Literal(ObjectCategory));
            cs.Params.Add(new Literal(Operation));
            cs.Params.Add(new Literal(ObjectGuiDescription));
            cs.Params.Add(new Literal(ObjectName));
            cs.Params.Add(new Literal(WorkPlaceId));
            // Any exception from the procedure is swallowed, so a failed log write never
            // interrupts the create, modify or delete that called it, and no entry is left behind.
            try
            {
                DbPort.RunSp(cs);
            }
            catch { }
            
        }


    }//eof class
}
