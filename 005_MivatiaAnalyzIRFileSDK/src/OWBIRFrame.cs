/*
 * Wraps one raw thermal frame, a ushort grid indexed [x, y] with its capture time, and turns it
 * into colour pictures and region statistics. The instance ToImage overloads convert a temperature
 * scale to AD indices by binary search in a float lookup table. They then call the static ToImage,
 * which maps every pixel through a palette into a 24- or 32-bit bitmap, and cache that bitmap with
 * the palette, table, transparency and threshold it was built with. The Get...AD methods clip a
 * rectangle, ellipse, polygon, point list, polyline or spot to the frame, optionally skip zero
 * pixels, and report the extreme pixels with their positions, the rounded mean, or a per-value
 * histogram; whole-frame rectangle results with zeros skipped are cached as well. GetValues
 * copies, rotates or mirrors the grid, and SetValues writes into it and clears both caches.
 */
using Teltario.ThermalImageFile;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Mivatia.AnalyzIRFileSDK
{
    public class OWBIRFrame
    {
        /// <summary>
        /// Raw AD grid; the first index is x (0 to Width - 1) and the second is y. The constructors
        /// store the caller's array reference rather than a copy.
        /// </summary>
        private ushort[,] _Values;
        private DateTime _Time;

        /// <summary>
        /// Float grid handed out through TValues; both constructors set it to null.
        /// </summary>
        private float[,] _TValues;
        /// <summary>
        /// True once FrameMarkerADPoint holds the whole-frame, zero-skipping result of
        /// GetRectangleAD; SetValues clears it.
        /// </summary>
        private bool _IsValid;
        /// <summary>
        /// Cached result of GetRectangleAD for the full frame with ignoreZero set, valid only while
        /// IsValid is true.
        /// </summary>
        private NORVAVANMarkerADPoint _FrameMarkerADPoint;
        /// <summary>
        /// Palette, transparency and threshold of the cached Image; with the LUT reference they
        /// form the key that the ToImage overloads compare before rebuilding.
        /// </summary>
        private NORVAVANPalette _Palette;
        private byte _Transparency;
        private NORVAVANIsothermItem _Threshold;
        /// <summary>
        /// Temperature lookup table indexed by AD value. It is part of the image cache key, and it
        /// is also the table that TemperatureToMaxAD and TemperatureToMinAD search, so it must be
        /// set before either is called.
        /// </summary>
        private float[] _LUT;
        /// <summary>
        /// Last bitmap built by an instance ToImage, or null when none has been built or the size
        /// check failed.
        /// </summary>
        private Image _Image;
        /// <summary>
        /// Serialises the instance ToImage overloads, which read and write the cache fields; the
        /// statistics methods do not take this lock.
        /// </summary>
        private object FrameLock = new object();

        /// <summary>
        /// Keeps the given array as the frame's pixels and starts with empty caches, so the first
        /// ToImage builds a bitmap and the first whole-frame statistics call scans the grid.
        /// </summary>
        public OWBIRFrame(ushort[,] values, DateTime time)
        {
            ValuesInner = values;
            Time = time;

            TValuesInner = null;
            IsValid = false;
            FrameMarkerADPoint = NORVAVANMarkerADPoint.Empty;
            Palette = null;
            LUT = null;
            Transparency = 0;
            Threshold = NORVAVANIsothermItem.Empty;
            Image = null;
        }

        /// <summary>
        /// The new frame refers to the same pixel array as rhs, not a copy of it, but starts with
        /// its own empty image and statistics caches.
        /// </summary>
        public OWBIRFrame(OWBIRFrame rhs)
        {
            ValuesInner = rhs.ValuesInner;
            Time = rhs.Time;

            TValuesInner = null;
            IsValid = false;
            FrameMarkerADPoint = NORVAVANMarkerADPoint.Empty;
            Palette = null;
            LUT = null;
            Transparency = 0;
            Threshold = NORVAVANIsothermItem.Empty;
            Image = null;
        }

        /// <summary>
        /// The getter returns the stored array itself, so writes through it change this frame's
        /// pixels directly.
        /// </summary>
        public ushort[,] ValuesInner
        {
            get
            {
                return _Values;
            }
            internal set
            {
                _Values = value;
            }
        }
        public DateTime Time
        {
            get
            {
                return _Time;
            }
            private set
            {
                _Time = value;
            }
        }
        private float[,] TValuesInner
        {
            get { return _TValues; }
            set { _TValues = value; }
        }
        /// <summary>
        /// Clone gives the caller a new array on every read, so changes to it never reach the
        /// stored grid.
        /// </summary>
        public float[,] TValues
        {
            get { return TValuesInner.Clone() as float[,]; }
        }
        private bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }
        private NORVAVANMarkerADPoint FrameMarkerADPoint
        {
            get { return _FrameMarkerADPoint; }
            set { _FrameMarkerADPoint = value; }
        }
        private NORVAVANPalette Palette
        {
            get { return _Palette; }
            set { _Palette = value; }
        }
        private float[] LUT
        {
            get { return _LUT; }
            set { _LUT = value; }
        }
        private byte Transparency
        {
            get { return _Transparency; }
            set { _Transparency = value; }
        }
        private NORVAVANIsothermItem Threshold
        {
            get { return _Threshold; }
            set { _Threshold = value; }
        }
        private Image Image
        {
            get { return _Image; }
            set { _Image = value; }
        }

        /// <summary>
        /// Width is the first array dimension, matching the x index used throughout.
        /// </summary>
        public int Width
        {
            get
            {
                return ValuesInner.GetLength(0);
            }
        }
        public int Height
        {
            get
            {
                return ValuesInner.GetLength(1);
            }
        }
        /// <summary>
        /// Read-only pixel access by x then y; coordinates outside the grid throw
        /// IndexOutOfRangeException from the array.
        /// </summary>
        public ushort this[int x, int y]
        {
            get
            {
                return ValuesInner[x, y];
            }
        }
        /// <summary>
        /// Builds or reuses the frame bitmap for the owner's palette name, LUT, scale and image
        /// mode. The cache key is palette, LUT reference, transparency and threshold; the scale
        /// bounds and the owner's size are not in it, so a call that changes only those returns the
        /// cached bitmap.
        /// </summary>
        public Image ToImage(IRFileSDK owner)
        {
            lock (FrameLock)
            {
                // 255 means fully opaque; with the threshold disabled this selects the 24-bit path
                // of the static ToImage.
                byte transparency = 255;
                // Threshold is only ever assigned NORVAVANIsothermItem.Empty in this class, so
                // this part of the cache key takes the same value on every call.
                NORVAVANIsothermItem threshold = NORVAVANIsothermItem.Empty;
                if (owner.ImageMode == MivatiaCommons.PICTURE_IN_PICTURE)
                {
                    transparency = owner.Transparency;
                }
                // The palette is resolved from its name on every call and then compared with the
                // cached one.
                NORVAVANPalette palette = NORVAVANPalettes.GetPalette(owner.PalName);

                // LUT != owner.LUT compares array references: a new table with identical contents
                // forces a rebuild, while entries changed inside the same array do not.
                if (Image == null || Palette != palette || LUT != owner.LUT || Transparency != transparency || Threshold != threshold)
                {
                    // ScaleMax is converted with TemperatureToMinAD and ScaleMin with
                    // TemperatureToMaxAD. Both searches read the LUT field, so it takes the owner's
                    // table here, after the check above has compared it with the cached one.
                    LUT = owner.LUT;
                    ushort scaleMaxAD = TemperatureToMinAD(owner.ScaleMax);
                    ushort scaleMinAD = TemperatureToMaxAD(owner.ScaleMin);

                    Image img = null;
                    // The owner's size must equal the frame's exactly; otherwise no bitmap is
                    // built and img stays null.
                    if (owner.Width == ValuesInner.GetLength(0) &&
                        owner.Height == _Values.GetLength(1))
                    {
                        // Both bounds stay 0 when the threshold is off; the static ToImage reads
                        // them only when thresholdEnabled is true.
                        ushort thresholdMaxAD = 0;
                        ushort thresholdMinAD = 0;
                        if (threshold.Enabled)
                        {
                            // The upper temperature bound goes through TemperatureToMaxAD and the
                            // lower through TemperatureToMinAD, the reverse of the pairing used
                            // for the scale above.
                            thresholdMaxAD = TemperatureToMaxAD(threshold.Max);
                            thresholdMinAD = TemperatureToMinAD(threshold.Min);
                        }
                        // The other settings used for the cache check are recorded only when a
                        // picture is actually built.
                        Palette = palette;
                        LUT = owner.LUT;
                        Transparency = transparency;
                        Threshold = threshold;

                        // Renders from the raw grid with the palette just recorded, so the cache
                        // key and the bitmap always describe the same settings.
                        img = OWBIRFrame.ToImage(Palette,
                            scaleMaxAD, scaleMinAD, transparency,
                            threshold.Enabled, thresholdMaxAD, thresholdMinAD, ValuesInner);
                    }
                    // On a size mismatch null is both cached and returned, and because the key
                    // fields were not updated, the next call tries again.
                    Image = img;
                }
                // Repeat calls with an unchanged key return the same Image instance, so every
                // caller shares one bitmap object.
                return Image;
            }
        }
        /// <summary>
        /// Same steps as the owner-based overload, but every setting comes from the arguments and
        /// the palette object is compared as given, with no lookup by name.
        /// </summary>
        public Image ToImage(int imageMode, byte transparency, NORVAVANPalette ownerPalette, float[] ownerLUT, float ownerScaleMax, float ownerScaleMin, int ownerWidth, int ownerHeight)
        {
            lock (FrameLock)
            {
                byte iTransparency = 255;
                NORVAVANIsothermItem iThreshold = NORVAVANIsothermItem.Empty;
                if (imageMode == MivatiaCommons.PICTURE_IN_PICTURE)
                {
                    iTransparency = transparency;
                }

                // As in the other overloads, the scale bounds and the owner size are not part of
                // this check.
                if (Image == null || Palette != ownerPalette || LUT != ownerLUT || Transparency != iTransparency || Threshold != iThreshold)
                {
                    LUT = ownerLUT;
                    // For a table 10, 20, 30, 40, 50 and an ownerScaleMax of 35,
                    // TemperatureToMinAD returns 3; see the search methods for how each step
                    // moves.
                    ushort scaleMaxAD = TemperatureToMinAD(ownerScaleMax);
                    ushort scaleMinAD = TemperatureToMaxAD(ownerScaleMin);

                    Image img = null;
                    // ownerWidth and ownerHeight are checked against the grid only; a mismatch
                    // leaves img null and nothing is recorded in the cache fields.
                    if (ownerWidth == ValuesInner.GetLength(0) &&
                        ownerHeight == _Values.GetLength(1))
                    {
                        ushort thresholdMaxAD = 0;
                        ushort thresholdMinAD = 0;
                        if (iThreshold.Enabled)
                        {
                            thresholdMaxAD = TemperatureToMaxAD(iThreshold.Max);
                            thresholdMinAD = TemperatureToMinAD(iThreshold.Min);
                        }
                        Palette = ownerPalette;
                        LUT = ownerLUT;
                        Transparency = iTransparency;
                        Threshold = iThreshold;

                        img = OWBIRFrame.ToImage(Palette,
                            scaleMaxAD, scaleMinAD, iTransparency,
                            iThreshold.Enabled, thresholdMaxAD, thresholdMinAD, ValuesInner);
                    }
                    Image = img;
                }
                return Image;
            }
        }
        /// <summary>
        /// Variant of the overload above that takes the palette by name and resolves it through
        /// NORVAVANPalettes before the cache check.
        /// </summary>
        public Image ToImage(int imageMode, byte transparency, string ownerPalName, float[] ownerLUT, float ownerScaleMax, float ownerScaleMin, int ownerWidth, int ownerHeight)
        {
            lock (FrameLock)
            {
                byte iTransparency = 255;
                NORVAVANIsothermItem iThreshold = NORVAVANIsothermItem.Empty;
                if (imageMode == MivatiaCommons.PICTURE_IN_PICTURE)
                {
                    iTransparency = transparency;
                }
                // Looked up on every call, and the result is compared with the cached palette by
                // !=.
                NORVAVANPalette palette = NORVAVANPalettes.GetPalette(ownerPalName);

                if (Image == null || Palette != palette || LUT != ownerLUT || Transparency != iTransparency || Threshold != iThreshold)
                {
                    LUT = ownerLUT;
                    ushort scaleMaxAD = TemperatureToMinAD(ownerScaleMax);
                    ushort scaleMinAD = TemperatureToMaxAD(ownerScaleMin);

                    Image img = null;
                    if (ownerWidth == ValuesInner.GetLength(0) &&
                        ownerHeight == _Values.GetLength(1))
                    {
                        ushort thresholdMaxAD = 0;
                        ushort thresholdMinAD = 0;
                        if (iThreshold.Enabled)
                        {
                            thresholdMaxAD = TemperatureToMaxAD(iThreshold.Max);
                            thresholdMinAD = TemperatureToMinAD(iThreshold.Min);
                        }
                        Palette = palette;
                        LUT = ownerLUT;
                        Transparency = iTransparency;
                        Threshold = iThreshold;

                        img = OWBIRFrame.ToImage(Palette,
                            scaleMaxAD, scaleMinAD, iTransparency,
                            iThreshold.Enabled, thresholdMaxAD, thresholdMinAD, ValuesInner);
                    }
                    Image = img;
                }
                return Image;
            }
        }
        /// <summary>
        /// Uses the owner's own scale bounds with an explicitly given palette.
        /// </summary>
        public Image ToImage(IRFileSDK owner, NORVAVANPalette palette)
        {
            return ToImage(owner, palette, owner.ScaleMax, owner.ScaleMin);
        }
        /// <summary>
        /// Unlike the other owner overloads, the caller supplies the palette object and the scale
        /// bounds directly.
        /// </summary>
        public Image ToImage(IRFileSDK owner, NORVAVANPalette palette, float scaleMax, float scaleMin)
        {
            lock (FrameLock)
            {
                // Assigned before the cache check and before the AD conversions below, so those
                // conversions search the table returned by LUTHelper.GetLUT.
                LUT = LUTHelper.GetLUT(owner);

                byte transparency = 255;
                NORVAVANIsothermItem threshold = NORVAVANIsothermItem.Empty;
                if (owner.ImageMode == MivatiaCommons.PICTURE_IN_PICTURE)
                {
                    transparency = owner.Transparency;
                }

                // The cache check compares that LUTHelper table with owner.LUT, and the build
                // branch then records owner.LUT as the key.
                if (Image == null || Palette != palette || LUT != owner.LUT || Transparency != transparency || Threshold != threshold)
                {
                    // The explicit scaleMax and scaleMin arguments, not the owner's values, set
                    // the colour range here.
                    ushort scaleMaxAD = TemperatureToMinAD(scaleMax);
                    ushort scaleMinAD = TemperatureToMaxAD(scaleMin);

                    Image img = null;
                    if (owner.Width == ValuesInner.GetLength(0) &&
                        owner.Height == _Values.GetLength(1))
                    {
                        ushort thresholdMaxAD = 0;
                        ushort thresholdMinAD = 0;
                        if (threshold.Enabled)
                        {
                            thresholdMaxAD = TemperatureToMaxAD(threshold.Max);
                            thresholdMinAD = TemperatureToMinAD(threshold.Min);
                        }
                        Palette = palette;
                        LUT = owner.LUT;
                        Transparency = transparency;
                        Threshold = threshold;

                        img = OWBIRFrame.ToImage(Palette,
                            scaleMaxAD, scaleMinAD, transparency,
                            threshold.Enabled, thresholdMaxAD, thresholdMinAD, ValuesInner);
                    }
                    Image = img;
                }
                return Image;
            }
        }
        /// <summary>
        /// Passing the exact frame rectangle lets the cached whole-frame result apply when
        /// ignoreZero is set.
        /// </summary>
        public bool GetRectangleAD(bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            return GetRectangleAD(new Rectangle(0, 0, cameraWidth, cameraHeight), ignoreZero, out value);
        }
        /// <summary>
        /// Scans the clipped rectangle for the highest and lowest pixel with positions and the
        /// rounded mean, and returns false when no pixel is counted.
        /// </summary>
        public bool GetRectangleAD(Rectangle rect, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            // A rectangle wholly outside the frame becomes Rectangle.Empty, so the loops do not
            // run and the method returns false. A rectangle larger than the frame is clipped to
            // exactly the frame and can therefore use the cache below.
            rect.Intersect(cameraRect);

            // Only the whole frame with zeros skipped is cached; any other rectangle, or
            // ignoreZero false, always rescans.
            if (rect == cameraRect && ignoreZero && IsValid)
            {
                value = FrameMarkerADPoint;
                // A counted pixel is never zero here, so a zero maximum is the cached empty frame.
                return value.Max.Value != 0;
            }

            // Max starts at 0 and Min at 65535, but the first counted pixel overwrites both
            // through isFirst.
            value = NORVAVANMarkerADPoint.Empty;
            value.Max.Value = 0;
            value.Min.Value = 65535;
            float sumAD = 0f;
            int count = 0;
            int left = rect.Left;
            int right = rect.Right;
            int top = rect.Top;
            int bottom = rect.Bottom;
            bool isFirst = true;

            // Rows run top to bottom and columns left to right; the strict comparisons below keep
            // the first pixel found when several share the extreme value.
            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    if (_Values != null)
                    {
                        // With ignoreZero set, zero pixels add nothing to the sum, count, maximum
                        // or minimum.
                        if (_Values[x, y] == 0 && ignoreZero)
                            continue;

                        sumAD += _Values[x, y];
                        count++;
                        if (isFirst)
                        {
                            value.Max.X = x;
                            value.Max.Y = y;
                            value.Max.Value = _Values[x, y];
                            value.Min.X = x;
                            value.Min.Y = y;
                            value.Min.Value = _Values[x, y];
                            isFirst = false;
                        }
                        else
                        {
                            if (_Values[x, y] > value.Max.Value)
                            {
                                value.Max.X = x;
                                value.Max.Y = y;
                                value.Max.Value = _Values[x, y];
                            }
                            if (_Values[x, y] < value.Min.Value)
                            {
                                value.Min.X = x;
                                value.Min.Y = y;
                                value.Min.Value = _Values[x, y];
                            }
                        }
                    }
                }
            }

            // Nothing was counted: the rectangle was empty or every pixel was zero with ignoreZero
            // set.
            if (count == 0)
            {
                // An empty whole-frame result is cached too, so later whole-frame calls return
                // false without scanning.
                if (!IsValid && rect == cameraRect && ignoreZero)
                {
                    value = FrameMarkerADPoint = NORVAVANMarkerADPoint.Empty;
                    IsValid = true;
                }
                return false;
            }
            // Math.Round rounds halves to even: pixels 10 and 11 average 10.5 and give 10, while
            // 11 and 12 give 12.
            value.Avg = (ushort)Math.Round(sumAD / count);
            // Stores the first full scan; later whole-frame, zero-skipping calls return it until
            // SetValues clears IsValid.
            if (!IsValid && rect == cameraRect && ignoreZero)
            {
                FrameMarkerADPoint = value;
                IsValid = true;
            }
            return true;
        }

        /// <summary>
        /// Binary search over the LUT field. Each step moves low above mid when the entry is at
        /// most value, and high below mid otherwise; it returns high when the window closes in the
        /// first branch, or the last mid when it closes in the second. With a table 10, 20, 30, 40,
        /// 50, a value of 25 returns 1, a value of 60 returns 4 and a value of 5 returns 0. A
        /// one-entry table always yields 0.
        /// </summary>
        public ushort TemperatureToMaxAD(float value)
        {
            // The LUT must be non-null and non-empty: an empty table makes high -1, mid becomes (0
            // - 1) / 2 = 0, and lut[0] throws. The halving only makes sense for entries that
            // ascend with index.
            float[] lut = LUT;

            int low = 0;
            int high = lut.Length - 1;

            int mid = 0;
            while (true)
            {
                mid = (low + high) / 2;
                float lutValue = lut[mid];

                // Math.Equals resolves to object.Equals on boxed floats, so an exact match is
                // treated as not above the value.
                if (Math.Equals(lutValue, value) || lutValue < value)
                {
                    low = mid + 1;
                    if (high > low)
                    {
                        continue;
                    }
                    // The window has closed from below, so high is the answer.
                    return (ushort)high;
                }
                high = mid - 1;
                if (low >= high)
                    break;
            }
            // The window has closed after a move of high, so the last probed index is returned.
            return (ushort)mid;
        }
        /// <summary>
        /// Mirror of TemperatureToMaxAD: each step moves high below mid when the entry is at least
        /// value, and low above mid otherwise; it returns low when the window closes in the first
        /// branch, or the last mid in the second. With the table 10, 20, 30, 40, 50, a value of 35
        /// returns 3 and a value of 5 returns 0. A one-entry table always yields 0.
        /// </summary>
        public ushort TemperatureToMinAD(float value)
        {
            float[] lut = LUT;

            int low = 0;
            int high = lut.Length - 1;

            int mid = 0;
            while (true)
            {
                mid = (low + high) / 2;
                float lutValue = lut[mid];

                if (Math.Equals(lutValue, value) || lutValue > value)
                {
                    high = mid - 1;
                    if (low < high)
                    {
                        continue;
                    }
                    // The window has closed from above, so low is the answer.
                    return (ushort)low;
                }
                low = mid + 1;
                if (high <= low)
                    break;
            }
            // The window has closed after a move of low, so the last probed index is returned.
            return (ushort)mid;
        }

        /// <summary>
        /// Whole-frame histogram with the number of counted pixels; no histogram result is cached.
        /// </summary>
        public bool GetRectangleHistogramAD(bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList, out int count)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            return GetRectangleHistogramAD(new Rectangle(0, 0, cameraWidth, cameraHeight), ignoreZero, out valueList, out count);
        }
        /// <summary>
        /// Same histogram without the pixel count.
        /// </summary>
        public bool GetRectangleHistogramAD(Rectangle rect, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList)
        {
            int count = 0;
            return GetRectangleHistogramAD(rect, ignoreZero, out valueList, out count);
        }
        /// <summary>
        /// Counts how often each AD value occurs in the clipped rectangle; count is the total
        /// number of pixels counted.
        /// </summary>
        public bool GetRectangleHistogramAD(Rectangle rect, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList, out int count)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            rect.Intersect(cameraRect);

            // SortedDictionary makes valueList come out in ascending AD order.
            SortedDictionary<ushort, int> dic = new SortedDictionary<ushort, int>();
            valueList = new List<KeyValuePair<ushort, int>>();

            count = 0;
            int left = rect.Left;
            int right = rect.Right;
            int top = rect.Top;
            int bottom = rect.Bottom;

            for (int y = top; y < bottom; y++)
            {
                for (int x = left; x < right; x++)
                {
                    if (_Values != null)
                    {
                        ushort value = _Values[x, y];
                        if (value == 0 && ignoreZero)
                            continue;

                        if (!dic.ContainsKey(value))
                        {
                            dic[value] = 1;
                        }
                        else
                        {
                            dic[value] = dic[value] + 1;
                        }
                        // count ends as the sum of all bucket counts.
                        count++;
                    }
                }
            }
            // With nothing counted the method returns false and valueList stays empty but
            // non-null.
            if (count == 0)
                return false;
            foreach (var kvp in dic)
            {
                valueList.Add(kvp);
            }
            return true;
        }

        /// <summary>
        /// Packs the ellipse extremes and mean into one marker; the division is reached only on
        /// success, so count is at least 1.
        /// </summary>
        public bool GetEllipseAD(Rectangle rect, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            value = NORVAVANMarkerADPoint.Empty;
            OWBADPoint hPointValue;
            OWBADPoint lPointValue;
            float sumValue;
            int count;

            if (GetEllipseAD(rect, ignoreZero, out hPointValue, out lPointValue, out sumValue, out count))
            {
                value.Max = hPointValue;
                value.Min = lPointValue;
                value.Avg = (ushort)Math.Round(sumValue / count);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Samples an ellipse inscribed in the clipped rectangle, scanning row pairs outward from
        /// the centre and tracking the extremes, the float sum and the count.
        /// </summary>
        public bool GetEllipseAD(Rectangle rect, bool ignoreZero, out OWBADPoint hPointValue, out OWBADPoint lPointValue, out float sumValue, out int count)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            // Clipping first limits the ellipse to the part of rect inside the frame; a rectangle
            // outside the frame leaves rx and ry at 0, no row runs, and the method returns false.
            rect.Intersect(cameraRect);

            hPointValue = OWBADPoint.Empty;
            lPointValue = OWBADPoint.Empty;
            hPointValue.Value = 0;
            lPointValue.Value = 65535;
            sumValue = 0f;
            count = 0;

            // The radii are half the sides rounded up. For a 4×4 rect at (0, 0): rx = ry = 2 and
            // ratio = 1. At y1 = 0, pX = 2, giving columns 0 to 3 on row 2; at y1 = 1, tmpX = 3,
            // which rounds to pX = 2, giving columns 0 to 3 on rows 1 and 3.
            int rx = (rect.Width + 1) / 2;
            int ry = (rect.Height + 1) / 2;
            double srx = Math.Pow(rx, 2);
            double sry = Math.Pow(ry, 2);
            // Scaling y1² by rx²/ry² turns the ellipse equation into x² = rx² − ratio·y1², so one
            // square root gives the half-width of each row.
            double ratio = srx / sry;
            bool isFirst = true;

            for (int y1 = 0; y1 < ry; y1++)
            {
                double tmpX = srx - ratio * Math.Pow(y1, 2);
                if (tmpX < 0)
                    continue;

                // Math.Round fixes the half-width to whole pixels, so the sampled shape is a
                // staircase approximation of the ellipse.
                int pX = (int)Math.Round(Math.Sqrt(tmpX));
                // Each offset y1 samples two rows mirrored about the centre row, rect.Y + ry - y1
                // and rect.Y + ry + y1; at y1 = 0 both are the centre row, read once. The end
                // column is exclusive.
                int areaStartX = rect.X + rx - pX;
                int areaEndX = rect.X + rx + pX;
                int areaStartY = rect.Y + ry - y1;
                int areaEndY = rect.Y + ry + y1;
                // The half-width can reach past the frame even though rect is clipped, so the
                // column span is clamped to 0 and cameraWidth.
                if (areaStartX < 0)
                    areaStartX = 0;
                if (areaEndX > cameraWidth)
                    areaEndX = cameraWidth;

                // Rows are checked separately because the centre offset by y1 can land outside the
                // frame.
                if (areaStartY >= 0 && areaStartY < cameraHeight)
                {
                    if (_Values != null)
                    {
                        for (int x = areaStartX; x < areaEndX; x++)
                        {
                            if (_Values[x, areaStartY] == 0 && ignoreZero)
                                continue;

                            sumValue += _Values[x, areaStartY];
                            count++;

                            // The upper row is scanned before the lower one for each y1, and
                            // strict comparisons keep the first pixel found on ties.
                            if (isFirst)
                            {
                                hPointValue.X = x;
                                hPointValue.Y = areaStartY;
                                hPointValue.Value = _Values[x, areaStartY];
                                lPointValue.X = x;
                                lPointValue.Y = areaStartY;
                                lPointValue.Value = _Values[x, areaStartY];
                                isFirst = false;
                            }
                            else
                            {
                                if (_Values[x, areaStartY] > hPointValue.Value)
                                {
                                    hPointValue.X = x;
                                    hPointValue.Y = areaStartY;
                                    hPointValue.Value = _Values[x, areaStartY];
                                }
                                if (_Values[x, areaStartY] < lPointValue.Value)
                                {
                                    lPointValue.X = x;
                                    lPointValue.Y = areaStartY;
                                    lPointValue.Value = _Values[x, areaStartY];
                                }
                            }
                        }
                    }
                }

                // The lower row needs its own bounds check because it can extend below the frame
                // while the upper row is still inside it.
                if (y1 > 0 && areaEndY >= 0 && areaEndY < cameraHeight)
                {
                    if (_Values != null)
                    {
                        for (int x = areaStartX; x < areaEndX; x++)
                        {
                            if (_Values[x, areaEndY] == 0 && ignoreZero)
                                continue;

                            sumValue += _Values[x, areaEndY];
                            count++;

                            if (isFirst)
                            {
                                hPointValue.X = x;
                                hPointValue.Y = areaEndY;
                                hPointValue.Value = _Values[x, areaEndY];
                                lPointValue.X = x;
                                lPointValue.Y = areaEndY;
                                lPointValue.Value = _Values[x, areaEndY];
                                isFirst = false;
                            }
                            else
                            {
                                if (_Values[x, areaEndY] > hPointValue.Value)
                                {
                                    hPointValue.X = x;
                                    hPointValue.Y = areaEndY;
                                    hPointValue.Value = _Values[x, areaEndY];
                                }
                                if (_Values[x, areaEndY] < lPointValue.Value)
                                {
                                    lPointValue.X = x;
                                    lPointValue.Y = areaEndY;
                                    lPointValue.Value = _Values[x, areaEndY];
                                }
                            }
                        }
                    }
                }

            }
            // False when no pixel was counted; the outputs then keep their starting values.
            if (count == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Uses the same row geometry as GetEllipseAD, so for the same arguments the histogram
        /// counts add up to that method's count.
        /// </summary>
        public bool GetEllipseHistogramAD(Rectangle rect, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            rect.Intersect(cameraRect);

            SortedDictionary<ushort, int> dic = new SortedDictionary<ushort, int>();
            valueList = new List<KeyValuePair<ushort, int>>();

            int rx = (rect.Width + 1) / 2;
            int ry = (rect.Height + 1) / 2;
            double srx = Math.Pow(rx, 2);
            double sry = Math.Pow(ry, 2);
            double ratio = srx / sry;

            for (int y1 = 0; y1 < ry; y1++)
            {
                double tmpX = srx - ratio * Math.Pow(y1, 2);
                if (tmpX < 0)
                    continue;

                int pX = (int)Math.Round(Math.Sqrt(tmpX));
                int areaStartX = rect.X + rx - pX;
                int areaEndX = rect.X + rx + pX;
                int areaStartY = rect.Y + ry - y1;
                int areaEndY = rect.Y + ry + y1;
                if (areaStartX < 0)
                    areaStartX = 0;
                if (areaEndX > cameraWidth)
                    areaEndX = cameraWidth;

                if (areaStartY >= 0 && areaStartY < cameraHeight)
                {
                    if (_Values != null)
                    {
                        for (int x = areaStartX; x < areaEndX; x++)
                        {
                            ushort value = _Values[x, areaStartY];
                            if (value == 0 && ignoreZero)
                                continue;

                            if (!dic.ContainsKey(value))
                            {
                                dic[value] = 1;
                            }
                            else
                            {
                                dic[value] = dic[value] + 1;
                            }
                        }
                    }
                }
                if (y1 > 0 && areaEndY >= 0 && areaEndY < cameraHeight)
                {
                    if (_Values != null)
                    {
                        for (int x = areaStartX; x < areaEndX; x++)
                        {
                            ushort value = _Values[x, areaEndY];
                            if (value == 0 && ignoreZero)
                                continue;

                            if (!dic.ContainsKey(value))
                            {
                                dic[value] = 1;
                            }
                            else
                            {
                                dic[value] = dic[value] + 1;
                            }
                        }
                    }
                }
            }
            // Here an empty dictionary means nothing was counted, since no separate counter is
            // kept.
            if (dic.Count == 0)
            {
                return false;
            }
            foreach (var kvp in dic)
            {
                valueList.Add(kvp);
            }
            return true;
        }


        /// <summary>
        /// NORVAVANDrawingMath.VisiblePointInPolyngon fills pointList with the pixels for the polygon.
        /// The statistics are then taken over that list.
        /// </summary>
        public bool GetPolygonAD(Point[] points, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            List<Point> pointList = new List<Point>();
            NORVAVANDrawingMath.VisiblePointInPolyngon(points, pointList);
            // Polygon pixels that fall outside the frame are dropped by GetPointListAD's
            // containment test.
            if (GetPointListAD(pointList, ignoreZero, out value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs the point-list extremes and rounded mean into one marker, dividing only after a
        /// successful scan.
        /// </summary>
        public bool GetPointListAD(List<Point> pointList, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            value = NORVAVANMarkerADPoint.Empty;
            OWBADPoint hPointValue;
            OWBADPoint lPointValue;
            float sumValue;
            int count;

            if (GetPointListAD(pointList, ignoreZero, out hPointValue, out lPointValue, out sumValue, out count))
            {
                value.Max = hPointValue;
                value.Min = lPointValue;
                value.Avg = (ushort)Math.Round(sumValue / count);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Visits the points in list order, so a point listed twice is counted twice and weighs
        /// twice in the mean.
        /// </summary>
        public bool GetPointListAD(List<Point> pointList, bool ignoreZero, out OWBADPoint hPointValue, out OWBADPoint lPointValue, out float sumValue, out int count)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);

            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);

            hPointValue = OWBADPoint.Empty;
            lPointValue = OWBADPoint.Empty;
            hPointValue.Value = 0;
            lPointValue.Value = 65535;
            sumValue = 0f;
            count = 0;
            bool isFirst = true;

            for (int pIndex = 0; pIndex < pointList.Count; pIndex++)
            {
                var point = pointList[pIndex];
                // Rectangle.Contains accepts 0 ≤ X < width and 0 ≤ Y < height, so points on or
                // beyond the far edges are skipped.
                if (cameraRect.Contains(point) && _Values != null)
                {
                    if (_Values[point.X, point.Y] == 0 && ignoreZero)
                        continue;

                    sumValue += _Values[point.X, point.Y];
                    count++;
                    if (isFirst)
                    {
                        hPointValue.X = point.X;
                        hPointValue.Y = point.Y;
                        hPointValue.Value = _Values[point.X, point.Y];
                        lPointValue.X = point.X;
                        lPointValue.Y = point.Y;
                        lPointValue.Value = _Values[point.X, point.Y];
                        isFirst = false;
                    }
                    else
                    {
                        // On ties, the point that comes earliest in the list keeps the maximum or
                        // minimum.
                        if (_Values[point.X, point.Y] > hPointValue.Value)
                        {
                            hPointValue.X = point.X;
                            hPointValue.Y = point.Y;
                            hPointValue.Value = _Values[point.X, point.Y];
                        }
                        if (_Values[point.X, point.Y] < lPointValue.Value)
                        {
                            lPointValue.X = point.X;
                            lPointValue.Y = point.Y;
                            lPointValue.Value = _Values[point.X, point.Y];
                        }
                    }
                }
            }
            if (count == 0)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Histogram over the listed points; repeated points add to their value's count once per
        /// listing.
        /// </summary>
        public bool GetPointListHistogramAD(List<Point> pointList, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);

            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            SortedDictionary<ushort, int> dic = new SortedDictionary<ushort, int>();
            valueList = new List<KeyValuePair<ushort, int>>();

            for (int pIndex = 0; pIndex < pointList.Count; pIndex++)
            {
                var point = pointList[pIndex];
                if (cameraRect.Contains(point) && _Values != null)
                {
                    ushort value = _Values[point.X, point.Y];
                    if (value == 0 && ignoreZero)
                        continue;

                    if (!dic.ContainsKey(value))
                    {
                        dic[value] = 1;
                    }
                    else
                    {
                        dic[value] = dic[value] + 1;
                    }
                }
            }
            if (dic.Count == 0)
            {
                return false;
            }
            foreach (var kvp in dic)
            {
                valueList.Add(kvp);
            }
            return true;
        }


        /// <summary>
        /// Collects the sampled pixel values along each segment in order into one flat list.
        /// </summary>
        public bool GetPolylineAD(Point[] points, bool ignoreZero, out List<ushort> valueList)
        {
            valueList = new List<ushort>();
            int pointCount = points.GetLength(0);
            // Fewer than two points gives no segment, and the method returns false with an empty
            // list.
            if (pointCount > 1)
            {
                for (int pIndex = 0; pIndex < pointCount - 1; pIndex++)
                {
                    // Equal consecutive points are skipped because a zero-length segment makes
                    // maxItem 0 and the step sizes divide by zero.
                    if (points[pIndex] != points[pIndex + 1])
                    {
                        List<ushort> tmpValueList = new List<ushort>();
                        if (GetPolylineAD(points[pIndex], points[pIndex + 1], ignoreZero, out tmpValueList))
                        {
                            // Each segment samples both of its endpoints, so a shared vertex
                            // appears once for each segment: for (0,0), (3,0), (3,2) the pixel at
                            // (3,0) is listed twice.
                            valueList.AddRange(tmpValueList);
                        }
                    }
                }
                if (valueList.Count == 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Packs the merged polyline extremes and rounded mean into one marker.
        /// </summary>
        public bool GetPolylineAD(Point[] points, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            value = NORVAVANMarkerADPoint.Empty;
            OWBADPoint hPointValue;
            OWBADPoint lPointValue;
            float sumValue;
            int count;

            if (GetPolylineAD(points, ignoreZero, out hPointValue, out lPointValue, out sumValue, out count))
            {
                value.Max = hPointValue;
                value.Min = lPointValue;
                value.Avg = (ushort)Math.Round(sumValue / count);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Merges per-segment results: extremes by comparison, sums and counts by addition, with
        /// shared vertices counted once per segment.
        /// </summary>
        public bool GetPolylineAD(Point[] points, bool ignoreZero, out OWBADPoint hPointValue, out OWBADPoint lPointValue, out float sumValue, out int count)
        {
            hPointValue = OWBADPoint.Empty;
            lPointValue = OWBADPoint.Empty;
            hPointValue.Value = 0;
            lPointValue.Value = 65535;
            sumValue = 0f;
            count = 0;
            int pointCount = points.GetLength(0);
            bool isFirst = true;
            if (pointCount > 1)
            {
                for (int pIndex = 0; pIndex < pointCount - 1; pIndex++)
                {
                    if (points[pIndex] != points[pIndex + 1])
                    {
                        OWBADPoint tmpMaxValue = OWBADPoint.Empty;
                        OWBADPoint tmpMinValue = OWBADPoint.Empty;
                        float tmpSumValue = 0f;
                        int tmpCount = 0;
                        if (GetPolylineAD(points[pIndex], points[pIndex + 1], ignoreZero, out tmpMaxValue, out tmpMinValue, out tmpSumValue, out tmpCount))
                        {
                            // The first segment that yields pixels seeds both extremes.
                            if (isFirst)
                            {
                                hPointValue = tmpMaxValue;
                                lPointValue = tmpMinValue;
                                isFirst = false;
                            }
                            else
                            {
                                // Strict comparisons keep the earlier segment's point when two
                                // segments share the extreme value.
                                if (tmpMaxValue.Value > hPointValue.Value)
                                {
                                    hPointValue = tmpMaxValue;
                                }
                                if (tmpMinValue.Value < lPointValue.Value)
                                {
                                    lPointValue = tmpMinValue;
                                }
                            }
                            sumValue += tmpSumValue;
                            count += tmpCount;
                        }
                    }
                }
                if (count == 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Samples one segment by stepping along its longer axis one pixel at a time, after
        /// clipping the range of steps to the frame.
        /// </summary>
        public bool GetPolylineAD(Point startP, Point endP, bool ignoreZero, out List<ushort> valueList)
        {
            int maxItem, x, y;
            float xIncrement, yIncrement, realX, realY;

            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);

            Point startPoint = new Point(startP.X, startP.Y);
            Point endPoint = new Point(endP.X, endP.Y);
            valueList = new List<ushort>();

            // maxItem is the number of steps along the longer axis, so one increment is ±1 and the
            // other has a magnitude of at most 1.
            if (Math.Abs(endPoint.X - startPoint.X) >= Math.Abs(endPoint.Y - startPoint.Y))
            {
                maxItem = Math.Abs(endPoint.X - startPoint.X);
            }
            else maxItem = Math.Abs(endPoint.Y - startPoint.Y);

            // For (0,0) to (3,1): maxItem = 3, xIncrement = 1 and yIncrement ≈ 0.333, so the
            // samples round to (0,0), (1,0), (2,1) and (3,1).
            xIncrement = (float)(endPoint.X - startPoint.X) / maxItem;
            yIncrement = (float)(endPoint.Y - startPoint.Y) / maxItem;

            // Each axis limits the step index i to the values where start + i·increment lies
            // between 0 and the frame size. A zero increment leaves the full 0 to maxItem range
            // for that axis.
            int minXItem = 0;
            int maxXItem = maxItem;
            if (xIncrement > Single.Epsilon)
            {
                // From (-2,5) to (3,5) on a frame 4 wide: xIncrement = 1, minXItem = ceil(2) = 2
                // and maxXItem = floor(6) = 6, so stepping starts at x = 0.
                minXItem = (int)Math.Ceiling(-startPoint.X / xIncrement);
                maxXItem = (int)Math.Floor((cameraWidth - startPoint.X) / xIncrement);
            }
            else if (xIncrement < -1e-45f)
            {
                // For a negative increment the bounds swap. From (5,0) to (-3,0) on a frame 4
                // wide: maxXItem = ceil(5) = 5 and minXItem = floor(1) = 1.
                maxXItem = (int)Math.Ceiling(-startPoint.X / xIncrement);
                minXItem = (int)Math.Floor((cameraWidth - startPoint.X) / xIncrement);
            }

            int minYItem = 0;
            int maxYItem = maxItem;
            if (yIncrement > Single.Epsilon)
            {
                minYItem = (int)Math.Ceiling(-startPoint.Y / yIncrement);
                maxYItem = (int)Math.Floor((cameraHeight - startPoint.Y) / yIncrement);
            }
            else if (yIncrement < -1e-45f)
            {
                maxYItem = (int)Math.Ceiling(-startPoint.Y / yIncrement);
                minYItem = (int)Math.Floor((cameraHeight - startPoint.Y) / yIncrement);
            }
            // The usable step range is the overlap of the 0 to maxItem range with both axis
            // ranges.
            int minItemCount = 0;
            int maxItemCount = maxItem;
            if (minXItem > minItemCount)
            {
                minItemCount = minXItem;
            }
            if (minYItem > minItemCount)
            {
                minItemCount = minYItem;
            }

            if (maxXItem < maxItemCount)
            {
                maxItemCount = maxXItem;
            }
            if (maxYItem < maxItemCount)
            {
                maxItemCount = maxYItem;
            }

            // Starts at the first step inside the frame rather than at the start point, which
            // avoids walking off-frame steps one by one.
            realX = startPoint.X + minItemCount * xIncrement;
            realY = startPoint.Y + minItemCount * yIncrement;
            // Inclusive bounds sample both endpoints, giving maxItem + 1 samples for an unclipped
            // segment.
            for (int i = minItemCount; i <= maxItemCount; i++)
            {
                x = (int)Math.Round(realX);
                y = (int)Math.Round(realY);
                // The clipped range can still reach an index equal to the width or height, or
                // round just outside it. In the (5,0) example step 1 lands on x = 4, which this
                // check drops, leaving x = 3, 2, 1 and 0.
                if (x >= 0 && x < cameraWidth && y >= 0 && y < cameraHeight)
                {
                    if (_Values != null)
                    {
                        // Skipped zero pixels take no place in the list, so its length can be less
                        // than the number of steps.
                        if (!(_Values[x, y] == 0 && ignoreZero))
                            valueList.Add(_Values[x, y]);
                    }
                }
                realX += xIncrement;
                realY += yIncrement;
            }
            if (valueList.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same stepping and clipping as the list version, but accumulates the extremes,
        /// sum and count instead of collecting values.
        /// </summary>
        public bool GetPolylineAD(Point startP, Point endP, bool ignoreZero, out OWBADPoint hPointValue, out OWBADPoint lPointValue, out float sumValue, out int count)
        {
            int maxItem, x, y;
            float xIncrement, yIncrement, realX, realY;

            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);

            Point startPoint = new Point(startP.X, startP.Y);
            Point endPoint = new Point(endP.X, endP.Y);
            bool isFirst = true;
            hPointValue = OWBADPoint.Empty;
            lPointValue = OWBADPoint.Empty;
            hPointValue.Value = 0;
            lPointValue.Value = 65535;
            sumValue = 0f;
            count = 0;

            if (Math.Abs(endPoint.X - startPoint.X) >= Math.Abs(endPoint.Y - startPoint.Y))
            {
                maxItem = Math.Abs(endPoint.X - startPoint.X);
            }
            else maxItem = Math.Abs(endPoint.Y - startPoint.Y);

            xIncrement = (float)(endPoint.X - startPoint.X) / maxItem;
            yIncrement = (float)(endPoint.Y - startPoint.Y) / maxItem;

            int minXItem = 0;
            int maxXItem = maxItem;
            if (xIncrement > Single.Epsilon)
            {
                minXItem = (int)Math.Ceiling(-startPoint.X / xIncrement);
                maxXItem = (int)Math.Floor((cameraWidth - startPoint.X) / xIncrement);
            }
            else if (xIncrement < -1e-45f)
            {
                maxXItem = (int)Math.Ceiling(-startPoint.X / xIncrement);
                minXItem = (int)Math.Floor((cameraWidth - startPoint.X) / xIncrement);
            }

            int minYItem = 0;
            int maxYItem = maxItem;
            if (yIncrement > Single.Epsilon)
            {
                minYItem = (int)Math.Ceiling(-startPoint.Y / yIncrement);
                maxYItem = (int)Math.Floor((cameraHeight - startPoint.Y) / yIncrement);
            }
            else if (yIncrement < -1e-45f)
            {
                maxYItem = (int)Math.Ceiling(-startPoint.Y / yIncrement);
                minYItem = (int)Math.Floor((cameraHeight - startPoint.Y) / yIncrement);
            }
            int minItemCount = 0;
            int maxItemCount = maxItem;
            if (minXItem > minItemCount)
            {
                minItemCount = minXItem;
            }
            if (minYItem > minItemCount)
            {
                minItemCount = minYItem;
            }

            if (maxXItem < maxItemCount)
            {
                maxItemCount = maxXItem;
            }
            if (maxYItem < maxItemCount)
            {
                maxItemCount = maxYItem;
            }


            // Both coordinates advance by float increments, so rounding over many steps can shift
            // a sample by one pixel near the .5 boundaries.
            realX = startPoint.X + minItemCount * xIncrement;
            realY = startPoint.Y + minItemCount * yIncrement;
            for (int i = minItemCount; i <= maxItemCount; i++)
            {
                x = (int)Math.Round(realX);
                y = (int)Math.Round(realY);
                if (x >= 0 && x < cameraWidth && y >= 0 && y < cameraHeight)
                {
                    if (_Values != null && !(_Values[x, y] == 0 && ignoreZero))
                    {
                        sumValue += _Values[x, y];
                        count++;

                        if (isFirst)
                        {
                            hPointValue.X = x;
                            hPointValue.Y = y;
                            hPointValue.Value = _Values[x, y];
                            lPointValue.X = x;
                            lPointValue.Y = y;
                            lPointValue.Value = _Values[x, y];
                            isFirst = false;
                        }
                        else
                        {
                            if (_Values[x, y] > hPointValue.Value)
                            {
                                hPointValue.X = x;
                                hPointValue.Y = y;
                                hPointValue.Value = _Values[x, y];
                            }
                            if (_Values[x, y] < lPointValue.Value)
                            {
                                lPointValue.X = x;
                                lPointValue.Y = y;
                                lPointValue.Value = _Values[x, y];
                            }
                        }
                    }
                }
                realX += xIncrement;
                realY += yIncrement;
            }
            if (count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the histogram from the flat polyline sample list, so a shared vertex counts once
        /// per segment. Dictionary does not keep keys sorted, so unlike the other histogram methods
        /// valueList is not ordered by AD value.
        /// </summary>
        public bool GetPolylineHistogramAD(Point[] points, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList)
        {
            valueList = new List<KeyValuePair<ushort, int>>();
            List<ushort> tmpValueList = new List<ushort>();
            Dictionary<ushort, int> dic = new Dictionary<ushort, int>();
            if (GetPolylineAD(points, ignoreZero, out tmpValueList))
            {
                for (int i = 0; i < tmpValueList.Count; i++)
                {
                    ushort value = tmpValueList[i];
                    if (!dic.ContainsKey(value))
                    {
                        dic[value] = 1;
                    }
                    else
                    {
                        dic[value] = dic[value] + 1;
                    }
                }
                foreach (var kvp in dic)
                {
                    valueList.Add(kvp);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// A single pixel gives maximum, minimum and mean all equal to its value at its own
        /// position.
        /// </summary>
        public bool GetSpotAD(Point point, bool ignoreZero, out NORVAVANMarkerADPoint value)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);

            value = NORVAVANMarkerADPoint.Empty;
            if (cameraRect.Contains(point))
            {
                // Returns false for a zero pixel when ignoreZero is set, as well as for points
                // outside the frame.
                if (_Values == null || (_Values[point.X, point.Y] == 0 && ignoreZero))
                    return false;

                value.Max.X = point.X;
                value.Max.Y = point.Y;
                value.Max.Value = _Values[point.X, point.Y];
                value.Min.X = point.X;
                value.Min.Y = point.Y;
                value.Min.Value = _Values[point.X, point.Y];
                value.Avg = _Values[point.X, point.Y];
                return true;
            }
            return false;
        }
        /// <summary>
        /// One-entry histogram of the pixel at point, with a count of 1.
        /// </summary>
        public bool GetSpotHistogramAD(Point point, bool ignoreZero, out List<KeyValuePair<ushort, int>> valueList)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            Rectangle cameraRect = new Rectangle(0, 0, cameraWidth, cameraHeight);
            valueList = new List<KeyValuePair<ushort, int>>();
            if (cameraRect.Contains(point))
            {
                if (_Values != null)
                {
                    ushort value = _Values[point.X, point.Y];
                    if (value == 0 && ignoreZero)
                        return false;

                    valueList.Add(new KeyValuePair<ushort, int>(value, 1));
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Full-frame copy of the grid; changes to the result do not affect the frame.
        /// </summary>
        public ushort[,] GetValues()
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            return GetValues(new Rectangle(0, 0, cameraWidth, cameraHeight));
        }
        public ushort[,] GetValues(RotateType rotateType)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            return GetValues(new Rectangle(0, 0, cameraWidth, cameraHeight), rotateType);
        }
        public ushort[,] GetValues(MirrorType mirrorType)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            return GetValues(new Rectangle(0, 0, cameraWidth, cameraHeight), mirrorType);
        }
        /// <summary>
        /// Copies the part of rect inside the frame into a new array indexed from 0; a rectangle
        /// outside the frame yields a 0×0 array.
        /// </summary>
        public ushort[,] GetValues(Rectangle rect)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            rect.Intersect(new Rectangle(0, 0, cameraWidth, cameraHeight));

            ushort[,] values = null;
            if (_Values != null)
            {
                values = new ushort[rect.Width, rect.Height];
                for (int y = 0; y < rect.Height; y++)
                {
                    for (int x = 0; x < rect.Width; x++)
                    {
                        int rX = rect.X + x;
                        int rY = rect.Y + y;
                        values[x, y] = ValuesInner[rX, rY];
                    }
                }
            }
            return values;
        }
        /// <summary>
        /// Copies the clipped region turned by the given quarter-turn; Rotate90 and Rotate270 swap
        /// the output dimensions.
        /// </summary>
        private ushort[,] GetValues(Rectangle rect, RotateType rotateType)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            rect.Intersect(new Rectangle(0, 0, cameraWidth, cameraHeight));

            ushort[,] values = null;
            if (_Values != null)
            {
                switch (rotateType)
                {
                    // Output (j, i) comes from source (i, Height − 1 − j). For a 3×2 region the
                    // result is 2×3, output (0,0) comes from source (0,1) and output (1,0) from
                    // source (0,0).
                    case RotateType.Rotate90:
                        values = new ushort[rect.Height, rect.Width];
                        for (int i = 0; i < rect.Width; i++)
                        {
                            for (int j = 0; j < rect.Height; j++)
                            {
                                int rX = rect.X + i;
                                int rY = rect.Y + rect.Height - 1 - j;
                                values[j, i] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                    // Output (j, i) comes from source (Width − 1 − i, j): for a 3×2 region, output
                    // (0,0) comes from source (2,0) and output (0,1) from source (1,0).
                    case RotateType.Rotate270:
                        values = new ushort[rect.Height, rect.Width];
                        for (int i = 0; i < rect.Width; i++)
                        {
                            for (int j = 0; j < rect.Height; j++)
                            {
                                int rX = rect.X + rect.Width - 1 - i;
                                int rY = rect.Y + j;
                                values[j, i] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                    // Both axes are reversed: for a 3×2 region, output (0,0) comes from source
                    // (2,1).
                    case RotateType.Rotate180:
                        values = new ushort[rect.Width, rect.Height];
                        for (int j = 0; j < rect.Height; j++)
                        {
                            for (int i = 0; i < rect.Width; i++)
                            {
                                int rX = rect.X + rect.Width - 1 - i;
                                int rY = rect.Y + rect.Height - 1 - j;
                                values[i, j] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                    // Any other RotateType gives a plain copy, like GetValues(Rectangle).
                    default:
                        values = new ushort[rect.Width, rect.Height];
                        for (int y = 0; y < rect.Height; y++)
                        {
                            for (int x = 0; x < rect.Width; x++)
                            {
                                int rX = rect.X + x;
                                int rY = rect.Y + y;
                                values[x, y] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                }
            }
            return values;
        }
        /// <summary>
        /// Copies the clipped region reversed along one axis. The switch has no default, so any
        /// MirrorType other than the two cases returns null.
        /// </summary>
        private ushort[,] GetValues(Rectangle rect, MirrorType mirrorType)
        {
            int cameraWidth = ValuesInner.GetLength(0);
            int cameraHeight = ValuesInner.GetLength(1);
            rect.Intersect(new Rectangle(0, 0, cameraWidth, cameraHeight));

            ushort[,] values = null;
            if (_Values != null)
            {
                switch (mirrorType)
                {
                    // x is reversed: output column 0 takes the region's last column.
                    case MirrorType.FlipVHorizontal:
                        values = new ushort[rect.Width, rect.Height];
                        for (int y = 0; y < rect.Height; y++)
                        {
                            for (int x = 0; x < rect.Width; x++)
                            {
                                int rX = rect.X + rect.Width - 1 - x;
                                int rY = rect.Y + y;
                                values[x, y] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                    // y is reversed: output row 0 takes the region's last row.
                    case MirrorType.FlipVVertical:
                        values = new ushort[rect.Width, rect.Height];
                        for (int y = 0; y < rect.Height; y++)
                        {
                            for (int x = 0; x < rect.Width; x++)
                            {
                                int rX = rect.X + x;
                                int rY = rect.Y + rect.Height - 1 - y;
                                values[x, y] = ValuesInner[rX, rY];
                            }
                        }
                        break;
                }
            }
            return values;
        }


        /// <summary>
        /// Writes values into the grid starting at offset with no clipping, so offset plus the
        /// array size must lie inside the frame. An out-of-range pixel throws from the array before
        /// the caches are cleared.
        /// </summary>
        public void SetValues(Point offset, ushort[,] values)
        {
            int valuesWidth = values.GetLength(0);
            int valuesHeight = values.GetLength(1);
            for (int y = 0; y < valuesHeight; y++)
            {
                for (int x = 0; x < valuesWidth; x++)
                {
                    int nX = x + offset.X;
                    int nY = y + offset.Y;
                    ValuesInner[nX, nY] = values[x, y];
                }
            }
            // The pixels changed, so the whole-frame statistics and the rendered bitmap are both
            // invalidated; the next call rebuilds each of them.
            IsValid = false;
            Image = null;
        }

        /// <summary>
        /// Maps each raw value linearly from scaleMinAD to scaleMaxAD onto the palette's colours.
        /// NoOfColors must be at most 256, since the index passes through Convert.ToByte, which
        /// throws above 255.
        /// </summary>
        public unsafe static Image ToImage(NORVAVANPalette palette, ushort scaleMaxAD, ushort scaleMinAD, byte transparency,
            bool thresholdEnabled, ushort thresholdMaxAD, ushort thresholdMinAD, ushort[,] values)
        {
            int width = values.GetLength(0);
            int height = values.GetLength(1);

            // An opaque image with no threshold needs no alpha, so it uses 24-bit RGB; every other
            // case uses 32-bit ARGB.
            if (transparency == 255 && !thresholdEnabled)
            {
                Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData bmp = result.LockBits(new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                // GDI+ rounds each row up to a multiple of four bytes: a width of 5 gives 15 bytes
                // of pixels, a stride of 16 and a pad of 1, skipped at the end of every row.
                int pad = bmp.Stride - width * 3;
                // The ushort operands subtract as int. If the maximum is not above the minimum,
                // the scale becomes 1, so pixels at or below scaleMinAD take colour 0 and pixels
                // above it take the last colour.
                float scale = scaleMaxAD - scaleMinAD;
                if (scale < 1)
                    scale = 1f;

                byte* ptr = (byte*)(void*)bmp.Scan0;
                for (int yPos = 0; yPos < height; yPos++)
                {
                    for (int xPos = 0; xPos < width; xPos++)
                    {
                        // Clamping to 0 to scale gives values outside the range the first or last
                        // colour instead of an index outside the palette.
                        float value = values[xPos, yPos] - scaleMinAD;
                        if (value < 0f)
                            value = 0f;
                        if (value > scale)
                            value = scale;

                        // Convert.ToByte rounds halves to even: with scaleMinAD 1000, scaleMaxAD
                        // 2000 and 256 colours, a pixel of 1500 gives 500 × 255 / 1000 = 127.5,
                        // which becomes index 128.
                        byte paletteIndex = Convert.ToByte(value * (palette.NoOfColors - 1) / scale);
                        if (paletteIndex < 0)
                            paletteIndex = 0;
                        if (paletteIndex > palette.NoOfColors - 1)
                            paletteIndex = Convert.ToByte(palette.NoOfColors - 1);
                        *ptr = palette.Colors[paletteIndex].B;
                        ptr[1] = palette.Colors[paletteIndex].G;
                        ptr[2] = palette.Colors[paletteIndex].R;

                        ptr += 3;
                    }
                    ptr += pad;
                }
                result.UnlockBits(bmp);
                return result;
            }
            else
            {
                // The 32-bit path writes bytes in B, G, R, A order, the memory layout of
                // Format32bppArgb.
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData bmp = bitmap.LockBits(new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                int pad = bmp.Stride - width * 4;
                float scale = scaleMaxAD - scaleMinAD;
                if (scale < 1)
                    scale = 1f;

                byte* ptr = (byte*)(void*)bmp.Scan0;
                for (int yPos = 0; yPos < height; yPos++)
                {
                    for (int xPos = 0; xPos < width; xPos++)
                    {
                        ushort orgValue = values[xPos, yPos];
                        float value = orgValue - scaleMinAD;
                        if (value < 0f)
                            value = 0f;
                        if (value > scale)
                            value = scale;

                        byte paletteIndex = Convert.ToByte(value * (palette.NoOfColors - 1) / scale);
                        if (paletteIndex < 0)
                            paletteIndex = 0;
                        if (paletteIndex > palette.NoOfColors - 1)
                            paletteIndex = Convert.ToByte(palette.NoOfColors - 1);

                        // Every pixel gets the given transparency as its alpha, except those the
                        // threshold makes fully transparent.
                        byte alpha = transparency;
                        if (thresholdEnabled)
                        {
                            // The threshold tests the unclamped raw value, so it is independent of
                            // the colour scale. Pixels strictly above thresholdMaxAD or below
                            // thresholdMinAD get alpha 0, and the bounds themselves stay visible.
                            if (orgValue > thresholdMaxAD || orgValue < thresholdMinAD)
                            {
                                alpha = 0;
                            }
                        }
                        *ptr = palette.Colors[paletteIndex].B;
                        ptr[1] = palette.Colors[paletteIndex].G;
                        ptr[2] = palette.Colors[paletteIndex].R;
                        ptr[3] = alpha;

                        ptr += 4;
                    }
                    ptr += pad;
                }
                bitmap.UnlockBits(bmp);
                return bitmap;
            }
        }
        /// <summary>
        /// Float counterpart of the AD renderer: the scale and threshold are in the same units as
        /// values, with the same opaque and alpha paths.
        /// </summary>
        public unsafe static Image ToImage(NORVAVANPalette palette, float scaleMax, float scaleMin, byte transparency,
            bool thresholdEnabled, float thresholdMax, float thresholdMin, float[,] values)
        {
            int width = values.GetLength(0);
            int height = values.GetLength(1);

            if (transparency == 255 && !thresholdEnabled)
            {
                Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData bmp = result.LockBits(new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                int pad = bmp.Stride - width * 3;
                float scale = scaleMax - scaleMin;
                // The smallest allowed span is 0.01 rather than 1, since float values can differ
                // by fractions.
                if (scale < 0.01f)
                    scale = 0.01f;

                byte* ptr = (byte*)(void*)bmp.Scan0;
                for (int yPos = 0; yPos < height; yPos++)
                {
                    for (int xPos = 0; xPos < width; xPos++)
                    {
                        float value = values[xPos, yPos] - scaleMin;
                        if (value < 0f)
                            value = 0f;
                        if (value > scale)
                            value = scale;

                        // With scaleMin 20, scaleMax 40 and 256 colours, a value of 30 gives 10 ×
                        // 255 / 20 = 127.5, which Convert.ToByte rounds to the even index 128.
                        byte paletteIndex = Convert.ToByte(value * (palette.NoOfColors - 1) / scale);
                        if (paletteIndex < 0)
                            paletteIndex = 0;
                        if (paletteIndex > palette.NoOfColors - 1)
                            paletteIndex = Convert.ToByte(palette.NoOfColors - 1);
                        *ptr = palette.Colors[paletteIndex].B;
                        ptr[1] = palette.Colors[paletteIndex].G;
                        ptr[2] = palette.Colors[paletteIndex].R;

                        ptr += 3;
                    }
                    ptr += pad;
                }
                result.UnlockBits(bmp);
                return result;
            }
            else
            {
                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                BitmapData bmp = bitmap.LockBits(new Rectangle(0, 0, width, height),
                    ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                int pad = bmp.Stride - width * 4;
                float scale = scaleMax - scaleMin;
                if (scale < 0.01f)
                    scale = 0.01f;

                byte* ptr = (byte*)(void*)bmp.Scan0;
                for (int yPos = 0; yPos < height; yPos++)
                {
                    for (int xPos = 0; xPos < width; xPos++)
                    {
                        float orgValue = values[xPos, yPos];
                        float value = orgValue - scaleMin;
                        if (value < 0f)
                            value = 0f;
                        if (value > scale)
                            value = scale;

                        byte paletteIndex = Convert.ToByte(value * (palette.NoOfColors - 1) / scale);
                        if (paletteIndex < 0)
                            paletteIndex = 0;
                        if (paletteIndex > palette.NoOfColors - 1)
                            paletteIndex = Convert.ToByte(palette.NoOfColors - 1);

                        byte alpha = transparency;
                        if (thresholdEnabled)
                        {
                            // Compared against the raw float value, so only values strictly
                            // outside thresholdMin to thresholdMax become fully transparent.
                            if (orgValue > thresholdMax || orgValue < thresholdMin)
                            {
                                alpha = 0;
                            }
                        }
                        *ptr = palette.Colors[paletteIndex].B;
                        ptr[1] = palette.Colors[paletteIndex].G;
                        ptr[2] = palette.Colors[paletteIndex].R;
                        ptr[3] = alpha;

                        ptr += 4;
                    }
                    ptr += pad;
                }
                bitmap.UnlockBits(bmp);
                return bitmap;
            }
        }
    }
}
