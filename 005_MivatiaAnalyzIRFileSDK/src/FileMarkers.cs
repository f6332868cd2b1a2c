/*
 * Plain data holders for markers read from an IR file and for the temperature and raw AD extremes
 * measured inside them. FileMarker carries a name and an emissivity setting, and each subclass
 * reports a fixed FileMarkerType and adds its own geometry, so callers can switch on MarkerType
 * and cast to reach that geometry. A delta marker has no area of its own but names two other
 * markers and a temperature type for each. The four structs pair pixel coordinates with a float
 * temperature or a ushort AD value, and group a maximum, a minimum and an average.
 */
using System.Drawing;

namespace Mivatia.AnalyzIRFileSDK
{
	/// <summary>
	/// Setters are private, so a marker's values are fixed once it is constructed.
	/// </summary>
	internal abstract class FileMarker
	{
		/// <summary>
		/// Each subclass returns one constant here, which is the only way to tell the kinds apart
		/// through a base reference.
		/// </summary>
		public abstract FileMarkerType MarkerType { get; }

		public FileMarker(string name, bool independentEmissivity, float emissivity)
		{
			Name = name;
			IndependentEmissivity = independentEmissivity;
			Emissivity = emissivity;
		}

		public string Name { get; private set; }
		public bool IndependentEmissivity { get; private set; }
		public float Emissivity { get; private set; }
	}

	internal class FileMarkerSpot : FileMarker
	{
		public FileMarkerSpot(string name, bool independentEmissivity, float emissivity, Point point) : base(name, independentEmissivity, emissivity)
		{
			Point = point;
		}

		public override FileMarkerType MarkerType//vrati znak "Bod"
		{
			get { return FileMarkerType.Spot; }
		}
		public Point Point { get; private set; }
	}

	internal class FileMarkerRectangle : FileMarker
	{
		public FileMarkerRectangle(string name, bool independentEmissivity, float emissivity, Rectangle rectangle) : base(name, independentEmissivity, emissivity)
		{
			Rectangle = rectangle;
		}

		public override FileMarkerType MarkerType
		{
			get { return FileMarkerType.Rectangle; }
		}
		public Rectangle Rectangle { get; private set; }
	}

	/// <summary>
	/// Same shape as FileMarkerRectangle, a single Rectangle; the two differ only in the MarkerType
	/// they report.
	/// </summary>
	internal class FileMarkerEllipse : FileMarker
	{
		public FileMarkerEllipse(string name, bool independentEmissivity, float emissivity, Rectangle rectangle) : base(name, independentEmissivity, emissivity)
		{
			Rectangle = rectangle;
		}

		public override FileMarkerType MarkerType
		{
			get { return FileMarkerType.Ellipse; }
		}
		public Rectangle Rectangle { get; private set; }
	}

	internal class FileMarkerPolyline : FileMarker
	{
		public FileMarkerPolyline(string name, bool independentEmissivity, float emissivity, Point[] points) : base(name, independentEmissivity, emissivity)
		{
			// The array is kept as passed, not copied, so later changes the caller makes to it
			// show through Points.
			Points = points;
		}

		public override FileMarkerType MarkerType
		{
			get { return FileMarkerType.Polyline; }
		}
		public Point[] Points { get; private set; }
	}

	internal class FileMarkerPolygon : FileMarker
	{
		/// <summary>
		/// Stored exactly like FileMarkerPolyline; only MarkerType differs.
		/// </summary>
		public FileMarkerPolygon(string name, bool independentEmissivity, float emissivity, Point[] points) : base(name, independentEmissivity, emissivity)
		{
			Points = points;
		}

		public override FileMarkerType MarkerType
		{
			get { return FileMarkerType.Polygon; }
		}
		public Point[] Points { get; private set; }
	}

	internal class FileMarkerDelta : FileMarker
	{
		/// <summary>
		/// A delta marker always reports IndependentEmissivity false and Emissivity 1.0. Its two
		/// source markers are referenced only by name strings, and nothing here checks that markers
		/// with those names exist.
		/// </summary>
		public FileMarkerDelta(string name, DeltaMarkerType deltaType, string marker1Name, TemperatureType marker1TemperatureType, string marker2Name, TemperatureType marker2TemperatureType, float temperature, Point point) : base(name, false, 1.0f)
		{
			this.DeltaMarkerType = deltaType;
			Marker1Name = marker1Name;
			Marker1TemperatureType = marker1TemperatureType;
			Marker2Name = marker2Name;
			Marker2TemperatureType = marker2TemperatureType;
			Temperature = temperature;
			Point = point;
		}

		public override FileMarkerType MarkerType
		{
			get { return FileMarkerType.Delta; }
		}

		public DeltaMarkerType DeltaMarkerType { get; private set; }

		public string Marker1Name { get; private set; }

		public TemperatureType Marker1TemperatureType { get; private set; }

		public string Marker2Name { get; private set; }

		public TemperatureType Marker2TemperatureType { get; private set; }

		public float Temperature { get; private set; }

		public Point Point { get; private set; }
	}

	internal struct TemperaturePoint
	{
		/// <summary>
		/// Empty is all zeros, so it compares equal by value to a genuine reading of 0 at (0,0).
		/// </summary>
		public static readonly TemperaturePoint Empty = new TemperaturePoint(0, 0, 0.0f);

		/// <summary>
		/// Chaining to this() zero-initialises the struct first, which C# requires before
		/// auto-properties can be assigned in a struct constructor.
		/// </summary>
		public TemperaturePoint(int x, int y, float value) : this()
		{
			this.X = x;
			this.Y = y;
			this.Value = value;
		}

		public int X { get; set; }
		public int Y { get; set; }
		public float Value { get; set; }
	}

	internal struct MarkerTemperaturePoint
	{
		public static readonly MarkerTemperaturePoint Empty = new MarkerTemperaturePoint(TemperaturePoint.Empty, TemperaturePoint.Empty, 0);

		/// <summary>
		/// Max and Min each hold a location with its value; Avg has no location.
		/// </summary>
		public MarkerTemperaturePoint(TemperaturePoint max, TemperaturePoint min, float avg) : this()
		{
			Max = max;
			Min = min;
			Avg = avg;
		}

		public TemperaturePoint Max { get; set; }
		public TemperaturePoint Min { get; set; }
		public float Avg { get; set; }
	}

	internal struct ADPoint
	{
		public static readonly ADPoint Empty = new ADPoint(0, 0, 0);

		/// <summary>
		/// Value is a ushort, so raw AD readings range from 0 to 65535, unlike the float
		/// temperature in TemperaturePoint.
		/// </summary>
		public ADPoint(int x, int y, ushort value) : this()
		{
			this.X = x;
			this.Y = y;
			this.Value = value;
		}

		public int X { get; set; }
		public int Y { get; set; }
		public ushort Value { get; set; }
	}

	internal struct MarkerADPoint
	{
		public static readonly MarkerADPoint Empty = new MarkerADPoint(ADPoint.Empty, ADPoint.Empty, 0);

		/// <summary>
		/// Avg is also a ushort, so any fractional average has to be rounded or truncated by
		/// whoever builds this struct.
		/// </summary>
		public MarkerADPoint(ADPoint max, ADPoint min, ushort avg) : this()
		{
			Max = max;
			Min = min;
			Avg = avg;
		}

		public ADPoint Max { get; set; }
		public ADPoint Min { get; set; }
		public ushort Avg { get; set; }
	}
}
