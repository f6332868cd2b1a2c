/*
 * Tells whether a string ends with any of the given suffixes, ignoring case; an empty list gives
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltario.Common
{
    public static class StringExtension
    {
        public static bool EndsWith(this string s, List<string> suffixes)
        {
            return suffixes.Any(item => s.EndsWith(item, StringComparison.OrdinalIgnoreCase));
        }
    }
}
