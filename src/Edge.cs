using Autodesk.Revit.DB;

namespace RevitToSCAD2012O
{
	/// <summary>
	/// An edge given by its first and second end points.
	/// </summary>
	public struct Edge
	{
		public XYZ f;

		public XYZ s;
	}
}
