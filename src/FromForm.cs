namespace RevitToSCAD2012O
{
	/// <summary>
	/// A default instance has zero len, zero cha and false razbit. No ranges are checked here.
	/// </summary>
	public struct FromForm
	{
		public double len;

		public int cha;

		public bool razbit;
	}
}
