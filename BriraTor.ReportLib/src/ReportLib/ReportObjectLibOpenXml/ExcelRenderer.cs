using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;


namespace BriraTor.ReportLib.ReportObjectLibOpenXml
{
}
