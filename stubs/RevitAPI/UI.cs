// Stand-in for Revit's API (RevitAPIUI.dll and the command attributes). Revit does not run here.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result
	{
		Failed = -1,
		Succeeded = 0,
		Cancelled = 1
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application)
		{
			Application = application;
		}

		public UIApplication Application { get; private set; }
	}

	public class UIApplication
	{
		public UIApplication(UIDocument activeUIDocument)
		{
			ActiveUIDocument = activeUIDocument;
		}

		public UIDocument ActiveUIDocument { get; private set; }
	}

	public class UIDocument
	{
		public UIDocument(Document document)
		{
			Document = document;
			Selection = new Selection();
		}

		public Document Document { get; private set; }

		public Selection Selection { get; private set; }
	}

	public class Selection
	{
		public Selection()
		{
			Elements = new ElementSet();
		}

		public ElementSet Elements { get; private set; }
	}
}

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode
	{
		Automatic
	}

	public enum RegenerationOption
	{
		Manual
	}

	public class TransactionAttribute : Attribute
	{
		/// <summary>
		/// The mode is dropped here, while Revit's attribute keeps it in its Mode property.
		/// </summary>
		public TransactionAttribute(TransactionMode mode) { }
	}

	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option) { }
	}
}
