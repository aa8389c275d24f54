// Stand-in for the Revit API, not the real thing: ids, points, boxes, locations and curves held
// as plain values. There is no geometry engine and elements hold no geometry (no solids): what
// the add-in reads is what was put in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class ElementId : IEquatable<ElementId>
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);

		public ElementId(int id) { IntegerValue = id; }
		internal ElementId(BuiltInCategory bic) { IntegerValue = (int)bic; }

		public int IntegerValue { get; }

		public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
		public override bool Equals(object obj) => Equals(obj as ElementId);
		public override int GetHashCode() => IntegerValue;
		public override string ToString() => IntegerValue.ToString();

		public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(ElementId a, ElementId b) => !(a == b);
	}

	public class XYZ
	{
		public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

		public double X { get; }
		public double Y { get; }
		public double Z { get; }
	}

	public class BoundingBoxXYZ
	{
		public BoundingBoxXYZ() { }
		internal BoundingBoxXYZ(XYZ min, XYZ max) { Min = min; Max = max; }

		public XYZ Min { get; set; }
		public XYZ Max { get; set; }
	}

	public abstract class Location { }

	public class LocationPoint : Location
	{
		public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
		public XYZ Point { get; }
		/// <summary>Radians, as put in.</summary>
		public double Rotation { get; }
	}

	public class LocationCurve : Location
	{
		public LocationCurve(Curve curve) { Curve = curve; }
		public Curve Curve { get; }
	}

	public abstract class GeometryObject { }

	public abstract class Curve : GeometryObject
	{
		public abstract XYZ GetEndPoint(int index);
	}

	public class Line : Curve
	{
		private readonly XYZ _start, _end;
		private Line(XYZ start, XYZ end) { _start = start; _end = end; }
		public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
		public override XYZ GetEndPoint(int index)
		{
			if(index == 0) return _start;
			if(index == 1) return _end;
			throw new ArgumentOutOfRangeException(nameof(index));
		}
	}

	public class CurveArray : IEnumerable<Curve>
	{
		private readonly List<Curve> _curves = new List<Curve>();
		public void Append(Curve c) => _curves.Add(c);
		internal int Size => _curves.Count;
		public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	/// <summary>Elements hold no geometry here, so no solid is ever made.</summary>
	public class Solid : GeometryObject
	{
		private Solid() { }
	}

	/// <summary>Elements hold no geometry here (get_Geometry and ClosedShell return null), so none is ever made.</summary>
	public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
	{
		private GeometryElement() { }

		public BoundingBoxXYZ GetBoundingBox() => null;
		public IEnumerator<GeometryObject> GetEnumerator() => Enumerable.Empty<GeometryObject>().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Options
	{
		public bool IncludeNonVisibleObjects { get; set; }
	}

	public class Color
	{
		public Color(byte red, byte green, byte blue) { }
	}

	public class ElementSet : IEnumerable
	{
		private readonly List<Element> _items = new List<Element>();
		public bool Insert(Element e)
		{
			if(_items.Contains(e)) return false;
			_items.Add(e);
			return true;
		}
		public IEnumerator GetEnumerator() => _items.GetEnumerator();
	}
}
