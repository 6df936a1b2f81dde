/*
 * Checks the Swedish and Finnish satellite resources. For each culture, GUI_LANG and one
 * translated text must match the expected values. Every translated string must also keep each
 * numbered placeholder its invariant-culture text holds. ReportLanguage.Culture is shared, so it
 * is set back to null in the finally block, whether or not an assert fails.
 */
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using BriraTor.ReportGui.Properties;
using Xunit;

namespace BriraTor.Tests
{
    public class LanguageTests
    {
        [Fact]
        public void SwedishAndFinnishTextsKeepEveryEnglishPlaceholder()
        {
            var expected = new[] {
                new[] { "sv-SE", "sv", "Vill du ta bort filtret \"{0}\"?" },
                new[] { "fi-FI", "fi", "Haluatko poistaa suodattimen \"{0}\"?" } };
            // The invariant set supplies every key and its English text; tryParents false stops a
            // missing set from being filled in from another culture.
            var neutral = ReportLanguage.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false);
            try
            {
                foreach (var e in expected)
                {
                    ReportLanguage.Culture = new CultureInfo(e[0]);
                    Assert.Equal(e[1], ReportLanguage.GUI_LANG);
                    Assert.Equal(e[2], ReportLanguage.CONFIRM_DELETE_FILTER_DIALOG_FMT);

                    // The satellite is of the neutral language (sv, fi); no parent fallback to English.
                    var translated = ReportLanguage.ResourceManager.GetResourceSet(ReportLanguage.Culture.Parent, true, false);
                    Assert.NotNull(translated);
                    foreach (DictionaryEntry entry in neutral)
                    {
                        string text = translated.GetString((string)entry.Key);
                        // Keys without a translation are skipped. The pattern matches {0} as well
                        // as placeholders with a suffix, such as {1:N2}.
                        if (text == null) continue;
                        foreach (Match m in Regex.Matches((string)entry.Value, @"\{\d+[^}]*\}"))
                            Assert.True(text.Contains(m.Value), e[1] + " " + entry.Key + " lacks " + m.Value + ": " + text);
                    }
                }
            }
            finally
            {
                ReportLanguage.Culture = null;
            }
        }
    }
}
