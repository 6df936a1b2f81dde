/*
 * Wraps one name token as a VarValue, and ToString returns its text unchanged.
 */
namespace BriraTor.InformantAPI
{
    public class Identifier:VarValue
    {
        public string Value { get; set; }

        public Identifier(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
