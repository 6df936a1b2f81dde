/*
 * Drives the simple-formula parser and code generator over an in-memory collection of two summed
 * number terms and one string term. It also checks that advanced formulas lose their validation
 * flag when edited. A simple formula is written with GUI names in braces, held internally with
 * term names, and turned into detail, grouping and summary code. Row is shared with
 * FilterTextTests and builds the key-value rows that terms, collections and formats are made from.
 */
using System.Collections.Generic;
using BriraTor.FormulaParser;
using BriraTor.InformantAPI;
using BriraTor.ReportLib;
using Xunit;

namespace BriraTor.Tests
{
    public class FormulaTests
    {
        /// <summary>
        /// Each listed flag is set to Num(0) unless that word appears anywhere in the pairs. The
        /// pairs are then stored as literals, taken two at a time as key and value, so an odd count
        /// throws at pairs[i + 1].
        /// </summary>
        internal static KeyValueList Row(params string[] pairs)
        {
            var row = new KeyValueList();
            foreach (var flag in new[] { "orgarea_collection", "has_arealist_param", "has_errandlist_param", "has_language_param", "supports_tailored_reports",
                "column_term", "dimensional_term", "current_config_filtering", "historic_config_filtering", "manual_config_filtering" })
                if (System.Array.IndexOf(pairs, flag) < 0) row[flag] = new Num(0);
            for (int i = 0; i < pairs.Length; i += 2)
                row[pairs[i]] = new Literal(pairs[i + 1]);
            return row;
        }

        static Term NumberTerm(string name, string gui)
        {
            return new Term(Row("term_name", name, "gui_description", gui, "term_datatype", "integer", "data_formula_macro", "%F",
                "group_formula_macro", "Sum(%F,%G)", "totaling_formula_macro", "Sum(%F)", "term_category", "sum"), null);
        }

        static StatCollection Collection()
        {
            var collection = new StatCollection(Row("collection_id", "1", "gui_description", "Queues", "stat_perspective", "queue"));
            collection.Terms.Add(NumberTerm("answered", "Answered"));
            collection.Terms.Add(NumberTerm("offered", "Offered"));
            collection.Terms.Add(new Term(Row("term_name", "queue_name", "gui_description", "Queue", "term_datatype", "string",
                "data_formula_macro", "%F", "group_formula_macro", "\"-\"", "totaling_formula_macro", "\"-\"", "term_category", "stringCategory"), null));
            return collection;
        }

        /// <summary>
        /// Setting ExternalRepresentation parses the text at once, so a bad formula throws inside
        /// this helper; the refusal test depends on that.
        /// </summary>
        static TailoredReportSimpleFormula Formula(string text, string format = "percent")
        {
            var formula = new TailoredReportSimpleFormula("Answer rate", Collection(), new FormulaFormat(Row("format_name", format)));
            formula.SimpleFormulaParser.ExternalRepresentation = text;
            return formula;
        }

        [Fact]
        public void SimpleFormulaBecomesDetailGroupingAndSummaryCode()
        {
            var formula = Formula("{Answered} / ({Offered} - {Answered}) * 2");
            Assert.Equal("{answered} / ({offered} - {answered}) * 2", formula.SimpleFormulaParser.InternalRepresentation);
            var code = new CodeGenerator(formula, new List<Term>());
            // Division becomes SafeDiv of its two operands, and the percent format wraps the whole
            // as ToText(100*(...),0,''). The summary code keeps the GUI names, while the detail
            // and grouping code use term names.
            Assert.Equal("ToText(100*(SafeDiv({answered},{offered}-{answered})*2),0,'')", code.GenerateInternalDetailCode());
            Assert.Equal("ToText(100*(SafeDiv(Sum({answered},{@groupfields}),Sum({offered},{@groupfields})-Sum({answered},{@groupfields}))*2),0,'')",
                code.GenerateInternalGroupingCode());
            Assert.Equal("ToText(100*(SafeDiv(Sum({Answered}),Sum({Offered})-Sum({Answered}))*2),0,'')", code.GenerateExternalSummaryCode());
            // The timeHHMMSS format wraps the value as SecToTime(Round(...)) instead.
            Assert.Equal("SecToTime(Round({answered}))", new CodeGenerator(Formula("{Answered}", "timeHHMMSS"), new List<Term>()).GenerateInternalDetailCode());
        }

        [Fact]
        public void UnknownTermsAndUnbalancedParenthesesAreRefused()
        {
            // Refused here are an unknown name, a missing or an extra parenthesis, and a string
            // term in arithmetic. Also refused is a bare number added to a term, even though
            // multiplying by 2 is accepted above.
            Assert.Throws<FormulaParserException>(() => Formula("{Answered} / {Nothing}"));
            Assert.Throws<FormulaParserException>(() => Formula("({Answered} / {Offered}"));
            Assert.Throws<FormulaParserException>(() => Formula("{Answered} / {Offered})"));
            Assert.Throws<FormulaParserException>(() => Formula("{Queue} + {Answered}"));
            Assert.Throws<FormulaParserException>(() => Formula("{Answered} + 2"));

            // A stored formula is parsed when its tree is read: every read refuses the trailing term.
            var parser = Formula("{Answered}").SimpleFormulaParser;
            // Writing InternalRepresentation directly skips the check made when the external text
            // is set, so the error first appears when SyntaxTree is read.
            parser.InternalRepresentation = "{answered} / {offered} {answered}";
            Assert.Throws<FormulaParserException>(() => parser.SyntaxTree);
            Assert.Throws<FormulaParserException>(() => parser.SyntaxTree);
        }

        [Fact]
        public void AnEditedAdvancedFormulaIsNoLongerValidated()
        {
            // Each of the three external setters must clear ValidatedOk when given new text. The
            // flag is set back to true between steps, so each setter is checked on its own.
            var formula = new TailoredReportComplexFormula("Answer rate", "{answered} / {offered}", "Sum({answered})", "Sum({offered})", Collection());
            // WorkspaceCreate shows the formula by setting its own texts back: that keeps the last check.
            formula.ExternalDataFormula = formula.ExternalDataFormula;
            Assert.True(formula.ValidatedOk);
            formula.ExternalDataFormula = "{Answered} / (";
            Assert.False(formula.ValidatedOk);
            formula.ValidatedOk = true;
            formula.ExternalGroupFormula = "Sum({Offered})";
            Assert.False(formula.ValidatedOk);
            formula.ValidatedOk = true;
            formula.ExternalTotalingFormula = "Sum({Answered})";
            Assert.False(formula.ValidatedOk);
        }
    }
}
