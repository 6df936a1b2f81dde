/*
 * Declares three enumerations: formula representation (internal or external), formula type
 * (detail, grouping or summary), and token kinds.
 */
namespace BriraTor.FormulaParser
{
    public enum FormulaRepresentation
    {
        Internal, External
    }

    public enum FormulaType
    {
        Detail, Grouping, Summary
    }

    public enum TokenKind
    {
        Unknown, Term, Number, QuotedString, WhiteSpace, Symbol, EOF
    }

}
