// Stand-in for Revit's API: the document, its elements and their parameters. Revit does not run here.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
	public enum DisplayUnit
	{
		METRIC = 0,
		IMPERIAL = 1
	}

	public enum StorageType
	{
		Double,
		ElementId
	}

	public enum BuiltInParameter
	{
		STRUCTURAL_BEND_DIR_ANGLE,
		FLOOR_ATTR_THICKNESS_PARAM,
		PHY_MATERIAL_PARAM_YOUNG_MOD1,
		PHY_MATERIAL_PARAM_YOUNG_MOD2,
		PHY_MATERIAL_PARAM_YOUNG_MOD3,
		PHY_MATERIAL_PARAM_UNIT_WEIGHT,
		PHY_MATERIAL_PARAM_POISSON_MOD1,
		PHY_MATERIAL_PARAM_POISSON_MOD2,
		PHY_MATERIAL_PARAM_POISSON_MOD3
	}

	public class ElementId
	{
		public ElementId(int id)
		{
			IntegerValue = id;
		}

		public int IntegerValue { get; private set; }
	}

	public class Definition
	{
		public Definition(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// A built-in parameter holding a double, or a named one holding an element id.
	/// </summary>
	public class Parameter
	{
		internal BuiltInParameter? builtIn;
		private double value;
		private ElementId id;

		public Parameter(BuiltInParameter builtIn, double value)
		{
			this.builtIn = builtIn;
			this.value = value;
			// Here a built-in parameter's Definition.Name is its enum name, while Revit gives the
			// name shown in its user interface.
			Definition = new Definition(builtIn.ToString());
			StorageType = StorageType.Double;
		}

		public Parameter(string name, ElementId value)
		{
			id = value;
			Definition = new Definition(name);
			StorageType = StorageType.ElementId;
		}

		public StorageType StorageType { get; private set; }

		public Definition Definition { get; private set; }

		public double AsDouble()
		{
			return value;
		}

		public ElementId AsElementId()
		{
			return id;
		}
	}

	public class Element
	{
		private AnalyticalModel analyticalModel;

		public Element()
		{
			Parameters = new List<Parameter>();
		}

		public string Name { get; set; }

		public ElementId Id { get; internal set; }

		public Document Document { get; internal set; }

		public Location Location { get; set; }

		public List<Parameter> Parameters { get; private set; }

		/// <summary>
		/// The element's parameter for that built-in parameter, or null where it has none.
		/// </summary>
		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			return Parameters.Find(p => p.builtIn == parameterId);
		}

		public AnalyticalModel GetAnalyticalModel()
		{
			return analyticalModel;
		}

		public void SetAnalyticalModel(AnalyticalModel model)
		{
			analyticalModel = model;
		}
	}

	public class Document
	{
		private List<Element> elements = new List<Element>();

		public DisplayUnit DisplayUnitSystem { get; set; }

		/// <summary>
		/// Adds the element, giving it the next id and this document.
		/// </summary>
		public T Add<T>(T element) where T : Element
		{
			// Revit's Document has no Add method; here ids run 1, 2, 3 in the order elements are
			// added.
			element.Id = new ElementId(elements.Count + 1);
			element.Document = this;
			elements.Add(element);
			return element;
		}

		public Element get_Element(ElementId id)
		{
			return elements.Find(e => e.Id.IntegerValue == id.IntegerValue);
		}

		internal List<Element> Elements
		{
			get { return elements; }
		}
	}

	public class ElementSet : IEnumerable
	{
		private List<Element> elements = new List<Element>();

		public int Size
		{
			get { return elements.Count; }
		}

		public void Insert(Element element)
		{
			elements.Add(element);
		}

		public IEnumerator GetEnumerator()
		{
			return elements.GetEnumerator();
		}
	}

	public class FilteredElementCollector
	{
		private Document document;
		private Type type;

		public FilteredElementCollector(Document document)
		{
			this.document = document;
		}

		public FilteredElementCollector OfClass(Type type)
		{
			this.type = type;
			return this;
		}

		public FilteredElementIterator GetElementIterator()
		{
			return new FilteredElementIterator(document.Elements.FindAll(e => type.IsInstanceOfType(e)));
		}
	}

	public class FilteredElementIterator
	{
		private List<Element> elements;
		private int position = -1;

		internal FilteredElementIterator(List<Element> elements)
		{
			this.elements = elements;
		}

		public Element Current
		{
			get { return elements[position]; }
		}

		public bool MoveNext()
		{
			position++;
			return position < elements.Count;
		}

		public void Reset()
		{
			position = -1;
		}
	}

	public class Location
	{
	}

	public class LocationPoint : Location
	{
		public double Rotation { get; set; }
	}

	public class LocationCurve : Location
	{
		public Curve Curve { get; set; }
	}

	public class Material : Element
	{
	}

	public class FamilyInstance : Element
	{
		public StructuralType StructuralType { get; set; }
	}

	public class CompoundStructureLayer
	{
		public ElementId MaterialId { get; set; }
	}

	public class CompoundStructure
	{
		private List<CompoundStructureLayer> layers;

		public CompoundStructure(params CompoundStructureLayer[] layers)
		{
			this.layers = new List<CompoundStructureLayer>(layers);
		}

		public IList<CompoundStructureLayer> GetLayers()
		{
			return layers;
		}
	}

	public class HostObjAttributes : Element
	{
		private CompoundStructure structure;

		public CompoundStructure GetCompoundStructure()
		{
			return structure;
		}

		public void SetCompoundStructure(CompoundStructure structure)
		{
			this.structure = structure;
		}
	}

	public class WallType : HostObjAttributes
	{
	}

	public class FloorType : HostObjAttributes
	{
	}

	public class Wall : Element
	{
		public double Width { get; set; }

		public WallType WallType { get; set; }
	}

	public class CeilingAndFloor : Element
	{
	}

	public class Floor : CeilingAndFloor
	{
		public FloorType FloorType { get; set; }
	}

	public class ContFooting : Element
	{
	}
}
