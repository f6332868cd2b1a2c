/*
 * Equality converter yielding true on a match and false otherwise.
 */
using System;

namespace Teltario.Common
{
    public class EqualityToBoolConverter : EqualityConverter<Boolean>
    {
        public EqualityToBoolConverter() : base(true, false) { }
    }
}
