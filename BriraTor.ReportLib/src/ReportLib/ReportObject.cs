namespace BriraTor.ReportLib
{
}
