
namespace BriraTor.ReportLib.ReportObjectLibExcel
{
}
