
namespace BriraTor.ReportLib.ReportObjectLibExcelTabular
{
}
