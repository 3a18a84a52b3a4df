namespace RevitToSCAD2012O
{
	/// <summary>
	/// Plain int pair that defaults to 0,0. Nothing orders x and y or keeps them distinct.
	/// </summary>
	public struct rebro
	{
		public int x;

		public int y;
	}
}
