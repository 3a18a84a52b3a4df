namespace RevitToSCAD2012O
{
	/// <summary>
	/// The options Form1 returns for non-planar walls: a length, a count and whether to split.
	/// </summary>
	public struct FromForm
	{
		public double len;

		public int cha;

		public bool razbit;
	}
}
