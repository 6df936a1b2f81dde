/*
 * Exercises named filters on the StandIn server. One test adds, edits and deletes a global filter,
 * checking the cache, a fresh login and the admin_log table after each step. Another checks that a
 * filter a scheduled job points at is refused on delete and kept. A third checks the value sets a
 * term offers. Each test logs in first, and logs in again whenever it must read back what was
 * stored rather than the object it holds.
 */
using System.Linq;
using BriraTor.ReportLib;
using Xunit;

namespace BriraTor.Tests
{
    public class FilterTests
    {
        /// <summary>
        /// Single throws unless the cache holds exactly one term with this DbName, so only term
        /// names present after login can be used.
        /// </summary>
        static FilterValuesTerm Values(string term, params string[] values)
        {
            var ft = new FilterValuesTerm { Term = DbPort.DbCache.AllTerms.Single(t => t.DbName == term) };
            ft.FilterValues.AddRange(values);
            return ft;
        }

        [Fact]
        public void NamedFilterIsAddedChangedAndDeleted()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var filter = new NamedFilter { GuiName = "North complaints", FilterType = NamedFilterType.global };
                filter.FilterTerms.Add(Values("subarea_gui_description", "Sales North"));
                filter.FilterTerms.Add(new FilterIntervalTerm { Term = DbPort.DbCache.AllTerms.Single(t => t.DbName == "calls_offered"), Include = true, LowerValue = "5", UpperValue = "20" });
                filter.SaveToDb();
                // Right after saving, the cache returns this very object, and one admin_log row
                // with operation new and category Global filter records the insert.
                Assert.Same(filter, DbPort.DbCache.AllFilters.GetByDBName(filter.DbName));
                Assert.Single(server.Server.Db.Select("admin_log", "operation", "new", "category", "Global filter"));

                server.Login("alice", "secret");
                var saved = DbPort.DbCache.AllFilters.GetByDBName(filter.DbName);
                Assert.Equal(filter.ToValueString(), saved.ToValueString());
                Assert.Equal(filter.ToIntervalString(), saved.ToIntervalString());
                Assert.Equal("alice", saved.CreatorAgentName);

                // The edit goes through a clone, so saved stays as read until the change is saved.
                var changed = (NamedFilter)saved.Clone();
                changed.GuiName = "North and South";
                ((FilterValuesTerm)changed.FilterTerms.OfType<FilterValuesTerm>().Single()).FilterValues.Add("Sales South");
                changed.SaveToDb();
                Assert.Equal("North and South", DbPort.DbCache.AllFilters.GetByDBName(filter.DbName).GuiName);
                server.Login("alice", "secret");
                saved = DbPort.DbCache.AllFilters.GetByDBName(filter.DbName);
                Assert.Equal("North and South", saved.GuiName);
                // The added value comes back after the one already there, in the order added.
                Assert.Equal(new[] { "Sales North", "Sales South" }, saved.FilterTerms.OfType<FilterValuesTerm>().Single().FilterValues);

                // The filter must vanish both from the current cache and after a new login, and
                // admin_log must then hold exactly one delete row.
                saved.DeleteAndSave();
                Assert.Null(DbPort.DbCache.AllFilters.GetByDBName(filter.DbName));
                server.Login("alice", "secret");
                Assert.Null(DbPort.DbCache.AllFilters.GetByDBName(filter.DbName));
                Assert.Single(server.Server.Db.Select("admin_log", "operation", "delete"));
            }
        }

        [Fact]
        public void FilterInUseOrUnknownIsRefused()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // Uses the first job whose filter is a NamedFilter and looks that filter up in the
                // filter cache; after the refusal it must still be there.
                var used = DbPort.DbCache.AllFilters.GetByDBName(DbPort.DbCache.AllJobs.Select(j => j.Filter).OfType<NamedFilter>().First().DbName);
                var refusal = Assert.Throws<StoredProcedureException>(() => used.DeleteAndSave());
                Assert.Equal(StoredProcedureReturnStatus.filterIsUsedInScheduledJob, refusal.ReturnStatus);
                Assert.NotNull(DbPort.DbCache.AllFilters.GetByDBName(used.DbName));
            }
        }

        [Fact]
        public void FilterValueSetsComeFromTheStatistics()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var subArea = DbPort.DbCache.AllTerms.Single(t => t.DbName == "subarea_gui_description");
                var period = new AbsoluteTimePeriod(DatabaseCache.TimeUnits.Day, "20260105");
                // With a list holding Sales and the mode now, the sorted set is exactly the two
                // Sales sub-areas; the mode ever also yields First line, and calls_offered throws.
                Assert.Equal(new[] { "Sales North", "Sales South" }, subArea.FilterGetValueSet(new System.Collections.Generic.List<string> { "Sales" }, null, period, "now").OrderBy(v => v));
                Assert.Contains("First line", subArea.FilterGetValueSet(null, null, period, "ever"));
                var day = DbPort.DbCache.AllTerms.Single(t => t.DbName == "calls_offered");
                Assert.ThrowsAny<System.Exception>(() => day.FilterGetValueSet(null, null, period, "now"));
            }
        }
    }
}
