/*
 * Logs in to a StandIn report server and checks statistics two ways. The first is the dispatcher
 * stored procedure, whose rows the server sends in chunks. The second is ReportExcel, whose
 * workbook is opened with the Open XML SDK and read cell by cell. Dispatch builds the call the
 * report control makes and flattens the chunked result into rows of strings, with the column names
 * in row 0. Expected totals are written out as the sum of the individual row values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BriraTor.InformantAPI;
using BriraTor.ReportLib;
using BriraTor.ReportProtocol;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace BriraTor.Tests
{
    public class StatisticsTests
    {
        /// <summary>
        /// The six parameters are the stored procedure, the period, an empty value, the ~-separated
        /// areas and two more empty values, in that order.
        /// </summary>
        static List<List<string>> Dispatch(string sp, string period, string areas)
        {
            // The call CrystalControl.SetReportData makes for one period.
            var call = new CallSpMsg("StatRptDispatcherI", null, "splitFlatList");
            foreach (var value in new[] { sp, period, "", areas, "", "" })
                call.Params.Add(new Literal(value));
            // IsType fails the test unless RunSp returns a chunked result; only ValueList rows are
            // kept.
            var result = Assert.IsType<SpChunkedResult>(DbPort.RunSp(call));
            return result.DataSet.OfType<ValueList>().Select(row => row.Select(v => v.ToString()).ToList()).ToList();
        }

        [Fact]
        public void StatisticsArriveInChunksAndSumTheAskedDays()
        {
            // ChunkRows is static server state: the old value is saved here and put back after the
            // using block.
            var chunkRows = ReportServer.ReportServer.ChunkRows;
            using (var server = new StandIn())
            {
                // With two rows per chunk, the day's four data rows span several chunks, and the
                // client must join them.
                ReportServer.ReportServer.ChunkRows = 2;
                server.Login("alice", "secret");
                var day = Dispatch("sp_queue_day", "20260105", "Sales North~Sales South");
                Assert.Equal("org_gui_description", day[0][0]);
                // One header row plus four data rows; calls_offered is found by name, not by
                // position.
                Assert.Equal(5, day.Count);
                int offered = day[0].IndexOf("calls_offered");
                Assert.Equal(5 + 10 + 12 + 17, day.Skip(1).Sum(r => int.Parse(r[offered])));

                var week = Dispatch("sp_queue_week", "202602", "Sales North");
                // Week rows carry the area in column 1 and a type in column 2; the Order row for
                // Sales North sums five days of offered calls.
                var northOrders = week.Single(r => r[1] == "Sales North" && r[2] == "Order");
                Assert.Equal(5 + 8 + 11 + 14 + 17, int.Parse(northOrders[week[0].IndexOf("calls_offered")]));
                // The week result has no per-day column, leaving the header plus two rows.
                Assert.DoesNotContain("week_day", week[0]);
                Assert.Equal(3, week.Count);
            }
            ReportServer.ReportServer.ChunkRows = chunkRows;
        }

        /// <summary>
        /// A cell of type SharedString holds an index into the workbook's shared string table, so
        /// its text is looked up there; otherwise the cell's own text is the value. First throws if
        /// no cell has the reference.
        /// </summary>
        static string Cell(SpreadsheetDocument doc, WorksheetPart sheet, string reference)
        {
            var cell = sheet.Worksheet.Descendants<Cell>().First(c => c.CellReference == reference);
            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                return doc.WorkbookPart.SharedStringTablePart.SharedStringTable.ElementAt(int.Parse(cell.InnerText)).InnerText;
            return cell.InnerText;
        }

        [Fact]
        public void ExcelReportHoldsTheAskedDays()
        {
            using (var server = new StandIn())
            {
                server.Login("alice", "secret");
                var report = DbPort.DbCache.AllStdReports.Single(r => r.GuiName == "Agent workbook");
                var day = DatabaseCache.TimeUnits.Day;
                // A two-day absolute period counted by day; the comment text is expected in A5 of
                // the Report sheet.
                var parameters = new ReportParameters { TimeUnit = day, TimePeriod = new AbsoluteTimePeriod(day, "20260105-20260106"), Comment = "two days" };
                var file = Path.Combine(Path.GetTempPath(), "BriraTorExcelTest.xlsx");
                // Deleting first makes sure the file opened below comes from this run.
                File.Delete(file);
                ReportExcel.CreateExcelReport(report, parameters, file);

                using (var doc = SpreadsheetDocument.Open(file, false))
                {
                    Assert.Equal(SpreadsheetDocumentType.Workbook, doc.DocumentType);
                    // Maps each sheet name to its worksheet part through the relationship id that
                    // the Sheet element holds.
                    var sheets = doc.WorkbookPart.Workbook.Descendants<Sheet>().ToDictionary(s => s.Name.Value, s => (WorksheetPart)doc.WorkbookPart.GetPartById(s.Id));
                    var front = sheets["Report"];
                    Assert.Equal("Agent workbook", Cell(doc, front, "A1"));
                    Assert.Contains("20260105-20260106", Cell(doc, front, "A3"));
                    Assert.Equal("two days", Cell(doc, front, "A5"));
                    var data = sheets.Single(s => s.Key != "Report").Value;
                    var rows = data.Worksheet.Descendants<Row>().ToList();
                    // Two heading rows plus eight data rows, four per day.
                    Assert.Equal(2 + 8, rows.Count);
                    Assert.Equal("Alice Andersson", Cell(doc, data, "B3"));
                    // Calls answered of all rows: 3+6+9+12 on the 5th, 8+11+3+6 on the 6th.
                    Assert.Equal(58, rows.Skip(2).Sum(r => int.Parse(Cell(doc, data, "C" + r.RowIndex.Value))));
                }

                // A job writes its Excel file as .xlsm (JobExecution).
                ReportExcel.CreateExcelReport(report, parameters, Path.ChangeExtension(file, ".xlsm"));
                // The document type follows the file extension: .xlsm gives a macro-enabled
                // workbook.
                using (var doc = SpreadsheetDocument.Open(Path.ChangeExtension(file, ".xlsm"), false))
                    Assert.Equal(SpreadsheetDocumentType.MacroEnabledWorkbook, doc.DocumentType);

                // A period with no data makes CreateExcelReport throw the no-data code and leave
                // no file behind.
                parameters.TimePeriod = new AbsoluteTimePeriod(day, "20250105");
                var none = Assert.Throws<ReportExcelException>(() => ReportExcel.CreateExcelReport(report, parameters, file + ".none"));
                Assert.Equal(ReportExcelException.ERROR_NUM_excelNoDataToDisplay, none.ErrorCode);
                Assert.False(File.Exists(file + ".none"));
            }
        }
    }
}
