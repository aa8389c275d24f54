using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DORRENO.Revit.COBie.COBieExtension.Modify;
using DORRENO.Revit.COBie.COBieExtension.Settings;

namespace DORRENO.Revit.COBie.COBieExtension
{
	/// <summary>
	/// Opens the setup window (contacts, settings wizard, mappings, import, export) on the active
	/// document.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class SetupCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result start = StartupChecks(commandData, out Document doc);
			if (start != Result.Succeeded) return start;
			LoadDocumentData(doc);
			new Wnd_Landing(doc).ShowDialog();
			return Result.Succeeded;
		}

		/// <summary>
		/// Begins each command as DomainExporter.Execute does: registration and update checks,
		/// then the document's readiness, with the same results.
		/// </summary>
		internal static Result StartupChecks(ExternalCommandData commandData, out Document doc)
		{
			var app = commandData.Application.Application;
			doc = commandData.Application.ActiveUIDocument.Document;
			if (!SharedData.RunStartupChecks(app.VersionName, app.VersionBuild, app.Language.ToString())) return Result.Cancelled;
			return SharedData.ValidateDocument(doc) ? Result.Succeeded : Result.Failed;
		}

		/// <summary>
		/// Loads the document's stored data, parameter map, settings and contacts/references as
		/// DomainExporter.Execute does; the windows read them through SharedData.
		/// </summary>
		internal static void LoadDocumentData(Document doc)
		{
			if (SharedData.myXS == null || SharedData.myXS.DocumentPath != doc.PathName || SharedData.myXS.DocumentTitle != doc.Title)
			{
				SharedData.myXS = new COBieXS(doc);
				SharedData.ParamMap = null;
			}
			if (SharedData.ParamMap == null)
			{
				SharedData.ParamMap = new ParameterMap(doc, SharedData.myXS);
			}
			SharedData.myXS.GetSettingVM(SharedData.ParamMap);
			SharedData.myXS.GetRefMgr(SharedData.ParamMap);
		}
	}

	/// <summary>
	/// Opens the modify window on the active document.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class ModifyCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result start = SetupCommand.StartupChecks(commandData, out Document doc);
			if (start != Result.Succeeded) return start;
			SetupCommand.LoadDocumentData(doc);
			new Wnd_Modify(doc).ShowDialog();
			return Result.Succeeded;
		}
	}

	/// <summary>
	/// Lets the user clear the COBie storage of the active document or read what it holds.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class StoredDataCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			Result start = SetupCommand.StartupChecks(commandData, out Document doc);
			if (start != Result.Succeeded) return start;

			TaskDialog td = new TaskDialog("COBie Extension | Stored Data");
			td.MainInstruction = "Select the stored COBie data to clear or show.";
			td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Clear Storage");
			td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Show Raw Settings");
			td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Show Raw References");
			td.AddCommandLink(TaskDialogCommandLinkId.CommandLink4, "Show Raw Zones");
			string result;
			switch (td.Show())
			{
				case TaskDialogResult.CommandLink1:
					result = COBieXS.ClearStorage(doc);
					SharedData.myXS = null;
					break;
				case TaskDialogResult.CommandLink2:
					result = COBieXS.GetRawSettings(doc);
					break;
				case TaskDialogResult.CommandLink3:
					result = COBieXS.GetRawReferences(doc);
					break;
				case TaskDialogResult.CommandLink4:
					result = COBieXS.GetRawZones(doc);
					break;
				default:
					return Result.Cancelled;
			}
			TaskDialog.Show("COBie Extension | Stored Data", result);
			return Result.Succeeded;
		}
	}

	/// <summary>
	/// Shows the about dialog with the host's version, build and language.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class AboutCommand : IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			var app = commandData.Application.Application;
			SharedData.ShowAbout(app.VersionName, app.VersionBuild, app.Language.ToString());
			return Result.Succeeded;
		}
	}
}
