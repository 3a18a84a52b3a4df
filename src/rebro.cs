namespace RevitToSCAD2012O
{
	/// <summary>
	/// An edge given by the indices of its two end points in a point list.
	/// </summary>
	public struct rebro
	{
		public int x;

		public int y;
	}
}
