using BriraTor.ClientLib;
using Microsoft.Office.Interop.Excel;


namespace BriraTor.ReportLib.ReportObjectLibExcelTabular
{
}
