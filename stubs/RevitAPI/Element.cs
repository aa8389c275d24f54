// Stand-in for the Revit API, not the real thing: elements and parameters held in memory.
// Properties that Revit computes (type, level, location, rooms) are plain values a test or host
// sets when it builds a document. Only floors made by NewFloor have a box, and no element has
// geometry.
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
				// Outside a document the name changes with nothing recorded, whereas in Revit
				// renaming an element needs an open transaction.
				Document?.Modify(() => _name = old);
				_name = value;
			}
		}

		/// <summary>Set by Document.AddElement.</summary>
		public Category Category { get; internal set; }
		/// <summary>The element type id (GetTypeId); set when building.</summary>
		public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
		/// <summary>
		/// Revit's LevelId and Location are read-only and come from the model, whereas here both
		/// are plain values that anyone can set.
		/// </summary>
		public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
		public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
		public ElementId CreatedPhaseId { get; internal set; } = ElementId.InvalidElementId;
		public Location Location { get; set; }
		/// <summary>What get_BoundingBox returns for any view.</summary>
		internal BoundingBoxXYZ BoundingBox { get; set; }

		public ElementId GetTypeId() => TypeId;

		public BoundingBoxXYZ get_BoundingBox(View view) => BoundingBox;

		/// <summary>Elements hold no geometry here.</summary>
		public GeometryElement get_Geometry(Options options) => null;

		public ParameterSet Parameters => new ParameterSet(_parameters);

		public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);

		/// <summary>
		/// Finds only built-in parameters added through AddParameter, so an element built without
		/// them gives null, whereas in Revit each element carries its built-in parameters without
		/// their being added.
		/// </summary>
		public Parameter get_Parameter(BuiltInParameter parameterId) =>
			_parameters.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);

		/// <summary>Adds a parameter when building a document (no transaction needed).</summary>
		private Parameter AddParameter(Parameter p)
		{
			p.Element = this;
			_parameters.Add(p);
			return p;
		}

		/// <summary>Adds a parameter by name with its first value (no transaction needed).</summary>
		public Parameter AddParameter(string name, StorageType storageType, object value = null,
		                              UnitType unitType = UnitType.UT_Undefined) =>
			AddParameter(new Parameter(new ExternalDefinition(name, unitType), storageType, value));

		/// <summary>Adds a built-in parameter with its first value (no transaction needed).</summary>
		public Parameter AddParameter(BuiltInParameter parameterId, StorageType storageType, object value = null,
		                              UnitType unitType = UnitType.UT_Undefined) =>
			AddParameter(new Parameter(new InternalDefinition(parameterId, unitType), storageType, value));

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
				copy.AddParameter(new Parameter(p.Definition, p.StorageType, p.Value));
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

	/// <summary>A built-in parameter's definition, named as Revit labels it (in English).</summary>
	public class InternalDefinition : Definition
	{
		private static readonly Dictionary<BuiltInParameter, string> Labels = new Dictionary<BuiltInParameter, string>
		{
			{ BuiltInParameter.ALL_MODEL_TYPE_DESCRIPTION, "Description" },
			{ BuiltInParameter.ALL_MODEL_MANUFACTURER, "Manufacturer" },
			{ BuiltInParameter.ALL_MODEL_MODEL, "Model" },
			{ BuiltInParameter.ALL_MODEL_COST, "Cost" },
			{ BuiltInParameter.ALL_MODEL_MARK, "Mark" },
			{ BuiltInParameter.ALL_MODEL_TYPE_MARK, "Type Mark" },
			{ BuiltInParameter.FAMILY_LEVEL_PARAM, "Level" },
			{ BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, "Base Level" },
			{ BuiltInParameter.INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, "Level" },
			{ BuiltInParameter.RBS_START_LEVEL_PARAM, "Reference Level" },
			{ BuiltInParameter.ROOF_BASE_LEVEL_PARAM, "Base Level" },
			{ BuiltInParameter.SCHEDULE_LEVEL_PARAM, "Level" },
			{ BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level" },
			{ BuiltInParameter.KEYNOTE_PARAM, "Keynote" },
			{ BuiltInParameter.OMNICLASS_CODE, "OmniClass Number" },
			{ BuiltInParameter.OMNICLASS_DESCRIPTION, "OmniClass Title" },
			{ BuiltInParameter.UNIFORMAT_CODE, "Assembly Code" },
			{ BuiltInParameter.RBS_SYSTEM_CLASSIFICATION_PARAM, "System Classification" },
			{ BuiltInParameter.ROOM_HEIGHT, "Unbounded Height" },
			{ BuiltInParameter.ROOM_PHASE, "Phase" },
		};

		internal InternalDefinition(BuiltInParameter parameterId, UnitType unitType = UnitType.UT_Undefined)
			: base(Labels.TryGetValue(parameterId, out string label) ? label : parameterId.ToString(), unitType)
		{
			BuiltInParameter = parameterId;
		}
		internal BuiltInParameter BuiltInParameter { get; }
	}

	/// <summary>A project or shared parameter's definition.</summary>
	public class ExternalDefinition : Definition
	{
		internal ExternalDefinition(string name, UnitType unitType = UnitType.UT_Undefined) : base(name, unitType) { }
	}

	public class Parameter
	{
		internal object Value;

		internal Parameter(Definition definition, StorageType storageType, object value = null)
		{
			Definition = definition;
			StorageType = storageType;
			switch(storageType) {
				case StorageType.Double: Value = value == null ? 0d : Convert.ToDouble(value); break;
				case StorageType.Integer: Value = value == null ? 0 : Convert.ToInt32(value); break;
				case StorageType.ElementId: Value = value ?? ElementId.InvalidElementId; break;
				case StorageType.String: Value = value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture); break;
			}
		}

		public Definition Definition { get; }
		public StorageType StorageType { get; }
		/// <summary>No parameter is read-only here.</summary>
		public bool IsReadOnly => false;
		public Element Element { get; internal set; }
		/// <summary>A built-in parameter's id is its BuiltInParameter value; a project parameter's id is one its document gives its name.</summary>
		public ElementId Id => Definition is InternalDefinition d ? new ElementId((int)d.BuiltInParameter)
			: Element?.Document?.ParameterId(Definition.Name) ?? ElementId.InvalidElementId;

		public string AsString() => StorageType == StorageType.String ? (string)Value : null;
		public double AsDouble() => StorageType == StorageType.Double ? (double)Value : 0d;
		public int AsInteger() => StorageType == StorageType.Integer ? (int)Value : 0;
		public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)Value : ElementId.InvalidElementId;

		/// <summary>
		/// Revit also has Set(ElementId), which is absent here, so an ElementId parameter keeps the
		/// value it was made with.
		/// </summary>
		public bool Set(string value) => SetValue(StorageType.String, value);
		public bool Set(double value) => SetValue(StorageType.Double, value);
		public bool Set(int value) => SetValue(StorageType.Integer, value);

		private bool SetValue(StorageType type, object value)
		{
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
		internal ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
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
		/// <summary>
		/// Always true here, whereas in Revit it is false for categories that cannot take bound
		/// project or shared parameters.
		/// </summary>
		public bool AllowsBoundParameters { get; } = true;
		/// <summary>The parent of a subcategory; null, as every category here is a top-level one.</summary>
		public Category Parent { get; }
	}

	/// <summary>The document's categories; each BuiltInCategory's category is made when first asked for.</summary>
	public class Categories
	{
		private readonly Dictionary<BuiltInCategory, Category> _cats = new Dictionary<BuiltInCategory, Category>();

		// The names Revit shows for these categories; others are spelt out from the enum name.
		private static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
		{
			{ BuiltInCategory.OST_AreaRein, "Structural Area Reinforcement" },
			{ BuiltInCategory.OST_CableTray, "Cable Trays" },
			{ BuiltInCategory.OST_CableTrayFitting, "Cable Tray Fittings" },
			{ BuiltInCategory.OST_Conduit, "Conduits" },
			{ BuiltInCategory.OST_ConduitFitting, "Conduit Fittings" },
			{ BuiltInCategory.OST_Cornices, "Wall Sweeps" },
			{ BuiltInCategory.OST_CurtainWallPanels, "Curtain Panels" },
			{ BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
			{ BuiltInCategory.OST_DuctCurves, "Ducts" },
			{ BuiltInCategory.OST_DuctFitting, "Duct Fittings" },
			{ BuiltInCategory.OST_DuctSystem, "Duct Systems" },
			{ BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
			{ BuiltInCategory.OST_ElectricalCircuit, "Electrical Circuits" },
			{ BuiltInCategory.OST_FabricReinforcement, "Structural Fabric Reinforcement" },
			{ BuiltInCategory.OST_FabricationContainment, "MEP Fabrication Containment" },
			{ BuiltInCategory.OST_FabricationDuctwork, "MEP Fabrication Ductwork" },
			{ BuiltInCategory.OST_FabricationHangers, "MEP Fabrication Hangers" },
			{ BuiltInCategory.OST_FabricationPipework, "MEP Fabrication Pipework" },
			{ BuiltInCategory.OST_Fascia, "Roof Fascias" },
			{ BuiltInCategory.OST_FlexDuctCurves, "Flex Ducts" },
			{ BuiltInCategory.OST_FlexPipeCurves, "Flex Pipes" },
			{ BuiltInCategory.OST_GenericModel, "Generic Models" },
			{ BuiltInCategory.OST_Gutter, "Roof Gutters" },
			{ BuiltInCategory.OST_IOSModelGroups, "Model Groups" },
			{ BuiltInCategory.OST_MEPSpaces, "Spaces" },
			{ BuiltInCategory.OST_Pads, "Site Pads" },
			{ BuiltInCategory.OST_PathRein, "Structural Path Reinforcement" },
			{ BuiltInCategory.OST_PipeAccessory, "Pipe Accessories" },
			{ BuiltInCategory.OST_PipeCurves, "Pipes" },
			{ BuiltInCategory.OST_PipeFitting, "Pipe Fittings" },
			{ BuiltInCategory.OST_PipingSystem, "Piping Systems" },
			{ BuiltInCategory.OST_RailingHandRail, "Railing Handrails" },
			{ BuiltInCategory.OST_RailingSupport, "Railing Supports" },
			{ BuiltInCategory.OST_RailingTermination, "Railing Terminations" },
			{ BuiltInCategory.OST_RailingTopRail, "Railing Top Rails" },
			{ BuiltInCategory.OST_Rebar, "Structural Rebar" },
			{ BuiltInCategory.OST_RoofSoffit, "Roof Soffits" },
			{ BuiltInCategory.OST_RvtLinks, "RVT Links" },
			{ BuiltInCategory.OST_SpecialityEquipment, "Specialty Equipment" },
			{ BuiltInCategory.OST_StairsLandings, "Stair Landings" },
			{ BuiltInCategory.OST_StairsRailing, "Railings" },
			{ BuiltInCategory.OST_StairsRuns, "Stair Runs" },
			{ BuiltInCategory.OST_StairsSupports, "Stair Supports" },
			{ BuiltInCategory.OST_StructConnections, "Structural Connections" },
			{ BuiltInCategory.OST_StructuralFoundation, "Structural Foundations" },
			{ BuiltInCategory.OST_StructuralStiffener, "Structural Stiffeners" },
			{ BuiltInCategory.OST_StructuralTruss, "Structural Trusses" },
		};

		public Category get_Item(BuiltInCategory bic)
		{
			if(bic == BuiltInCategory.INVALID || !Enum.IsDefined(typeof(BuiltInCategory), bic)) return null;
			if(!_cats.TryGetValue(bic, out Category c)) {
				c = new Category(bic, Names.TryGetValue(bic, out string n) ? n : NameOf(bic));
				_cats.Add(bic, c);
			}
			return c;
		}

		// Revit offers both get_Item and an indexer; C# needs the indexer under another metadata name.
		[System.Runtime.CompilerServices.IndexerName("ItemOf")]
		public Category this[BuiltInCategory bic] => get_Item(bic);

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
	}

	public class Settings
	{
		public Categories Categories { get; } = new Categories();
	}
}
