/*
 * Computes marker temperature statistics in two stages. First the current frame is read from the
 * file and wrapped in an OWBIRFrame. The marker's shape then selects the frame method that gathers
 * AD statistics: maximum and minimum with their positions, and the average. Next each AD value is
 * mapped to a temperature through a lookup table, which either the caller supplies or LUTHelper
 * builds from the file and per-marker thermal parameters. Every step returns false on failure, and
 * the && chains stop at the first false.
 */
using System;
using System.Collections.Generic;
using Teltario.ThermalImageFile;
using System.Drawing;

namespace Mivatia.AnalyzIRFileSDK
{
    /// <summary>
    /// 针对OWBIRFrame对象进行温度计算
    /// </summary>
    public static class TemperatureCalculator
    {
        public static OWBIRFrame GetFrame(IRFileSDK file)
        {
            // Returns null when the file yields no frame; each AD method then reports false.
            ushort[,] data = null;
            DateTime time = DateTime.MinValue;
            if (file.GetFrame(out data, out time))
            {
                return new OWBIRFrame(data, time);
            }
            return null;
        }

        public static bool GetTemperature(IRFileSDK file, out NORVAVANMarkerTemperaturePoint value, MivatiaMarker owner, LocalThermalParams local)
        {
            var frame = GetFrame(file);
            return GetTemperature(file, frame, out value, owner, local);
        }

        public static bool GetTemperature(IRFileSDK file, out NORVAVANMarkerTemperaturePoint value, MivatiaMarker owner, float[] lut)
        {
            var frame = GetFrame(file);
            return GetTemperature(file, lut, frame, out value, owner);
        }

        public static bool GetTemperature(IRFileSDK file, float[] lut, OWBIRFrame frame, out NORVAVANMarkerTemperaturePoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerTemperaturePoint.Empty;
            NORVAVANMarkerADPoint adValue = NORVAVANMarkerADPoint.Empty;
            // The owner must be the subclass that matches its MarkerType, because each AD method
            // casts it with as and reads its shape without a null check.
            switch (owner.MarkerType)
            {
                case MivatiaMarkerType.Ellipse:
                    return GetEllipseAD(file, frame, true, out adValue, owner)
                     && GetTemperature(lut, adValue, out value);
                case MivatiaMarkerType.Polygon:
                    return GetPolygonAD(file, frame, true, out adValue, owner)
                     && GetTemperature(lut, adValue, out value);
                case MivatiaMarkerType.Polyline:
                    return GetPolylineAD(file, frame, true, out adValue, owner)
                     && GetTemperature(lut, adValue, out value);
                case MivatiaMarkerType.Rectangle:
                    return GetRectangleAD(file, frame, true, out adValue, owner)
                     && GetTemperature(lut, adValue, out value);
                case MivatiaMarkerType.Spot:
                    return GetSpotAD(file, frame, true, out adValue, owner)
                     && GetTemperature(lut, adValue, out value);
                // Marker types outside the five shapes produce no statistics and leave value as
                // Empty.
                default:
                    return false;
            }
        }

        public static bool GetTemperature(IRFileSDK file, OWBIRFrame frame, out NORVAVANMarkerTemperaturePoint value, MivatiaMarker owner, LocalThermalParams local)
        {
            value = NORVAVANMarkerTemperaturePoint.Empty;
            NORVAVANMarkerADPoint adValue = NORVAVANMarkerADPoint.Empty;
            switch (owner.MarkerType)
            {
                case MivatiaMarkerType.Ellipse:
                    return GetEllipseAD(file, frame, true, out adValue, owner)
                        && GetTemperature(file, adValue, out value, local);
                case MivatiaMarkerType.Polygon:
                    return GetPolygonAD(file, frame, true, out adValue, owner)
                        && GetTemperature(file, adValue, out value, local);
                case MivatiaMarkerType.Polyline:
                    return GetPolylineAD(file, frame, true, out adValue, owner)
                        && GetTemperature(file, adValue, out value, local);
                case MivatiaMarkerType.Rectangle:
                    return GetRectangleAD(file, frame, true, out adValue, owner)
                        && GetTemperature(file, adValue, out value, local);
                case MivatiaMarkerType.Spot:
                    return GetSpotAD(file, frame, true, out adValue, owner)
                        && GetTemperature(file, adValue, out value, local);
                default:
                    return false;
            }
        }

        public static bool GetSpotAD(IRFileSDK file, OWBIRFrame frame, bool ignoreZero, out NORVAVANMarkerADPoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerADPoint.Empty;
            Point point = Point.Empty;
            point = (owner as MivatiaSpotMarker).Point;
            // ignoreZero is handed to the frame unchanged; every caller in this class passes true.
            if (frame != null && frame.GetSpotAD(point, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        public static bool GetEllipseAD(IRFileSDK file, OWBIRFrame frame, bool ignoreZero, out NORVAVANMarkerADPoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerADPoint.Empty;
            Rectangle rect = (owner as MivatiaEllipseMarker).Rectangle;
            if (frame != null && frame.GetEllipseAD(rect, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        public static bool GetRectangleAD(IRFileSDK file, OWBIRFrame frame, bool ignoreZero, out NORVAVANMarkerADPoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerADPoint.Empty;
            Rectangle rect = (owner as MivatiaRectangleMarker).Rectangle;
            if (frame != null && frame.GetRectangleAD(rect, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        public static bool GetPolylineAD(IRFileSDK file, OWBIRFrame frame, bool ignoreZero, out NORVAVANMarkerADPoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerADPoint.Empty;
            Point[] path = (owner as MivatiaPolylineMarker).Points;
            if (frame != null && frame.GetPolylineAD(path, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        public static bool GetPolygonAD(IRFileSDK file, OWBIRFrame frame, bool ignoreZero, out NORVAVANMarkerADPoint value, MivatiaMarker owner)
        {
            value = NORVAVANMarkerADPoint.Empty;
            List<Point> pointList = new List<Point>();

            lock (pointList)
            {
                pointList.Clear();
                // Turns the polygon's vertices into a list of points, so the frame takes its
                // statistics over that point list instead of over a shape.
                NORVAVANDrawingMath.VisiblePointInPolyngon((owner as MivatiaPolygonMarker).Points, pointList);
            }
            if (frame != null
                && frame.GetPointListAD(pointList, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        public static bool GetTemperature(float[] lut, NORVAVANMarkerADPoint adValue, out NORVAVANMarkerTemperaturePoint value)
        {
            // Assigning each field of the out struct separately satisfies definite assignment.
            // Positions are copied unchanged from the AD result.
            value.Max.X = adValue.Max.X;
            value.Max.Y = adValue.Max.Y;
            value.Min.X = adValue.Min.X;
            value.Min.Y = adValue.Min.Y;

            // AD values are cast to int, dropping any fraction, and used as LUT indexes. The table
            // must therefore cover every AD value the frame can produce, or
            // IndexOutOfRangeException is thrown.
            value.Max.Value = lut[(int)adValue.Max.Value];
            value.Min.Value = lut[(int)adValue.Min.Value];
            value.Avg       = lut[(int)adValue.Avg     ];
            return true;
        }

        public static bool GetTemperature(IRFileSDK file, NORVAVANMarkerADPoint adValue, out NORVAVANMarkerTemperaturePoint value, LocalThermalParams local)
        {
            value.Max.X = adValue.Max.X;
            value.Max.Y = adValue.Max.Y;
            value.Min.X = adValue.Min.X;
            value.Min.Y = adValue.Min.Y;

            // A new LUT is built from the file and the marker's local parameters on every call.
            var lut = LUTHelper.GetLUT(file, local);
            value.Max.Value = lut[(int)adValue.Max.Value];
            value.Min.Value = lut[(int)adValue.Min.Value];
            value.Avg = lut[(int)adValue.Avg];
            return true;
        }
    }
}
