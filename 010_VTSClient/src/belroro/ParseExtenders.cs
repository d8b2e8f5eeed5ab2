/*
 * Overloads that turn an int, an object or a string into a bool while reporting whether that
 * worked.
 */
using System;

namespace belroro
{
    public static class ParseExtenders
    {
        public static bool TryParse(int i, out bool output)
        {
            // Convert.ToBoolean maps zero to false and any other value to true, so this overload
            // always reports success.
            output = Convert.ToBoolean(i);
            return true;
        }

        public static bool TryParse(object b, out bool output)
        {
            return TryParse(b.ToString(), out output);
        }
        public static bool TryParse(string s, out bool output)
        {
            bool isParsable = false;
            output = isParsable;
            try {
                // bool.Parse accepts "true" or "false" in any letter case, with surrounding
                // whitespace. Anything else, null included, is caught and reported as failure,
                // with output left false.
                output = bool.Parse(s);
                isParsable = true;
            }
            catch (Exception)
            {
                isParsable = false;
            }
            
            return isParsable;
        }
    }
}
