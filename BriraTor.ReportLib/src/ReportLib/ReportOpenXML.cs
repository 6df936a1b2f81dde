/*
 * Writes a statistics result set into an existing Excel workbook on disk and fills in the report
 * header on the template's "Report" sheet. InsertStatCollectionData is the entry point and
 * controls the order of work. It replaces any "Data" sheet with a new one and builds the column
 * letters into the shared excelColumnNames field. It then writes two header rows, followed by one
 * row per ValueList from row 3 on. Next it swaps fixed placeholder strings on the "Report" sheet
 * for labels and values, makes the first tab active, and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using xSpreadsheet = DocumentFormat.OpenXml.Spreadsheet;
using BriraTor.CGCommon;
using BriraTor.InformantAPI;

namespace BriraTor.ReportLib
{
    public static class ReportOpenXML
    {
        /// <summary>
        /// Column letters indexed by column position. They are rebuilt on every
        /// InsertStatCollectionData call, and createColumnHeaders and createDataRow read them
        /// without checking their length.
        /// </summary>
        private static string[] excelColumnNames;

        public static void InsertStatCollectionData(string docName, StatCollectionData collectionData, StandardReport report, ReportParameters rparams)
        {
            // Open the document for editing.
            using (SpreadsheetDocument spreadSheet = SpreadsheetDocument.Open(docName, true))
            {
                // Create new worksheet with data
                WorksheetPart worksheetPart = InsertWorksheet(spreadSheet.WorkbookPart);

                // This must run before the header and row writers, because both look up cell
                // letters here by column index; the array has one entry per metadata column.
                excelColumnNames = createExcelColumnNames(collectionData.ResultSetMetaData.Count);

                // Fills rows 1 and 2, so data rows start at row 3.
                createColumnHeaders(collectionData.ResultSetMetaData, worksheetPart);

                // Each ValueList becomes one row, numbered 3, 4, 5 in result-set order.
                int rowCount = 3;
                foreach (ValueList valList in collectionData.ResultSet)
                {
                    createDataRow(rowCount, collectionData.ResultSetMetaData, valList, worksheetPart);
                    rowCount++;
                }

                // Save worksheet with data
                worksheetPart.Worksheet.Save();

                // Insert report info on report sheet
                Sheet reportSheet = spreadSheet.WorkbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == "Report").FirstOrDefault();
                // A template without a "Report" sheet gets only the Data sheet and keeps its
                // placeholders untouched.
                if (reportSheet != null)
                {
                    WorksheetPart reportWorksheetPart = (WorksheetPart)spreadSheet.WorkbookPart.GetPartById(reportSheet.Id);

                    // Empty defaults mean that a label with no matching term still prints its
                    // separator, for example ": 2024-01" for the interval.
                    string outInterval = "";
                    string outFilter = "";
                    string outPrintDate = "";

                    // Labels come from the cached term list: the term is matched on its DbName and
                    // its GuiName is shown.
                    Term t = DbPort.DbCache.AllTerms.Find(t1 => t1.DbName == "chosen_time_interval_header");
                    if (t != null)
                    {
                        outInterval = t.GuiName;
                    }

                    t = DbPort.DbCache.AllTerms.Find(t1 => t1.DbName == "chosen_filter_header");
                    if (t != null)
                    {
                        outFilter = t.GuiName;
                    }

                    t = DbPort.DbCache.AllTerms.Find(t1 => t1.DbName == "print_header");
                    if (t != null)
                    {
                        outPrintDate = t.GuiName;
                    }

                    // Replace template string by current report name
                    replaceStringInSheet("<reportname>", report.GuiName, spreadSheet, reportWorksheetPart);

                    // Replace template string by current chosen interval
                    replaceStringInSheet("<interval>", outInterval + ": " + rparams.TimePeriod.ToAbsoluteTimePeriod(), spreadSheet, reportWorksheetPart);

                    // Replace template string by current chosen statcollection
                    replaceStringInSheet("<collection>", report.StatCollection.GuiName + " [" + rparams.TimeUnit.GuiName + "]", spreadSheet, reportWorksheetPart);

                    // Replace template string by current print date and time
                    replaceStringInSheet("<printdatetime>", outPrintDate + ": " + CGDateTime.DateTimeToGuiDateTime(DateTime.Now), spreadSheet, reportWorksheetPart);

                    // Replace template string by current chosen comment
                    replaceStringInSheet("<comment>", rparams.Comment, spreadSheet, reportWorksheetPart);

                    // Replace template string by current chosen filters
                    replaceStringInSheet("<filterheader>", outFilter + ": ", spreadSheet, reportWorksheetPart);
                    // One more than the maximum starts the filter string with all values; it is
                    // shortened only if it is too long.
                    replaceStringInSheet("<filter>", ReportExcel.computeFilterString(report, rparams, ReportExcel.MaxFilterValues + 1), spreadSheet, reportWorksheetPart);
                }

                // Tab 0 is the first entry in the sheet list, so the workbook opens there. The new
                // Data sheet is appended last and therefore is not tab 0 unless it is the only
                // sheet.
                WorkbookView books = spreadSheet.WorkbookPart.Workbook.BookViews.ChildElements.First<WorkbookView>();

                if (books != null)
                {
                    books.ActiveTab = new UInt32Value((uint)0);
                }
                spreadSheet.WorkbookPart.Workbook.Save();
                spreadSheet.Close();

            }
        }

        /// <summary>
        /// Removes any sheet named "Data", then adds a worksheet part with an empty SheetData and
        /// registers it in the workbook's Sheets list under that name. Callers receive the new part
        /// to fill.
        /// </summary>
        static WorksheetPart InsertWorksheet(WorkbookPart workbookPart)
        {
            Sheets theSheets = workbookPart.Workbook.GetFirstChild<Sheets>();
            string workSheetName = "Data"; // Name the sheet "Data"
            Sheet sheet = null;

            // Delete previous data sheet if present
            XLDeleteSheet(workbookPart, workSheetName);

            // The part is saved with its empty SheetData before it is linked, so the workbook
            // refers to a part that already has content.
            WorksheetPart newWorksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            newWorksheetPart.Worksheet = new Worksheet(new SheetData());
            newWorksheetPart.Worksheet.Save();

            // Get the reference ID in the workbook part of the new worksheet part.
            string relationshipId = workbookPart.GetIdOfPart(newWorksheetPart); 

            // The SheetId property should have a value greater than zero.
            uint sheetId = 1;

            // The new id is one more than the highest existing id. For example, ids 1, 2 and 5
            // give 6. This happens after the old Data sheet is removed, so that sheet's id can be
            // reused.
            if (theSheets.Elements<Sheet>().Count() > 0)
            {
                sheetId = theSheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = workSheetName };

            theSheets.Append(sheet);

            workbookPart.Workbook.Save();

            return newWorksheetPart;
        }

        /// <summary>
        /// Removes the first sheet with the given name, both its entry in the workbook and its
        /// worksheet part, and reports whether one was found. InsertWorksheet ignores the returned
        /// value.
        /// </summary>
        static bool XLDeleteSheet(WorkbookPart workbookPart, string sheetToDelete)
        {
            Sheet xlSheetToDelete = workbookPart.Workbook.Descendants<Sheet>().Where(s => s.Name == sheetToDelete).FirstOrDefault();
            if (xlSheetToDelete != null)
            {
                WorksheetPart wsPart = (WorksheetPart)workbookPart.GetPartById(xlSheetToDelete.Id);
                // The Sheet element is read for its relationship id and removed before the part it
                // points to is deleted.
                xlSheetToDelete.Remove();
                workbookPart.DeletePart(wsPart);
                return true;
            }
            else
            {
                return false;
            }
        }

        // Column letters for Data sheet
        static string[] createExcelColumnNames(int noOfColumns)
        {
            // Builds names of one or two letters. Indices 0 to 25 give A to Z. Index 26 gives c1 =
            // 65 + 1 - 1 = 'A' and c2 = 'A', so "AA". Index 52 gives "BA".
            string[] columnNames = new string[noOfColumns];
            for (int i = 0; i < noOfColumns; i++)
            {
                if (i < 26)
                {
                    columnNames[i] = ((char)(65 + i)).ToString();
                }
                else
                {
                    // The first letter advances once every 26 columns. For example, index 701
                    // gives 701 / 26 = 26, so 'Z', and 701 % 26 = 25, so 'Z', which yields "ZZ".
                    char c1 = (char)(65 + (i / 26) - 1);
                    char c2 = (char)(65 + (i % 26));
                    columnNames[i] = c1.ToString() + c2.ToString();
                }
            }
            return columnNames;
        }

        // Create column headers
        static void createColumnHeaders(List<TableMetaData> resultSetMetaData, WorksheetPart worksheetPart)
        {
            // Writes row 1 with display names and row 2 with raw database column names, one cell
            // per metadata entry, in the same order as the data cells.
            Worksheet worksheet = worksheetPart.Worksheet;
            xSpreadsheet.SheetData sheetData = worksheet.GetFirstChild<xSpreadsheet.SheetData>();

            Row headerRow = new Row();
            headerRow.RowIndex = 1;

            int colCount = 0;
            foreach (TableMetaData meta in resultSetMetaData)
            {
                string header;
                // A column with no matching term gets an empty header cell, so its position stays
                // filled.
                Term t = DbPort.DbCache.AllTerms.Find(t1 => t1.DbName == meta.ColumnName);
                if (t != null)
                {
                    header = t.GuiName;
                }
                else
                {
                    header = "";
                }

                Cell newCell = new Cell();
                newCell.CellReference = excelColumnNames[colCount] + "1";
                newCell.DataType = new EnumValue<xSpreadsheet.CellValues>(xSpreadsheet.CellValues.String);
                newCell.CellValue = new CellValue(header);
                headerRow.AppendChild(newCell);
                colCount++;
            }

            sheetData.AppendChild(headerRow);

            // Export data row
            headerRow = new Row();
            // Unlike row 1, this row repeats the metadata column names exactly as they are, with
            // no term lookup.
            headerRow.RowIndex = 2;

            colCount = 0;
            foreach (TableMetaData meta in resultSetMetaData)
            {
                Cell newCell = new Cell();
                newCell.CellReference = excelColumnNames[colCount] + "2";
                newCell.DataType = new EnumValue<xSpreadsheet.CellValues>(xSpreadsheet.CellValues.String);
                newCell.CellValue = new CellValue(meta.ColumnName);
                headerRow.AppendChild(newCell);
                colCount++;
            }

            sheetData.AppendChild(headerRow);
        }

        // Create data row 
        static void createDataRow(int rowIndex, List<TableMetaData> resultSetMetaData, ValueList valueList, WorksheetPart worksheetPart)
        {
            // Appends one row at the given index, pairing value i with metadata column i, so the
            // ValueList must have at least as many entries as there are metadata columns.
            Worksheet worksheet = worksheetPart.Worksheet;
            xSpreadsheet.SheetData sheetData = worksheet.GetFirstChild<xSpreadsheet.SheetData>();

            Row dataRow = new Row();
            dataRow.RowIndex = (uint)rowIndex;

            // The loop bound comes from the metadata, not from the ValueList, so extra values in
            // the list are not written.
            for (int i = 0; i < resultSetMetaData.Count; i++)
            {
                Cell newCell = new Cell();
                // Each value is written as its ToString text, the wire text of the row: a Num
                // writes its decimals with a point whatever the current culture.
                newCell.CellReference = excelColumnNames[i] + rowIndex.ToString();

                newCell.CellValue = new CellValue();

                // Only the Int32 and Double source types become numeric cells. Every other type,
                // such as dates, is stored as text so Excel does not convert it.
                if (resultSetMetaData[i].OriginalDataType == "System.Int32")
                {
                    newCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    newCell.CellValue.Text = valueList[i].ToString();
                }
                else if (resultSetMetaData[i].OriginalDataType == "System.Double")
                {
                    newCell.DataType = new EnumValue<CellValues>(CellValues.Number);
                    newCell.CellValue.Text = valueList[i].ToString();
                }
                else
                {
                    newCell.DataType = new EnumValue<CellValues>(CellValues.String);
                    newCell.CellValue.Text = valueList[i].ToString();
                }

                dataRow.AppendChild(newCell);
            }

            sheetData.AppendChild(dataRow);
        }

        // Replace a string in a template sheet with another string
        static void replaceStringInSheet(string findString, string replacementString, SpreadsheetDocument spreadSheet, WorksheetPart worksheetPart)
        {
            // Scans the sheet row by row and rewrites only the first cell whose whole text equals
            // findString. Later cells with the same placeholder keep it.
            bool found = false;
            Worksheet worksheet = worksheetPart.Worksheet;

            // Check all cells in worksheet
            IEnumerable<xSpreadsheet.Row> rows = worksheet.GetFirstChild<xSpreadsheet.SheetData>().Descendants<xSpreadsheet.Row>();
            foreach (Row row in rows)
            {
                IEnumerable<Cell> cells = row.Descendants<Cell>();
                foreach (Cell c in cells)
                {
                    CellValue cellValue = c.GetFirstChild<CellValue>();
                    // Cells without a DataType are skipped, so a placeholder is found only if it
                    // is stored as typed text.
                    if (c.DataType != null)
                    {
                        string currentString = null;

                        // If string is located in shared strings part
                        if (c.DataType == CellValues.SharedString)
                        {
                            // For a shared-string cell, the cell value holds an index into the
                            // workbook's shared string table, and the text is read from that
                            // entry.
                            currentString = 
                                spreadSheet.WorkbookPart.GetPartsOfType<SharedStringTablePart>()
                                .FirstOrDefault().SharedStringTable.ElementAt(int.Parse(cellValue.Text)).InnerText;
                        }
                        else
                        {
                            currentString = cellValue?.Text;
                        }

                        // Current cell contains required string
                        if (currentString == findString)
                        {
                            // The replacement is written straight into the cell as String type, so
                            // the shared string entry the cell used before is left unchanged.
                            c.CellValue = new CellValue(replacementString);
                            c.DataType = new EnumValue<CellValues>(CellValues.String);
                            found = true;
                            break;
                        }
                    }
                }

                // Ends the row loop as well, because the inner break only leaves the cell loop.
                if (found)
                {
                    break;
                }
            }
        }
    }


}
