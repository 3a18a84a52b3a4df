// Stand-in for Revit's API: the geometry that the command reads. Revit does not run here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public class XYZ
	{
		public XYZ() { }

		public XYZ(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; private set; }

		public double Y { get; private set; }

		public double Z { get; private set; }

		public double this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
				}
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public static XYZ operator +(XYZ a, XYZ b)
		{
			return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static XYZ operator -(XYZ a, XYZ b)
		{
			return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static XYZ operator /(XYZ a, double d)
		{
			return new XYZ(a.X / d, a.Y / d, a.Z / d);
		}
	}

	/// <summary>
	/// A bound curve. Its ends are the first and last points of its tessellation.
	/// </summary>
	public abstract class Curve
	{
		public bool IsBound
		{
			get { return true; }
		}

		public abstract IList<XYZ> Tessellate();

		public XYZ get_EndPoint(int index)
		{
			IList<XYZ> points = Tessellate();
			return index == 0 ? points[0] : points[points.Count - 1];
		}
	}

	public class Line : Curve
	{
		private XYZ start, end;

		public Line(XYZ start, XYZ end)
		{
			this.start = start;
			this.end = end;
		}

		public override IList<XYZ> Tessellate()
		{
			return new List<XYZ> { start, end };
		}
	}

	/// <summary>
	/// An arc in the horizontal plane of its centre, from startAngle to endAngle (radians);
	/// an end angle below the start one runs clockwise.
	/// </summary>
	public class Arc : Curve
	{
		private XYZ center;
		private double startAngle, endAngle;

		public Arc(XYZ center, double radius, double startAngle, double endAngle)
		{
			this.center = center;
			Radius = radius;
			this.startAngle = startAngle;
			this.endAngle = endAngle;
		}

		public double Radius { get; private set; }

		/// <summary>
		/// Points at equal angle steps of at most 10 degrees, both ends included.
		/// </summary>
		public override IList<XYZ> Tessellate()
		{
			int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(endAngle - startAngle) / (Math.PI / 18) - 1e-9));
			List<XYZ> points = new List<XYZ>();
			for (int i = 0; i <= steps; i++)
			{
				double a = startAngle + (endAngle - startAngle) * i / steps;
				points.Add(new XYZ(center.X + Radius * Math.Cos(a), center.Y + Radius * Math.Sin(a), center.Z));
			}
			return points;
		}
	}

	public class CurveArray : IEnumerable
	{
		private List<Curve> curves = new List<Curve>();

		public int Size
		{
			get { return curves.Count; }
		}

		public Curve get_Item(int index)
		{
			return curves[index];
		}

		public void Append(Curve curve)
		{
			curves.Add(curve);
		}

		public IEnumerator GetEnumerator()
		{
			return curves.GetEnumerator();
		}
	}

	public class Profile
	{
		public Profile()
		{
			Curves = new CurveArray();
		}

		public CurveArray Curves { get; private set; }
	}
}
