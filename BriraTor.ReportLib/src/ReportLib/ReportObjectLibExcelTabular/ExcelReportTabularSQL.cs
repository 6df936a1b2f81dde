using System.Data.SqlClient;

namespace BriraTor.ReportLib.ReportObjectLibExcelTabular
{
}
