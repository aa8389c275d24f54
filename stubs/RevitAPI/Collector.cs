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

		public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() { }
	}

	public abstract class ElementFilter
	{
		internal abstract bool PassesFilter(Element element);
	}

	public class ElementLevelFilter : ElementFilter
	{
		private readonly ElementId _levelId;
		public ElementLevelFilter(ElementId levelId) { _levelId = levelId; }
		internal override bool PassesFilter(Element element) => element.LevelId == _levelId;
	}

	/// <summary>No solid is ever made here (elements hold no geometry), so nothing passes.</summary>
	public class ElementIntersectsSolidFilter : ElementFilter
	{
		public ElementIntersectsSolidFilter(Solid solid) { }
		internal override bool PassesFilter(Element element) => false;
	}
}
