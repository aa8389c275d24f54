// Stand-in for the Revit API, not the real thing: the UI side. Nothing opens a window: a
// TaskDialog returns TaskDialog.NextResult (Close unless the caller set it), the ribbon is a list
// of tabs, panels and buttons, and PreviewControl is an empty WPF control.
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
		private static readonly Dictionary<Document, Selection.Selection> Selections = new Dictionary<Document, Selection.Selection>();

		public UIDocument(Document document) { Document = document; }
		public Document Document { get; }

		/// <summary>One selection per document, kept across UIDocument objects.</summary>
		public Selection.Selection Selection
		{
			get
			{
				if(!Selections.TryGetValue(Document, out Selection.Selection s)) Selections[Document] = s = new Selection.Selection();
				return s;
			}
		}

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

	/// <summary>No window: Show returns NextResult, which callers may set beforehand (Close by default).</summary>
	public class TaskDialog
	{
		/// <summary>What every Show returns until changed.</summary>
		public static TaskDialogResult NextResult { get; set; } = TaskDialogResult.Close;
		/// <summary>The last dialog shown, for a caller to read.</summary>
		public static TaskDialog LastShown { get; private set; }

		private readonly Dictionary<TaskDialogCommandLinkId, string> _links = new Dictionary<TaskDialogCommandLinkId, string>();

		public TaskDialog(string title) { }

		public string MainInstruction { get; set; }
		public string MainContent { get; set; }
		public string ExpandedContent { get; set; }
		public TaskDialogIcon MainIcon { get; set; }
		public bool TitleAutoPrefix { get; set; } = true;
		public bool AllowCancellation { get; set; } = true;
		public TaskDialogCommonButtons CommonButtons { get; set; }
		public TaskDialogResult DefaultButton { get; set; }

		public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links[id] = mainContent;
		public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) => _links[id] = mainContent;

		public TaskDialogResult Show()
		{
			LastShown = this;
			return NextResult;
		}

		public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

		public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) =>
			new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
	}

	/// <summary>An empty WPF control standing for the view preview.</summary>
	public class PreviewControl : System.Windows.Controls.Grid, IDisposable
	{
		public PreviewControl(Document document, ElementId viewId)
		{
		}
		public void Dispose() { }
	}

	public class UIControlledApplication
	{
		private readonly List<string> _tabs = new List<string>();
		private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

		public RibbonPanel CreateRibbonPanel(string panelName) => CreateRibbonPanel("Add-Ins", panelName);

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if(tabName != "Add-Ins" && !_tabs.Contains(tabName)) throw new ArgumentException("The tab does not exist.", nameof(tabName));
			if(_panels.Any(p => p.Tab == tabName && p.Name == panelName)) throw new ArgumentException("A panel with this name already exists.", nameof(panelName));
			var panel = new RibbonPanel(tabName, panelName);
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
		public string Name { get; }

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
		public string Name { get; }
	}

	public class ButtonData : RibbonItemData
	{
		protected ButtonData(string name, string text) : base(name) { Text = text; }
		public string Text { get; set; }
	}

	public class PushButtonData : ButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
		{
			AssemblyName = assemblyName;
			ClassName = className;
		}
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
	}

	public class RibbonItem
	{
		internal RibbonItem(RibbonItemData data)
		{
			Name = data.Name;
		}
		public string Name { get; }
		public string ItemText { get; set; }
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
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public class Selection
	{
		private List<ElementId> _ids = new List<ElementId>();
		public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.ToList();
	}
}
