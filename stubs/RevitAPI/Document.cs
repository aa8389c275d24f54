// Stand-in for the Revit API, not the real thing: a document is a list of elements in memory.
// Changes made through the API need an open transaction and are undone by a roll-back; the
// building methods (AddElement, Element.AddParameter) need none.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
	public class Document
	{
		internal static readonly List<Document> OpenDocuments = new List<Document>();

		private readonly List<Element> _elements = new List<Element>();
		private readonly Dictionary<int, Element> _byId = new Dictionary<int, Element>();
		private readonly Guid _episode = Guid.NewGuid();
		private int _nextId = 100000;
		private Units _units = new Units(UnitSystem.Imperial);

		// Undo records of the changes made since the outermost open transaction or group began.
		internal readonly List<Action> UndoLog = new List<Action>();
		internal Transaction OpenTransaction;
		internal readonly Stack<SubTransaction> OpenSubTransactions = new Stack<SubTransaction>();
		internal readonly Stack<TransactionGroup> OpenGroups = new Stack<TransactionGroup>();

		/// <summary>Creates a project document (the first one made with an application becomes its active one).</summary>
		public Document(Application application, string title, string pathName = "")
		{
			Application = application;
			Title = title;
			PathName = pathName ?? string.Empty;
			application?.AddDocument(this);
			OpenDocuments.Add(this);
		}

		public Application Application { get; }
		public string Title { get; }
		public string PathName { get; }
		public bool IsFamilyDocument { get; set; }
		/// <summary>Set when a RevitLinkInstance is made for this document.</summary>
		public bool IsLinked { get; internal set; }
		internal bool IsModifiable => OpenTransaction != null;
		public Family OwnerFamily { get; set; }
		/// <summary>The ProjectInfo element once one is added.</summary>
		public ProjectInfo ProjectInformation { get; private set; }
		public Settings Settings { get; } = new Settings();
		public Creation.Document Create => new Creation.Document(this);

		public Units GetUnits() => _units;

		public void SetUnits(Units units)
		{
			Units old = _units;
			Modify(() => _units = old);
			_units = units;
		}

		public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id.IntegerValue, out Element e) ? e : null;

		public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);

		/// <summary>
		/// Puts an element into the document when building it (no transaction needed): assigns its
		/// id and unique id and its category (the one given, else the one Revit gives its kind, if
		/// any).
		/// </summary>
		public T AddElement<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID) where T : Element
		{
			if(element.Document != null) throw new InvalidOperationException("The element is already in a document.");
			element.Document = this;
			element.Id = new ElementId(_nextId++);
			element.UniqueId = _episode.ToString() + "-" + element.Id.IntegerValue.ToString("x8");
			if(category == BuiltInCategory.INVALID) category = DefaultCategory(element);
			if(category != BuiltInCategory.INVALID) element.Category = Settings.Categories.get_Item(category);
			if(element is ProjectInfo pi) ProjectInformation = pi;
			_elements.Add(element);
			_byId.Add(element.Id.IntegerValue, element);
			if(element is FamilySymbol fs && fs.Family == null) {
				string famName = string.IsNullOrEmpty(fs.FamilyName) ? "Family" : fs.FamilyName;
				fs.Family = _elements.OfType<Family>().FirstOrDefault(f => f.Name == famName && f.FamilyCategory == fs.Category)
				            ?? AddElement(new Family { Name = famName, FamilyCategory = fs.Category });
			}
			return element;
		}

		/// <summary>The category Revit gives elements of these kinds.</summary>
		private static BuiltInCategory DefaultCategory(Element e)
		{
			switch(e) {
				case ProjectInfo _: return BuiltInCategory.OST_ProjectInformation;
				case Level _: return BuiltInCategory.OST_Levels;
				case Architecture.Room _: return BuiltInCategory.OST_Rooms;
				case Mechanical.Space _: return BuiltInCategory.OST_MEPSpaces;
				case Material _: return BuiltInCategory.OST_Materials;
				case Phase _: return BuiltInCategory.OST_Phases;
				case View _: return BuiltInCategory.OST_Views;
				case Group _: return BuiltInCategory.OST_IOSModelGroups;
				case RevitLinkInstance _: return BuiltInCategory.OST_RvtLinks;
				case Mechanical.MechanicalSystem _: return BuiltInCategory.OST_DuctSystem;
				case Plumbing.PipingSystem _: return BuiltInCategory.OST_PipingSystem;
				case Floor _: case FloorType _: return BuiltInCategory.OST_Floors;
				case WallType _: return BuiltInCategory.OST_Walls;
				case RoofType _: return BuiltInCategory.OST_Roofs;
				default: return BuiltInCategory.INVALID;
			}
		}

		/// <summary>Adds an element through the API: needs an open transaction and is undone by a roll-back.</summary>
		internal T AddNewElement<T>(T element, BuiltInCategory category = BuiltInCategory.INVALID) where T : Element
		{
			CheckModifiable();
			AddElement(element, category);
			UndoLog.Add(() => Remove(element));
			return element;
		}

		public ICollection<ElementId> Delete(ElementId id)
		{
			Element e = GetElement(id);
			if(e == null) throw new ArgumentException("The element does not exist in the document.", nameof(id));
			CheckModifiable();
			Remove(e);
			UndoLog.Add(() => Restore(e));
			return new List<ElementId> { id };
		}

		private void Remove(Element e)
		{
			_elements.Remove(e);
			_byId.Remove(e.Id.IntegerValue);
			if(ReferenceEquals(ProjectInformation, e)) ProjectInformation = null;
		}

		private void Restore(Element e)
		{
			_elements.Add(e);
			_byId.Add(e.Id.IntegerValue, e);
			if(e is ProjectInfo pi) ProjectInformation = pi;
		}

		internal IEnumerable<Element> AllElements => _elements;

		private readonly Dictionary<string, ElementId> _parameterIds = new Dictionary<string, ElementId>();

		/// <summary>The id of the project parameter with this name, given out on first use.</summary>
		internal ElementId ParameterId(string name)
		{
			if(!_parameterIds.TryGetValue(name, out ElementId id)) _parameterIds[name] = id = new ElementId(_nextId++);
			return id;
		}

		internal void CheckModifiable()
		{
			if(!IsModifiable)
				throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
		}

		/// <summary>Checks a change is allowed and records how to undo it.</summary>
		internal void Modify(Action undo)
		{
			CheckModifiable();
			UndoLog.Add(undo);
		}

		internal void UndoTo(int mark)
		{
			for(int i = UndoLog.Count - 1; i >= mark; i--) UndoLog[i]();
			UndoLog.RemoveRange(mark, UndoLog.Count - mark);
		}

		/// <summary>Stable for this document: taken from its project information's unique id, else its title.</summary>
		internal string StableKey => ProjectInformation?.UniqueId ?? ("doc:" + Title + "|" + PathName);
	}
}

namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;

	public class Document
	{
		private readonly DB.Document _doc;
		internal Document(DB.Document doc) { _doc = doc; }

		/// <summary>Adds a floor of the given type on the level, with the outline as its box.</summary>
		public Floor NewFloor(CurveArray profile, FloorType floorType, Level level, bool structural)
		{
			if(profile == null || profile.Size == 0) throw new ArgumentException("The profile is empty.", nameof(profile));
			var pts = profile.SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
			double z = level?.Elevation ?? 0;
			var floor = new Floor
			{
				Name = floorType?.Name ?? "Floor",
				TypeId = floorType?.Id ?? ElementId.InvalidElementId,
				LevelId = level?.Id ?? ElementId.InvalidElementId,
				BoundingBox = new BoundingBoxXYZ(new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), z), new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), z)),
			};
			floor.AddParameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, StorageType.Double, 0d, UnitType.UT_Length);
			return _doc.AddNewElement(floor, BuiltInCategory.OST_Floors);
		}
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class ModificationOutsideTransactionException : System.InvalidOperationException
	{
		public ModificationOutsideTransactionException(string message) : base(message) { }
	}
}
