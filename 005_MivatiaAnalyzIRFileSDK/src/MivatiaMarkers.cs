/*
 * Models the measurement markers placed on an image. An abstract base holds the name and
 * emissivity settings shared by every marker, and each subclass adds its own geometry and reports
 * a fixed MivatiaMarkerType. All values enter through constructor chains that pass name and
 * emissivity up to the base. After construction only Name can change, through its internal setter.
 * Polyline and polygon markers keep the caller's Point array reference as given, so later edits to
 * that array show through the marker. The delta marker has no shape beyond one point and refers to
 * two other markers by name.
 */
using System.Drawing;

namespace Mivatia.AnalyzIRFileSDK
{
	public abstract class MivatiaMarker
	{
		private string _Name;
		private bool _IndependentEmissivity;
		private float _Emissivity;

		/// <summary>
		/// Nothing is validated here, so a null name or any emissivity value is stored exactly as
		/// passed.
		/// </summary>
		public MivatiaMarker (string name, bool independentEmissivity, float emissivity)
		{
			Name = name;
			IndependentEmissivity = independentEmissivity;
			Emissivity = emissivity;
		}

		public string Name
		{
			get
			{
				return _Name;
			}
			// The internal setter lets code in this assembly rename a marker after creation, while
			// the emissivity values stay fixed.
			internal set
			{
				_Name = value;
			}
		}

		public bool IndependentEmissivity
		{
			get
			{
				return _IndependentEmissivity;
			}
			private set
			{
				_IndependentEmissivity = value;
			}
		}

		public float Emissivity
		{
			get
			{
				return _Emissivity;
			}
			private set
			{
				_Emissivity = value;
			}
		}

		/// <summary>
		/// Each subclass returns one constant here, so callers can tell marker kinds apart through
		/// this value.
		/// </summary>
		public abstract MivatiaMarkerType MarkerType { get; }

		/// <summary>
		/// Временно. Пока что не нужно создавать маркер, никакой серьезной операции не выполняется.
		/// </summary>
		public void BeginRotate ()
		{
		}

		/// <summary>
		/// Временно. Пока что не нужно создавать маркер, никакой серьезной операции не выполняется.
		/// </summary>
		public void EndRotate ()
		{
		}
	}

	/// <summary>
	/// A marker tied to a single image point.
	/// </summary>
	public class MivatiaSpotMarker : MivatiaMarker
	{
		private Point _Point;

		public MivatiaSpotMarker (string name, bool independentEmissivity, float emissivity, Point point)
		: base (name, independentEmissivity, emissivity)
		{
			Point = point;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Spot;
			}
		}

		public Point Point
		{
			get
			{
				return _Point;
			}
			private set
			{
				_Point = value;
			}
		}
	}

	/// <summary>
	/// A marker covering an axis-aligned area given as a Rectangle.
	/// </summary>
	public class MivatiaRectangleMarker : MivatiaMarker
	{
		private Rectangle _Rectangle;

		public MivatiaRectangleMarker (string name, bool independentEmissivity, float emissivity, Rectangle rectangle)
		: base (name, independentEmissivity, emissivity)
		{
			Rectangle = rectangle;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Rectangle;
			}
		}

		public Rectangle Rectangle
		{
			get
			{
				return _Rectangle;
			}
			private set
			{
				_Rectangle = value;
			}
		}
	}

	/// <summary>
	/// Holds the same Rectangle data as MivatiaRectangleMarker and differs from it only in the
	/// MarkerType it reports.
	/// </summary>
	public class MivatiaEllipseMarker : MivatiaMarker
	{
		private Rectangle _Rectangle;

		/// <summary>
		/// The ellipse is described by a Rectangle, the same type MivatiaRectangleMarker uses.
		/// </summary>
		public MivatiaEllipseMarker (string name, bool independentEmissivity, float emissivity, Rectangle rectangle)
		: base (name, independentEmissivity, emissivity)
		{
			Rectangle = rectangle;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Ellipse;
			}
		}

		public Rectangle Rectangle
		{
			get
			{
				return _Rectangle;
			}
			private set
			{
				_Rectangle = value;
			}
		}
	}

	public class MivatiaPolylineMarker : MivatiaMarker
	{
		private Point[] _Points;

		/// <summary>
		/// The array is stored, not copied, and null or empty arrays are accepted as they are.
		/// </summary>
		public MivatiaPolylineMarker (string name, bool independentEmissivity, float emissivity, Point[] points)
		: base (name, independentEmissivity, emissivity)
		{
			Points = points;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Polyline;
			}
		}

		public Point[] Points
		{
			get
			{
				return _Points;
			}
			private set
			{
				_Points = value;
			}
		}
	}

	/// <summary>
	/// Carries the same Point array data as MivatiaPolylineMarker, and only MarkerType tells the
	/// two apart.
	/// </summary>
	public class MivatiaPolygonMarker : MivatiaMarker
	{
		private Point[] _Points;

		public MivatiaPolygonMarker (string name, bool independentEmissivity, float emissivity, Point[] points)
		: base (name, independentEmissivity, emissivity)
		{
			Points = points;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Polygon;
			}
		}

		public Point[] Points
		{
			get
			{
				return _Points;
			}
			private set
			{
				_Points = value;
			}
		}
	}

	public class MivatiaDeltaMarker : MivatiaMarker
	{
		private MivatiaDeltaMarkerType _DeltaMarkerType;
		/// <summary>
		/// Only the name is kept, not a reference to the marker, and nothing here checks that a
		/// marker with this name exists.
		/// </summary>
		private string _Marker1Name;
		private MivatiaTemperatureType _Marker1TemperatureType;
		private string _Marker2Name;
		private MivatiaTemperatureType _Marker2TemperatureType;
		/// <summary>
		/// Stored as supplied; nothing in this class computes it from the two named markers.
		/// </summary>
		private float _Temperature;
		private Point _Point;

		/// <summary>
		/// Passes false and 1 to the base, so a delta marker never has independent emissivity and
		/// always reports emissivity 1, whatever its two source markers use.
		/// </summary>
		public MivatiaDeltaMarker (string name, MivatiaDeltaMarkerType deltaType, string marker1Name, MivatiaTemperatureType marker1TemperatureType, string marker2Name, MivatiaTemperatureType marker2TemperatureType, float temperature, Point point)
		: base (name, false, 1)
		{
			DeltaMarkerType = deltaType;
			Marker1Name = marker1Name;
			Marker1TemperatureType = marker1TemperatureType;
			Marker2Name = marker2Name;
			Marker2TemperatureType = marker2TemperatureType;
			Temperature = temperature;
			Point = point;
		}

		public override MivatiaMarkerType MarkerType
		{
			get
			{
				return MivatiaMarkerType.Delta;
			}
		}

		public MivatiaDeltaMarkerType DeltaMarkerType
		{
			get
			{
				return _DeltaMarkerType;
			}
			private set
			{
				_DeltaMarkerType = value;
			}
		}

		public string Marker1Name
		{
			get
			{
				return _Marker1Name;
			}
			private set
			{
				_Marker1Name = value;
			}
		}

		public MivatiaTemperatureType Marker1TemperatureType
		{
			get
			{
				return _Marker1TemperatureType;
			}
			private set
			{
				_Marker1TemperatureType = value;
			}
		}

		public string Marker2Name
		{
			get
			{
				return _Marker2Name;
			}
			private set
			{
				_Marker2Name = value;
			}
		}

		public MivatiaTemperatureType Marker2TemperatureType
		{
			get
			{
				return _Marker2TemperatureType;
			}
			private set
			{
				_Marker2TemperatureType = value;
			}
		}

		public float Temperature
		{
			get
			{
				return _Temperature;
			}
			private set
			{
				_Temperature = value;
			}
		}

		public Point Point
		{
			get
			{
				return _Point;
			}
			private set
			{
				_Point = value;
			}
		}
	}
}
