/*
 * Base for scalar values. Its conversions throw InvalidCastException unless a subclass overrides
 * them, and each overload taking a default returns that default when the conversion throws any
 * exception.
 */
using System;

namespace BriraTor.InformantAPI
{
    public class VarValue:MetaItem
    {
        public override string ToString()
        {
            return "";
        }

        virtual public int ToInt()
        {
            throw new InvalidCastException();
        }
   
        virtual public int ToInt(int defaultInt)
        {
            try
            {
                return ToInt();
            }
            catch (Exception)
            {
                return defaultInt;
            }
        }

        virtual public float ToFloat()
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// The default is an int, which is widened to float when it is returned.
        /// </summary>
        virtual public float ToFloat(int defaultFloat)
        {
            try
            {
                return ToFloat();
            }
            catch (Exception)
            {
                return defaultFloat;
            }
        }

        /// <summary>
        /// Compares the ToString text exactly, so "True" or " 1" throws. The base ToString returns
        /// empty text, which throws as well.
        /// </summary>
        virtual public bool ToBool()
        {
            switch (ToString())
            {
                case "1":
                case "true":
                    return true;
                case "0":
                case "false":
                    return false;

                default:
                    throw new InvalidCastException();
            }
        }

        virtual public bool ToBool(bool defaultBool)
        {
            try
            {
                return ToBool();
            }
            catch (Exception)
            {
                return defaultBool;
            }
        }
    }
}
