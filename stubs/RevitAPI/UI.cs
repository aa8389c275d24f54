// Stand-in for the Revit API, not the real thing: the UI side. Nothing opens a window: a
// TaskDialog returns Close, the ribbon is a list of panels and buttons on the Add-Ins tab, and
// PreviewControl is an empty WPF control.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application) { Application = application; }
		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		public UIApplication(ApplicationServices.Application application) { Application = application; }
		public ApplicationServices.Application Application { get; }

		/// <summary>The application's active document (Application.ActiveDocument), or null.</summary>
		public UIDocument ActiveUIDocument => Application.ActiveDocument == null ? null : new UIDocument(Application.ActiveDocument);
	}

	public class UIDocument
	{
		internal UIDocument(Document document) { Document = document; }
		public Document Document { get; }

		/// <summary>Nothing is drawn, so the selection keeps nothing.</summary>
		public Selection.Selection Selection { get; } = new Selection.Selection();

		/// <summary>Nothing is drawn, so there is nothing to zoom to.</summary>
		public void ShowElements(ICollection<ElementId> elementIds) { }
	}

	public enum TaskDialogResult
	{
		Ok = 1, Close = 8,
		CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004
	}

	[Flags]
	public enum TaskDialogCommonButtons { Ok = 1 }

	public enum TaskDialogIcon { TaskDialogIconWarning = 1 }

	public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

	/// <summary>No window: Show returns Close.</summary>
	public class TaskDialog
	{
		/// <summary>The last dialog shown, for a caller to read.</summary>
		public static TaskDialog LastShown { get; private set; }

		/// <summary>
		/// The title is ignored in this stub, unlike Revit, which shows it as the dialog's caption.
		/// </summary>
		public TaskDialog(string title) { }

		public string MainInstruction { get; set; }
		public string MainContent { get; set; }
		public string ExpandedContent { get; set; }
		public TaskDialogIcon MainIcon { get; set; }
		public bool TitleAutoPrefix { get; set; } = true;
		public bool AllowCancellation { get; set; } = true;
		public TaskDialogCommonButtons CommonButtons { get; set; }
		public TaskDialogResult DefaultButton { get; set; }

		/// <summary>
		/// Command links are dropped here, unlike Revit, which adds them to the dialog; since Show
		/// returns Close, no CommandLink result ever comes back.
		/// </summary>
		public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) { }
		public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) { }

		public TaskDialogResult Show()
		{
			LastShown = this;
			return TaskDialogResult.Close;
		}

		public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
	}

	/// <summary>An empty WPF control standing for the view preview.</summary>
	public class PreviewControl : System.Windows.Controls.Grid
	{
		public PreviewControl(Document document, ElementId viewId)
		{
		}
	}

	public class UIControlledApplication
	{
		private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

		/// <summary>Adds a panel on the Add-Ins tab.</summary>
		public RibbonPanel CreateRibbonPanel(string panelName)
		{
			if(_panels.Any(p => p.Name == panelName)) throw new ArgumentException("A panel with this name already exists.", nameof(panelName));
			var panel = new RibbonPanel("Add-Ins", panelName);
			_panels.Add(panel);
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels(string tabName) => _panels.Where(p => p.Tab == tabName).ToList();
	}

	public class RibbonPanel
	{
		private readonly List<RibbonItem> _items = new List<RibbonItem>();
		internal RibbonPanel(string tab, string name) { Tab = tab; Name = name; }
		internal string Tab { get; }
		internal string Name { get; }

		public RibbonItem AddItem(RibbonItemData itemData)
		{
			if(_items.Any(i => i.Name == itemData.Name)) throw new ArgumentException("An item with this name already exists.", nameof(itemData));
			RibbonItem item = itemData is PushButtonData pbd ? new PushButton(pbd) : new RibbonItem(itemData);
			_items.Add(item);
			return item;
		}

		public IList<RibbonItem> GetItems() => _items.ToList();
	}

	public class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }
		internal string Name { get; }
	}

	public class ButtonData : RibbonItemData
	{
		protected ButtonData(string name, string text) : base(name) { Text = text; }
		internal string Text { get; }
	}

	public class PushButtonData : ButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
		{
			AssemblyName = assemblyName;
			ClassName = className;
		}
		internal string AssemblyName { get; }
		internal string ClassName { get; }
	}

	public class RibbonItem
	{
		internal RibbonItem(RibbonItemData data)
		{
			Name = data.Name;
		}
		public string Name { get; }
		public string ItemText { get; internal set; }
	}

	public class RibbonButton : RibbonItem
	{
		internal RibbonButton(ButtonData data) : base(data)
		{
			ItemText = data.Text;
		}
	}

	public class PushButton : RibbonButton
	{
		internal PushButton(PushButtonData data) : base(data)
		{
			AssemblyName = data.AssemblyName;
			ClassName = data.ClassName;
		}
		public string AssemblyName { get; }
		public string ClassName { get; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public class Selection
	{
		public void SetElementIds(ICollection<ElementId> elementIds) { }
	}
}
