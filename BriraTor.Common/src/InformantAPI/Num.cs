/*
 * Numeric token held as a decimal and converted to and from text with the en-GB culture, so '.' is
 * the decimal separator.
 */
using System;
using System.Globalization;

namespace BriraTor.InformantAPI
{
    public class Num:VarValue
    {
        public decimal Value { get; set; }

        public Num (string value)
        {
            // Text that is not a number throws.
            Value = Convert.ToDecimal(value, CultureInfo.GetCultureInfo("en-GB"));
        }

        public Num(decimal value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Convert.ToString(Value, CultureInfo.GetCultureInfo("en-GB"));
        }

        public override int ToInt()
        {
            // The cast drops the fraction toward zero, so -2.7 gives -2. Values outside the int
            // range throw OverflowException.
            return (int)Value;
        }

        public override float ToFloat()
        {
            string Num = Value.ToString(CultureInfo.GetCultureInfo("en-GB"));
            return float.Parse(Num, CultureInfo.GetCultureInfo("en-GB"));
        }
    }
}
