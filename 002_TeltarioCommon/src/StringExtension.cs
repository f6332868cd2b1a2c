using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltario.Common
{
    public static class StringExtension
    {
        public static bool EndsWith(this string s, List<string> value)
        {
            // True if any suffix matches ignoring case; an empty list gives false.
            return value.Any(item => s.EndsWith(item, StringComparison.OrdinalIgnoreCase));
        }
    }
}
