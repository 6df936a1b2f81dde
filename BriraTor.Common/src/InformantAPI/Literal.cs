/*
 * Holds a string value token. Build renders it as a quoted protocol literal, and the conversions
 * parse the stored text.
 */
using System;
using System.Globalization;

namespace BriraTor.InformantAPI
{
    public class Literal:VarValue
    {
        public string Value { get; set; }

        public Literal(string value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value;
        }

        /// <summary>
        /// Wraps the text in double quotes and puts a backslash before each character that
        /// IsControlChar lists. ParseLiteral drops such a backslash and keeps the next character,
        /// so the text a"b builds "a\"b" and reads back as a"b.
        /// </summary>
        public override string Build()
        {
            int i = 0;
            string res = "\"";
            for (; i < Value.Length; i++)
            {
                if (IsControlChar(Value[i]))
                {
                    res += '\\';
                    res += Value[i];
                }
                else
                    res += Value[i];
            }

            return res + '"';
        }

       

        public override int ToInt()
        {
            // Int32.Parse throws on text that is not a whole number, and the ToInt overload with a
            // default catches that.
            return Int32.Parse(Value);
        }

        public override float ToFloat()
        {
            // The en-GB culture makes '.' the decimal separator whatever the machine culture is.
            return float.Parse(Value, CultureInfo.GetCultureInfo("en-GB"));
        }

        private bool IsControlChar(char p)
        {
            switch (p)
            {
                case '\\':
                case '{':
                case '}':
                case '"':
                case '[':
                case ']':
                    return true;
                default:
                   return false;
            }
        }
    }
}
