/*
 * Covers report jobs on the StandIn server. It saves, edits and deletes a job, starts and enables
 * jobs through DbPort stored-procedure wrappers, and lists valid owners and the job log. It also
 * saves the per-user latest and favourite report lists. Reload logs in again and fetches a job by
 * id, so every check after it reads what the server stored. Refusals arrive as
 * StoredProcedureException, and the tests compare its ReturnStatus.
 */
using System;
using System.Linq;
using BriraTor.ReportLib;
using BriraTor.ReportGui.GuiControls;
using Xunit;

namespace BriraTor.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The id is looked up as text; a deleted job gives null here, which the delete step
        /// asserts.
        /// </summary>
        static ReportJob Reload(StandIn server, int id)
        {
            server.Login("alice", "secret");
            return DbPort.DbCache.AllJobs.GetByDBName(id.ToString());
        }

        [Fact]
        public void ReportJobIsAddedChangedAndDeleted()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // As DialogCreateSchedule makes a job of a report.
                var report = DbPort.DbCache.AllStdReports.Single(r => r.Id == 1);
                var job = new ReportJob { Report = report, TimeUnit = report.DefaultTimeUnit, GuiName = "Queue every morning" };
                job.Filter = DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Sales only");
                job.SaveToDb(null);
                // After saving, the job names Sales as its organisation area, and the cache holds
                // this very object.
                Assert.Equal("Sales", job.AgentOrgAreaGuiDesc);
                Assert.Same(job, DbPort.DbCache.AllJobs.GetByDBName(job.DbName));

                var saved = Reload(server, job.Id);
                Assert.Equal("Queue every morning", saved.GuiName);
                Assert.Equal(1, saved.Report.Id);
                Assert.Equal("Sales only", saved.Filter.GuiName);
                // No schedule was set on the new job, yet the reloaded one has a RepeatSchedule.
                Assert.IsType<RepeatSchedule>(saved.Schedule);

                // The clone gets file export, a run-once schedule and an inline ScheduledFilter in
                // place of the named filter; all three must survive a reload.
                var changed = saved.Clone();
                changed.ExportParameters = new FileExportParameters { Format = ReportExportFormat.pdf, FileDirType = ReportExportFileDirType.jobDir, FileDirName = "queue", FileName = "morning" };
                changed.Schedule = new RunOnceSchedule { FirstDate = new DateTime(2027, 1, 4), StartTimeInDay = CGDateTime.DbTimeToDateTime("07:30") };
                var inline = new ScheduledFilter();
                inline.FilterTerms.Add(new FilterValuesTerm { Term = DbPort.DbCache.AllTerms.Single(t => t.DbName == "errand_desc"), FilterValues = { "Order" } });
                changed.Filter = inline;
                changed.SaveToDb(null);
                saved = Reload(server, job.Id);
                var file = Assert.IsType<FileExportParameters>(saved.ExportParameters);
                Assert.Equal("morning", file.FileName);
                // Asked from three days before its first date, the run-once schedule gives that
                // date at its 07:30 start time.
                Assert.Equal(new DateTime(2027, 1, 4, 7, 30, 0), Assert.IsType<RunOnceSchedule>(saved.Schedule).GetNextScheduledTime(new DateTime(2027, 1, 1)));
                Assert.Equal(inline.ToValueString(), Assert.IsType<ScheduledFilter>(saved.Filter).ToValueString());

                // A second job with the same GUI name is refused with jobNameNotUnique.
                var twin = new ReportJob { Report = report, TimeUnit = report.DefaultTimeUnit, GuiName = "Queue every morning" };
                Assert.Equal(StoredProcedureReturnStatus.jobNameNotUnique, Assert.Throws<StoredProcedureException>(() => twin.SaveToDb(null)).ReturnStatus);

                saved.DeleteAndSave(null);
                Assert.Null(DbPort.DbCache.AllJobs.GetByDBName(job.DbName));
                Assert.Null(Reload(server, job.Id));
            }
        }

        [Fact]
        public void RecipientAddressesMayHoldUnderscoresAndPlusSigns()
        {
            // As the schedule workspace checks an e-mail job's recipients before saving.
            Assert.True(EmailRecipients.IsValidEmailAddressList("first_last@example.com; queue+daily@example.se"));
        }

        [Fact]
        public void JobIsStartedEnabledAndDisabled()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // Job 3 starts by hand and then shows a pending manual start. Job 4 is refused as
                // in progress, and id 99 as missing.
                DbPort.RptSrvJobStartManual(3);
                Assert.True(Reload(server, 3).Schedule.ManualStartPending);
                Assert.Equal(StoredProcedureReturnStatus.jobIsInProgress, Assert.Throws<StoredProcedureException>(() => DbPort.RptSrvJobStartManual(4)).ReturnStatus);
                Assert.Equal(StoredProcedureReturnStatus.jobDoesNotExist, Assert.Throws<StoredProcedureException>(() => DbPort.RptSrvJobStartManual(99)).ReturnStatus);

                // Disabling clears NextStartTime. Enabling stores the next start time the caller
                // passes, here computed by the job's own schedule, and it must come back
                // unchanged.
                DbPort.RptSrvJobEnableSchedule(1, false, null);
                var job = Reload(server, 1);
                Assert.False(job.Schedule.ScheduleEnabled);
                Assert.Null(job.Schedule.NextStartTime);
                var next = job.Schedule.GetNextScheduledTime(new DateTime(2026, 1, 20, 12, 0, 0));
                DbPort.RptSrvJobEnableSchedule(1, true, next);
                job = Reload(server, 1);
                Assert.True(job.Schedule.ScheduleEnabled);
                Assert.Equal(next, job.Schedule.NextStartTime);
            }
        }

        [Fact]
        public void ValidOwnersAndTheJobLog()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var job = DbPort.DbCache.AllJobs.GetByDBName("1");
                // With an empty org-area string, two users are valid owners and a third is not.
                // Passing the Sales filter's org-area string changes the list: one more user
                // becomes valid and one of the earlier two drops out.
                var owners = DbPort.ReportJobGetValidOwners(job.Id, "").Select(o => o.UserName).ToList();
                Assert.Contains("alice", owners);
                Assert.Contains("bob", owners);
                Assert.DoesNotContain("dave", owners);
                var sales = DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Sales only").ToValueStringOrgArea();
                owners = DbPort.ReportJobGetValidOwners(job.Id, sales).Select(o => o.UserName).ToList();
                Assert.Contains("carol", owners);
                Assert.DoesNotContain("bob", owners);

                // A range of a single day returns that day's five entries, the earliest being the
                // service start. A job name with null dates returns that job's two entries, whose
                // stop entry records a failed run.
                var day = DbPort.ReportJobLogGet("", new DateTime(2026, 1, 9), new DateTime(2026, 1, 9));
                Assert.Equal(5, day.Count);
                Assert.Equal(JobLogEventType.serviceStart, day.OrderBy(i => i.EventTime).First().EventType);
                var one = DbPort.ReportJobLogGet("Agent workbook mail", null, null);
                Assert.Equal(2, one.Count);
                Assert.False(one.Single(i => i.EventType == JobLogEventType.jobStop).LastRunOk);
            }
        }

        [Fact]
        public void LatestAndFavouriteReportsAreSavedAndReadBack()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var cache = DbPort.DbCache;
                // The latest list starts as 10, 1, 2, and a report added to it comes back first
                // after a new login. A favourite added comes back after the ones kept.
                Assert.Equal(new[] { 10, 1, 2 }, cache.LatestReports.Select(r => r.Id));
                var report = cache.AllTailoredReports.GetByDBName("12");
                cache.LatestReports.Add(report);
                cache.LatestReports.SaveToDb();
                cache.FavoriteReports.Remove(cache.FavoriteReports.Single(r => r.Id == 1));
                cache.FavoriteReports.Add(report);
                cache.FavoriteReports.SaveToDb();

                server.Login("alice", "secret");
                Assert.Equal(new[] { 12, 10, 1, 2 }, DbPort.DbCache.LatestReports.Select(r => r.Id));
                Assert.Equal(new[] { 10, 12 }, DbPort.DbCache.FavoriteReports.Select(r => r.Id));
                Assert.True(DbPort.DbCache.FavoriteReports.IsFavoriteReport(report));
            }
        }
    }
}
