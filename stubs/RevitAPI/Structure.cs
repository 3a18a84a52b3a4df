// Stand-in for Revit's API: the structural analytical model. Revit does not run here.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Structure
{
	public enum StructuralType
	{
		NonStructural,
		Beam,
		Brace,
		Column
	}

	public enum AnalyticalCurveType
	{
		ActualCurves
	}

	/// <summary>
	/// An analytical model made of curves, with the swept profile of a frame or none.
	/// </summary>
	public class AnalyticalModel
	{
		private List<Curve> curves;
		private Profile sweptProfile;

		public AnalyticalModel(IEnumerable<Curve> curves, Profile sweptProfile)
		{
			this.curves = new List<Curve>(curves);
			this.sweptProfile = sweptProfile;
		}

		public IList<Curve> GetCurves(AnalyticalCurveType type)
		{
			return new List<Curve>(curves);
		}

		public Curve GetCurve()
		{
			if (curves.Count != 1)
				throw new InvalidOperationException("The analytical model is not a single curve.");
			return curves[0];
		}

		// Models here are made of curves, never of a single point.
		public XYZ GetPoint()
		{
			throw new InvalidOperationException("The analytical model is not a single point.");
		}

		public AnalyticalModelSweptProfile GetSweptProfile()
		{
			if (sweptProfile == null)
				throw new InvalidOperationException("The analytical model has no swept profile.");
			return new AnalyticalModelSweptProfile(sweptProfile);
		}
	}

	public class AnalyticalModelSweptProfile
	{
		private Profile profile;

		internal AnalyticalModelSweptProfile(Profile profile)
		{
			this.profile = profile;
		}

		public Profile GetSweptProfile()
		{
			return profile;
		}
	}
}
