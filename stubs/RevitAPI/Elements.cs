// Stand-in for the Revit API, not the real thing: the element kinds the add-in reads. Values Revit
// would compute (areas, rooms of instances, boundaries, shells) are plain properties set when a
// document is built.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
	public class ProjectInfo : Element
	{
		public string BuildingName { get; set; }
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
		public Category FamilyCategory { get; set; }
	}

	public class FamilySymbol : ElementType
	{
		public ElementId FamilyId { get; set; } = ElementId.InvalidElementId;
		/// <summary>Document.AddElement gives a symbol without one a family named after FamilyName.</summary>
		public Family Family
		{
			get { return Document?.GetElement(FamilyId) as Family; }
			set { FamilyId = value?.Id ?? ElementId.InvalidElementId; }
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

	public class BoundarySegment
	{
		private readonly Curve _curve;
		public BoundarySegment(Curve curve) { _curve = curve; }
		public Curve GetCurve() => _curve;
	}

	public class SpatialElement : Element
	{
		public string Number { get; set; } = string.Empty;
		/// <summary>Square feet, as put in.</summary>
		public double Area { get; set; }
		public Level Level => Document?.GetElement(LevelId) as Level;
		/// <summary>The boundary loops GetBoundarySegments returns.</summary>
		public List<IList<BoundarySegment>> Boundary { get; } = new List<IList<BoundarySegment>>();

		public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => Boundary;

		/// <summary>
		/// Inside the first boundary loop (in plan) and, if a box was set, between its bottom and
		/// top; with no boundary, inside the box.
		/// </summary>
		internal bool Contains(XYZ p)
		{
			BoundingBoxXYZ box = BoundingBox;
			if(box != null && (p.Z < box.Min.Z || p.Z > box.Max.Z)) return false;
			if(Boundary.Count > 0 && Boundary[0].Count > 0) {
				var pts = Boundary[0].Select(s => s.GetCurve().GetEndPoint(0)).ToList();
				bool inside = false;
				for(int i = 0, j = pts.Count - 1; i < pts.Count; j = i++) {
					if((pts[i].Y > p.Y) != (pts[j].Y > p.Y) &&
					   p.X < (pts[j].X - pts[i].X) * (p.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
						inside = !inside;
				}
				return inside;
			}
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

	public class CompoundStructureLayer
	{
		public CompoundStructureLayer(double width, ElementId materialId) { Width = width; MaterialId = materialId; }
		public double Width { get; set; }
		public ElementId MaterialId { get; set; }
	}

	/// <summary>A list of layers; HostObjAttributes hands out copies, as Revit does.</summary>
	public class CompoundStructure
	{
		private readonly List<CompoundStructureLayer> _layers;

		public CompoundStructure(IEnumerable<CompoundStructureLayer> layers)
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
		public WallKind Kind { get; set; } = WallKind.Basic;
		protected override void CopyExtra(ElementType copy)
		{
			base.CopyExtra(copy);
			((WallType)copy).Kind = Kind;
		}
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
		/// <summary>What ClosedShell returns.</summary>
		public GeometryElement ClosedShell { get; set; }
		public bool IsPointInRoom(XYZ point) => Contains(point);
	}
}

namespace Autodesk.Revit.DB.Mechanical
{
	public class Space : SpatialElement
	{
		/// <summary>What ClosedShell returns.</summary>
		public GeometryElement ClosedShell { get; set; }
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
