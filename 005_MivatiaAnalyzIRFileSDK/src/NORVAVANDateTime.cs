using System;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// A time stamp stored as a double: an OLE Automation date (days since 1899-12-30, the
    /// fraction being the time of day), as written by the oldest frame chunks.
    /// </summary>
    public struct NORVAVANDateTime
    {
        private readonly double _Value;

        public NORVAVANDateTime(double value)
        {
            _Value = value;
        }

        public static explicit operator DateTime(NORVAVANDateTime value)
        {
            return DateTime.FromOADate(value._Value);
        }
    }
}
