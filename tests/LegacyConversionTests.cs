/*
 * Converts legacy filter and report files through the static CustomFilter and CustomReport: set
 * FileName, call Parse, then read Filter or Report. A failed parse throws a ParseException
 * carrying a ReturnStatus. Because these members are static, results and flags such as
 * NumericTermIgnored are shared from one parse to the next. Each test logs in to the StandIn
 * server before parsing.
 */
using System;
using System.IO;
using System.Linq;
using BriraTor.ReportLib;
using BriraTor.StatTools;
using Xunit;

namespace BriraTor.Tests
{
    public class LegacyConversionTests
    {
        /// <summary>
        /// Sample files are read from a data folder beside the test assembly.
        /// </summary>
        static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        [Fact]
        public void LegacyFilterBecomesANamedFilter()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                CustomFilter.FileName = Path.Combine(Data, "legacy_queue.ftr");
                CustomFilter.Parse();
                Assert.Equal("legacy_queue", CustomFilter.Filter.GuiName);
                // The sample's numeric term is dropped with this flag set, leaving only the two
                // values terms checked next.
                Assert.True(CustomFilter.NumericTermIgnored);
                var terms = CustomFilter.Filter.FilterTerms.Cast<FilterValuesTerm>().ToList();
                Assert.Equal(new[] { "org_gui_description", "subarea_gui_description" }, terms.Select(t => t.Term.DbName));
                Assert.Equal(new[] { "Sales North", "Sales South" }, terms[1].FilterValues);
            }
        }

        static CustomFilter.ParseReturnStatus Refusal(string text)
        {
            // Writes the text to one fixed temp file and returns the status of the ParseException
            // that Parse must throw.
            CustomFilter.FileName = Path.Combine(Path.GetTempPath(), "refused.ftr");
            File.WriteAllText(CustomFilter.FileName, text);
            return Assert.Throws<CustomFilter.ParseException>(() => CustomFilter.Parse()).ReturnStatus;
        }

        [Fact]
        public void LegacyFilterRefusals()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                // An empty file has no procedure line, and an unknown procedure name is refused. A
                // known procedure with no values, or with its only value after blank lines, gives
                // noFilterValues; the last case also leaves NumericTermIgnored set.
                Assert.Equal(CustomFilter.ParseReturnStatus.noStoredProcedure, Refusal(""));
                Assert.Equal(CustomFilter.ParseReturnStatus.incorrectStoredProcedure, Refusal("sp_nothing;1\n(\"Sales\")\n"));
                Assert.Equal(CustomFilter.ParseReturnStatus.noFilterValues, Refusal("sp_queue_day;1\n"));
                Assert.Equal(CustomFilter.ParseReturnStatus.noFilterValues, Refusal("sp_queue_day;1\n\n\n\n\n(\"10\")\n"));
                Assert.True(CustomFilter.NumericTermIgnored);
            }
        }

        [Fact]
        public void LegacyReportBecomesATailoredReport()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                CustomReport.FileName = Path.Combine(Data, "legacy_queue.rpt");
                CustomReport.Parse();
                var report = CustomReport.Report;
                Assert.Equal(1, report.StatCollection.Id);
                Assert.Equal("A4L", report.Layout.LayoutSubType);
                Assert.Equal("subarea_gui_description", report.Groupings.Single().DbName);
                Assert.Equal(new[] { "Offered", "Answered" }, report.Formulas.Select(f => f.GuiDescription));
                CustomReport.FileName = Path.Combine(Data, "legacy_queue.ftr");
                // Parsing a filter file as a report is refused with notACustomReport.
                Assert.Equal(CustomReport.ParseReturnStatus.notACustomReport, Assert.Throws<CustomReport.ParseException>(() => CustomReport.Parse()).ReturnStatus);
            }
        }
    }
}
