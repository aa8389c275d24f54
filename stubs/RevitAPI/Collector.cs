// Stand-in for the Revit API, not the real thing: FilteredElementCollector and the filters the
// add-in calls, run over the document's element list.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class FilteredElementCollector : IEnumerable<Element>, IDisposable
	{
		private IEnumerable<Element> _items;

		public FilteredElementCollector(Document document)
		{
			_items = document.AllElements.ToList();
		}

		/// <summary>The elements seen in the view: every placed element with a category, other than views.</summary>
		public FilteredElementCollector(Document document, ElementId viewId)
		{
			if(!(document.GetElement(viewId) is View)) throw new ArgumentException("The id is not a view.", nameof(viewId));
			_items = document.AllElements.Where(e => !(e is ElementType) && !(e is View) && e.Category != null).ToList();
		}

		public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
		{
			_items = elementIds.Select(document.GetElement).Where(e => e != null).ToList();
		}

		public FilteredElementCollector OfClass(Type type)
		{
			_items = _items.Where(type.IsInstanceOfType);
			return this;
		}

		public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));

		public FilteredElementCollector OfCategoryId(ElementId categoryId)
		{
			_items = _items.Where(e => e.Category != null && e.Category.Id == categoryId);
			return this;
		}

		public FilteredElementCollector WhereElementIsElementType()
		{
			_items = _items.Where(e => e is ElementType);
			return this;
		}

		public FilteredElementCollector WhereElementIsNotElementType()
		{
			_items = _items.Where(e => !(e is ElementType));
			return this;
		}

		public FilteredElementCollector WherePasses(ElementFilter filter)
		{
			_items = _items.Where(filter.PassesFilter);
			return this;
		}

		public IList<Element> ToElements() => _items.ToList();
		public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
		public Element FirstElement() => _items.FirstOrDefault();
		public ElementId FirstElementId() => _items.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
		public int GetElementCount() => _items.Count();

		public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() { }
	}

	public abstract class ElementFilter
	{
		public abstract bool PassesFilter(Element element);
		public bool PassesFilter(Document document, ElementId elementId) => PassesFilter(document.GetElement(elementId));
	}

	public class ElementLevelFilter : ElementFilter
	{
		private readonly ElementId _levelId;
		private readonly bool _inverted;
		public ElementLevelFilter(ElementId levelId) : this(levelId, false) { }
		public ElementLevelFilter(ElementId levelId, bool inverted) { _levelId = levelId; _inverted = inverted; }
		public override bool PassesFilter(Element element) => (element.LevelId == _levelId) != _inverted;
	}

	public class ElementCategoryFilter : ElementFilter
	{
		private readonly ElementId _categoryId;
		private readonly bool _inverted;
		public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
		public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
		public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
		public ElementCategoryFilter(ElementId categoryId, bool inverted) { _categoryId = categoryId; _inverted = inverted; }
		public override bool PassesFilter(Element element) => (element.Category != null && element.Category.Id == _categoryId) != _inverted;
	}

	public class ElementMulticategoryFilter : ElementFilter
	{
		private readonly HashSet<int> _ids;
		public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _ids = new HashSet<int>(categories.Select(c => (int)c)); }
		public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { _ids = new HashSet<int>(categoryIds.Select(c => c.IntegerValue)); }
		public override bool PassesFilter(Element element) => element.Category != null && _ids.Contains(element.Category.Id.IntegerValue);
	}

	public class ElementClassFilter : ElementFilter
	{
		private readonly Type _type;
		public ElementClassFilter(Type type) { _type = type; }
		public override bool PassesFilter(Element element) => _type.IsInstanceOfType(element);
	}

	/// <summary>Passes elements whose bounding box meets the solid's box.</summary>
	public class ElementIntersectsSolidFilter : ElementFilter
	{
		private readonly Solid _solid;
		public ElementIntersectsSolidFilter(Solid solid) { _solid = solid; }
		public override bool PassesFilter(Element element)
		{
			BoundingBoxXYZ bb = element.get_BoundingBox(null);
			return bb != null && _solid.Box != null && bb.Intersects(_solid.Box);
		}
	}
}
