/*
 * Plain data holder with two settable strings, LanguageGuiDesc and Language.
 */
using BriraTor.ReportLib;

namespace BriraTor.ReportGui
{
    public class ScheduledLanguage
    {
        public string LanguageGuiDesc { get; set; }
        public string Language { get; set; }
    }
}
