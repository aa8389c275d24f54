// Stand-in for the Revit API, not the real thing: views keep the display settings they are given;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class View : Element
	{
		private readonly Dictionary<int, bool> _hiddenCategories = new Dictionary<int, bool>();
		private readonly Dictionary<int, OverrideGraphicSettings> _categoryOverrides = new Dictionary<int, OverrideGraphicSettings>();
		private readonly Dictionary<int, OverrideGraphicSettings> _elementOverrides = new Dictionary<int, OverrideGraphicSettings>();
		private ElementId _viewTemplateId = ElementId.InvalidElementId;
		private DisplayStyle _displayStyle = DisplayStyle.Shading;

		public ViewFamily ViewFamily { get; set; }
		public bool IsTemplate { get; set; }
		public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;

		public ElementId ViewTemplateId
		{
			get { return _viewTemplateId; }
			set { ElementId old = _viewTemplateId; Document?.Modify(() => _viewTemplateId = old); _viewTemplateId = value; }
		}

		public DisplayStyle DisplayStyle
		{
			get { return _displayStyle; }
			set { DisplayStyle old = _displayStyle; Document?.Modify(() => _displayStyle = old); _displayStyle = value; }
		}

		public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.TryGetValue(categoryId.IntegerValue, out bool h) && h;

		public void SetCategoryHidden(ElementId categoryId, bool hide) => SetIn(_hiddenCategories, categoryId.IntegerValue, hide);

		public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) =>
			_categoryOverrides.TryGetValue(categoryId.IntegerValue, out OverrideGraphicSettings o) ? o : new OverrideGraphicSettings();

		public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrides) => SetIn(_categoryOverrides, categoryId.IntegerValue, overrides);

		public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
			_elementOverrides.TryGetValue(elementId.IntegerValue, out OverrideGraphicSettings o) ? o : new OverrideGraphicSettings();

		public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrides) => SetIn(_elementOverrides, elementId.IntegerValue, overrides);

		/// <summary>Elements temporarily isolated in the view (empty when none).</summary>
		public ICollection<ElementId> IsolatedElementIds { get; private set; } = new List<ElementId>();
		public void IsolateElementsTemporary(ICollection<ElementId> elementIds) => IsolatedElementIds = elementIds.ToList();
		public void DisableTemporaryViewMode(TemporaryViewMode mode) => IsolatedElementIds = new List<ElementId>();

		private void SetIn<T>(Dictionary<int, T> map, int key, T value)
		{
			bool had = map.TryGetValue(key, out T old);
			RequireDocument().Modify(() => { if(had) map[key] = old; else map.Remove(key); });
			map[key] = value;
		}
	}

	public enum TemporaryViewMode { TemporaryHideIsolate = 1, RevealHiddenElements = 2 }

	public class View3D : View
	{
		private bool _locked;
		private ViewDisplayBackground _background;

		public bool IsLocked
		{
			get { return _locked; }
			set { _locked = value; }
		}

		public void Unlock()
		{
			bool old = _locked;
			RequireDocument().Modify(() => _locked = old);
			_locked = false;
		}

		public ViewDisplayBackground GetBackground() => _background;

		public void SetBackground(ViewDisplayBackground background)
		{
			ViewDisplayBackground old = _background;
			RequireDocument().Modify(() => _background = old);
			_background = background;
		}

		/// <summary>Adds an isometric 3D view of the given 3D view family type.</summary>
		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			if(!(document.GetElement(viewFamilyTypeId) is ViewFamilyType vft) || vft.ViewFamily != ViewFamily.ThreeDimensional)
				throw new ArgumentException("The id is not a 3D view family type.", nameof(viewFamilyTypeId));
			int n = document.AllElements.OfType<View3D>().Count() + 1;
			return document.AddNewElement(new View3D { Name = "{3D} " + n, TypeId = viewFamilyTypeId, ViewFamily = ViewFamily.ThreeDimensional }, BuiltInCategory.OST_Views);
		}
	}

	public class ViewFamilyType : ElementType
	{
		public ViewFamily ViewFamily { get; set; }
	}

	public class ViewDisplayBackground
	{
		private ViewDisplayBackground() { }
		public Color SkyColor { get; private set; }
		public Color HorizonColor { get; private set; }
		public Color GroundColor { get; private set; }
		public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) =>
			new ViewDisplayBackground { SkyColor = skyColor, HorizonColor = horizonColor, GroundColor = groundColor };
	}

	public class OverrideGraphicSettings
	{
		public bool Halftone { get; private set; }
		public ViewDetailLevel DetailLevel { get; private set; } = ViewDetailLevel.Undefined;
		public int Transparency { get; private set; }

		public OverrideGraphicSettings SetHalftone(bool halftone) { Halftone = halftone; return this; }
		public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) { DetailLevel = detailLevel; return this; }
		public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
		{
			if(transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException(nameof(transparency));
			Transparency = transparency;
			return this;
		}
	}
}
