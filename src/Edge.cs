using Autodesk.Revit.DB;

namespace RevitToSCAD2012O
{
	/// <summary>
	/// Value type holding two XYZ references. A default Edge has both null, and copies share the
	/// same XYZ objects.
	/// </summary>
	public struct Edge
	{
		public XYZ f;

		public XYZ s;
	}
}
