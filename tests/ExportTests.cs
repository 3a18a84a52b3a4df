/*
 * Runs the export command end to end through the host's Program.Run and checks the lines of the
 * file it writes. Export answers each dialog from a WinForms timer, which can only tick while the
 * command's forms keep messages flowing, so the tests share open forms and run one at a time.
 * Models are built in feet and the expected numbers are metres: 20 ft gives 6.096 and 10 ft gives
 * 3.048. Each test instance gets its own temporary file, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using RevitHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RevitToSCAD2012O.Tests
{
	public class ExportTests : IDisposable
	{
		/// <summary>
		/// Expected material line for the Concrete material. 9.144e9 per foot divided by 0.3048
		/// gives 3e10. 2322.576 per square foot divided by 0.3048 squared gives 25000. The three
		/// Poisson ratios and a trailing space follow.
		/// </summary>
		private const string Concrete = "30000000000.000000000 30000000000.000000000 30000000000.000000000 25000.000000000 0.200000000 0.200000000 0.200000000 ";

		private string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".r2s");
		private string saveButton = "Save";
		/// <summary>
		/// Counts the Form1 dialogs answered; the curved-wall test expects one for two walls.
		/// </summary>
		private int optionsShown;

		public void Dispose()
		{
			// File.Delete does nothing when the file is missing, so this also holds after a
			// cancelled save.
			File.Delete(path);
		}

		/// <summary>
		/// Runs the command as the host does, answering its dialogs: the Save dialog gets the path
		/// and saveButton, Form1 gets OK.
		/// </summary>
		private Result Export(Document doc, params string[] selected)
		{
			Form answered = null;
			Timer timer = new Timer();
			timer.Interval = 200;
			timer.Tick += delegate
			{
				// Only the topmost open form is answered, and only once: while it is still the
				// last one answered, the tick waits for a new form.
				if (Application.OpenForms.Count == 0 || Application.OpenForms[Application.OpenForms.Count - 1] == answered)
					return;
				answered = Application.OpenForms[Application.OpenForms.Count - 1];
				List<Control> controls = All(answered).ToList();
				// A Form1 is accepted with its default values. Any other form is taken as the save
				// dialog: its focused combo box gets the path before the button labelled
				// saveButton is clicked.
				if (answered is Form1)
					optionsShown++;
				else
					controls.OfType<ComboBox>().First(c => c.Focused).Text = path;
				string button = answered is Form1 ? "OK" : saveButton;
				controls.OfType<Button>().First(b => b.Text == button).PerformClick();
			};
			timer.Start();
			try
			{
				return Program.Run(doc, selected);
			}
			finally
			{
				// Disposing stops the timer, so it cannot tick into a later test.
				timer.Dispose();
			}
		}

		private static IEnumerable<Control> All(Control parent)
		{
			// Depth-first, each control before its children, so nested buttons and combo boxes are
			// found too.
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control child in All(c))
					yield return child;
			}
		}

		private static double[] Numbers(string line)
		{
			// Splits on single spaces, so it suits point lines only: a trailing space like the
			// material line's yields an empty piece that double.Parse rejects.
			return line.Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		}

		/// <summary>
		/// A beam, a wall and a floor, added to the document in the reverse of the export order.
		/// </summary>
		private static Document BeamWallFloor()
		{
			// Ids follow adding order: material 1, floor 2, wall 3, beam 4. The expected output
			// therefore shows records ordered by kind, not by id.
			Document doc = new Document();
			Material concrete = Program.NewMaterial(doc, "Concrete", 9.144e9, 2322.576, 0.2);
			XYZ b0 = new XYZ(0, 0, 10), b1 = new XYZ(20, 0, 10);
			Program.NewFloor(doc, "Floor F1", 0.6, concrete, Program.Loop(b0, b1, new XYZ(20, 10, 10), new XYZ(0, 10, 10)));
			Program.NewWall(doc, "Wall W1", 0.8, concrete, Program.Loop(new XYZ(0, 10, 0), new XYZ(20, 10, 0), new XYZ(20, 10, 10), new XYZ(0, 10, 10)));
			Program.NewFrame(doc, "Beam B1", StructuralType.Beam, new LocationCurve { Curve = new Line(b0, b1) }, new Line(b0, b1),
				Program.Section(Program.Loop(new XYZ(-0.5, 0.75, 0), new XYZ(0.5, 0.75, 0), new XYZ(0.5, -0.75, 0), new XYZ(-0.5, -0.75, 0))), concrete);
			return doc;
		}

		[Fact]
		public void WholeModelIsExportedAsFramesThenWallsThenFloors()
		{
			Assert.Equal(Result.Succeeded, Export(BeamWallFloor()));

			// A frame record takes seven lines: tag, both ends, section code, angle, section
			// sizes, material and name. The 1 by 1.5 ft section gives 0.3048 0.4572, the wall's
			// 0.8 ft width gives 0.24384, and the floor's 0.6 ft thickness gives 0.18288. The 0
			// after each point list is the hole count, as the floor-hole test shows.
			Assert.Equal(new[] {
				"#0", "0.000000000 0.000000000 3.048000000 6.096000000 0.000000000 3.048000000",
				"0", "0.00000", "0.304800000 0.457200000", Concrete, "Beam B1",
				"#3", "4", "0.000000000 3.048000000 0.000000000", "6.096000000 3.048000000 0.000000000",
				"6.096000000 3.048000000 3.048000000", "0.000000000 3.048000000 3.048000000",
				"0", "Wall W1", "0.243840000", Concrete,
				"#2", "4", "0.000000000 0.000000000 3.048000000", "6.096000000 0.000000000 3.048000000",
				"6.096000000 3.048000000 3.048000000", "0.000000000 3.048000000 3.048000000",
				"0", "Floor F1", "0.182880000", Concrete }, File.ReadAllLines(path));
		}

		[Fact]
		public void SelectionIsExportedAloneInSelectionOrder()
		{
			Assert.Equal(Result.Succeeded, Export(BeamWallFloor(), "Floor F1", "Beam B1"));

			// Selection order, floor before beam, replaces the frames-walls-floors order of a
			// whole-model export.
			Assert.Equal(new[] { "#2", "#0" }, File.ReadAllLines(path).Where(l => l.StartsWith("#")));
		}

		[Fact]
		public void CancelledSaveWritesNoFile()
		{
			saveButton = "Cancel";

			Assert.Equal(Result.Cancelled, Export(BeamWallFloor()));

			Assert.False(File.Exists(path));
		}

		[Fact]
		public void CurvedWallsAreWrittenAsQuadsAlongTheArcAfterOneOptionsDialog()
		{
			Document doc = new Document();
			Material concrete = Program.NewMaterial(doc, "Concrete", 9.144e9, 2322.576, 0.2);
			Program.NewWall(doc, "Wall W2", 0.8, concrete, Program.ArcWall(new XYZ(30, 0, 0), 10, Math.PI, Math.PI / 2, 10));
			Program.NewWall(doc, "Wall W3", 0.8, concrete, Program.ArcWall(new XYZ(30, 0, 0), 10, Math.PI, Math.PI / 2, 10));

			Assert.Equal(Result.Succeeded, Export(doc));

			Assert.Equal(1, optionsShown);
			string[] lines = File.ReadAllLines(path);
			List<int> records = Enumerable.Range(0, lines.Length).Where(i => lines[i] == "#3").ToList();
			// Nine quads per wall, matching the stub's tessellation of the 90-degree arc from pi
			// to pi/2 into nine 10-degree steps.
			Assert.Equal(18, records.Count);
			foreach (int r in records)
			{
				Assert.Equal("4", lines[r + 1]);
				double[][] quad = Enumerable.Range(r + 2, 4).Select(i => Numbers(lines[i])).ToArray();
				foreach (double[] p in quad)
					Assert.Equal(3.048, Math.Sqrt((p[0] - 9.144) * (p[0] - 9.144) + p[1] * p[1]), 6);
				// Each quad runs top, top, bottom, bottom, with corners 1 and 2, and corners 0 and
				// 3, on the same vertical line.
				Assert.Equal(new[] { 3.048, 3.048, 0, 0 }, quad.Select(p => p[2]));
				Assert.Equal(quad[1].Take(2), quad[2].Take(2));
				Assert.Equal(quad[0].Take(2), quad[3].Take(2));
			}
			// The first quad starts at angle pi, (20, 0, 10) ft, and the ninth reaches pi/2, (30,
			// 10, 10) ft, so records 0 to 8 belong to the first wall.
			Assert.Equal("6.096000000 0.000000000 3.048000000", lines[records[0] + 2]);
			Assert.Equal("9.144000000 3.048000000 3.048000000", lines[records[8] + 3]);
		}

		[Fact]
		public void SectionsAreWrittenByShape()
		{
			Document doc = new Document();
			Material concrete = Program.NewMaterial(doc, "Concrete", 9.144e9, 2322.576, 0.2);
			Material noWeight = Program.NewMaterial(doc, "No weight", 9.144e9, 2322.576, 0.2);
			// Index 3 is the unit weight parameter, so this material's line gets -1 in its place.
			noWeight.Parameters.RemoveAt(3);
			XYZ b0 = new XYZ(0, 0, 10), b1 = new XYZ(20, 0, 10);
			Location axis = new LocationCurve { Curve = new Line(b0, b1) };
			Program.NewFrame(doc, "Rectangle", StructuralType.Beam, axis, new Line(b0, b1),
				Program.Section(Program.Loop(new XYZ(-0.5, -0.75, 0), new XYZ(-0.5, 0.75, 0), new XYZ(0.5, 0.75, 0), new XYZ(0.5, -0.75, 0))), concrete);
			Program.NewFrame(doc, "Pipe", StructuralType.Brace, axis, new Line(b0, b1),
				Program.Section(new Curve[] { new Arc(b0, 0.2, 0, -2 * Math.PI), new Arc(b0, 0.25, 0, -2 * Math.PI) }), concrete);
			Program.NewFrame(doc, "T", StructuralType.Beam, axis, new Line(b0, b1),
				Program.Section(Program.Loop(new XYZ(0.04, -0.4, 0), new XYZ(-0.04, -0.4, 0), new XYZ(-0.04, 0.3, 0), new XYZ(-0.5, 0.3, 0),
					new XYZ(-0.5, 0.4, 0), new XYZ(0.5, 0.4, 0), new XYZ(0.5, 0.3, 0), new XYZ(0.04, 0.3, 0))), concrete);
			Program.NewFrame(doc, "I", StructuralType.Column, new LocationPoint { Rotation = 0.5 }, new Line(new XYZ(20, 0, 0), b1),
				Program.Section(Program.Loop(new XYZ(-0.5, 0.6, 0), new XYZ(0.5, 0.6, 0), new XYZ(0.5, 0.5, 0), new XYZ(0.03, 0.5, 0),
					new XYZ(0.03, -0.5, 0), new XYZ(0.5, -0.5, 0), new XYZ(0.5, -0.6, 0), new XYZ(-0.5, -0.6, 0),
					new XYZ(-0.5, -0.5, 0), new XYZ(-0.03, -0.5, 0), new XYZ(-0.03, 0.5, 0), new XYZ(-0.5, 0.5, 0))), concrete);
			Program.NewFrame(doc, "Triangle", StructuralType.Beam, axis, new Line(b0, b1),
				Program.Section(Program.Loop(new XYZ(0, 1, 0), new XYZ(0.5, -1, 0), new XYZ(-0.5, -1, 0))), noWeight);
			Program.NewFrame(doc, "No profile", StructuralType.Beam, axis, new Line(b0, b1), null, concrete);

			Assert.Equal(Result.Succeeded, Export(doc));

			string[] lines = File.ReadAllLines(path);
			// Skipping the tag and the ends line of each seven-line record leaves code, angle,
			// sizes and material.
			Func<int, string[]> section = r => lines.Skip(7 * r + 2).Take(4).ToArray();
			Assert.Equal(new[] { "0", "0.00000", "0.304800000 0.457200000", Concrete }, section(0));
			// Circles give code 3 even with the inner arc listed first. The 0.5 ft outer diameter
			// gives 0.1524, and the 0.1 ft difference of the diameters gives 0.03048.
			Assert.Equal(new[] { "3", "0.00000", "0.152400000 0.030480000", Concrete }, section(1));
			// The T section's 0.08 ft stem gives 0.024384, its 0.8 ft height 0.24384, and its 1 by
			// 0.1 ft flange 0.3048 0.03048.
			Assert.Equal(new[] { "1", "0.00000", "0.024384000 0.243840000 0.304800000 0.030480000", Concrete }, section(2));
			Assert.Equal(new[] { "2", "0.500000000", "0.018288000 0.365760000 0.304800000 0.030480000 0.304800000 0.030480000", Concrete }, section(3));
			// The triangle gets code 0 with its 2 ft height and 1 ft width, written 0.6096 then
			// 0.3048, and its missing unit weight shows as -1.
			Assert.Equal(new[] { "0", "0.00000", "0.609600000 0.304800000",
				"30000000000.000000000 30000000000.000000000 30000000000.000000000 -1 0.200000000 0.200000000 0.200000000 " }, section(4));
			// Without a swept profile, the sizes line is 0 0 and the record still ends with the
			// name.
			Assert.Equal(new[] { "0", "0.00000", "0 0", Concrete, "No profile" }, lines.Skip(7 * 5 + 2).Take(5));
		}

		[Fact]
		public void FloorHoleIsWrittenAfterTheOuterLoop()
		{
			Document doc = new Document();
			Material concrete = Program.NewMaterial(doc, "Concrete", 9.144e9, 2322.576, 0.2);
			List<Curve> outline = Program.Loop(new XYZ(8, 4, 10), new XYZ(12, 4, 10), new XYZ(12, 6, 10), new XYZ(8, 6, 10));
			outline.AddRange(Program.Loop(new XYZ(0, 0, 10), new XYZ(20, 0, 10), new XYZ(20, 10, 10), new XYZ(0, 10, 10)));
			Program.NewFloor(doc, "Floor F1", 0.6, concrete, outline);

			Assert.Equal(Result.Succeeded, Export(doc));

			// The hole loop comes first in the outline, yet the outer loop is written first,
			// followed by the hole count 1 and the hole's four points.
			Assert.Equal(new[] {
				"#2", "4", "0.000000000 0.000000000 3.048000000", "6.096000000 0.000000000 3.048000000",
				"6.096000000 3.048000000 3.048000000", "0.000000000 3.048000000 3.048000000",
				"1", "4", "2.438400000 1.219200000 3.048000000", "3.657600000 1.219200000 3.048000000",
				"3.657600000 1.828800000 3.048000000", "2.438400000 1.828800000 3.048000000" },
				File.ReadAllLines(path).Take(12));
		}
	}
}
