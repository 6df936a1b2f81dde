/*
 * Represents a tailored report column written in the simple formula language: the text lives in a
 * Parser built over a StatCollection, next to a FormulaFormat. Clone builds a fresh Parser over
 * the same collection and copies the representation across, and SameContent adds format and
 * representation to the base checks.
 */
using BriraTor.FormulaParser;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// A formula written in the simple formula language, kept in a Parser; CodeGenerator turns it
    /// into Crystal code. Stored as the parser's internal representation.
    /// </summary>
    public class TailoredReportSimpleFormula : TailoredReportFormula
    {
        public TailoredReportSimpleFormula(string guiDescription, StatCollection collection, FormulaFormat format)
            : base(guiDescription)
        {
            SimpleFormulaParser = new Parser(collection);
            FormulaFormat = format;
        }

        public Parser SimpleFormulaParser { get; private set; }

        public FormulaFormat FormulaFormat { get; set; }

        public override TailoredReportFormula Clone()
        {
            TailoredReportSimpleFormula f = new TailoredReportSimpleFormula(GuiDescription, SimpleFormulaParser.StatCollection, FormulaFormat);
            string text = SimpleFormulaParser.InternalRepresentation;
            // An empty representation is not copied, so the clone's parser keeps the state its
            // constructor gave it.
            if (text != "")
                f.SimpleFormulaParser.InternalRepresentation = text;
            f.ValidatedOk = ValidatedOk;
            return f;
        }

        public override bool SameContent(TailoredReportFormula f)
        {
            TailoredReportSimpleFormula s = f as TailoredReportSimpleFormula;
            // The base check fails first for null or another type, so the short-circuit means s is
            // never null when it is dereferenced.
            return base.SameContent(f)
                && FormulaFormat == s.FormulaFormat
                && SimpleFormulaParser.InternalRepresentation == s.SimpleFormulaParser.InternalRepresentation;
        }
    }
}
