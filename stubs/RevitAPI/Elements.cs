// Stand-in for the Revit API, not the real thing: the element kinds the add-in reads. Values Revit
// would compute (areas, rooms of instances) are plain properties set when a document is built;
// rooms and spaces have no boundary and no shell.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public class ProjectInfo : Element
	{
		public string BuildingName { get; }
	}

	public class Level : Element
	{
		/// <summary>Feet.</summary>
		public double Elevation { get; set; }
	}

	public class Phase : Element { }

	public class Material : Element
	{
		public Color Color { get; set; } = new Color(127, 127, 127);
		public int Transparency { get; set; }

		public static ElementId Create(Document document, string name)
		{
			if(document.AllElements.OfType<Material>().Any(m => m.Name == name))
				throw new ArgumentException("The name is already in use for a material.", nameof(name));
			return document.AddNewElement(new Material { Name = name }, BuiltInCategory.OST_Materials).Id;
		}
	}

	public class ElementType : Element
	{
		public virtual string FamilyName { get; set; } = string.Empty;

		/// <summary>Copies the type, with its parameters, under a new name.</summary>
		public virtual ElementType Duplicate(string name)
		{
			if(RequireDocument().AllElements.OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Name == name && t.FamilyName == FamilyName))
				throw new ArgumentException("The name is already in use for this type.", nameof(name));
			var copy = (ElementType)CopyInto((Element)Activator.CreateInstance(GetType()));
			copy.FamilyName = FamilyName;
			CopyExtra(copy);
			copy.Name = name;
			return Document.AddNewElement(copy);
		}

		protected virtual void CopyExtra(ElementType copy) { }
	}

	public class Family : Element
	{
		internal Category FamilyCategory { get; set; }
	}

	public class FamilySymbol : ElementType
	{
		internal ElementId FamilyId { get; set; } = ElementId.InvalidElementId;
		/// <summary>Document.AddElement gives a symbol without one a family named after FamilyName.</summary>
		public Family Family
		{
			get { return Document?.GetElement(FamilyId) as Family; }
			internal set { FamilyId = value?.Id ?? ElementId.InvalidElementId; }
		}
		public override string FamilyName
		{
			get { return Family?.Name ?? base.FamilyName; }
			set { base.FamilyName = value; }
		}
		protected override void CopyExtra(ElementType copy) => ((FamilySymbol)copy).FamilyId = FamilyId;
	}

	public class FamilyInstance : Element
	{
		public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;
		public Room Room { get; set; }
		public Room ToRoom { get; set; }
		public Room FromRoom { get; set; }
		public Space Space { get; set; }
		public Room get_ToRoom(Phase phase) => ToRoom;
		public Room get_FromRoom(Phase phase) => FromRoom;
	}

	public class SpatialElementBoundaryOptions { }

	/// <summary>Rooms and spaces have no boundary here, so no segment is ever made.</summary>
	public class BoundarySegment
	{
		private BoundarySegment() { }
		public Curve GetCurve() => null;
	}

	public class SpatialElement : Element
	{
		public string Number { get; set; } = string.Empty;
		/// <summary>Square feet, as put in.</summary>
		public double Area { get; set; }
		public Level Level => Document?.GetElement(LevelId) as Level;

		/// <summary>No boundary loops: the list is empty.</summary>
		public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => new List<IList<BoundarySegment>>();

		/// <summary>Inside the box, if one was set: between its bottom and top, and inside it in plan.</summary>
		internal bool Contains(XYZ p)
		{
			BoundingBoxXYZ box = BoundingBox;
			if(box != null && (p.Z < box.Min.Z || p.Z > box.Max.Z)) return false;
			return box != null && p.X >= box.Min.X && p.X <= box.Max.X && p.Y >= box.Min.Y && p.Y <= box.Max.Y;
		}
	}

	public class Group : Element
	{
		/// <summary>Frees the members and deletes the group.</summary>
		public ICollection<ElementId> UngroupMembers()
		{
			Document doc = RequireDocument();
			doc.CheckModifiable();
			var members = doc.AllElements.Where(e => e.GroupId == Id).ToList();
			foreach(Element m in members) {
				m.GroupId = ElementId.InvalidElementId;
				doc.UndoLog.Add(() => m.GroupId = Id);
			}
			doc.Delete(Id);
			return members.Select(m => m.Id).ToList();
		}
	}

	public class RevitLinkInstance : Element
	{
		private readonly Document _linkDocument;
		/// <summary>A link to a loaded document (null for an unloaded link); the document becomes a linked one.</summary>
		public RevitLinkInstance(Document linkDocument)
		{
			_linkDocument = linkDocument;
			if(linkDocument != null) linkDocument.IsLinked = true;
		}
		public Document GetLinkDocument() => _linkDocument;
	}

	public class Floor : Element { }

	internal class CompoundStructureLayer
	{
		public CompoundStructureLayer(double width, ElementId materialId) { Width = width; MaterialId = materialId; }
		public double Width { get; set; }
		public ElementId MaterialId { get; set; }
	}

	/// <summary>A list of layers; HostObjAttributes hands out copies, as Revit does.</summary>
	public class CompoundStructure
	{
		private readonly List<CompoundStructureLayer> _layers;

		internal CompoundStructure(IEnumerable<CompoundStructureLayer> layers)
		{
			_layers = layers.Select(l => new CompoundStructureLayer(l.Width, l.MaterialId)).ToList();
		}

		public int LayerCount => _layers.Count;
		public double GetLayerWidth(int index) => _layers[index].Width;
		public void SetLayerWidth(int index, double width) => _layers[index].Width = width;
		public void SetMaterialId(int index, ElementId materialId) => _layers[index].MaterialId = materialId;

		public bool DeleteLayer(int index)
		{
			if(index < 0 || index >= _layers.Count) return false;
			_layers.RemoveAt(index);
			return true;
		}

		internal CompoundStructure Copy() => new CompoundStructure(_layers);
	}

	public class HostObjAttributes : ElementType
	{
		private CompoundStructure _structure;

		/// <summary>Null when the type has none; each call hands out a copy.</summary>
		public CompoundStructure GetCompoundStructure() => _structure?.Copy();

		public void SetCompoundStructure(CompoundStructure structure)
		{
			CompoundStructure old = _structure;
			Document?.Modify(() => _structure = old);
			_structure = structure?.Copy();
		}

		protected override void CopyExtra(ElementType copy) => ((HostObjAttributes)copy)._structure = _structure?.Copy();
	}

	public class FloorType : HostObjAttributes { }
	public class RoofType : HostObjAttributes { }
	public enum WallKind { Basic = 0 }

	public class WallType : HostObjAttributes
	{
		public WallKind Kind { get; } = WallKind.Basic;
	}

	public class PanelType : FamilySymbol { }

	public class FabricationPartType : ElementType { }

	public class MEPSystem : Element
	{
		/// <summary>The system's terminals and equipment, as put in.</summary>
		public ElementSet Elements { get; } = new ElementSet();
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Room : SpatialElement
	{
		/// <summary>None: elements hold no geometry here.</summary>
		public GeometryElement ClosedShell => null;
		public bool IsPointInRoom(XYZ point) => Contains(point);
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class Space : SpatialElement
	{
		/// <summary>None: elements hold no geometry here.</summary>
		public GeometryElement ClosedShell => null;
		public bool IsPointInSpace(XYZ point) => Contains(point);
	}

	public class MechanicalSystem : MEPSystem
	{
		/// <summary>The ducts and fittings of the system, as put in.</summary>
		public ElementSet DuctNetwork { get; } = new ElementSet();
	}
}

namespace Autodesk.Revit.DB.Plumbing
{
	public class PipingSystem : MEPSystem
	{
		/// <summary>The pipes and fittings of the system, as put in.</summary>
		public ElementSet PipingNetwork { get; } = new ElementSet();
	}
}
