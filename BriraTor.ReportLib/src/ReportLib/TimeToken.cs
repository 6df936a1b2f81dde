/*
 * An immutable pair of a token kind and its text, read by the period parser from the tokenizer's
 * token list.
 */
namespace BriraTor.ReportLib
{
    public class TimeToken
    {
        string value;
        TimeTokenKind kind;

        public TimeToken(TimeTokenKind kind, string value)
        {
            this.kind = kind;
            this.value = value;
        }

        public TimeTokenKind Kind
        {
            get { return kind; }
        }

        public string Value
        {
            get { return value; }
        }
    }
}
