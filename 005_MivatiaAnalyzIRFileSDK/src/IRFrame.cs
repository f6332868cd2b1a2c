/*
 * Holds one thermal frame of raw AD readings, stored row by row as Values[y, x]. From it, the
 * class derives a false-colour Image and AD statistics over spots, rectangles, ellipses, polygons
 * and polylines. ToImage takes the owner's lookup table, palette, scale and threshold settings and
 * turns temperature limits into AD indices by binary search over that table. It passes them to the
 * static ToImage, which writes the bitmap, and caches the result with the settings it was built
 * from for reuse while they match. TemperatureToMaxAD and TemperatureToMinAD search the table that
 * ToImage stores, so ToImage must run before them. The whole-frame rectangle statistics with zeros
 * ignored are computed once and kept.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Mivatia.AnalyzIRFileSDK.Palettes;
using Teltario.ThermalImageFile;

namespace Mivatia.AnalyzIRFileSDK
{
	//IR 图片类
	internal class IRFrame
	{
		public IRFrame(ushort[,] values, DateTime time)
		{
			// Values keeps the caller's array itself rather than a copy, so later changes to that
			// array show in this frame. The cache fields start empty, so the first ToImage call
			// builds an image.
			Values = values;
			Time = time;

			_isValid = false;
			_frameMarkerADPoint = MarkerADPoint.Empty;
			_palette = null;
			_lut = null;
			_viewType = ViewType.IRImage;
			_transparency = 0;
			_threshold = Threshold.Empty;
			_image = null;
		}

		public IRFrame(IRFrame rhs)
		{
			// Shares rhs's pixel array and time, but starts with empty image and statistics
			// caches, so the copy rebuilds both on first use.
			Values = rhs.Values;
			Time = rhs.Time;

			_isValid = false;
			_frameMarkerADPoint = MarkerADPoint.Empty;
			_palette = null;
			_lut = null;
			_transparency = 0;
			_threshold = Threshold.Empty;
			_image = null;
		}

		//原始数据
		internal ushort[,] Values
		{
			get;
			private set;
		}

		//时间信息
		public DateTime Time
		{
			get;
			private set;
		}

		//画面横向点数
		public int Width
		{
			get { return Values.GetLength(1); }
		}

		//画面纵向点数
		public int Height
		{
			get { return Values.GetLength(0); }
		}

		//获取画面上指定点的数据
		public ushort this[int x, int y]
		{
			// Takes x first but indexes Values as [y, x], because the array's first dimension is
			// the row.
			get { return Values[y, x]; }
		}

		// 通过原始数据生成图片
		public Image ToImage(IRFileSDK owner)
		{
			// FrameLock lets one caller at a time change the cache fields and _lut, which the
			// TemperatureTo methods also read.
			lock (FrameLock)
			{
				// The table the cached image was built with, before _lut takes the owner's.
				float[] imageLut = _lut;
				// _lut must hold the owner's table before TemperatureToMinAD and
				// TemperatureToMaxAD run below, since both search it.
				_lut = owner.GetLUT();
				bool check = true;
				int imageMode = owner.ImageMode;
				byte transparency = owner.Transparency;
				Threshold thresholdParam = owner.Threshold;
				ViewType newViewType = ViewType.IRImage;
				// Only picture-in-picture mode selects a special view. An enabled threshold wins
				// over transparency, and a transparency of 0xff counts as opaque, which falls back
				// to IRImage.
				if (imageMode == IRImageMode.PICTURE_IN_PICTURE)
				{
					if (thresholdParam.Enabled)  
						newViewType = ViewType.PictureInPictureThreshold;
					else if(transparency != 0xff)
						newViewType = ViewType.PictureInPictureTransparency;
				}

				// check stays true only when the view matches the cached one and, for the two
				// picture-in-picture views, the one setting that view draws with is also
				// unchanged. Settings a view does not use are not compared.
				if(newViewType != _viewType)
					check = false;
				else
				{
					switch(_viewType)
					{
					case ViewType.PictureInPictureTransparency:
						if( transparency != _transparency)
							check =false;
						break;
					case ViewType.PictureInPictureThreshold:
						if(thresholdParam != _threshold)
							check = false;
						break;
					default:
						break;
					}
				}

				Palette palette = Palettes.Palettes.UpdatePalette(Palettes.Palettes.GetPalette(owner.PalName), owner.InvertedPalette);

				// The cached image is reused only when the palette compares equal to the cached
				// one and the owner returned the same table array as before. The == on float[]
				// compares references, not contents.
				if (_image != null && _palette == palette && imageLut == _lut && check)
					return _image;

				// The scale limits become indices into _lut, and the static ToImage spreads pixel
				// values between them across the palette.
				ushort scaleMaxAD = TemperatureToMinAD(owner.ScaleMax);
				ushort scaleMinAD = TemperatureToMaxAD(owner.ScaleMin);
				Image newImage = null;
				//上下限
				if (owner.Width == Values.GetLength(1) && owner.Height == Values.GetLength(0))
				{
					ushort thresholdMaxAD = 0;
					ushort thresholdMinAD = 0;
					if (thresholdParam.Enabled)
					{
						thresholdMaxAD = TemperatureToMaxAD(thresholdParam.Max);
						thresholdMinAD = TemperatureToMinAD(thresholdParam.Min);
					}
					// The cache keys are recorded together with a newly built image, so they
					// describe what _image holds.
					_palette = palette;
					_lut = owner.GetLUT();
					_viewType = newViewType;
					_transparency = transparency;
					_threshold = thresholdParam;
					newImage = ToImage(_palette, scaleMaxAD, scaleMinAD, newViewType, transparency, thresholdParam.Enabled, thresholdMaxAD, thresholdMinAD, Values);
				}

				_image = newImage;

				return _image;
			}
		}

		//温度值 转换成 AD值，向上圆整
		public ushort TemperatureToMaxAD(float value)
		{
			// Binary search over _lut, whose index is returned as the AD value, assuming entries
			// ascend. Entries at or below value move low up, and the search returns once the range
			// closes. With _lut = {10, 20, 30, 40} and value 25: middle 1 (20) sets low to 2,
			// middle 2 (30) sets high to 1, and the loop exits returning 2. _lut is null until
			// ToImage has run.
			float[] lut = _lut;
			int low = 0;
			int high = lut.Length - 1;
			int middle;
			do
			{
				middle = (low + high) / 2;
				float middleTemperature = lut[middle];
				if (middleTemperature.Equals(value) || middleTemperature < value)
				{
					low = middle + 1;
					if (high <= low)
						return ((ushort)high);
				}
				else
					high = middle - 1;
			} while (low < high);
			return ((ushort)middle);
		}

		//温度值 转换成 AD值，向下圆整
		public ushort TemperatureToMinAD(float value)
		{
			// Mirror of TemperatureToMaxAD: entries at or above value pull high down, and low is
			// returned once it reaches high. With _lut = {10, 20, 30, 40} and value 15: middle 1
			// (20) sets high to 0, low 0 ≥ 0, so 0 is returned.
			float[] lut = _lut;

			int low = 0;
			int high = lut.Length - 1;
			int middle;
			do
			{
				middle = (low + high) / 2;
				float middleTemperature = lut[middle];
				if (middleTemperature.Equals(value) || middleTemperature > value)
				{
					high = middle - 1;
					if (low >= high)
						return ((ushort)low);
				}
				else
					low = middle + 1;
			} while (low < high);
			return ((ushort)middle);
		}

		//获取指定点的AD数据检测(常温有效), 点温度AD数据检测数据结果在LibDef.MarkerADPoint.Avg中，只检测一个点所以Max 和Min无效
		public bool GetSpotAD(Point point, bool ignoreZero, out MarkerADPoint value)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			// Rectangle.Contains treats the right and bottom edges as outside, so only points with
			// 0 ≤ X < width and 0 ≤ Y < height are read.
			Rectangle Imagerect = new Rectangle(0, 0, width, height);
			value = MarkerADPoint.Empty;
			if (Imagerect.Contains(point))
			{
				// A zero reading with ignoreZero set returns false and leaves value empty.
				if (Values[point.Y, point.X] == 0 & ignoreZero) return false;
				value.Max = new ADPoint(point.X, point.Y, Values[point.Y, point.X]);
				value.Min = new ADPoint(point.X, point.Y, Values[point.Y, point.X]);
				value.Avg = Values[point.Y, point.X];
				return true;
			}
			return false;
		}

		//获取指定矩形的AD数据检测结果，矩形检测数据结果在LibDef.MarkerADPoint中Max、Min、Avg 有效
		public bool GetRectangleAD(Rectangle rect, bool ignoreZero, out MarkerADPoint value)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			// The frame rectangle is one short in each size because the loops below include both
			// Right and Bottom. On a 4×3 frame it is (0,0,3,2), which covers columns 0–3 and rows
			// 0–2.
			Rectangle Imagerect = new Rectangle(0, 0, width - 1, height - 1);
			rect.Intersect(Imagerect);
			// Cache hit only for the whole frame with zeros ignored, after an earlier such call
			// has filled _frameMarkerADPoint. Nothing here clears that cache once it is set.
			if (rect == Imagerect && ignoreZero && _isValid)
			{
				value = _frameMarkerADPoint;
				// Zero pixels are ignored here, so only a frame without any counted pixel has an
				// Avg of 0.
				return value.Avg != 0;
			}

			value = MarkerADPoint.Empty;
			value.Max = new ADPoint(0, 0, 0);
			// Starting values are placeholders; the first counted pixel replaces both through
			// isFirst.
			value.Min = new ADPoint(0, 0, 65535);
			float avgSum = 0;
			int count = 0;
			int leftPosition = rect.Left;
			int rightPosition = rect.Right;
			int topPosition = rect.Top;
			int bottomPosition = rect.Bottom;
			bool isFirst = true;
			for (int i = topPosition; i <= bottomPosition; i++)
				for (int j = leftPosition; j <= rightPosition; j++)
				{
					if (Values[i, j] == 0 && ignoreZero) continue;
					avgSum += Values[i, j];
					count++;
					if (isFirst)
					{
						value.Max = new ADPoint(j, i, Values[i, j]);
						value.Min = new ADPoint(j, i, Values[i, j]);
						isFirst = false;
						continue;
					}

					if (Values[i, j] > value.Max.Value)
						value.Max = new ADPoint(j, i, Values[i, j]);

					if (Values[i, j] < value.Min.Value)
						value.Min = new ADPoint(j, i, Values[i, j]);
				}

			// When every pixel is zero, an empty result is cached as valid, and its Avg of 0 makes
			// the next whole-frame call return false as well.
			if (count == 0)
			{
				if (!_isValid && rect == Imagerect && ignoreZero)
				{
					value = MarkerADPoint.Empty;
					_isValid = true;
				}
				return false;
			}
			// Math.Round rounds halves to even, so a sum of 5 over 2 pixels gives an Avg of 2.
			value.Avg = (ushort)Math.Round(avgSum / count);

			if (!_isValid && rect == Imagerect && ignoreZero)
			{
				_frameMarkerADPoint = value;
				_isValid = true;
			}
			
			return true;
		}

		//获取指定椭圆的A数据检测结果，椭圆检测数据结果在LibDef.MarkerADPoint中Max、Min、Avg 有效
		public bool GetEllipseAD(Rectangle rect, bool ignoreZero, out MarkerADPoint value)
		{
			value = MarkerADPoint.Empty;
			ADPoint HPointValue, LPointValue;
			float SumValue;
			int count;
			// The helper returns true only with a non-zero count, so the division below is
			// defined.
			if (this.GetEllipseAD(rect, ignoreZero, out HPointValue, out LPointValue, out SumValue, out count))
			{
				value.Max = HPointValue;
				value.Min = LPointValue;
				value.Avg = (ushort)Math.Round(SumValue / count);
				return true;
			}
			else
				return false;
		}

		//获取指定椭圆的数据
		bool GetEllipseAD(Rectangle rect, bool ignoreZero, out ADPoint hPointValue, out ADPoint lPointValue, out float sumValue, out int count)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			// Clipped with the same one-short frame rectangle as GetRectangleAD, so both measure
			// the same area when the ellipse fills its box.
			Rectangle Imagerect = new Rectangle(0, 0, width - 1, height - 1);
			rect.Intersect(Imagerect);

			hPointValue = ADPoint.Empty;
			lPointValue = ADPoint.Empty;
			hPointValue.Value = 0;
			lPointValue.Value = 65535;
			sumValue = 0;
			count = 0;
			// Half-axes are rounded up. A 4×2 rect gives a = 2 and b = 1, so only j = 0 runs:
			// offset = round(√4) = 2, and the centre row rect.Y + 1 spans columns rect.X to rect.X
			// + 3, since rightPosition is exclusive.
			int halfRectWidth = (rect.Width + 1) / 2;
			int halfRectHeight = (rect.Height + 1) / 2;
			double rectWidthPower = Math.Pow((double)(halfRectWidth), 2);
			double rectHeightPower = Math.Pow((double)(halfRectHeight), 2);
			double rectScale = rectWidthPower / rectHeightPower;
			bool isFirst = true;
			// At j=0 the top and bottom rows are the same row, so only the top one is read.
			for (int j = 0; j < halfRectHeight; j++)
			{
				// Solves the ellipse x²/a² + y²/b² = 1 for the squared half-width at row offset j:
				// x² = a² − (a²/b²)·j².
				double x = rectWidthPower - rectScale * Math.Pow((double)j, 2);
				if (x < 0) continue;
				int offset = (int)Math.Round(Math.Sqrt(x));
				int leftPosition = rect.X + halfRectWidth - offset;
				int rightPosition = rect.X + halfRectWidth + offset;
				int topPosition = rect.Y + halfRectHeight - j;
				int bottomPosition = rect.Y + halfRectHeight + j;
				if (leftPosition < 0) leftPosition = 0;
				// rightPosition is exclusive, so clamping it to width still reaches the last
				// column. Rows are checked against height separately before reading.
				if (rightPosition > width) rightPosition = width;
				if (topPosition >= 0 && topPosition < height)
				{
					for (int i = leftPosition; i < rightPosition; i++)
					{
						if (Values[topPosition, i] == 0 && ignoreZero) continue;
						sumValue += Values[topPosition, i];
						count++;
						if (isFirst)
						{
							hPointValue.X = i;
							hPointValue.Y = topPosition;
							hPointValue.Value = Values[topPosition, i];

							lPointValue.X = i;
							lPointValue.Y = topPosition;
							lPointValue.Value = Values[topPosition, i];
							isFirst = false;
							continue;
						}
						// Strict > and < keep the first pixel found with an extreme value, so
						// later equal pixels do not move the reported position.
						if (Values[topPosition, i] > hPointValue.Value)
						{
							hPointValue.X = i;
							hPointValue.Y = topPosition;
							hPointValue.Value = Values[topPosition, i];
						}
						if (Values[topPosition, i] < lPointValue.Value)
						{
							lPointValue.X = i;
							lPointValue.Y = topPosition;
							lPointValue.Value = Values[topPosition, i];
						}
					}
				}
				if (j > 0 && bottomPosition >= 0 && bottomPosition < height)
				{
					for (int i = leftPosition; i < rightPosition; i++)
					{
						if (Values[bottomPosition, i] == 0 && ignoreZero) continue;
						sumValue += Values[bottomPosition, i];
						count++;
						if (isFirst)
						{
							hPointValue.X = i;
							hPointValue.Y = bottomPosition;
							hPointValue.Value = Values[bottomPosition, i];

							lPointValue.X = i;
							lPointValue.Y = bottomPosition;
							lPointValue.Value = Values[bottomPosition, i];
							isFirst = false;
							continue;
						}
						if (Values[bottomPosition, i] > hPointValue.Value)
						{
							hPointValue.X = i;
							hPointValue.Y = bottomPosition;
							hPointValue.Value = Values[bottomPosition, i];
						}
						if (Values[bottomPosition, i] < lPointValue.Value)
						{
							lPointValue.X = i;
							lPointValue.Y = bottomPosition;
							lPointValue.Value = Values[bottomPosition, i];
						}
					}
				}
			}
			if (count == 0) return false;
			return true;
		}

		//获取指定多边形的AD数据检测结果，多边形检测数据结果在LibDef.MarkerADPoint 的 Max、Min、Avg有效
		public bool GetPolygonAD(Point[] points, bool ignoreZero, out MarkerADPoint value)
		{
			List<Point> pointList = new List<Point>();
			// The helper fills pointList with the points to sample, and GetPointListAD then drops
			// those outside the frame.
			DrawingMath.VisiblePointInPolyngon(points, pointList);
			if (this.GetPointListAD(pointList, ignoreZero, out value))
				return true;
			else
				return false;
		}

		//获取指定多个点的数据
		private bool GetPointListAD(List<Point> pointList, bool ignoreZero, out MarkerADPoint value)
		{
			value = MarkerADPoint.Empty;
			ADPoint HPointValue, LPointValue;
			float SumValue;
			int count;
			if (this.GetPointListAD(pointList, ignoreZero, out HPointValue, out LPointValue, out SumValue, out count))
			{
				value.Max = HPointValue;
				value.Min = LPointValue;
				value.Avg = (ushort)Math.Round(SumValue / count);
				return true;
			}
			else
				return false;
		}

		//获取指定多个点的数据
		private bool GetPointListAD(List<Point> pointList, bool ignoreZero, out ADPoint hPointValue, out ADPoint lPointValue, out float sumTemperature,out int count)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			Rectangle Imagerect = new Rectangle(0, 0, width, height);

			hPointValue = ADPoint.Empty;
			lPointValue = ADPoint.Empty;
			hPointValue.Value = 0;
			lPointValue.Value = 65535;
			sumTemperature = 0.0f;
			count = 0;
			bool isFirst = true;
			// Every list entry is counted, so a point listed twice weighs twice in Avg.
			for (int i = 0; i < pointList.Count; i++)
			{
				Point pointTemp = pointList[i];
				// Uses the full-size frame rectangle, since Contains already excludes the right
				// and bottom edges.
				if (!Imagerect.Contains(pointTemp)) continue;
				if (Values[pointTemp.Y, pointTemp.X] == 0 && ignoreZero) continue;
				sumTemperature += Values[pointTemp.Y, pointTemp.X];
				count++;
				if (isFirst)
				{
					hPointValue.X = pointTemp.X;
					hPointValue.Y = pointTemp.Y;
					hPointValue.Value = Values[pointTemp.Y, pointTemp.X];
					lPointValue.X = pointTemp.X;
					lPointValue.Y = pointTemp.Y;
					lPointValue.Value = Values[pointTemp.Y, pointTemp.X];
					isFirst = false;
					continue;
				}

				if (Values[pointTemp.Y, pointTemp.X] > hPointValue.Value)
				{
					hPointValue.X = pointTemp.X;
					hPointValue.Y = pointTemp.Y;
					hPointValue.Value = Values[pointTemp.Y, pointTemp.X];
				}
				if (Values[pointTemp.Y, pointTemp.X] < lPointValue.Value)
				{
					lPointValue.X = pointTemp.X;
					lPointValue.Y = pointTemp.Y;
					lPointValue.Value = Values[pointTemp.Y, pointTemp.X];
				}
			}

			if (count == 0) return false;

			return true;
		}

		//获取指定线的AD数据检测结果，线检测数据结果在LibDef.MarkerADPoint 的 Max、Min、Avg有效
		public bool GetPolylineAD(Point[] points, bool ignoreZero, out MarkerADPoint value)
		{
			value = MarkerADPoint.Empty;
			ADPoint HPointValue, LPointValue;
			float SumValue;
			int count;
			if (this.GetPolylineAD(points, ignoreZero, out HPointValue, out LPointValue, out SumValue, out count))
			{
				value.Max = HPointValue;
				value.Min = LPointValue;
				value.Avg = (ushort)Math.Round(SumValue / count);
				return true;
			}
			else
				return false;
		}

		//获取指定线的数据
		bool GetPolylineAD(Point[] points, bool ignoreZero, out ADPoint hPointValue, out ADPoint lPointValue, out float sumTemperature, out int count)
		{
			hPointValue = ADPoint.Empty;
			lPointValue = ADPoint.Empty;
			hPointValue.Value = 0;
			lPointValue.Value = 65535;
			sumTemperature = 0.0f;
			count = 0;
			int pointsCount = points.GetLength(0);
			bool isFirst = true;
			// Fewer than two points form no segment, and the method returns false.
			if (pointsCount > 1)
			{
				for (int i = 0; i < pointsCount - 1; ++i)
				{
					// Zero-length segments are skipped because equal end points give a step count
					// of 0, which the segment walk divides by.
					if (points[i] != points[i + 1])
					{
						ADPoint HPointValueTemp = ADPoint.Empty, LPointValueTemp = ADPoint.Empty;
						float SumValueTemp = 0.0f;
						int countTemp = 0;
						if (GetPolylineAD(points[i], points[i + 1], ignoreZero, out HPointValueTemp, out LPointValueTemp, out SumValueTemp, out countTemp))
						{
							if (isFirst)
							{
								hPointValue = HPointValueTemp;
								lPointValue = LPointValueTemp;
								isFirst = false;
							}
							else
							{
								if (HPointValueTemp.Value > hPointValue.Value)
									hPointValue = HPointValueTemp;
								if (LPointValueTemp.Value < lPointValue.Value)
									lPointValue = LPointValueTemp;
							}
							// Each segment includes both its end points, so a vertex shared by
							// neighbouring segments is sampled and counted twice.
							sumTemperature += SumValueTemp;
							count += countTemp;
						}
					}
				}
				if (count == 0)
					return false;

				return true;
			}
			return false;
		}

		//获取指定线的数据
		private bool GetPolylineAD(Point startP, Point endP, bool ignoreZero, out ADPoint hPointValue, out ADPoint lPointValue, out float sumTemperature, out int count)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);

			int horizonal, xOfPoint, yOfPoint;
			float xInc, yInc, xOfFrame, yOfFrame;
			Point startPoint = new Point(startP.X, startP.Y);
			Point endPoint = new Point(endP.X, endP.Y);
			bool isFirst = true;
			hPointValue = ADPoint.Empty;
			lPointValue = ADPoint.Empty;
			hPointValue.Value = 0;
			lPointValue.Value = 65535;
			sumTemperature = 0.0f;
			count = 0;
			// The step count is the larger of |dx| and |dy|, so one axis moves by exactly ±1 per
			// step and the other by a fraction. Each position is rounded to the nearest pixel, in
			// the manner of a DDA line walk.
			if (Math.Abs(endPoint.X - startPoint.X) >= Math.Abs(endPoint.Y - startPoint.Y))
				horizonal = Math.Abs(endPoint.X - startPoint.X);
			else
				horizonal = Math.Abs(endPoint.Y - startPoint.Y);

			xInc = (float)(endPoint.X - startPoint.X) / (float)horizonal;
			yInc = (float)(endPoint.Y - startPoint.Y) / (float)horizonal;

			int minXT = 0;
			int maxXT = horizonal;
			int minYT = 0;
			int maxYT = horizonal;

			// These bounds are worked out as a parameter range in which the line stays inside the
			// frame. Near-zero increments leave that axis unbounded. The walk starts at step minT,
			// and the per-pixel test below still rejects what rounding puts outside.
			if (xInc > float.Epsilon)
			{
				minXT = (int)Math.Ceiling(-startPoint.X / xInc);
				maxXT = (int)Math.Floor((width - startPoint.X) / xInc);
			}
			else if (xInc < -float.Epsilon)
			{
				maxXT = (int)Math.Ceiling(-startPoint.X / xInc);
				minXT = (int)Math.Floor((width - startPoint.X) / xInc);
			}

			if (yInc > float.Epsilon)
			{
				minYT = (int)Math.Ceiling(-startPoint.Y / yInc);
				maxYT = (int)Math.Floor((height - startPoint.Y) / yInc);
			}
			else if (yInc < -float.Epsilon)
			{
				maxYT = (int)Math.Ceiling(-startPoint.Y / yInc);
				minYT = (int)Math.Floor((height - startPoint.Y) / yInc);
			}

			// From (-2,0) to (3,0) on a 4-wide frame: horizonal = 5 and xInc = 1, so minXT =
			// ceil(2) = 2 and maxXT = floor(6) = 6. The y bounds stay 0..5, so steps 2..5 visit x
			// = 0, 1, 2, 3.
			int minT = 0;
			int maxT = horizonal;

			if (minT < minXT)
				minT = minXT;
			if (minT < minYT)
				minT = minYT;
			if (maxT > maxXT)
				maxT = maxXT;
			if (maxT > maxYT)
				maxT = maxYT;

			xOfFrame = startPoint.X + minT * xInc;
			yOfFrame = startPoint.Y + minT * yInc;

			// Every path through the body advances xOfFrame and yOfFrame by one increment, keeping
			// the position in step with i.
			for (int i = minT; i <= maxT; i++)
			{
				xOfPoint = (int)Math.Round(xOfFrame);
				yOfPoint = (int)Math.Round(yOfFrame);
				if (xOfPoint >= 0 && xOfPoint < width && yOfPoint >= 0 && yOfPoint < height)
				{
					if (Values[yOfPoint, xOfPoint] == 0 && ignoreZero)
					{
						xOfFrame += xInc;
						yOfFrame += yInc;
						continue;
					}
					sumTemperature += Values[yOfPoint, xOfPoint];
					count++;
					if (isFirst)
					{
						hPointValue.X = xOfPoint;
						hPointValue.Y = yOfPoint;
						hPointValue.Value = Values[yOfPoint, xOfPoint];
						lPointValue.X = xOfPoint;
						lPointValue.Y = yOfPoint;
						lPointValue.Value = Values[yOfPoint, xOfPoint];
						isFirst = false;
						xOfFrame += xInc;
						yOfFrame += yInc;
						continue;
					}

					if (Values[yOfPoint, xOfPoint] > hPointValue.Value)
					{
						hPointValue.X = xOfPoint;
						hPointValue.Y = yOfPoint;
						hPointValue.Value = Values[yOfPoint, xOfPoint];
					}
					if (Values[yOfPoint, xOfPoint] < lPointValue.Value)
					{
						lPointValue.X = xOfPoint;
						lPointValue.Y = yOfPoint;
						lPointValue.Value = Values[yOfPoint, xOfPoint];
					}
				}
				else
				{
					xOfFrame += xInc;
					yOfFrame += yInc;
					continue;
				}
				xOfFrame += xInc;
				yOfFrame += yInc;
			}
			if (count == 0)
				return false;

			return true;
		}


		//获取单点的温度值
		public bool GetSpotAD(Point point, out ushort value)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			Rectangle Imagerect = new Rectangle(0, 0, width, height);
			value = 0;
			// Unlike the MarkerADPoint overload, a zero reading is returned as read.
			if (Imagerect.Contains(point))
			{
				value = Values[point.Y, point.X];
				return true;
			}
			return false;
		}

		//获取矩形框中的温度值
		public bool GetRectangleADs(Rectangle rect, out List<ushort> valueList)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			Rectangle Imagerect = new Rectangle(0, 0, width - 1, height - 1);
			rect.Intersect(Imagerect);
			valueList = new List<ushort>();
			int leftPosition = rect.Left;
			int rightPosition = rect.Right;
			int topPosition = rect.Top;
			int bottomPosition = rect.Bottom;
			// Same inclusive region as GetRectangleAD, gathered row by row and without dropping
			// zeros.
			for (int i = topPosition; i <= bottomPosition; i++)
				for (int j = leftPosition; j <= rightPosition; j++)
					valueList.Add(Values[i, j]);

			if (valueList.Count == 0)
				return false;

			return true;
		}

		//获取椭圆框中的温度值
		public bool GetEllipseADs(Rectangle rect, out List<ushort> valueList)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);
			Rectangle Imagerect = new Rectangle(0, 0, width - 1, height - 1);
			rect.Intersect(Imagerect);
			valueList = new List<ushort>();
			int halfRectWidth = (rect.Width + 1) / 2;
			int halfRectHeight = (rect.Height + 1) / 2;
			double rectWidthPower = Math.Pow((double)(halfRectWidth), 2);
			double rectHeightPower = Math.Pow((double)(halfRectHeight), 2);
			double rectScale = rectWidthPower / rectHeightPower;
			// Same rows and columns as the ellipse statistics. Values come from the centre row
			// outward, each upper row before its lower mirror.
			for (int j = 0; j < halfRectHeight; j++)
			{
				double x = rectWidthPower - rectScale * Math.Pow((double)j, 2);
				if (x < 0) continue;
				int offset = (int)Math.Round(Math.Sqrt(x));
				int leftPosition = rect.X + halfRectWidth - offset;
				int rightPosition = rect.X + halfRectWidth + offset;
				int topPosition = rect.Y + halfRectHeight - j;
				int bottomPosition = rect.Y + halfRectHeight + j;
				if (leftPosition < 0) leftPosition = 0;
				if (rightPosition > width) rightPosition = width;
				if (topPosition >= 0 && topPosition < height)
					for (int i = leftPosition; i < rightPosition; i++)
						valueList.Add(Values[topPosition, i]);
				if (j > 0 && bottomPosition >= 0 && bottomPosition < height)
					for (int i = leftPosition; i < rightPosition; i++)
						valueList.Add(Values[bottomPosition, i]);
			}
			if (valueList.Count == 0) return false;
			return true;
		}

		//获取折线上的温度值
		public bool GetPolylineADs(Point[] points, out List<ushort> valueList)
		{
			valueList = new List<ushort>();
			int pointsCount = points.GetLength(0);
			if (pointsCount > 1)
			{
				for (int i = 0; i < pointsCount - 1; ++i)
				{
					// Equal neighbouring points are skipped, as in GetPolylineAD, and a vertex
					// shared by two segments adds its value twice.
					if (points[i] != points[i + 1])
					{
						List<ushort> valueListTemp = new List<ushort>();
						if (GetPolylineADs(points[i], points[i + 1], out valueListTemp))
							valueList.AddRange(valueListTemp);
					}
				}
				if (valueList.Count == 0)
					return false;
				return true;
			}
			return false;
		}

		//获取折线上的温度值
		private bool GetPolylineADs(Point startP, Point endP, out List<ushort> valueList)
		{
			int width = Values.GetLength(1);
			int height = Values.GetLength(0);

			int horizonal, xOfPoint, yOfPoint;
			float xInc, yInc, xOfFrame, yOfFrame;
			Point startPoint = new Point(startP.X, startP.Y);
			Point endPoint = new Point(endP.X, endP.Y);
			valueList = new List<ushort>();
			if (Math.Abs(endPoint.X - startPoint.X) >= (Math.Abs(endPoint.Y - startPoint.Y)))
				horizonal = Math.Abs(endPoint.X - startPoint.X);
			else
				horizonal = Math.Abs(endPoint.Y - startPoint.Y);
			xInc = (float)(endPoint.X - startPoint.X) / (float)horizonal;
			yInc = (float)(endPoint.Y - startPoint.Y) / (float)horizonal;
			int minXT = 0;
			int maxXT = horizonal;
			int minYT = 0;
			int maxYT = horizonal;
			if (xInc > float.Epsilon)
			{
				minXT = (int)Math.Ceiling(-startPoint.X / xInc);
				maxXT = (int)Math.Floor((width - startPoint.X) / xInc);
			}
			else if (xInc < -float.Epsilon)
			{
				maxXT = (int)Math.Ceiling(-startPoint.X / xInc);
				minXT = (int)Math.Floor((width - startPoint.X) / xInc);
			}
			if (yInc > float.Epsilon)
			{
				minYT = (int)Math.Ceiling(-startPoint.Y / yInc);
				maxYT = (int)Math.Floor((height - startPoint.Y) / yInc);
			}
			else if (yInc < -float.Epsilon)
			{
				maxYT = (int)Math.Ceiling(-startPoint.Y / yInc);
				minYT = (int)Math.Floor((height - startPoint.Y) / yInc);
			}
			int minT = 0;
			int maxT = horizonal;
			if (minT < minXT)
				minT = minXT;
			if (minT < minYT)
				minT = minYT;
			if (maxT > maxXT)
				maxT = maxXT;
			if (maxT > maxYT)
				maxT = maxYT;
			xOfFrame = startPoint.X + minT * xInc;
			yOfFrame = startPoint.Y + minT * yInc;
			// Same bounds and walk as the statistics overload, but zeros are kept and only
			// off-frame positions are dropped.
			for (int i = minT; i <= maxT; i++)
			{
				xOfPoint = (int)Math.Round(xOfFrame);
				yOfPoint = (int)Math.Round(yOfFrame);
				if (xOfPoint >= 0 && xOfPoint < width && yOfPoint >= 0 && yOfPoint < height)
					valueList.Add(Values[yOfPoint, xOfPoint]);

				xOfFrame += xInc;
				yOfFrame += yInc;
			}
			if (valueList.Count == 0)
				return false;

			return true;
		}

		//获取多边形框中的点
		//多边形需要先进性修正
		public bool GetPolygonADs(Point[] points, out List<ushort> valueList)
		{
			List<Point> pointList = new List<Point>();
			DrawingMath.VisiblePointInPolyngon(points, pointList);
			Rectangle Imagerect = new Rectangle(0, 0, Values.GetLength(1), Values.GetLength(0));
			valueList = new List<ushort>();
			for (int i = 0; i < pointList.Count; i++)
			{
				Point pointTemp = pointList[i];
				// Points outside the frame are skipped, as in GetPointListAD.
				if (!Imagerect.Contains(pointTemp)) continue;
				valueList.Add(Values[pointTemp.Y, pointTemp.X]);
			}
			if (valueList.Count == 0)
				return false;

			return true;
		}

		//通过原始数据，生成图片
		public static unsafe Image ToImage(Palette palette, ushort scaleMaxAD, ushort scaleMinAD, ViewType viewType, byte transparency, bool thresholdEnabled, ushort thresholdMaxAD, ushort thresholdMinAD, ushort[,] values)
		{
			int width = values.GetLength(1);
			int height = values.GetLength(0);
			// Each pixel maps linearly from [scaleMinAD, scaleMaxAD] onto palette indices
			// 0..NoOfColors−1, and values outside that range are clamped to the ends.
			switch (viewType)
			{
				case ViewType.PictureInPictureTransparency:
					//3-画中画透明
					Bitmap bitmap1 = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					BitmapData data1 = bitmap1.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					// Stride can be padded past width·4 bytes, so the pointer skips offset1 bytes
					// at each row end.
					int offset1 = data1.Stride - width * 4;
					// The ushort difference is computed as an int. Any span under 1, including
					// scaleMax at or below scaleMin, becomes 1 so the division stays defined.
					float interval1 = scaleMaxAD - scaleMinAD;
					if (interval1 < 1.0)
						interval1 = 1.0f;
					byte* ptr1 = (byte*)data1.Scan0;
					for (int i = 0; i < height; ++i)
					{
						for (int j = 0; j < width; ++j)
						{
							Single value = (Single)(values[i, j]) - scaleMinAD;
							if (value < 0)
								value = 0;
							if (value > interval1)
								value = interval1;
							// Convert.ToByte rounds halves to even: with a span of 1000 and 256
							// colours, a pixel 500 above scaleMinAD gives 500·255/1000 = 127.5, so
							// index 128. It throws OverflowException above 255.
							Byte color = Convert.ToByte(value * (palette.NoOfColors - 1) / interval1);
							if (color < 0)
								color = 0;
							if (color > palette.NoOfColors - 1)
								color = Convert.ToByte(palette.NoOfColors - 1);
							//Bgra32
							*(ptr1) = palette.Colors[color].B;
							*(ptr1 + 1) = palette.Colors[color].G;
							*(ptr1 + 2) = palette.Colors[color].R;
							*(ptr1 + 3) = transparency;
							ptr1 += 4;
						}
						ptr1 += offset1;
					}
					bitmap1.UnlockBits(data1);
					return bitmap1;
				case ViewType.PictureInPictureThreshold:
					//4 画中画阀值
					Bitmap bitmap2 = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					BitmapData data2 = bitmap2.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
					int offset2 = data2.Stride - width * 4;
					float interval2 = scaleMaxAD - scaleMinAD;
					if (interval2 < 1.0)
						interval2 = 1.0f;
					byte* ptr2 = (byte*)data2.Scan0;
					for (int i = 0; i < height; ++i)
					{
						for (int j = 0; j < width; ++j)
						{
							ushort valueOfDraw = values[i, j];
							Single value = (Single)(valueOfDraw) - scaleMinAD;
							if (value < 0f)
								value = 0f;
							if (value > interval2)
								value = interval2;
							Byte color = Convert.ToByte(value * (palette.NoOfColors - 1) / interval2);
							if (color < 0)
								color = 0;
							if (color > palette.NoOfColors - 1)
								color = Convert.ToByte(palette.NoOfColors - 1);
							Byte alpha = 255;
							if (thresholdEnabled)
							{
								// Pixels outside [thresholdMinAD, thresholdMaxAD] become fully
								// transparent. Those inside stay opaque, as do all pixels when
								// thresholdEnabled is false.
								if ((valueOfDraw > thresholdMaxAD)||(valueOfDraw < thresholdMinAD))
									alpha = 0;
							}
							//Bgra32
							*(ptr2) = palette.Colors[color].B;
							*(ptr2 + 1) = palette.Colors[color].G;
							*(ptr2 + 2) = palette.Colors[color].R;
							*(ptr2 + 3) = alpha;
							ptr2 += 4;
						}
						ptr2 += offset2;
					}
					bitmap2.UnlockBits(data2);
					return bitmap2;
				default:
					//1 红外     2 DC
					Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
					BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
					// 24-bit rows are padded to a multiple of four bytes, so a 5-pixel row of 15
					// bytes gets a Stride of 16 and an offset of 1.
					int offset = data.Stride - width * 3;
					float interval = scaleMaxAD - scaleMinAD;
					if (interval < 1.0)
						interval = 1.0f;
					byte* ptr = (byte*)data.Scan0;
					for (int i = 0; i < height; ++i)
					{
						for (int j = 0; j < width; ++j)
						{
							float value = (Single)(values[i, j]) - scaleMinAD;
							if (value < 0f)
								value = 0f;
							if (value > interval)
								value = interval;
							Byte color = Convert.ToByte(value * (palette.NoOfColors - 1) / interval);
							if (color < 0)
								color = 0;
							if (color > palette.NoOfColors - 1)
								color = Convert.ToByte(palette.NoOfColors - 1);
							//Bgr24
							*(ptr) = palette.Colors[color].B;
							*(ptr + 1) = palette.Colors[color].G;
							*(ptr + 2) = palette.Colors[color].R;
							ptr += 3;
						}
						ptr += offset;
					}
					bitmap.UnlockBits(data);
					return bitmap;
			}
		}

		/// <summary>
		/// Guards only the image cache in ToImage; the statistics cache below is filled without it.
		/// </summary>
		object FrameLock = new object();

		/// <summary>
		/// _isValid and _frameMarkerADPoint hold the whole-frame, zero-ignoring rectangle
		/// statistics once computed, and neither is reset after construction.
		/// </summary>
		bool _isValid;
		MarkerADPoint _frameMarkerADPoint;
		/// <summary>
		/// The settings the cached _image was built with, which ToImage compares to decide whether
		/// to reuse it.
		/// </summary>
		Palette _palette;
		ViewType _viewType;
		byte _transparency;
		Threshold _threshold;
		/// <summary>
		/// Also the table that TemperatureToMaxAD and TemperatureToMinAD search.
		/// </summary>
		float[] _lut;
		Image _image;
	}

	//生成图片类型
	internal sealed class IRImageMode
	{
		//红外
		public const int IR_IMAGE = 1;
		//温度
		public const int DC_IMAGE = 2;
		//复合
		public const int PICTURE_IN_PICTURE = 3;
	}
}
