// Stand-in for Revit itself: builds one small model with the Revit API stand-in (in feet, as
// Revit does, with metric display units) and runs the command on it the way Revit does.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RevitToSCAD2012O;

namespace RevitHost
{
	public static class Program
	{
		/// <summary>
		/// Runs the command on the model; the arguments name the elements to select.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Console.WriteLine(Run(BuildModel(), args));
		}

		/// <summary>
		/// Selects the named elements, in that order, and calls Execute as Revit does.
		/// </summary>
		public static Result Run(Document doc, params string[] selected)
		{
			UIDocument uiDocument = new UIDocument(doc);
			foreach (string name in selected)
			{
				FilteredElementIterator iter = new FilteredElementCollector(doc).OfClass(typeof(Element)).GetElementIterator();
				while (iter.MoveNext())
					if (iter.Current.Name == name)
						uiDocument.Selection.Elements.Insert(iter.Current);
			}
			string message = "";
			return new ExportToSCADCommand().Execute(new ExternalCommandData(new UIApplication(uiDocument)), ref message, new ElementSet());
		}

		public static Document BuildModel()
		{
			Document doc = new Document();
			doc.DisplayUnitSystem = DisplayUnit.METRIC;
			// Moduli per foot and unit weight per square foot, as Revit keeps them internally.
			Material concrete = NewMaterial(doc, "Concrete", 9.144e9, 2322.576, 0.2);
			Material steel = NewMaterial(doc, "Steel", 6.096e10, 7292.88864, 0.3);
			steel.Parameters.RemoveAt(6); // no third Poisson ratio: written as -1

			XYZ b0 = new XYZ(0, 0, 10), b1 = new XYZ(20, 0, 10);
			NewFrame(doc, "Beam B1", StructuralType.Beam, new LocationCurve { Curve = new Line(b0, b1) }, new Line(b0, b1),
				Section(Loop(new XYZ(-0.5, 0.75, 0), new XYZ(0.5, 0.75, 0), new XYZ(0.5, -0.75, 0), new XYZ(-0.5, -0.75, 0))), concrete);
			NewFrame(doc, "Column C1", StructuralType.Column, new LocationPoint { Rotation = Math.PI / 6 }, new Line(new XYZ(20, 0, 0), b1),
				Section(Loop(new XYZ(-0.5, 0.6, 0), new XYZ(0.5, 0.6, 0), new XYZ(0.5, 0.5, 0), new XYZ(0.03, 0.5, 0),
					new XYZ(0.03, -0.5, 0), new XYZ(0.5, -0.5, 0), new XYZ(0.5, -0.6, 0), new XYZ(-0.5, -0.6, 0),
					new XYZ(-0.5, -0.5, 0), new XYZ(-0.03, -0.5, 0), new XYZ(-0.03, 0.5, 0), new XYZ(-0.5, 0.5, 0))), steel);
			XYZ x0 = new XYZ(0, 0, 0);
			NewFrame(doc, "Brace X1", StructuralType.Brace, new LocationCurve { Curve = new Line(x0, b1) }, new Line(x0, b1),
				Section(new Curve[] { new Arc(x0, 0.25, 0, -2 * Math.PI), new Arc(x0, 0.2, 0, -2 * Math.PI) }), steel);
			doc.Add(new FamilyInstance { Name = "Table T1", StructuralType = StructuralType.NonStructural });

			List<Curve> outline = Loop(new XYZ(0, 10, 0), new XYZ(20, 10, 0), new XYZ(20, 10, 10), new XYZ(0, 10, 10));
			outline.AddRange(Loop(new XYZ(5, 10, 2), new XYZ(9, 10, 2), new XYZ(9, 10, 7), new XYZ(5, 10, 7)));
			NewWall(doc, "Wall W1", 0.8, concrete, outline);
			NewWall(doc, "Wall W2", 0.8, concrete, ArcWall(new XYZ(30, 0, 0), 10, Math.PI, Math.PI / 2, 10));

			outline = Loop(new XYZ(0, 0, 10), new XYZ(20, 0, 10), new XYZ(20, 10, 10), new XYZ(0, 10, 10));
			outline.AddRange(Loop(new XYZ(8, 4, 10), new XYZ(12, 4, 10), new XYZ(12, 6, 10), new XYZ(8, 6, 10)));
			NewFloor(doc, "Floor F1", 0.6, concrete, outline);
			return doc;
		}

		/// <summary>
		/// A closed polygon of lines through the corners.
		/// </summary>
		public static List<Curve> Loop(params XYZ[] corners)
		{
			List<Curve> loop = new List<Curve>();
			for (int i = 0; i < corners.Length; i++)
				loop.Add(new Line(corners[i], corners[(i + 1) % corners.Length]));
			return loop;
		}

		/// <summary>
		/// The outline of a wall along a horizontal arc: bottom arc, the end edge, top arc back,
		/// the start edge.
		/// </summary>
		public static List<Curve> ArcWall(XYZ center, double radius, double startAngle, double endAngle, double height)
		{
			XYZ up = new XYZ(0, 0, height);
			Arc bottom = new Arc(center, radius, startAngle, endAngle);
			Arc top = new Arc(center + up, radius, endAngle, startAngle);
			return new List<Curve> { bottom, new Line(bottom.get_EndPoint(1), top.get_EndPoint(0)), top, new Line(top.get_EndPoint(1), bottom.get_EndPoint(0)) };
		}

		public static Profile Section(IEnumerable<Curve> curves)
		{
			Profile profile = new Profile();
			foreach (Curve curve in curves)
				profile.Curves.Append(curve);
			return profile;
		}

		public static Material NewMaterial(Document doc, string name, double young, double unitWeight, double poisson)
		{
			Material material = doc.Add(new Material { Name = name });
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD1, young));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD2, young));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_YOUNG_MOD3, young));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_UNIT_WEIGHT, unitWeight));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD1, poisson));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD2, poisson));
			material.Parameters.Add(new Parameter(BuiltInParameter.PHY_MATERIAL_PARAM_POISSON_MOD3, poisson));
			return material;
		}

		/// <summary>
		/// A beam, brace or column (or any family instance) on the axis, with its section and the
		/// material in its "Beam Material" or "Column Material" parameter.
		/// </summary>
		public static FamilyInstance NewFrame(Document doc, string name, StructuralType type, Location location, Curve axis, Profile section, Material material)
		{
			FamilyInstance frame = doc.Add(new FamilyInstance { Name = name, StructuralType = type, Location = location });
			frame.Parameters.Add(new Parameter(type == StructuralType.Column ? "Column Material" : "Beam Material", material.Id));
			frame.SetAnalyticalModel(new AnalyticalModel(new Curve[] { axis }, section));
			return frame;
		}

		public static Wall NewWall(Document doc, string name, double width, Material material, IEnumerable<Curve> outline)
		{
			Wall wall = doc.Add(new Wall { Name = name, Width = width, WallType = Layered(new WallType(), material) });
			wall.SetAnalyticalModel(new AnalyticalModel(outline, null));
			return wall;
		}

		public static Floor NewFloor(Document doc, string name, double thickness, Material material, IEnumerable<Curve> outline)
		{
			Floor floor = doc.Add(new Floor { Name = name, FloorType = Layered(new FloorType(), material) });
			floor.Parameters.Add(new Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, thickness));
			floor.SetAnalyticalModel(new AnalyticalModel(outline, null));
			return floor;
		}

		private static T Layered<T>(T type, Material material) where T : HostObjAttributes
		{
			type.SetCompoundStructure(new CompoundStructure(new CompoundStructureLayer { MaterialId = material.Id }));
			return type;
		}
	}
}
