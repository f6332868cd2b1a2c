// Part of the device stand-ins in stubs/ (no vendor counterpart): the scene that the simulated
// cameras of the NetSDK, ZUsbSDK and UsbSDK stand-ins look at, and the count/temperature tables of
// their detectors. The scene is a temperature gradient with a warm spot moving on a circle; a
// detector turns it into 16-bit counts through the inverse of its table, so that the table maps
// the counts back to the scene's temperatures.
using System;

namespace NORVAVAN.NetSDK
{
    internal static class SimulatedScene
    {
        public const Int32 TABLE_POINTS = 16;
        public const UInt16 COUNT_MIN = 1000;
        public const UInt16 COUNT_MAX = 16000;
        /// <summary>
        /// Seconds the warm spot takes for one turn.
        /// </summary>
        private const Double SPOT_PERIOD_S = 8.0;

        private static readonly DateTime Start = DateTime.Now;

        /// <summary>
        /// Seconds since the scene started.
        /// </summary>
        public static Double Now
        {
            get { return (DateTime.Now - Start).TotalSeconds; }
        }

        /// <summary>
        /// Centre of the warm spot in a w x h image, t seconds after start.
        /// </summary>
        private static void Spot(Int32 w, Int32 h, Double t, out Double cx, out Double cy)
        {
            Double angle = 2 * Math.PI * t / SPOT_PERIOD_S;
            cx = w / 2.0 + w / 4.0 * Math.Cos(angle);
            cy = h / 2.0 + h / 4.0 * Math.Sin(angle);
        }

        /// <summary>
        /// Scene temperature in °C at pixel (x, y) of a w x h image with the spot at (cx, cy):
        /// 18..28 °C from left to right, +4 °C from top to bottom, and a spot up to 45 °C warmer.
        /// </summary>
        private static Single Temperature(Int32 x, Int32 y, Int32 w, Int32 h, Double cx, Double cy)
        {
            Double sigma = Math.Max(2.0, Math.Min(w, h) / 12.0);
            Double dx = x - cx;
            Double dy = y - cy;
            Double background = 18.0 + 10.0 * x / Math.Max(1, w - 1) + 4.0 * y / Math.Max(1, h - 1);
            return (Single)(background + 45.0 * Math.Exp(-(dx * dx + dy * dy) / (2 * sigma * sigma)));
        }

        /// <summary>
        /// The factory table of a detector for the range lowC..highC seen through lens lensIndex
        /// (0-based): counts and temperatures both rise, the curve bends a little per lens.
        /// </summary>
        public static void MakeTable(Single lowC, Single highC, Int32 lensIndex, out UInt16[] counts, out Single[] celsius)
        {
            counts = new UInt16[TABLE_POINTS];
            celsius = new Single[TABLE_POINTS];
            Double a = Math.Max(0.3, 0.6 - 0.05 * lensIndex);
            for (Int32 i = 0; i < TABLE_POINTS; i++)
            {
                Double u = (Double)i / (TABLE_POINTS - 1);
                counts[i] = (UInt16)Math.Round(COUNT_MIN + (COUNT_MAX - COUNT_MIN) * u);
                celsius[i] = (Single)(lowC + (highC - lowC) * (a * u + (1 - a) * u * u));
            }
        }

        /// <summary>
        /// Count for temperature c through a table; outside the table the end counts are given.
        /// Only the leading run where both columns rise is used.
        /// </summary>
        public static UInt16 ToCount(Single c, UInt16[] counts, Single[] celsius)
        {
            Int32 n = 1;
            while (n < counts.Length && counts[n] > counts[n - 1] && celsius[n] > celsius[n - 1])
                n++;
            if (n < 2 || c <= celsius[0])
                return counts[0];
            if (c >= celsius[n - 1])
                return counts[n - 1];
            Int32 lo = 0;
            Int32 hi = n - 1;
            while (hi - lo > 1)
            {
                Int32 mid = (lo + hi) / 2;
                if (celsius[mid] <= c)
                    lo = mid;
                else
                    hi = mid;
            }
            Double f = (c - celsius[lo]) / (celsius[hi] - celsius[lo]);
            return (UInt16)Math.Round(counts[lo] + f * (counts[hi] - counts[lo]));
        }

        /// <summary>
        /// Fills frame (w * h counts, row after row) with the scene at time t, mirrored as asked.
        /// </summary>
        public static void Render(UInt16[] frame, Int32 w, Int32 h, Boolean mirrorH, Boolean mirrorV, Double t, UInt16[] counts, Single[] celsius)
        {
            Double cx;
            Double cy;
            Spot(w, h, t, out cx, out cy);
            Int32 k = 0;
            for (Int32 j = 0; j < h; j++)
            {
                Int32 y = mirrorV ? h - 1 - j : j;
                for (Int32 i = 0; i < w; i++)
                {
                    Int32 x = mirrorH ? w - 1 - i : i;
                    frame[k++] = ToCount(Temperature(x, y, w, h, cx, cy), counts, celsius);
                }
            }
        }
    }
}
