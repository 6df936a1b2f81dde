using System.Runtime.CompilerServices;

namespace BriraTor.ReportLib.ReportObjectLibExcel
{
}
