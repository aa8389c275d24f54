// Stand-in for the Revit API, not the real thing: views take the display settings the add-in
// gives them (inside a transaction, as in Revit) but nothing is drawn, so nothing reads them back.
using System;
using System.Linq;

namespace Autodesk.Revit.DB
{
	public class View : Element
	{
		private ElementId _viewTemplateId = ElementId.InvalidElementId;
		private DisplayStyle _displayStyle = DisplayStyle.Shading;

		public ElementId ViewTemplateId
		{
			get { return _viewTemplateId; }
			set { ElementId old = _viewTemplateId; RequireDocument().Modify(() => _viewTemplateId = old); _viewTemplateId = value; }
		}

		public DisplayStyle DisplayStyle
		{
			get { return _displayStyle; }
			set { DisplayStyle old = _displayStyle; RequireDocument().Modify(() => _displayStyle = old); _displayStyle = value; }
		}

		public void SetCategoryHidden(ElementId categoryId, bool hide) => RequireDocument().CheckModifiable();
		public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrides) => RequireDocument().CheckModifiable();
		public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrides) => RequireDocument().CheckModifiable();
	}

	public class View3D : View
	{
		private bool _locked;

		public bool IsLocked => _locked;

		public void Unlock()
		{
			bool old = _locked;
			RequireDocument().Modify(() => _locked = old);
			_locked = false;
		}

		public void SetBackground(ViewDisplayBackground background) => RequireDocument().CheckModifiable();

		/// <summary>Adds an isometric 3D view of the given 3D view family type.</summary>
		public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
		{
			if(!(document.GetElement(viewFamilyTypeId) is ViewFamilyType vft) || vft.ViewFamily != ViewFamily.ThreeDimensional)
				throw new ArgumentException("The id is not a 3D view family type.", nameof(viewFamilyTypeId));
			int n = document.AllElements.OfType<View3D>().Count() + 1;
			return document.AddNewElement(new View3D { Name = "{3D} " + n, TypeId = viewFamilyTypeId });
		}
	}

	public class ViewFamilyType : ElementType
	{
		public ViewFamily ViewFamily { get; }
	}

	public class ViewDisplayBackground
	{
		private ViewDisplayBackground() { }
		public static ViewDisplayBackground CreateGradient(Color skyColor, Color horizonColor, Color groundColor) => new ViewDisplayBackground();
	}

	public class OverrideGraphicSettings
	{
		/// <summary>
		/// The values are dropped and nothing can read them back, unlike Revit's
		/// OverrideGraphicSettings, which keeps each one.
		/// </summary>
		public OverrideGraphicSettings SetHalftone(bool halftone) => this;
		public OverrideGraphicSettings SetDetailLevel(ViewDetailLevel detailLevel) => this;
		public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
		{
			if(transparency < 0 || transparency > 100) throw new ArgumentOutOfRangeException(nameof(transparency));
			return this;
		}
	}
}
