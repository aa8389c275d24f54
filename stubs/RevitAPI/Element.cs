// Stand-in for the Revit API, not the real thing: elements and parameters held in memory.
// Properties that Revit computes (type, level, location, box, geometry, rooms) are plain values a
// test or host sets when it builds a document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
	public class Element
	{
		private string _name = string.Empty;
		private readonly List<Parameter> _parameters = new List<Parameter>();
		internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();

		public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
		public string UniqueId { get; internal set; } = string.Empty;
		public Document Document { get; internal set; }

		public virtual string Name
		{
			get { return _name; }
			set
			{
				string old = _name;
				Document?.Modify(() => _name = old);
				_name = value;
			}
		}

		/// <summary>Set by Document.AddElement or by a test.</summary>
		public Category Category { get; set; }
		/// <summary>The element type id (GetTypeId); set when building.</summary>
		public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
		public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
		public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
		public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
		public Location Location { get; set; }
		/// <summary>What get_BoundingBox returns for any view.</summary>
		public BoundingBoxXYZ BoundingBox { get; set; }
		/// <summary>What get_Geometry returns.</summary>
		public GeometryElement Geometry { get; set; }

		public bool IsValidObject => Document != null;

		public ElementId GetTypeId() => TypeId;

		public void ChangeTypeId(ElementId typeId)
		{
			ElementId old = TypeId;
			Document?.Modify(() => TypeId = old);
			TypeId = typeId;
		}

		public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;

		public GeometryElement get_Geometry(Options options) => Geometry;

		public ParameterSet Parameters => new ParameterSet(_parameters);

		public IList<Parameter> GetOrderedParameters() => _parameters.ToList();

		public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

		public Parameter get_Parameter(BuiltInParameter parameterId) =>
			_parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);

		public IList<Parameter> GetParameters(string name) => _parameters.Where(p => p.Definition.Name == name).ToList();

		/// <summary>Adds a parameter when building a document (no transaction needed).</summary>
		public Parameter AddParameter(Parameter p)
		{
			p.Element = this;
			_parameters.Add(p);
			return p;
		}

		/// <summary>Adds a parameter by name with its first value (no transaction needed).</summary>
		public Parameter AddParameter(string name, StorageType storageType, object value = null,
		                              UnitType unitType = UnitType.UT_Undefined, bool isReadOnly = false) =>
			AddParameter(new Parameter(new ExternalDefinition(name, unitType), storageType, value, isReadOnly));

		/// <summary>Adds a built-in parameter with its first value (no transaction needed).</summary>
		public Parameter AddParameter(BuiltInParameter parameterId, StorageType storageType, object value = null,
		                              UnitType unitType = UnitType.UT_Undefined, bool isReadOnly = false) =>
			AddParameter(new Parameter(new InternalDefinition(parameterId, unitType), storageType, value, isReadOnly));

		public Entity GetEntity(Schema schema)
		{
			if(schema == null) throw new ArgumentNullException(nameof(schema));
			return Entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();
		}

		public void SetEntity(Entity entity)
		{
			if(entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.", nameof(entity));
			Guid g = entity.Schema.GUID;
			bool had = Entities.TryGetValue(g, out Entity old);
			RequireDocument().Modify(() => { if(had) Entities[g] = old; else Entities.Remove(g); });
			Entities[g] = entity.Copy();
		}

		public bool DeleteEntity(Schema schema)
		{
			if(!Entities.TryGetValue(schema.GUID, out Entity old)) return false;
			RequireDocument().Modify(() => Entities[schema.GUID] = old);
			return Entities.Remove(schema.GUID);
		}

		public IList<Guid> GetEntitySchemaGuids() => Entities.Keys.ToList();

		internal Document RequireDocument()
		{
			if(Document == null) throw new InvalidOperationException("The element is not in a document.");
			return Document;
		}

		/// <summary>A copy with the same values and parameters, not yet in a document.</summary>
		internal Element CopyInto(Element copy)
		{
			copy._name = _name;
			copy.Category = Category;
			copy.TypeId = TypeId;
			copy.LevelId = LevelId;
			copy.CreatedPhaseId = CreatedPhaseId;
			copy.BoundingBox = BoundingBox;
			foreach(Parameter p in _parameters)
				copy.AddParameter(new Parameter(p.Definition, p.StorageType, p.Value, p.IsReadOnly));
			return copy;
		}
	}

	public abstract class Definition
	{
		protected Definition(string name, UnitType unitType) { Name = name; UnitType = unitType; }
		public string Name { get; }
		/// <summary>The pre-2022 unit type of a Double parameter (UT_Undefined for others).</summary>
		public UnitType UnitType { get; }
	}

	/// <summary>A built-in parameter's definition.</summary>
	public class InternalDefinition : Definition
	{
		public InternalDefinition(BuiltInParameter parameterId, UnitType unitType = UnitType.UT_Undefined, string name = null)
			: base(name ?? parameterId.ToString(), unitType)
		{
			BuiltInParameter = parameterId;
		}
		public BuiltInParameter BuiltInParameter { get; }
	}

	/// <summary>A project or shared parameter's definition.</summary>
	public class ExternalDefinition : Definition
	{
		public ExternalDefinition(string name, UnitType unitType = UnitType.UT_Undefined) : base(name, unitType) { }
		public Guid GUID { get; set; } = Guid.NewGuid();
	}

	public class Parameter
	{
		internal object Value;

		public Parameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false)
		{
			Definition = definition;
			StorageType = storageType;
			IsReadOnly = isReadOnly;
			switch(storageType) {
				case StorageType.Double: Value = value == null ? 0d : Convert.ToDouble(value); break;
				case StorageType.Integer: Value = value == null ? 0 : Convert.ToInt32(value); break;
				case StorageType.ElementId: Value = value ?? ElementId.InvalidElementId; break;
				default: Value = value; break;
			}
		}

		public Definition Definition { get; }
		public StorageType StorageType { get; }
		public bool IsReadOnly { get; set; }
		public Element Element { get; internal set; }
		public bool IsShared => Definition is ExternalDefinition;
		public Guid GUID => Definition is ExternalDefinition d ? d.GUID : throw new InvalidOperationException("Not a shared parameter.");
		public ElementId Id => Definition is InternalDefinition d ? new ElementId(d.BuiltInParameter) : ElementId.InvalidElementId;
		public bool HasValue => Value != null;

		public string AsString() => StorageType == StorageType.String ? (string)Value : null;
		public double AsDouble() => StorageType == StorageType.Double ? (double)Value : 0d;
		public int AsInteger() => StorageType == StorageType.Integer ? (int)Value : 0;
		public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)Value : ElementId.InvalidElementId;

		/// <summary>The value as the project displays it (doubles in the document's display units).</summary>
		public string AsValueString()
		{
			switch(StorageType) {
				case StorageType.Double:
					if(Definition.UnitType == UnitType.UT_Undefined || Element?.Document == null) return AsDouble().ToString();
					return UnitUtils.ConvertFromInternalUnits(AsDouble(), Element.Document.GetUnits().GetFormatOptions(Definition.UnitType).DisplayUnits).ToString();
				case StorageType.Integer: return AsInteger().ToString();
				case StorageType.ElementId: return Element?.Document?.GetElement(AsElementId())?.Name;
				default: return AsString();
			}
		}

		public bool Set(string value) => SetValue(StorageType.String, value);
		public bool Set(double value) => SetValue(StorageType.Double, value);
		public bool Set(int value) => SetValue(StorageType.Integer, value);
		public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

		private bool SetValue(StorageType type, object value)
		{
			if(IsReadOnly) throw new InvalidOperationException("The parameter is read-only.");
			if(type != StorageType) return false;
			object old = Value;
			(Element?.Document ?? throw new InvalidOperationException("The parameter is not in a document.")).Modify(() => Value = old);
			Value = value;
			return true;
		}
	}

	public class ParameterSet : IEnumerable
	{
		private readonly List<Parameter> _items;
		public ParameterSet() { _items = new List<Parameter>(); }
		internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
		public int Size => _items.Count;
		public bool IsEmpty => _items.Count == 0;
		public bool Insert(Parameter p) { if(_items.Contains(p)) return false; _items.Add(p); return true; }
		public bool Contains(Parameter p) => _items.Contains(p);
		public IEnumerator GetEnumerator() => _items.GetEnumerator();
	}

	public class Category
	{
		internal Category(BuiltInCategory bic, string name)
		{
			Id = new ElementId(bic);
			Name = name;
		}

		public ElementId Id { get; }
		public string Name { get; set; }
		public bool AllowsBoundParameters { get; set; } = true;
		/// <summary>The parent of a subcategory; null for a top-level category.</summary>
		public Category Parent { get; set; }
		public bool IsTagCategory => false;

		public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.Settings.Categories.get_Item(categoryId);
	}

	/// <summary>The document's categories; each BuiltInCategory's category is made when first asked for.</summary>
	public class Categories : IEnumerable<Category>
	{
		private readonly Dictionary<BuiltInCategory, Category> _cats = new Dictionary<BuiltInCategory, Category>();

		private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
		{
			{ BuiltInCategory.OST_MEPSpaces, "Spaces" },
			{ BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
			{ BuiltInCategory.OST_DuctCurves, "Ducts" },
			{ BuiltInCategory.OST_PipeCurves, "Pipes" },
			{ BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
			{ BuiltInCategory.OST_RvtLinks, "RVT Links" },
			{ BuiltInCategory.OST_IOSModelGroups, "Model Groups" },
			{ BuiltInCategory.OST_GenericModel, "Generic Models" },
		};

		public int Size => _cats.Count;

		public Category get_Item(BuiltInCategory bic)
		{
			if(bic == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), bic)) return null;
			if(!_cats.TryGetValue(bic, out Category c)) {
				c = new Category(bic, Names.TryGetValue(bic, out string n) ? n : NameOf(bic));
				_cats.Add(bic, c);
			}
			return c;
		}

		public Category get_Item(string name) => _cats.Values.FirstOrDefault(c => c.Name == name);

		// Revit offers both get_Item and an indexer; C# needs the indexer under another metadata name.
		[System.Runtime.CompilerServices.IndexerName("ItemOf")]
		public Category this[BuiltInCategory bic] => get_Item(bic);
		[System.Runtime.CompilerServices.IndexerName("ItemOf")]
		public Category this[string name] => get_Item(name);

		/// <summary>"OST_PlumbingFixtures" gives "Plumbing Fixtures".</summary>
		private static string NameOf(BuiltInCategory bic)
		{
			string s = bic.ToString().Replace("OST_", string.Empty);
			var sb = new System.Text.StringBuilder();
			for(int i = 0; i < s.Length; i++) {
				if(i > 0 && char.IsUpper(s[i]) && !char.IsUpper(s[i - 1])) sb.Append(' ');
				sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public IEnumerator<Category> GetEnumerator() => _cats.Values.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class Settings
	{
		public Categories Categories { get; } = new Categories();
	}
}
