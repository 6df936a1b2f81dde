/*
 * Drives tailored reports through a StandIn server. Reports are created from a collection, saved,
 * reloaded, copied, changed and deleted, exported and imported as XML, and published to areas
 * inside transactions. Reload logs in again before reading DbPort.DbCache, and the tests use it to
 * see what the server kept rather than the object they saved. Report ids 10 and 12 and the filters
 * Busy days and Complaints are data the server already holds.
 */
using System.IO;
using System.Linq;
using BriraTor.ReportLib;
using Xunit;

namespace BriraTor.Tests
{
    public class TailoredReportTests
    {
        /// <summary>
        /// Looks the report up by its id written as text; gives null when no report has that id,
        /// which is how deletion is checked.
        /// </summary>
        static TailoredReport Reload(StandIn server, int id)
        {
            server.Login("alice", "secret");
            return DbPort.DbCache.AllTailoredReports.GetByDBName(id.ToString());
        }

        [Fact]
        public void TailoredReportIsCreatedCopiedChangedAndDeleted()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // As DialogCreateReport makes a new report from a collection.
                var collection = DbPort.DbCache.AllCollections.Single(c => c.Id == 1);
                var report = new TailoredReport { StatCollection = collection, TimeUnit = collection.Units[0].TimeUnit, Media = collection.Media,
                    Layout = DbPort.DbCache.AllTailoredLayouts[0], GuiName = "Offered per queue", Global = true };
                // The formula text names the column by its GUI name in braces, and the parser maps
                // it to the database name: after reload, {Calls offered} reads {calls_offered}.
                var offered = new TailoredReportSimpleFormula("Offered", collection, DbPort.DbCache.AllFormulaFormats.Single(f => f.DbName == "integer"));
                offered.SimpleFormulaParser.ExternalRepresentation = "{Calls offered}";
                report.Formulas.Add(offered);
                report.Groupings.Add(collection.Terms.Single(t => t.DbName == "subarea_gui_description"));
                // Saving gives the report its Id and DbName, and the cache then holds this same
                // object, hence Assert.Same.
                report.SaveToDb();
                Assert.Same(report, DbPort.DbCache.AllTailoredReports.GetByDBName(report.DbName));

                var saved = Reload(server, report.Id);
                Assert.Equal("Offered per queue", saved.GuiName);
                Assert.Equal("{calls_offered}", ((TailoredReportSimpleFormula)saved.Formulas.Single()).SimpleFormulaParser.InternalRepresentation);
                Assert.Equal("subarea_gui_description", saved.Groupings.Single().DbName);
                Assert.True(saved.Global);

                // Copy becomes a new report with its own Id once saved; a copy of report 12 comes
                // out with Builtin false.
                var copy = saved.Copy();
                copy.GuiName = "Copy of offered";
                copy.SaveToDb();
                Assert.NotEqual(saved.Id, copy.Id);
                var builtinCopy = DbPort.DbCache.AllTailoredReports.GetByDBName("12").Copy();
                builtinCopy.GuiName = "My queue month";
                builtinCopy.SaveToDb();
                Assert.False(DbPort.DbCache.AllTailoredReports.GetByDBName(builtinCopy.DbName).Builtin);

                // Clone keeps the Id, so saving it changes the report in place, while the earlier
                // copy keeps its single formula.
                var changed = saved.Clone();
                changed.GuiName = "Offered and answered";
                var answered = new TailoredReportSimpleFormula("Answered", collection, DbPort.DbCache.AllFormulaFormats.Single(f => f.DbName == "integer"));
                answered.SimpleFormulaParser.ExternalRepresentation = "{Calls answered}";
                changed.Formulas.Add(answered);
                changed.SaveToDb();
                saved = Reload(server, report.Id);
                Assert.Equal("Offered and answered", saved.GuiName);
                // Formulas come back in the order they were added.
                Assert.Equal(new[] { "Offered", "Answered" }, saved.Formulas.Select(f => f.GuiDescription));
                Assert.Single(Reload(server, copy.Id).Formulas);

                // After DeleteAndSave, the report is gone from the cache at once and from the
                // server after reload, while its copy remains.
                saved.DeleteAndSave();
                Assert.Null(DbPort.DbCache.AllTailoredReports.GetByDBName(report.DbName));
                Assert.Null(Reload(server, report.Id));
                Assert.NotNull(Reload(server, copy.Id));
            }
        }

        [Fact]
        public void ImportTakesAnExportedReportAndRefusesAnUnknownLayout()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var file = Path.Combine(Path.GetTempPath(), "BriraTorImportTest.xml");
                // Exports report 10 and imports it back; a layout name the server lacks makes
                // Import throw a ReportException that names the layout.
                DbPort.DbCache.AllTailoredReports.GetByDBName("10").Export(file);
                Assert.Equal("A4 landscape", TailoredReport.Import(file).Layout.GuiName);
                File.WriteAllText(file, File.ReadAllText(file).Replace("A4 landscape", "Letter"));
                Assert.Contains("Letter", Assert.Throws<ReportException>(() => TailoredReport.Import(file)).Message);
            }
        }

        [Fact]
        public void PublishingRunsInATransactionThatRollsBack()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var report = DbPort.DbCache.AllTailoredReports.GetByDBName("10");
                var filter = DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Busy days");
                // Report 10 starts published to support only, and the Busy days filter to no area.
                Assert.Equal(new[] { "support" }, report.PublishedAreas.Select(a => a.DbName));

                // Both additions go into this transaction, and Rollback discards them, so the
                // reload still shows only support.
                var rolledBack = new Transaction();
                DbPort.ReportPublicationAdd(rolledBack, report.Id, "sales");
                DbPort.ReportFilterPublicationAdd(rolledBack, filter.Id, "sales");
                rolledBack.Rollback();
                Assert.Equal(new[] { "support" }, Reload(server, 10).PublishedAreas.Select(a => a.DbName));
                Assert.Empty(DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Busy days").PublishedAreas);

                // Adding sales and removing support in one committed transaction leaves sales
                // alone.
                var committed = new Transaction();
                DbPort.ReportPublicationAdd(committed, report.Id, "sales");
                DbPort.ReportPublicationDel(committed, report.Id, "support");
                DbPort.ReportFilterPublicationAdd(committed, filter.Id, "sales");
                committed.Commit();
                Assert.Equal(new[] { "sales" }, Reload(server, 10).PublishedAreas.Select(a => a.DbName));
                Assert.Equal(new[] { "sales" }, DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Busy days").PublishedAreas.Select(a => a.DbName));

                var again = new Transaction();
                // Publishing to an area the report is already in fails with
                // reportAlreadyPublished; that transaction is then rolled back.
                var refusal = Assert.Throws<StoredProcedureException>(() => DbPort.ReportPublicationAdd(again, report.Id, "sales"));
                Assert.Equal(StoredProcedureReturnStatus.reportAlreadyPublished, refusal.ReturnStatus);
                again.Rollback();
                // Passes a null transaction; removing a publication of the Complaints filter fails
                // with filterNotGlobal.
                refusal = Assert.Throws<StoredProcedureException>(() => DbPort.ReportFilterPublicationDel(null, DbPort.DbCache.AllFilters.Single(f => f.GuiName == "Complaints").Id, "sales"));
                Assert.Equal(StoredProcedureReturnStatus.filterNotGlobal, refusal.ReturnStatus);
            }
        }
    }
}
