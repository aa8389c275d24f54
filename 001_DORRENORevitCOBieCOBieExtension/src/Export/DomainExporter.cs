/*
 * Exports COBie data from the active Revit model, and optionally from its loaded links, into an
 * Excel workbook copied from a bundled USA or UK template. Execute gathers the user's choices,
 * opens the workbook through an xlConnector.FileWrapper, then for each document calls one exporter
 * per selected sheet in a fixed order: Contact, Facility, Floor, Space, Zone, System, Type,
 * Component. Every exporter writes through SetCellValue, which places values by header name, and
 * may add rows to the shared Attribute and Coordinate sheets, whose row counters live on the
 * instance. Exporters return an Exception naming missing columns or parameters and add data
 * problems to one shared ValidationResult list. ExportSystem queues extra elements that the later
 * Type and Component exporters pick up, and static state records which sheets already hold rows so
 * later documents append below them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.IO;
using System.Diagnostics;

using PList = DORRENO.Revit.COBie.COBieExtension.Settings.ParamList;

using Autodesk.Revit.DB.IFC;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	/// <summary>
	/// No transaction is started anywhere in this class; the command reads model data and writes it
	/// to the workbook, so Manual mode opens nothing by itself.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class DomainExporter : IExternalCommand
	{
		#region Private Fields, Enums, Properties

		/// <summary>
		/// Revit version name and build, set once near the start of Execute and written into every
		/// ExtSystem or ExternalSystem cell, including the Attribute and Coordinate rows.
		/// </summary>
		private string _revitInfo = string.Empty;

		/// <summary>
		/// Number of rows written to a sheet between intermediate SaveSheet calls in the Space,
		/// System, Type, Component and Zone exporters; each of those also saves once after its last
		/// row.
		/// </summary>
		private static int SaveQuantity = 100;

		/// <summary>
		/// Overwrite starts a sheet at row 2, the first row under the header; Append continues
		/// after the last used row in column A.
		/// </summary>
		private enum WriteModes { Overwrite, Append }

		/// <summary>
		/// One value per sheet whose exporter supports appending; the values are used only as keys
		/// in sheetsWithExportedData.
		/// </summary>
		private enum Sheets { Contacts, Facility, Floor, Space, System, Type, Component, Zone }

		/// <summary>
		/// Sheets that already hold exported rows. It is static, so it outlives one Execute;
		/// Execute clears it before the document loop and, when appending to an existing workbook,
		/// marks every sheet as filled. Each exporter adds its own sheet after writing a row, which
		/// is how the second and later documents of one run find the rows left by the first and
		/// continue below them.
		/// </summary>
		private static readonly List<Sheets> sheetsWithExportedData = new List<Sheets>();

		/// <summary>
		/// Components reached through a system's elements but not exported on their own.
		/// ExportSystem queues them when ComponentsInSystems is set; ExportComponent adds them to
		/// its first category's elements and then clears the list.
		/// </summary>
		private readonly List<Element> _extraComponents = new List<Element>();
		/// <summary>
		/// Types of those same system elements, queued by ExportSystem and consumed and cleared by
		/// ExportType in the same way.
		/// </summary>
		private readonly List<Element> _extraTypes = new List<Element>();

		/// <summary>
		/// BuiltInCategory to IFC class map, loaded lazily from IfcClassMap.csv by GetIfcClass. It
		/// is shared by all instances and stays null when the file is missing or cannot be read, in
		/// which case every later call tries to load it again.
		/// </summary>
		private static Dictionary<BuiltInCategory, string> _ifcClassMap;

		/// <summary>
		/// Next free row on the Attribute sheet. It is shared by every exporter and every document
		/// in a run, because all attribute rows go to one sheet; Append mode moves it to the last
		/// used row plus one.
		/// </summary>
		private uint _attCurrentRow = 2;
		/// <summary>
		/// Next free row on the Coordinate sheet, shared in the same way and advanced only by
		/// ExportPoint.
		/// </summary>
		private uint _coordCurrentRow = 2;

		#endregion

		#region IExternalCommand Implementation

		/// <summary>
		/// Module code attached to the log lines written by this class, so they can be told apart
		/// from other modules in the shared log.
		/// </summary>
		private const string modCode = "DE"; // Export mod code

		/// <summary>
		/// Returns Cancelled when the startup checks fail, the export window or template choice is
		/// cancelled; Failed when the document is invalid, the workbook cannot be created or
		/// opened, or any step has appended text to message; otherwise Succeeded. Errors from every
		/// document and sheet accumulate in message, so one sheet's missing-column note makes the
		/// whole command report Failed even though the other sheets were written.
		/// </summary>
		public Result Execute (ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// Startup checks.
			string vName = commandData.Application.Application.VersionName;
			string vBuild = commandData.Application.Application.VersionBuild;
			LanguageType lType = commandData.Application.Application.Language;
			// Version, build and language are passed to RunStartupChecks; a false result cancels
			// before any window is shown or the model is read.
			if (!SharedData.RunStartupChecks(vName, vBuild, lType.ToString())) return Result.Cancelled;

			// Check document readiness (placed last because open documents may throw an interactive message at user)
			if (!SharedData.ValidateDocument(commandData.Application.ActiveUIDocument.Document)) return Result.Failed;

			// Making Revit's main window the owner keeps the export window in front of Revit while
			// ShowDialog holds it modal.
			Wnd_Export window = new Wnd_Export();
			WindowInteropHelper winHelper = new WindowInteropHelper(window);
			winHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;

			// Get loaded links, and check to see if they have COBie data in them already.
			List<Document> usableLinkDocuments = new FilteredElementCollector(commandData.Application.ActiveUIDocument.Document)
				.OfClass(typeof(RevitLinkInstance))
				.Cast<RevitLinkInstance>()
				.Select(x => x.GetLinkDocument())
				.Where(x => x != null)
				.GroupBy(x => x.PathName)
				.Select(x => x.First())
				.ToList();

			// GetLinkDocument returns null for links that are not loaded, so those are dropped
			// above, and grouping by PathName collapses several instances of one linked file into
			// a single document. Each remaining link is listed in the window and starts checked
			// only when its document already stores COBie field data.
			foreach (Document cdoc in usableLinkDocuments)
			{
				bool dsChk = DORRENO.Revit.Common.XSMgr.XSManager.DoesDocumentHaveFieldData(cdoc, SharedData.XSID, SharedData.XSDataName);
				window.myVM.Links.Add(new LinkVM() { FilePath = cdoc.PathName, HasCobieData = dsChk, IsChecked = dsChk });
			}

			// Close this commandData dialog if the window was closed via the X or by pressing cancel.  Only continue if the OK button was clicked.
			bool? dialogRes = window.ShowDialog();
			// A null result (window closed) and false (cancel) both end as Cancelled before any
			// workbook is created or opened.
			if (dialogRes == null || dialogRes == false) return Result.Cancelled;

			SharedData.Log.AddLine("Starting Export", modCode);

			Dlg_Progress dProgress = new Dlg_Progress();

			WindowInteropHelper winP = new WindowInteropHelper(dProgress);
			winP.Owner = Process.GetCurrentProcess().MainWindowHandle;

			// Mode of the first document only; inside the document loop every linked document is
			// switched to Append.
			var writeMode = window.myVM.AppendExisting ? WriteModes.Append : WriteModes.Overwrite;

			// Launch progress form
			dProgress.Show();
			dProgress.UpdateProgress(0, (writeMode == WriteModes.Overwrite ? "Creating export file." : "Opening export file."));
			// Progress step for one sheet of one document, counting the active document as one.
			// Example: TotalSheets of 8 and two checked links give 100 / (8 * 3), about 4.17 per
			// step. Each document also advances by one step for its Finalizing message.
			double incrementAmount = (100d / ((double)window.myVM.TotalSheets * (window.myVM.Links.Count(x => x.IsChecked) + 1))); // Number of documents, plus the base file
			double currentAmount = 0;
			// Starts as the folder holding the add-in assembly; one of the two template file names
			// is combined onto it below.
			string templatePath = System.IO.Path.GetDirectoryName(typeof(DomainExporter).Assembly.Location);
			
			// Start export process
			SharedData.Log.AddLine("Getting settings and parameter map", modCode);
			// Built once so every row written in this run carries the same ExtSystem text.
			this._revitInfo = commandData.Application.Application.VersionName + ", Build: " + commandData.Application.Application.VersionBuild;
			SharedData.Log.AddLine("Revit Data: " + this._revitInfo, modCode);

			// Load the primary storage data if it belongs to any document other than the current one.
			if (SharedData.myXS == null || SharedData.myXS.DocumentPath != commandData.Application.ActiveUIDocument.Document.PathName || SharedData.myXS.DocumentTitle != commandData.Application.ActiveUIDocument.Document.Title)
			{
				// The shared storage is rebuilt when it is missing or was read from a document
				// with a different path or title, so settings from a previously active document
				// are not reused for this one.
				SharedData.myXS = new COBieXS(commandData.Application.ActiveUIDocument.Document);
			}
			// Load the primary mapping if it has not been set.
			if (SharedData.ParamMap == null)
			{
				// The shared map is only created when it is null; an existing map is kept as it
				// is.
				SharedData.ParamMap = new ParameterMap(commandData.Application.ActiveUIDocument.Document, SharedData.myXS);
			}
			// Set the template to use from the settings.  If the settings cannot be read present a selection.
			if (SharedData.myXS == null || SharedData.myXS.GetSettingVM(SharedData.ParamMap) == null)
			{
				// Shown when no setting view model can be read. The user picks the template
				// directly; choosing Cancel Export closes the progress window and returns
				// Cancelled.
				TaskDialog td = new TaskDialog("Template Failed");
				td.MainInstruction = "Failed to read template setting.";
				td.MainContent = "The template has not been set or could not be read properly from Extensible Storage, please select an option below.";
				td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Export using USA Template");
				td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Export using UK Template");
				td.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Cancel Export");

				TaskDialogResult tdr = td.Show();
				switch (tdr)
				{
					case TaskDialogResult.CommandLink1:
						templatePath = System.IO.Path.Combine(templatePath, "COBie.Extension.Template.USA.xlsx");
						break;
					case TaskDialogResult.CommandLink2:
						templatePath = System.IO.Path.Combine(templatePath, "COBie.Extension.Template.UK.xlsx");
						break;
					case TaskDialogResult.CommandLink3:
						dProgress.Close();
						return Result.Cancelled;
				}
			}
			else
			{
				// With readable settings the USTemplate flag picks the USA template, and any other
				// value picks the UK one.
				templatePath = System.IO.Path.Combine(templatePath, SharedData.myXS.GetSettingVM(SharedData.ParamMap).SettingMgr.General.USTemplate ? "COBie.Extension.Template.USA.xlsx" : "COBie.Extension.Template.UK.xlsx");
			}

			string errorMsg;
			// A new workbook is only made when CreateNew is set; otherwise the chosen file is
			// opened as it stands. When CreateExcelFile fails after showing its own dialog,
			// errorMsg is empty and message is left unchanged.
			if (window.myVM.CreateNew && !CreateExcelFile(templatePath, window.myVM.FilePath, out errorMsg))
			{
				dProgress.Close();
				if (!string.IsNullOrEmpty(errorMsg)) message = errorMsg;
				return Result.Failed;
			}

			// Create an isolation domain for the excel file wrapper, then load the excel workbook.  
			// Changed code to share the same COBieXS class between both primary and link documents.

			#region Open File Wrapper
			DomainIsolator<xlConnector.FileWrapper> dI;

			// Open File Wrapper
			xlConnector.FileWrapper fw = GetFileWrapper(window.myVM.FilePath, out dI);
			// GetFileWrapper can return null while still having created an isolator, so the
			// isolator is disposed here before the progress window is closed.
			if (fw == null)
			{
				if (dI != null) dI.Dispose();
				dProgress.Close();
				message += "Failed to open Excel file, new data could not be filled in.";
				return Result.Failed;
			}

			// Reads the header row, row 1, of each sheet into the wrapper's cache. SetCellValue
			// finds every column through this cache, so a failure here ends the export before any
			// row is written.
			xlConnector.xlError cacheHeaders = fw.CacheAllHeaders(1);
			if (cacheHeaders != null)
			{
				SharedData.Log.AddLine("File Wrapper load error: " + cacheHeaders.UIText + " : " + cacheHeaders.eType, modCode);
				if (cacheHeaders.Ex != null) SharedData.Log.AddLine(cacheHeaders.Ex.ToString());

				// The wrapper is closed before its isolator is disposed, the same order used after
				// a normal export.
				fw.Close();
				if (dI != null) dI.Dispose();
				dProgress.Close();
				message = "Failed to open Excel file, new data could not be filled in.";
				return Result.Failed;
			}

			if (writeMode == WriteModes.Append)
			{
				SharedData.Log.AddLine("Append mode", modCode);

				// In Append mode attribute and coordinate rows continue after the last used row in
				// column A of their sheets; otherwise both counters keep their start value of 2.
				_attCurrentRow = fw.GetLastUsedCell("Attribute", "A") + 1;
				_coordCurrentRow = fw.GetLastUsedCell("Coordinate", "A") + 1;

				SharedData.Log.AddLine("Last Used: " + _attCurrentRow + " / " + _coordCurrentRow, modCode);
			}

			// The active document is always first, so its sheets are written, in Overwrite mode if
			// chosen, before any link's rows are appended.
			List<Document> exportingDocuments = new List<Document> { commandData.Application.ActiveUIDocument.Document };

			List<string> linkPaths = window.myVM.Links.Where(x => x.IsChecked).Select(x => x.FilePath).ToList();
			// Only links still checked when the window closed are exported, matched back to their
			// documents by path.
			exportingDocuments.AddRange(usableLinkDocuments.Where(x => linkPaths.Contains(x.PathName)));

			// Collects data problems from all documents and sheets; all of them are shown together
			// in one validation dialog at the end.
			List<ValidationResult> cobieValidation = new List<ValidationResult>();

			// Clear the sheet export cache. An existing workbook that is appended to already holds
			// exported rows in every sheet.
			sheetsWithExportedData.Clear();
			// An existing workbook already has rows in every sheet, so all sheets are marked and
			// even the first document continues below the existing data.
			if (writeMode == WriteModes.Append) sheetsWithExportedData.AddRange((Sheets[])Enum.GetValues(typeof(Sheets)));

			foreach (Document exportDocument in exportingDocuments)
			{
				// Determine write mode for this document.
				WriteModes wMode = (writeMode == WriteModes.Append || exportDocument.PathName != commandData.Application.ActiveUIDocument.Document.PathName) ? WriteModes.Append : WriteModes.Overwrite;
				// The active document keeps the chosen mode and any other document is forced to
				// Append. Writing the result back into writeMode makes Append stick for the rest
				// of the loop. Example: Overwrite with two links gives Overwrite, Append, Append.
				writeMode = wMode;

				// The shared storage is reused only for the active document, and only when it
				// matches that document's path and title and its settings can be read; each link,
				// or a stale shared copy, gets its own COBieXS.
				COBieXS docXS = exportDocument.PathName != commandData.Application.ActiveUIDocument.Document.PathName
					|| SharedData.myXS == null
					|| SharedData.myXS.DocumentPath != exportDocument.PathName
					|| SharedData.myXS.DocumentTitle != exportDocument.Title
					|| SharedData.myXS.GetSettingVM(SharedData.ParamMap) == null ? new COBieXS(exportDocument) : SharedData.myXS;
				// A fresh map per document, so each model's rows are built from its own stored
				// mappings and settings.
				ParameterMap docParameterMap = new ParameterMap(exportDocument, docXS);
				// Empty for an unsaved document with no path; used only as a prefix in progress
				// and error text.
				string docName = string.IsNullOrEmpty(exportDocument.PathName) ? string.Empty : Path.GetFileNameWithoutExtension(exportDocument.PathName);

				// When any mapping failed to load, the document is skipped completely, its errors
				// are logged and message is extended, which later makes the command return Failed.
				if (docParameterMap.LoadErrors.Count > 0)
				{
					foreach (Exception ex in docParameterMap.LoadErrors) SharedData.Log.AddLine("Exception loading parameter map:\n" + ex + "\n\n", modCode);
					message += "Failed to load parameter map for document '" + docName + "', export could not be completed.";
				}
				else
				{
					try
					{
						// Sheet exporters return an Exception instead of throwing for missing
						// columns or parameters; its text is appended to message and the next
						// sheet still runs.
						if (window.myVM.ExportContact)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Contacts Worksheet");
							SharedData.Log.AddLine("Exporting Contacts", modCode);

							// Contacts receive the current writeMode, which is Append for every
							// linked document.
							Exception contactException = ExportContacts(fw, "Contact", writeMode, docXS, docParameterMap, ref cobieValidation);
							if (contactException != null)
							{
								message += "Error in contact sheet for model '" + docName + "', export may not have completed properly: " + contactException + "\n\n";
								SharedData.Log.AddLine(contactException.ToString(), modCode);
							}
						}

						if (window.myVM.ExportFacility)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Facility Worksheet");
							SharedData.Log.AddLine("Exporting Facility", modCode);

							Exception facilityException = ExportFacility(fw, exportDocument, "Facility", docXS, window.myVM.ExportAttribute, docParameterMap, writeMode, ref cobieValidation);
							if (facilityException != null)
							{
								message += "Error in facility sheet for model '" + docName + "', export may not have completed properly: " + facilityException + "\n\n";
								SharedData.Log.AddLine(facilityException.ToString(), modCode);
							}
						}

						if (window.myVM.ExportFloor)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Floor Worksheet");
							SharedData.Log.AddLine("Exporting Floor", modCode);
							Exception floorException = ExportFloor(fw, exportDocument, "Floor", docParameterMap, docXS, window.myVM.ExportAttribute, window.myVM.ExportCoordinate, writeMode, ref cobieValidation);
							if (floorException != null)
							{
								message += "Error in floor sheet for model '" + docName + "', export may not have completed properly: " + floorException + "\n\n";
								SharedData.Log.AddLine(floorException.ToString(), modCode);
							}
						}

						if (window.myVM.ExportSpace)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Space Worksheet");
							SharedData.Log.AddLine("Exporting Space", modCode);
							Exception spaceException = ExportSpace(fw, exportDocument, "Space", docParameterMap, docXS, window.myVM.ExportAttribute, window.myVM.ExportCoordinate, writeMode, ref cobieValidation);
							if (spaceException != null)
							{
								message += "Error in space sheet for model '" + docName + "', export may not have completed properly: " + spaceException + "\n\n";
								SharedData.Log.AddLine(spaceException.ToString(), modCode);
							}
						}

						if (window.myVM.ExportZone)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Zone Worksheet");
							SharedData.Log.AddLine("Exporting Zone", modCode);

							Exception zoneException = ExportZone(fw, exportDocument, "Zone", docXS, docParameterMap, writeMode, ref cobieValidation);
							if (zoneException != null)
							{
								message += "Error in zone sheet for model '" + docName + "', export may not have completed properly: " + zoneException + "\n\n";
								SharedData.Log.AddLine(zoneException.ToString(), modCode);
							}
						}

						// System runs before Type and Component because it fills _extraTypes and
						// _extraComponents, which those two exporters read and then clear.
						if (window.myVM.ExportSystem)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling System Worksheet");
							SharedData.Log.AddLine("Exporting System", modCode);
							Exception systemException = ExportSystem(fw, exportDocument, "System", docParameterMap, docXS, window.myVM.ExportAttribute, writeMode, ref cobieValidation);
							if (systemException != null)
							{
								message += "Error in system sheet for model '" + docName + "', export may not have completed properly: " + systemException + "\n\n";
								SharedData.Log.AddLine(systemException.ToString(), modCode);
							}
						}

						if (window.myVM.ExportType)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Type Worksheet");
							SharedData.Log.AddLine("Exporting Type", modCode);
							Exception typeException = ExportType(fw, exportDocument, "Type", docXS, docParameterMap, window.myVM.ExportAttribute, writeMode, ref cobieValidation);
							if (typeException != null)
							{
								message += "Error in type sheet for model '" + docName + "',, export may not have completed properly: " + typeException + "\n\n";
								SharedData.Log.AddLine(typeException.ToString(), modCode);
							}
						}


						if (window.myVM.ExportComponent)
						{
							currentAmount += incrementAmount;
							dProgress.UpdateProgress(currentAmount, docName + " - Filling Component Worksheet");
							SharedData.Log.AddLine("Exporting Component", modCode);
							Exception componentException = ExportComponent(fw, exportDocument, "Component", docParameterMap, docXS, window.myVM.ExportAttribute, window.myVM.ExportCoordinate, writeMode, ref cobieValidation);
							if (componentException != null)
							{
								message += "Error in component sheet for model '" + docName + "', export may not have completed properly: " + componentException + "\n\n";
								SharedData.Log.AddLine(componentException.ToString(), modCode);
							}
						}

						// One more progress step per document for its finalizing stage, on top of
						// one step per exported sheet.
						currentAmount += incrementAmount;
						dProgress.UpdateProgress(currentAmount, docName + " - Finalizing");
					}
					catch (System.IO.IsolatedStorage.IsolatedStorageException isoEx)
					{
						// An isolated storage exception stops only the current document's
						// remaining sheets; after the dialog the loop moves on to the next
						// document.
						SharedData.Log.AddLine("Caught Isolated Storage Exception:\n" + isoEx, modCode);
						message += "Export encountered an isolated storage exception:\n" + isoEx;
						TaskDialog tdg = new TaskDialog("Error");
						tdg.MainInstruction = "Export Encountered an Error";
						tdg.MainContent = "Export encountered an isolated storage exception, this is likely due to a large amount of data being exported to the Excel file.  Please expand the details section and report this issue to the program creators.";
						tdg.ExpandedContent = isoEx.ToString();
						tdg.CommonButtons = TaskDialogCommonButtons.Ok;
						tdg.AllowCancellation = false;
						tdg.DefaultButton = TaskDialogResult.Ok;
						tdg.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
						tdg.TitleAutoPrefix = false;
						tdg.Show();
					}
					catch (Exception ex)
					{
						// Any other exception also ends only the current document; its text in
						// message makes the final result Failed.
						SharedData.Log.AddLine("Caught general exception in export block:\n" + ex, modCode);

						dProgress.Close();
						message += "Failed to export:\n" + ex;
					}
				}
			}

			// Close file wrapper
			SharedData.Log.AddLine("Closing file wrapper", modCode);
			// The wrapper is closed once, after all documents, and then its isolator is disposed.
			fw.Close();
			if (dI != null) dI.Dispose();
			#endregion

			dProgress.Close();

			// Validation
			if (cobieValidation.Count > 0)
			{
				// Shown with Show rather than ShowDialog, so the validation list stays open after
				// the command returns.
				Dlg_Validation dlg = new Dlg_Validation(commandData.Application.ActiveUIDocument, cobieValidation);
				dlg.Show();
			}

			// Any text in message turns the result into Failed and skips the success dialog, even
			// if every row was written.
			if (!string.IsNullOrEmpty(message)) return Result.Failed;
			else
			{
				SharedData.Log.AddLine("Export successful", modCode);
				TaskDialog td = new TaskDialog("Success");
				td.MainInstruction = "Successfully Exported COBie file.  Would you like to open the file now?";
				td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Open Exported File");
				td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Don't Open - Return to Revit");

				if (td.Show() == TaskDialogResult.CommandLink1)
				{
					SharedData.Log.AddLine("Opening File", modCode);
					// Process.Start on a file path opens it with the program registered for its
					// extension.
					Process.Start(window.myVM.FilePath);
				}
				return Result.Succeeded;
			}
		}

		#endregion

		#region Export Sheets

		/// <summary>
		/// Writes one row per contact from the stored contact list, starting at row 2 or below
		/// existing data. Each contact's fields go to the column named by their COBieColumn,
		/// followed by creator, creation time, the fixed IfcPersonAndOrganization object and an
		/// identifier chosen by the IDType setting. Blank and repeated e-mail addresses become
		/// validation entries; the return value is an Exception listing missing columns, or null.
		/// </summary>
		private Exception ExportContacts(xlConnector.FileWrapper fw, string sht, WriteModes mode, COBieXS docXS, ParameterMap docParameterMap, ref List<ValidationResult> validation)
		{
			// Execute passes a fixed sheet name; a null name returns this error instead of failing
			// later in the header lookup.
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			// Row 1 holds the headers read by CacheAllHeaders, so data starts at row 2.
			uint curRow = 2;

			// In Append mode a sheet resumes after its last used row once it holds exported data:
			// from this run, or from before when an existing workbook is appended to. Otherwise
			// the first document to fill a sheet starts at row 2, the first row under the header.
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Contacts))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			// Addresses seen so far in this document. A blank address is recorded too, so a second
			// blank address also produces the duplicate message, with an empty address in it.
			List<string> usedEmails = new List<string>();

			// Process contacts
			foreach (Contacts.Contact con in docXS.GetContactVM(docParameterMap).Contacts)
			{
				#region Validation
				// A blank address is reported but the contact is still written.
				if (string.IsNullOrEmpty(con.EmailText)) validation.Add(new ValidationResult() { Message = "The contact '" + con.ID + "' has a blank email address.", COBieSheet = sht });

				if (usedEmails.Contains(con.EmailText))
				{
					string valMsg = "The email '" + con.EmailText + "' is used more than once in the project.";
					// One duplicate message per address however often it repeats, since an
					// identical message already in the list is not added again.
					if (validation.FirstOrDefault(x => x.Message == valMsg) == null) validation.Add(new ValidationResult() { Message = valMsg, COBieSheet = sht });
				}
				else usedEmails.Add(con.EmailText);
				#endregion

				foreach (Contacts.ContactField cf in con.AllFields)
				{
					// AllFields carries the target column for each value, so this loop needs no
					// knowledge of the sheet layout.
					SetCellValue(fw, sht, cf.COBieColumn, curRow, cf.Value, ref errorColumns);
				}

				SetCellValue(fw, sht, con.Creator.COBieColumn, curRow, con.Creator.Value, ref errorColumns);

				// The creation time is written only when it holds a date; otherwise that cell is
				// not touched at all.
				if (con.CreationTime.ValueAsDate.HasValue)
				{
					DateTime dt = (DateTime)con.CreationTime.ValueAsDate;
					SetCellValue(fw, sht, con.CreationTime.COBieColumn, curRow, dt.ToString(SharedData.DateTimeFormat), ref errorColumns);
				}
				SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
				SetCellValue(fw, sht, "ExtObject", curRow, "IfcPersonAndOrganization", ref errorColumns);

				// The Mapped ID style writes the contact's ExternalId value; any other style
				// writes its internal ID.
				string extID = docXS.GetSettingVM(docParameterMap).SettingMgr.General.IDType == Settings.Enums.IDStyle.Mapped ? con.ExternalId.Value : con.ID.ToString();
				SetCellValue(fw, sht, "ExtIdentifier", curRow, extID, ref errorColumns);

				curRow += 1;
				// Marked after the first row, so a later document in Append mode starts below
				// these rows.
				if (!sheetsWithExportedData.Contains(Sheets.Contacts)) sheetsWithExportedData.Add(Sheets.Contacts);
			}

			// Saved once after all contacts; this sheet has no intermediate saves.
			fw.SaveSheet(sht);

			if (errorColumns.Count > 0)
			{
				string errMsg = "The following columns were not found: ";
				foreach (string str in errorColumns)
				{
					errMsg += str + ", ";
				}
				// Removes the trailing ", " left by the loop. Example: missing Phone and Email
				// columns give "The following columns were not found: Phone, Email".
				errMsg = errMsg.Substring(0, errMsg.Length - 2);
				return new Exception(errMsg);
			}
			else return null;
		}

		/// <summary>
		/// Writes exactly one Facility row from the document's ProjectInformation element, with
		/// project, site and building identifiers from ExporterIFCUtils.CreateProjectLevelGUID for
		/// that document, then optionally the project information's instance attributes. Unfound
		/// parameters (errorParams) and missing columns are both reported in the returned
		/// Exception.
		/// </summary>
		private Exception ExportFacility(xlConnector.FileWrapper fw, Document revDoc, string sht, COBieXS docXS, bool exportAttributes, ParameterMap docParameterMap, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");
			List<string> errorParams = new List<string>();
			List<string> errorColumns = new List<string>();

			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Facility))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			// ProjectInformation is the single element that holds the facility values read below.
			ProjectInfo pi = revDoc.ProjectInformation;

			// Facility always writes a single row. In Append mode that row goes after the last
			// used row only if Facility already holds exported data.
			SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, pi, "COBie.Facility.Name", ref errorParams, ref errorColumns);
			SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(pi, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(pi, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.Category", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "ProjectName", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.ProjectName", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "SiteName", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.SiteName", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "LinearUnits", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.LinearUnits", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "AreaUnits", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.AreaUnits", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "VolumeUnits", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.VolumeUnits", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "CurrencyUnit", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.CurrencyUnit", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "AreaMeasurement", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.AreaMeasurement", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "ProjectDescription", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.ProjectDescription", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "SiteDescription", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.SiteDescription", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "Phase", curRow, SharedData.GetExportParameterValue(pi, "COBie.Facility.Phase", docParameterMap, docXS, ref errorParams), ref errorColumns);
			SetCellValue(fw, sht, "ExternalSystem", curRow, this._revitInfo, ref errorColumns);
			SetCellValue(fw, sht, "ExternalProjectObject", curRow, "IfcProject", ref errorColumns);
			SetCellValue(fw, sht, "ExternalProjectIdentifier", curRow, ExporterIFCUtils.CreateProjectLevelGUID(revDoc, IFCProjectLevelGUIDType.Project), ref errorColumns);
			SetCellValue(fw, sht, "ExternalSiteObject", curRow, "IfcSite", ref errorColumns);
			SetCellValue(fw, sht, "ExternalSiteIdentifier", curRow, ExporterIFCUtils.CreateProjectLevelGUID(revDoc, IFCProjectLevelGUIDType.Site), ref errorColumns);
			SetCellValue(fw, sht, "ExternalFacilityObject", curRow, "IfcBuilding", ref errorColumns);
			SetCellValue(fw, sht, "ExternalFacilityIdentifier", curRow, ExporterIFCUtils.CreateProjectLevelGUID(revDoc, IFCProjectLevelGUIDType.Building), ref errorColumns);

			// The marker only affects later documents: each linked model's Facility row goes below
			// the rows already written.
			if (!sheetsWithExportedData.Contains(Sheets.Facility)) sheetsWithExportedData.Add(Sheets.Facility);

			fw.SaveSheet(sht);
			// Attribute rows for the project information are written at _attCurrentRow, not at
			// curRow, and the Attribute sheet is saved right after them.
			if (exportAttributes)
			{
				SetAttributes(fw, pi, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
				fw.SaveSheet("Attribute");
			}

			// Missing columns and missing parameters each become one part of the message; when
			// both exist they are separated by a newline.
			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Writes one row per Level that ShouldElementExport accepts, adding attribute and
		/// coordinate rows for each when requested. Names are collected so that a name shared by
		/// several levels becomes one validation entry listing all their ids. The sheet is saved
		/// once, after every level.
		/// </summary>
		private Exception ExportFloor(xlConnector.FileWrapper fw, Document revDoc, string sht, ParameterMap docParameterMap, COBieXS docXS, bool exportAttributes, bool exportCoordinates, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Floor))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			// Maps each written name to the ids of all elements that used it; only names with more
			// than one id are reported after the loop. Empty names are left out because
			// SetCellValueParamWithValidation already reports them as unset.
			var usedNames = new Dictionary<string, List<ElementId>>();

			// ignoreSystemComponentState is passed false here, as in every exporter in this class.
			IEnumerable<Level> exportLevels = new FilteredElementCollector(revDoc).OfClass(typeof(Level)).Cast<Level>().Where(x => SharedData.ShouldElementExport(x, docXS, docParameterMap, ignoreSystemComponentState: false));

			foreach (Level lvl in exportLevels)
			{
				string elemName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, lvl, "COBie.Floor.Name", ref errorParams, ref errorColumns);
				
				if (!string.IsNullOrEmpty(elemName))
				{
					if (usedNames.ContainsKey(elemName)) usedNames[elemName].Add(lvl.Id);
					else usedNames.Add(elemName, new List<ElementId> { lvl.Id });
				}
				
				SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(lvl, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(lvl, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
				// "Floor" is passed in the position that SetCellValueParamWithValidation uses for
				// defaultOverride.
				SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(lvl, "COBie.Floor.Category", docParameterMap, docXS, ref errorParams, "Floor"), ref errorColumns);

				SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
				SetCellValue(fw, sht, "ExtObject", curRow, GetIfcClass(lvl), ref errorColumns);
				SetCellValue(fw, sht, "ExtIdentifier", curRow, SharedData.GetExportID(lvl, ref errorParams, docParameterMap, docXS), ref errorColumns);

				SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(lvl, "COBie.Floor.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);
				// Elevation is the only Floor value read with overrideZero false, so a level at
				// elevation 0 is not treated like the other zero values.
				SetCellValue(fw, sht, "Elevation", curRow, SharedData.GetExportParameterValue(lvl, "COBie.Floor.Elevation", docParameterMap, docXS, ref errorParams, overrideZero: false), ref errorColumns);
				SetCellValue(fw, sht, "Height", curRow, SharedData.GetExportParameterValue(lvl, "COBie.Floor.Height", docParameterMap, docXS, ref errorParams), ref errorColumns);

				if (!sheetsWithExportedData.Contains(Sheets.Floor)) sheetsWithExportedData.Add(Sheets.Floor);

				curRow++;

				// Attribute and coordinate rows use their own counters, so calling these after
				// curRow has advanced does not shift them.
				if (exportAttributes) SetAttributes(fw, lvl, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
				if (exportCoordinates) SetCoordinates(fw, lvl, sht, docXS, docParameterMap, ref errorParams, ref errorColumns);
			}

			// One entry per repeated name, carrying every level id that used it.
			foreach (var instance in usedNames.Where(x => x.Value.Count > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used by multiple elements.", RelatedElements = instance.Value, COBieSheet = sht });
			}

			fw.SaveSheet(sht);
			// The Attribute and Coordinate sheets are saved only once, after every level's rows.
			if (exportAttributes) fw.SaveSheet("Attribute");
			if (exportCoordinates) fw.SaveSheet("Coordinate");

			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Writes one row per Room or MEP Space that ShouldElementExport accepts, with attribute
		/// and coordinate rows when requested. FloorName ties each row to a Floor row by writing
		/// the level's COBie.Floor.Name, or the literal &lt;Unplaced&gt; when the element has no
		/// level. The sheet is saved every SaveQuantity rows and again at the end.
		/// </summary>
		private Exception ExportSpace(xlConnector.FileWrapper fw, Document revDoc, string sht, ParameterMap docParameterMap, COBieXS docXS, bool exportAttributes, bool exportCoordinates, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Space))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			// Rows since the last save; on reaching SaveQuantity the sheet is saved and the count
			// restarts. Example: 250 spaces cause saves after rows 100 and 200 and a final save
			// after the loop.
			int quantity = 0;

			var usedNames = new Dictionary<string, List<ElementId>>();
			// OfClass(SpatialElement) also returns other spatial element kinds; the type test
			// keeps only rooms and MEP spaces.
			IEnumerable<Element> exportRooms = new FilteredElementCollector(revDoc).OfClass(typeof(SpatialElement)).Where(x => (x is Autodesk.Revit.DB.Architecture.Room || x is Autodesk.Revit.DB.Mechanical.Space) && SharedData.ShouldElementExport(x, docXS, docParameterMap, ignoreSystemComponentState: false));

			foreach (Element e in exportRooms)
			{
				string elemName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, e, "COBie.Space.Name", ref errorParams, ref errorColumns);

				if (!string.IsNullOrEmpty(elemName))
				{
					if (usedNames.ContainsKey(elemName)) usedNames[elemName].Add(e.Id);
					else usedNames.Add(elemName, new List<ElementId> { e.Id });
				}
				
				SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(e, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(e, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.Category", docParameterMap, docXS, ref errorParams), ref errorColumns);

				// An unplaced element has an invalid LevelId, so it gets the literal <Unplaced>
				// instead of a level lookup.
				if (e.LevelId.IntegerValue == ElementId.InvalidElementId.IntegerValue) SetCellValue(fw, sht, "FloorName", curRow, "<Unplaced>", ref errorColumns);
				else SetCellValue(fw, sht, "FloorName", curRow, SharedData.GetExportParameterValue(e.Document.GetElement(e.LevelId), "COBie.Floor.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);

				SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);

				SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
				SetCellValue(fw, sht, "ExtObject", curRow, GetIfcClass(e), ref errorColumns);
				SetCellValue(fw, sht, "ExtIdentifier", curRow, SharedData.GetExportID(e, ref errorParams, docParameterMap, docXS), ref errorColumns);

				SetCellValue(fw, sht, "RoomTag", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.RoomTag", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "UsableHeight", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.UsableHeight", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "GrossArea", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.GrossArea", docParameterMap, docXS, ref errorParams), ref errorColumns);
				SetCellValue(fw, sht, "NetArea", curRow, SharedData.GetExportParameterValue(e, "COBie.Space.NetArea", docParameterMap, docXS, ref errorParams), ref errorColumns);

				if (exportAttributes) SetAttributes(fw, e, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
				if (exportCoordinates) SetCoordinates(fw, e, sht, docXS, docParameterMap, ref errorParams, ref errorColumns);

				if (!sheetsWithExportedData.Contains(Sheets.Space)) sheetsWithExportedData.Add(Sheets.Space);

				curRow++;
				quantity++;
				// Only the Space sheet is saved mid-loop; Attribute and Coordinate are saved once
				// after all rows.
				if (quantity == SaveQuantity)
				{
					quantity = 0;
					fw.SaveSheet(sht);
				}
			}

			foreach (var instance in usedNames.Where(x => x.Value.Count > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used by multiple elements.", RelatedElements = instance.Value, COBieSheet = sht });
			}

			fw.SaveSheet(sht);

			if (exportAttributes) fw.SaveSheet("Attribute");
			if (exportCoordinates) fw.SaveSheet("Coordinate");

			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Processes each MEPSystem that ShouldElementExport accepts, taking its members from the
		/// duct or piping network or from Elements. The ListOptionComponents setting decides
		/// whether a system takes one row listing all members or one row per member. With
		/// ComponentsInSystems set, members and their types that would not export on their own are
		/// queued for ExportComponent and ExportType.
		/// </summary>
		private Exception ExportSystem(xlConnector.FileWrapper fw, Document revDoc, string sht, ParameterMap docParameterMap, COBieXS docXS, bool exportAttributes, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.System))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			int quantity = 0;

			var usedNames = new Dictionary<string, List<ElementId>>();
			IEnumerable<Element> exportSystems = new FilteredElementCollector(revDoc).OfClass(typeof(MEPSystem)).Where(x => SharedData.ShouldElementExport(x, docXS, docParameterMap, ignoreSystemComponentState: false));

			foreach (MEPSystem es in exportSystems)
			{
				IEnumerable<Element> mSysComps = null;
				// Mechanical and piping systems take their members from DuctNetwork or
				// PipingNetwork; every other system uses its Elements set.
				if (es is Autodesk.Revit.DB.Mechanical.MechanicalSystem) mSysComps = (es as Autodesk.Revit.DB.Mechanical.MechanicalSystem).DuctNetwork.Cast<Element>();
				else if (es is Autodesk.Revit.DB.Plumbing.PipingSystem) mSysComps = (es as Autodesk.Revit.DB.Plumbing.PipingSystem).PipingNetwork.Cast<Element>();
				else mSysComps = es.Elements.Cast<Element>();

				// Drops members without a category and any whose category name contains
				// "placeholder" in any letter case, such as duct or pipe placeholders.
				mSysComps = mSysComps.Where(x => x.Category != null && !x.Category.Name.ToLower().Contains("placeholder"));

				// Determine export naming style
				Settings.Enums.ListOptions expOpt = docXS.GetSettingVM(docParameterMap).SettingMgr.General.ListOptionComponents;

				// AsDelimitedList gives one row per system with all member names joined by commas;
				// AsUniqueLines gives one row per member, repeating the system's own values. Any
				// other option writes no row for the system.
				switch (expOpt)
				{
					case Settings.Enums.ListOptions.AsDelimitedList:
						string dListName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, es, "COBie.System.Name", ref errorParams, ref errorColumns);

						if (!string.IsNullOrEmpty(dListName))
						{
							if (usedNames.ContainsKey(dListName)) usedNames[dListName].Add(es.Id);
							else usedNames.Add(dListName, new List<ElementId> { es.Id });
						}

						SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(es, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
						SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(es, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
						SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(es, "COBie.System.Category", docParameterMap, docXS, ref errorParams), ref errorColumns);
						SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
						SetCellValue(fw, sht, "ExtObject", curRow, GetIfcClass(es), ref errorColumns);
						SetCellValue(fw, sht, "ExtIdentifier", curRow, SharedData.GetExportID(es, ref errorParams, docParameterMap, docXS), ref errorColumns);

						// Example: members named AHU-1 and VAV-2 give ComponentNames
						// "AHU-1,VAV-2".
						string compString = string.Join(",", mSysComps.Select(x => SharedData.GetExportParameterValue(x, "COBie.Component.Name", docParameterMap, docXS, ref errorParams)));
						SetCellValue(fw, sht, "ComponentNames", curRow, compString, ref errorColumns);

						SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(es, "COBie.System.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);
						if (exportAttributes)
						{
							SetAttributes(fw, es, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
						}

						curRow++;
						quantity++;
						if (quantity == SaveQuantity)
						{
							quantity = 0;
							fw.SaveSheet(sht);
						}
						break;
					case Settings.Enums.ListOptions.AsUniqueLines:
						// Ensures the system's name is counted in usedNames only once, so one
						// system spread over many rows is not reported as a duplicate name. A
						// system with no members left after filtering writes no rows in this mode.
						bool nameUsed = false;
						foreach (Element e in mSysComps)
						{
							string lineListName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, es, "COBie.System.Name", ref errorParams, ref errorColumns);
							// The name is written and validated on every row, so an unset name
							// records this system's id once per row attempt but only once in the
							// validation entry.
							if (!nameUsed && !string.IsNullOrEmpty(lineListName))
							{
								if (usedNames.ContainsKey(lineListName)) usedNames[lineListName].Add(es.Id);
								else usedNames.Add(lineListName, new List<ElementId> { es.Id });
								nameUsed = true;
							}

							SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(es, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
							SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(es, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
							SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(es, "COBie.System.Category", docParameterMap, docXS, ref errorParams), ref errorColumns);
							SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
							SetCellValue(fw, sht, "ExtObject", curRow, es.GetType().ToString(), ref errorColumns);
							SetCellValue(fw, sht, "ExtIdentifier", curRow, docXS.GetSettingVM(docParameterMap).SettingMgr.General.UseRevitID ? es.Id.IntegerValue.ToString() : es.UniqueId, ref errorColumns);
							
							SetCellValue(fw, sht, "ComponentNames", curRow, SharedData.GetExportParameterValue(e, "COBie.Component.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
							SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(es, "COBie.System.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);
							
							curRow++;
							quantity++;
							if (quantity == SaveQuantity)
							{
								quantity = 0;
								fw.SaveSheet(sht);
							}
						}
						// In this mode attribute rows are written once per system, after all of
						// its rows.
						if (exportAttributes)
						{
							SetAttributes(fw, es, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
						}
						break;
				}

				// Have parts export if requested
				if (docXS.GetSettingVM(docParameterMap).SettingMgr.General.ComponentsInSystems)
				{
					foreach (Element e in es.Elements.Cast<Element>().Where(x => x.Category != null && !x.Category.Name.ToLower().Contains("placeholder")))
					{
						// Members are queued once each, compared by integer id; their types are
						// queued the same way below when the type element exists.
						if (!SharedData.ShouldElementExport(e, docXS, docParameterMap, ignoreSystemComponentState: false) && _extraComponents.FirstOrDefault(x => x.Id.IntegerValue == e.Id.IntegerValue) == null) _extraComponents.Add(e);
						Element eTy = revDoc.GetElement(e.GetTypeId());
						if (eTy != null && !SharedData.ShouldElementExport(eTy, docXS, docParameterMap, ignoreSystemComponentState: false) && _extraTypes.FirstOrDefault(x => x.Id.IntegerValue == eTy.Id.IntegerValue) == null) _extraTypes.Add(eTy);
					}
				}

				if (!sheetsWithExportedData.Contains(Sheets.System)) sheetsWithExportedData.Add(Sheets.System);
			}

			foreach (var instance in usedNames.Where(x => x.Value.Count > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used by multiple elements.", RelatedElements = instance.Value, COBieSheet = sht });
			}

			fw.SaveSheet(sht);

			if (exportAttributes) fw.SaveSheet("Attribute");
			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Covers the categories listed on the COBie.Type.AssetType mapping; for each, element
		/// types that ShouldElementExport accepts, plus on the first pass the types queued by
		/// ExportSystem. Each type gets the fixed columns, then every other mapping assigned to the
		/// Type sheet, and optionally its type attributes; names shared by several types become
		/// validation entries.
		/// </summary>
		private Exception ExportType(xlConnector.FileWrapper fw, Document revDoc, string sht, COBieXS docXS, ParameterMap docParameterMap, bool exportAttributes, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Type))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			int quantity = 0;
			// Roots already written above with their own options (validated name, "n/a" default
			// and overrideNegative for Length and Area) are excluded from the advanced-mapping
			// loop so it does not overwrite those cells.
			List<string> skipParams = new List<string>() { "COBie.Type.Name", "COBie.Type.Category", "COBie.Type.Manufacturer", "COBie.Type.ModelNumber", "COBie.Type.ReplacementCost", "COBie.Type.Area", "COBie.Type.Length" };

			var usedNames = new Dictionary<string, List<ElementId>>();
			// ExportComponent reads the same category list, so the Type and Component sheets cover
			// the same categories.
			foreach (BuiltInCategory bic in docParameterMap.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie.Type.AssetType").BICategories)
			{
				IEnumerable<Element> exportTypes = new FilteredElementCollector(revDoc).OfCategory(bic).WhereElementIsElementType().Where(x => SharedData.ShouldElementExport(x, docXS, docParameterMap, ignoreSystemComponentState: false));
				// Only the first category's pass sees the queued types, since the list is cleared
				// at the end of that pass; a queued type is therefore written with the first
				// category whatever its own category is.
				exportTypes = exportTypes.Union(_extraTypes);

				foreach (Element e in exportTypes)
				{
					string elemName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, e, "COBie.Type.Name", ref errorParams, ref errorColumns);
					if (!string.IsNullOrEmpty(elemName))
					{
						if (usedNames.ContainsKey(elemName)) usedNames[elemName].Add(e.Id);
						else usedNames.Add(elemName, new List<ElementId> { e.Id });
					}
					
					SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "Category", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.Category", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "Manufacturer", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.Manufacturer", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "ModelNumber", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.ModelNumber", docParameterMap, docXS, ref errorParams), ref errorColumns);

					SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
					SetCellValue(fw, sht, "ExtObject", curRow, GetIfcClass(e), ref errorColumns);
					SetCellValue(fw, sht, "ExtIdentifier", curRow, SharedData.GetExportID(e, ref errorParams, docParameterMap, docXS), ref errorColumns);

					SetCellValue(fw, sht, "ReplacementCost", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.ReplacementCost", docParameterMap, docXS, ref errorParams), ref errorColumns);
					// Length and Area use "n/a" as the default value and pass overrideNegative
					// true.
					SetCellValue(fw, sht, "Length", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.Length", docParameterMap, docXS, ref errorParams, "n/a", overrideNegative: true), ref errorColumns);
					SetCellValue(fw, sht, "Area", curRow, SharedData.GetExportParameterValue(e, "COBie.Type.Area", docParameterMap, docXS, ref errorParams, "n/a", overrideNegative: true), ref errorColumns);

					// Process advanced mappings
					foreach (ParameterMapping pm in docParameterMap.Mappings.Where(x => x.COBieSheet == "Type" && !skipParams.Contains(x.RootParameterName)))
					{
						SetCellValue(fw, sht, pm.COBieColumn, curRow, SharedData.GetExportParameterValue(e, pm.RootParameterName, docParameterMap, docXS, ref errorParams), ref errorColumns);
					}

					if (exportAttributes)
					{
						// ParameterTypes.Type also makes SetAttributes read CreatedBy and
						// CreatedOn through the COBie.Type roots.
						SetAttributes(fw, e, sht, docXS, docParameterMap, PList.ParameterTypes.Type, ref errorParams, ref errorColumns);
					}
					curRow++;
					quantity++;
					if (quantity == SaveQuantity)
					{
						quantity = 0;
						fw.SaveSheet(sht);
					}

					if (!sheetsWithExportedData.Contains(Sheets.Type)) sheetsWithExportedData.Add(Sheets.Type);
				}

				// Cleared after the first category so queued types are not written again on later
				// passes.
				_extraTypes.Clear();
			}

			foreach (var instance in usedNames.Where(x => x.Value.Count > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used by multiple elements.", RelatedElements = instance.Value, COBieSheet = sht });
			}

			fw.SaveSheet(sht);
			if (exportAttributes) fw.SaveSheet("Attribute");

			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Covers the same categories as ExportType, taking placed elements rather than types, plus
		/// on the first pass the components queued by ExportSystem. Each component gets the fixed
		/// columns, every other mapping assigned to the Component sheet, and optionally attribute
		/// and coordinate rows; the sheet is saved every SaveQuantity rows and at the end.
		/// </summary>
		private Exception ExportComponent(xlConnector.FileWrapper fw, Document revDoc, string sht, ParameterMap docParameterMap, COBieXS docXS, bool exportAttributes, bool exportCoordinates, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Component))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			int quantity = 0;

			var usedNames = new Dictionary<string, List<ElementId>>();

			foreach (BuiltInCategory bic in docParameterMap.Mappings.FirstOrDefault(x => x.RootParameterName == "COBie.Type.AssetType").BICategories)
			{
				IEnumerable<Element> exportComponents = new FilteredElementCollector(revDoc).OfCategory(bic).WhereElementIsNotElementType().Where(x => SharedData.ShouldElementExport(x, docXS, docParameterMap, ignoreSystemComponentState: false));
				exportComponents = exportComponents.Union(_extraComponents);

				foreach (Element e in exportComponents)
				{
					// Roots written above with their own options, kept out of the advanced-mapping
					// loop so those cells are not overwritten.
					List<String> skipParams = new List<string>();
					skipParams.Add("COBie.Component.Name");
					skipParams.Add("COBie.Component.Description");
					skipParams.Add("COBie.Component.Space");
					skipParams.Add("COBie.Component.Area");
					skipParams.Add("COBie.Component.Length");

					string elemName = SetCellValueParamWithValidation(ref validation, fw, docXS, docParameterMap, sht, "Name", curRow, e, "COBie.Component.Name", ref errorParams, ref errorColumns);
					
					if (!string.IsNullOrEmpty(elemName))
					{
						if (usedNames.ContainsKey(elemName)) usedNames[elemName].Add(e.Id);
						else usedNames.Add(elemName, new List<ElementId> { e.Id });
					}
					
					SetCellValue(fw, sht, "CreatedBy", curRow, SharedData.GetExportParameterValue(e, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "CreatedOn", curRow, SharedData.GetExportParameterValue(e, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
					// TypeName reads the element's type with the COBie.Type.Name root, the same
					// value written as Name on the Type sheet, which ties each component row to
					// its type row.
					SetCellValue(fw, sht, "TypeName", curRow, SharedData.GetExportParameterValue(revDoc.GetElement(e.GetTypeId()), "COBie.Type.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "Space", curRow, SharedData.GetExportParameterValue(e, "COBie.Component.Space", docParameterMap, docXS, ref errorParams), ref errorColumns);
					SetCellValue(fw, sht, "Description", curRow, SharedData.GetExportParameterValue(e, "COBie.Component.Description", docParameterMap, docXS, ref errorParams), ref errorColumns);

					SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
					SetCellValue(fw, sht, "ExtObject", curRow, GetIfcClass(e), ref errorColumns);
					SetCellValue(fw, sht, "ExtIdentifier", curRow, SharedData.GetExportID(e, ref errorParams, docParameterMap, docXS), ref errorColumns);

					// Length and Area use "n/a" as the default value and pass overrideNegative
					// true, as on the Type sheet.
					SetCellValue(fw, sht, "Length", curRow, SharedData.GetExportParameterValue(e, "COBie.Component.Length", docParameterMap, docXS, ref errorParams, "n/a", overrideNegative: true), ref errorColumns);
					SetCellValue(fw, sht, "Area", curRow, SharedData.GetExportParameterValue(e, "COBie.Component.Area", docParameterMap, docXS, ref errorParams, "n/a", overrideNegative: true), ref errorColumns);

					// Process advanced mappings
					foreach (ParameterMapping pm in docParameterMap.Mappings.Where(x => x.COBieSheet == "Component" && !skipParams.Contains(x.RootParameterName)))
					{
						SetCellValue(fw, sht, pm.COBieColumn, curRow, SharedData.GetExportParameterValue(e, pm.RootParameterName, docParameterMap, docXS, ref errorParams), ref errorColumns);
					}

					if (exportAttributes)
					{
						SetAttributes(fw, e, sht, docXS, docParameterMap, PList.ParameterTypes.Instance, ref errorParams, ref errorColumns);
					}
					if (exportCoordinates) SetCoordinates(fw, e, sht, docXS, docParameterMap, ref errorParams, ref errorColumns);

					curRow++;
					quantity++;
					if (quantity == SaveQuantity)
					{
						quantity = 0;
						fw.SaveSheet(sht);
					}

					// Marked inside the loop so later documents in Append mode start below these
					// rows.
					if (!sheetsWithExportedData.Contains(Sheets.Component)) sheetsWithExportedData.Add(Sheets.Component);
				}

				// Cleared after the first category so queued components are not written again on
				// later passes.
				_extraComponents.Clear();
			}

			foreach (var instance in usedNames.Where(x => x.Value.Count > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used by multiple elements.", RelatedElements = instance.Value, COBieSheet = sht });
			}

			fw.SaveSheet(sht);
			if (exportAttributes) fw.SaveSheet("Attribute");
			if (exportCoordinates) fw.SaveSheet("Coordinate");

			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}
		/// <summary>
		/// Writes zone rows from the zones held by a ZoneManagerVM built for the document. Values
		/// come straight from the zone objects rather than parameter lookups, so only the space
		/// names can add to errorParams. The ListOptionZones setting decides between one row per
		/// zone and one row per zone and space; blank and repeated zone names are reported after
		/// all rows.
		/// </summary>
		private Exception ExportZone(xlConnector.FileWrapper fw, Document revDoc, string sht, COBieXS docXS, ParameterMap docParameterMap, WriteModes mode, ref List<ValidationResult> validation)
		{
			if (sht == null) return new Exception("Sheet was not found in Excel file.");

			List<string> errorColumns = new List<string>();
			List<string> errorParams = new List<string>();
			uint curRow = 2;
			if (mode == WriteModes.Append && sheetsWithExportedData.Contains(Sheets.Zone))
			{
				curRow = fw.GetLastUsedCell(sht, "A") + 1;
			}

			int quantity = 0;

			// Passes null as the second argument; only the Zones collection is used here.
			ZoneManager.ZoneManagerVM zman = new ZoneManager.ZoneManagerVM(revDoc, null);
			var allZones = zman.Zones.ToList();

			foreach (var zone in allZones)
			{
				// The Mapped ID style writes the zone's ExternalID; any other style writes its ID.
				string zoneIdentifier = docXS.GetSettingVM(docParameterMap).SettingMgr.General.IDType == Settings.Enums.IDStyle.Mapped ? zone.ExternalID : zone.ID.ToString();

				// Determine export naming style
				Settings.Enums.ListOptions expOpt = docXS.GetSettingVM(docParameterMap).SettingMgr.General.ListOptionZones;

				switch (expOpt)
				{
					// In this mode a zone always takes exactly one row, even when it has no
					// spaces.
					case Settings.Enums.ListOptions.AsDelimitedList:
						SetCellValue(fw, sht, "Name", curRow, zone.Name, ref errorColumns);
						SetCellValue(fw, sht, "CreatedBy", curRow, zone.CreatedBy, ref errorColumns);
						SetCellValue(fw, sht, "CreatedOn", curRow, zone.CreatedOn, ref errorColumns);
						SetCellValue(fw, sht, "Category", curRow, zone.Category, ref errorColumns);
						// Space names are comma-joined; a space whose element no longer exists
						// adds an empty entry. Example: spaces A, a missing one, and B give
						// "A,,B".
						SetCellValue(fw, sht, "SpaceNames", curRow, string.Join(",", zone.Spaces.Select(x => GetExportFromSpaceData(revDoc, x, docParameterMap, docXS, ref errorParams))), ref errorColumns);
						SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
						SetCellValue(fw, sht, "ExtObject", curRow, "IfcZone", ref errorColumns);
						SetCellValue(fw, sht, "ExtIdentifier", curRow, zoneIdentifier, ref errorColumns);
						SetCellValue(fw, sht, "Description", curRow, zone.Description, ref errorColumns);
						curRow++;
						quantity++;
						break;
					case Settings.Enums.ListOptions.AsUniqueLines:
						// In this mode a zone with no spaces writes no row at all.
						foreach (ZoneManager.SpaceData sd in zone.Spaces)
						{
							SetCellValue(fw, sht, "Name", curRow, zone.Name, ref errorColumns);
							SetCellValue(fw, sht, "CreatedBy", curRow, zone.CreatedBy, ref errorColumns);
							SetCellValue(fw, sht, "CreatedOn", curRow, zone.CreatedOn, ref errorColumns);
							SetCellValue(fw, sht, "Category", curRow, zone.Category, ref errorColumns);
							SetCellValue(fw, sht, "SpaceNames", curRow, GetExportFromSpaceData(revDoc, sd, docParameterMap, docXS, ref errorParams), ref errorColumns);
							SetCellValue(fw, sht, "ExtSystem", curRow, this._revitInfo, ref errorColumns);
							SetCellValue(fw, sht, "ExtObject", curRow, "IfcZone", ref errorColumns);
							SetCellValue(fw, sht, "ExtIdentifier", curRow, zoneIdentifier, ref errorColumns);
							SetCellValue(fw, sht, "Description", curRow, zone.Description, ref errorColumns);
							curRow++;
							quantity++;
						}
						break;
				}

				// The test is >= because one zone in unique-lines mode can add several rows and
				// step past SaveQuantity. Example: 98 rows followed by a zone with 5 spaces gives
				// 103, which still triggers a save.
				if (quantity >= SaveQuantity)
				{
					quantity = 0;
					fw.SaveSheet(sht);
				}

				if (!sheetsWithExportedData.Contains(Sheets.Zone)) sheetsWithExportedData.Add(Sheets.Zone);
			}

			// Validation
			if (allZones.Any(x => string.IsNullOrEmpty(x.Name)))
			{
				// One message for all blank names, without element ids.
				validation.Add(new ValidationResult() { Message = "One or more zones has a blank or invalid name", COBieSheet = sht });
			}

			// Grouping by name also groups blank names, so several unnamed zones produce a
			// duplicate-name entry as well as the blank-name one.
			foreach (var instance in allZones.GroupBy(x => x.Name).Where(x => x.Count() > 1))
			{
				validation.Add(new ValidationResult() { Message = "The name '" + instance.Key + "' is used for multiple zones", COBieSheet = sht });
			}

			fw.SaveSheet(sht);

			if (errorColumns.Count > 0 || errorParams.Count > 0)
			{
				string errMsg = string.Empty;
				if (errorColumns.Count > 0)
				{
					errMsg = "The following columns were not found: ";
					foreach (string str in errorColumns)
					{
						errMsg += str + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				if (errorParams.Count > 0)
				{
					if (!string.IsNullOrEmpty(errMsg)) errMsg += "\n";

					errMsg += "The following parameters were not found or their value could not be determined: ";
					foreach (string pm in errorParams)
					{
						errMsg += pm + ", ";
					}
					errMsg = errMsg.Substring(0, errMsg.Length - 2);
				}
				return new Exception(errMsg);
			}
			else return null;
		}

		#endregion Export

		#region Private Methods

		/// <summary>
		/// Writes one cell without saving: the column comes from the header cache filled by
		/// CacheAllHeaders, the row from the caller. Empty values are written as "n/a", one leading
		/// and one trailing underscore are removed, and every row other than 2 copies the cell
		/// style of row 2 in the same column. A header missing from the sheet writes nothing and is
		/// recorded once in errorColumns.
		/// </summary>
		private void SetCellValue(xlConnector.FileWrapper fw, string sht, string colHeader, uint row, string cellValue, ref List<string> errorColumns)
		{
			// An empty reference means the sheet has no header with this name in row 1.
			string cellRef = fw.GetCellReferenceFromHeaderCache(sht, colHeader);

			if (!string.IsNullOrEmpty(cellRef))
			{
				// Null and empty both become "n/a", so no written cell is left blank by an empty
				// value.
				if (string.IsNullOrEmpty(cellValue)) fw.SetCellValue(sht, cellRef, row, "n/a", SaveNow: false);
				else
				{
					// Properly handle underscore
					if (cellValue.StartsWith("_")) cellValue = cellValue.Substring(1, cellValue.Length - 1);
					// Example: "_Lobby_" becomes "Lobby" and "__A" becomes "_A", since only one
					// underscore is removed from each end.
					if (cellValue.EndsWith("_")) cellValue = cellValue.Substring(0, cellValue.Length - 1);

					fw.SetCellValue(sht, cellRef, row, cellValue, SaveNow: false);
				}
				// Row 2 carries the template's formatting, so later rows copy row 2's style for
				// this column; row 2 itself keeps the formatting it already has.
				if (row != 2)
				{
					fw.CopyCellStyle(sht, cellRef, 2, cellRef, row);
				}
			}
			else if (!errorColumns.Contains(colHeader))
			{
				// Each missing header is listed once per exporter call, since every exporter
				// passes its own list.
				errorColumns.Add(colHeader);
			}
		}
		/// <summary>
		/// Writes a required value and returns it so the caller can track names. When the value is
		/// empty, one validation entry per root parameter and sheet collects every element lacking
		/// it, each id once; the cell itself still shows "n/a" through SetCellValue.
		/// </summary>
		private string SetCellValueParamWithValidation(ref List<ValidationResult> validation, xlConnector.FileWrapper fw, COBieXS docXS, ParameterMap docParameterMap, string sht, string colHeader, uint row, Element e, string rootParamName, ref List<string> errorParams, ref List<string> errorColumns, string defaultOverride = "", bool overrideZero = true, bool overrideNegative = false)
		{
			// The optional arguments are forwarded unchanged, so callers using this helper get the
			// same value as a plain GetExportParameterValue call.
			string val = SharedData.GetExportParameterValue(e, rootParamName, docParameterMap, docXS, ref errorParams, defaultOverride, overrideZero, overrideNegative);
			SetCellValue(fw, sht, colHeader, row, val, ref errorColumns);

			// The check uses the raw value, before SetCellValue replaces empty text with "n/a".
			if (string.IsNullOrEmpty(val))
			{
				string valMsg = "The required parameter '" + rootParamName + "' is not set.";
				var vr = validation.FirstOrDefault(x => x.Message == valMsg && x.COBieSheet == sht);
				if (vr == null)
				{
					vr = new ValidationResult() { Message = valMsg, COBieSheet = sht };
					validation.Add(vr);
				}
				// An element is added to the entry once even if the same root is checked for it
				// again, as in unique-lines system rows.
				if (!vr.RelatedElements.Contains(e.Id)) vr.RelatedElements.Add(e.Id);
			}

			return val;
		}

		/// <summary>
		/// Adds one Attribute row per configured parameter name found on the element, advancing
		/// _attCurrentRow for each. The list of names comes from the General settings for the
		/// element's category and the given parameter type. RowName repeats the element's name from
		/// its own sheet and SheetName the sheet it came from, which together point each attribute
		/// back to its row.
		/// </summary>
		private void SetAttributes(xlConnector.FileWrapper fw, Element e, string refSheet, COBieXS docXS, ParameterMap docParameterMap, PList.ParameterTypes pType, ref List<string> errorParams, ref List<string> errorColumns)
		{
			// The category id is turned into a BuiltInCategory by parsing its numeric text, since
			// the exportable list is configured per BuiltInCategory.
			BuiltInCategory bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), e.Category.Id.IntegerValue.ToString());
			List<string> attTags = docXS.GetSettingVM(docParameterMap).SettingMgr.General.GetExportableParams(bic, pType);
			// No configured list for this category means no attribute rows for the element.
			if (attTags == null) return;

			foreach (string att in attTags)
			{
				// Lookup is by parameter name; names the element does not have are skipped without
				// any error entry.
				Parameter p = e.LookupParameter(att);

				if (p != null)
				{
					SetCellValue(fw, "Attribute", "Name", _attCurrentRow, p.Definition.Name, ref errorColumns);

					// Instance attributes read CreatedBy and CreatedOn through the general roots,
					// type attributes through the COBie.Type roots.
					if (pType == PList.ParameterTypes.Instance)
					{
						SetCellValue(fw, "Attribute", "CreatedBy", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
					}
					else
					{
						SetCellValue(fw, "Attribute", "CreatedBy", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Type.CreatedBy", docParameterMap, docXS, ref errorParams), ref errorColumns);
					}

					if (pType == PList.ParameterTypes.Instance)
					{
						SetCellValue(fw, "Attribute", "CreatedOn", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
					}
					else
					{
						SetCellValue(fw, "Attribute", "CreatedOn", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Type.CreatedOn", docParameterMap, docXS, ref errorParams), ref errorColumns);
					}

					SetCellValue(fw, "Attribute", "Category", _attCurrentRow, "Approved", ref errorColumns);
					SetCellValue(fw, "Attribute", "SheetName", _attCurrentRow, refSheet, ref errorColumns);

					// Checked in this order so each element kind uses the name root of its own
					// sheet; anything not matched earlier, including family instances, is named as
					// a component.
					if (e is ProjectInfo) SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Facility.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					else if (e is Level) SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Floor.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					else if (e is Autodesk.Revit.DB.Architecture.Room || e is Autodesk.Revit.DB.Mechanical.Space) SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Space.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					else if (e is MEPSystem) SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.System.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					else if (e is ElementType) SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Type.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);
					else SetCellValue(fw, "Attribute", "RowName", _attCurrentRow, SharedData.GetExportParameterValue(e, "COBie.Component.Name", docParameterMap, docXS, ref errorParams), ref errorColumns);

					// Unlike the sheet columns, the value is read with overrideZero and
					// overrideNegative false and an empty overrideValue.
					SetCellValue(fw, "Attribute", "Value", _attCurrentRow, SharedData.GetParamValue(docXS, docParameterMap, p, overrideZero: false, overrideNegative: false, overrideValue: string.Empty, errorParams: ref errorParams), ref errorColumns);
					SetCellValue(fw, "Attribute", "Unit", _attCurrentRow, GetUnitString(p, docXS, docParameterMap), ref errorColumns);

					SetCellValue(fw, "Attribute", "ExtSystem", _attCurrentRow, this._revitInfo, ref errorColumns);
					SetCellValue(fw, "Attribute", "ExtObject", _attCurrentRow, typeof(Parameter).ToString(), ref errorColumns);
					// ExtIdentifier is the parameter's own id, and Category is always the literal
					// "Approved".
					SetCellValue(fw, "Attribute", "ExtIdentifier", _attCurrentRow, p.Id.IntegerValue.ToString(), ref errorColumns);

					SetCellValue(fw, "Attribute", "Description", _attCurrentRow, string.Empty, ref errorColumns);
					SetCellValue(fw, "Attribute", "AllowedValues", _attCurrentRow, string.Empty, ref errorColumns);

					// Advanced only when a row was written, so skipped names leave no gaps.
					_attCurrentRow++;
				}
			}
		}
		/// <summary>
		/// Chooses, by element kind and the General settings, between a single point, the two ends
		/// of a curve, or a bounding box, then writes the matching Coordinate rows through
		/// ExportPoint. Levels, rooms and spaces have their own rules; every other element uses the
		/// family rules. Where no location can be found, a row with empty coordinates is written so
		/// the element still appears on the Coordinate sheet.
		/// </summary>
		private void SetCoordinates(xlConnector.FileWrapper fw, Element e, string refSheet, COBieXS docXS, ParameterMap docParameterMap, ref List<string> errorParams, ref List<string> errorColumns)
		{
			Settings.SettingsGeneral sGeneral = docXS.GetSettingVM(docParameterMap).SettingMgr.General;

			BoundingBoxXYZ eBox = null;
			XYZ expPoint = null;
			XYZ expEndPoint = null;
			double? expRot = null;

			// The name is read once and used both as RowName and as the prefix of each point name.
			string elName = SharedData.GetExportName(e, docXS, docParameterMap);

			// Cases are tried in order: each guarded Room or Space case comes before its unguarded
			// one, so the bounding-box setting picks which applies.
			switch (e)
			{
				#region Floor Specialized
				case Level eFloor:

					FilteredElementCollector fl = new FilteredElementCollector(e.Document);
					ElementLevelFilter elemLevelFilter = new ElementLevelFilter(eFloor.Id);
					// A level's extent is the union of the bounding boxes of all placed elements
					// that the level filter assigns to it.
					IEnumerable<Element> levelElements = fl.WhereElementIsNotElementType().WherePasses(elemLevelFilter);

					double? xMin = null, yMin = null, zMin = null, xMax = null, yMax = null, zMax = null;

					foreach (Element c in levelElements)
					{
						try
						{
							// get_BoundingBox(null) returns null for elements without geometry;
							// reading Min then throws, and the catch skips that element.
							BoundingBoxXYZ bb = c.get_BoundingBox(null);

							#region Bounding Box Values
							if (!xMin.HasValue || bb.Min.X < xMin)
							{
								xMin = bb.Min.X;
							}

							if (!yMin.HasValue || bb.Min.Y < yMin)
							{
								yMin = bb.Min.Y;
							}

							if (!zMin.HasValue || bb.Min.Z < zMin)
							{
								zMin = bb.Min.Z;
							}

							if (!xMax.HasValue || bb.Max.X > xMax)
							{
								xMax = bb.Max.X;
							}

							if (!yMax.HasValue || bb.Max.Y > yMax)
							{
								yMax = bb.Max.Y;
							}

							if (!zMax.HasValue || bb.Max.Z > zMax)
							{
								zMax = bb.Max.Z;
							}
							#endregion
						}
						catch { continue; }
					}

					BoundingBoxXYZ levelBox = new BoundingBoxXYZ()
					{
						Min = new XYZ(Convert.ToDouble(xMin), Convert.ToDouble(yMin), Convert.ToDouble(zMin)),
						Max = new XYZ(Convert.ToDouble(xMax), Convert.ToDouble(yMax), Convert.ToDouble(zMax)),
					};

					// Point mode exports the box centre at the level's elevation. Example: box
					// (0,0,0) to (10,20,12) with elevation 3 gives (5,10,3).
					if (sGeneral.FloorsByBoundingBox) eBox = levelBox;
					else expPoint = GetBoundingBoxCenter(levelBox, eFloor.Elevation);
					break;
				#endregion

				#region Room Specialized
				case Autodesk.Revit.DB.Architecture.Room eR when sGeneral.RoomsByBoundingBox:
					// Unplaced or zero-area rooms are not measured; two box rows with empty
					// coordinates are written directly, and eBox stays null so no further rows
					// follow.
					if (eR.LevelId == ElementId.InvalidElementId || eR.Area == 0)
					{
						ExportPoint(fw, e, elName, null, elName + "_LowerLeft", docParameterMap, docXS, "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
						ExportPoint(fw, e, elName, null, elName + "_UpperRightLeft", docParameterMap, docXS, "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
					}
					else eBox = eR.ClosedShell.GetBoundingBox(); // Closed shell instead of bounding box to avoid getting box for a room that contains other rooms.
					break;
				case Autodesk.Revit.DB.Architecture.Room eR:
					// Point mode uses the room's location point; when there is none, a single
					// Location row with empty coordinates is written.
					LocationPoint rLoc = eR.Location as LocationPoint;
					if (rLoc == null)
					{
						ExportPoint(fw, e, elName, null, elName + "_Location", docParameterMap, docXS, "Point", null, refSheet, ref errorParams, ref errorColumns);
					}
					else expPoint = rLoc.Point;
					break;
				#endregion

				#region Space Specialized
				case Autodesk.Revit.DB.Mechanical.Space eS when sGeneral.SpacesByBoundingBox:
					if (eS.LevelId == ElementId.InvalidElementId || eS.Area == 0)
					{
						ExportPoint(fw, e, elName, null, elName + "_LowerLeft", docParameterMap, docXS, "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
						ExportPoint(fw, e, elName, null, elName + "_UpperRightLeft", docParameterMap, docXS, "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
					}
					else eBox = eS.ClosedShell.GetBoundingBox(); // Closed shell instead of bounding box to avoid getting box for a space that contains other spaces.
					break;
					case Autodesk.Revit.DB.Mechanical.Space eS:
					LocationPoint sLoc = eS.Location as LocationPoint;
					if (sLoc == null)
					{
						ExportPoint(fw, e, elName, null, elName + "_Location", docParameterMap, docXS, "Point", null, refSheet, ref errorParams, ref errorColumns);
					}
					else expPoint = sLoc.Point;
					break;
					#endregion

				default:
					#region Base Family Export
					// Bounding-box mode uses the element's model bounding box; when it is null,
					// neither a box nor a point is set and no Coordinate row is written for the
					// element.
					if (sGeneral.FamilyByBoundingBox) // Wants to only export bounding box
					{
						eBox = e.get_BoundingBox(null);
					}
					else // Wants points
					{
						Location loc = e.Location;

						if (loc is LocationPoint) // Family has point location
						{
							LocationPoint lp = loc as LocationPoint;

							expPoint = lp.Point;

							// Rotation is read inside a try; if reading it throws, it stays null
							// and ExportPoint writes 0.
							try
							{
								expRot = lp.Rotation;
							}
							catch { }
						}
						else if (loc is LocationCurve) // Family has curve location
						{
							LocationCurve lc = loc as LocationCurve;

							// Curve-based elements export both ends, index 0 and 1, as separate
							// rows; their rotation stays null.
							expPoint = lc.Curve.GetEndPoint(0);
							expEndPoint = lc.Curve.GetEndPoint(1);
						}
						else // No location, use bounding box to create spot in middle of object //
						{
							// Elements with neither point nor curve location use the centre of
							// their bounding box.
							BoundingBoxXYZ bb = e.get_BoundingBox(null);
							if (bb == null) // element with no location information, export an empty point.
							{
								ExportPoint(fw, e, elName, null, elName + "_Location", docParameterMap, docXS, "Point", null, refSheet, ref errorParams, ref errorColumns);
							}
							else expPoint = GetBoundingBoxCenter(bb);
						}
					}
					#endregion
					break;
			}

			// A single point gives one _Location row; a start and end point give _EndOne here and
			// _EndTwo below.
			if (expPoint != null)
			{
				if (expEndPoint == null)
				{
					ExportPoint(fw, e, elName, expPoint, elName + "_Location", docParameterMap, docXS, "Point", expRot, refSheet, ref errorParams, ref errorColumns);
				}
				else // We have two points to export
				{
					ExportPoint(fw, e, elName, expPoint, elName + "_EndOne", docParameterMap, docXS, "Line-end-one", expRot, refSheet, ref errorParams, ref errorColumns);
				}
			}

			if (expEndPoint != null)
			{
				ExportPoint(fw, e, elName, expEndPoint, elName + "_EndTwo", docParameterMap, docXS, "Line-end-two", expRot, refSheet, ref errorParams, ref errorColumns);
			}

			// A box gives two rows from its Min and Max corners, named _LowerLeft and
			// _UpperRightLeft.
			if (eBox != null)
			{
				ExportPoint(fw, e, elName, eBox.Min, elName + "_LowerLeft", docParameterMap, docXS, "Box-lowerleft", null, refSheet, ref errorParams, ref errorColumns);
				ExportPoint(fw, e, elName, eBox.Max, elName + "_UpperRightLeft", docParameterMap, docXS, "Box-upperright", null, refSheet, ref errorParams, ref errorColumns);
			}
		}
		/// <summary>
		/// Writes one Coordinate row at _coordCurrentRow and advances it. A null point writes empty
		/// coordinate text, which SetCellValue turns into "n/a". Each coordinate is rounded to 5
		/// decimal places in Revit's internal units and then converted by GetConvertedUnit as a
		/// linear value; ElevationalRotation and YawRotation are always "0".
		/// </summary>
		private void ExportPoint(xlConnector.FileWrapper fw, Element e, string elemName, XYZ expPoint, string ptName, ParameterMap docParameterMap, COBieXS docXS, string category, double? rotation, string refSheet, ref List<string> errorParams, ref List<string> errorColumns)
		{
			SetCellValue(fw, "Coordinate", "Name", _coordCurrentRow, ptName, ref errorColumns);
			SetCellValue(fw, "Coordinate", "CreatedBy", _coordCurrentRow, SharedData.GetExportParameterValue(e, "COBie.CreatedBy", docParameterMap, docXS, ref errorParams, defaultOverride: "n/a"), ref errorColumns);
			SetCellValue(fw, "Coordinate", "CreatedOn", _coordCurrentRow, SharedData.GetExportParameterValue(e, "COBie.CreatedOn", docParameterMap, docXS, ref errorParams, defaultOverride: "n/a"), ref errorColumns);
			SetCellValue(fw, "Coordinate", "Category", _coordCurrentRow, category, ref errorColumns);
			SetCellValue(fw, "Coordinate", "SheetName", _coordCurrentRow, refSheet, ref errorColumns);
			SetCellValue(fw, "Coordinate", "RowName", _coordCurrentRow, elemName, ref errorColumns);
			// The null case is used for unplaced rooms and spaces and for elements without any
			// location.
			if (expPoint == null)
			{
				SetCellValue(fw, "Coordinate", "CoordinateXAxis", _coordCurrentRow, string.Empty, ref errorColumns);
				SetCellValue(fw, "Coordinate", "CoordinateYAxis", _coordCurrentRow, string.Empty, ref errorColumns);
				SetCellValue(fw, "Coordinate", "CoordinateZAxis", _coordCurrentRow, string.Empty, ref errorColumns);
			}
			else
			{
				// Rounding happens before conversion. Example: an internal X of 12.3456789 is
				// rounded to 12.34568 and only then converted to the export unit.
				SetCellValue(fw, "Coordinate", "CoordinateXAxis", _coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.X, 5), e.Document, docXS, docParameterMap).ToString(), ref errorColumns);
				SetCellValue(fw, "Coordinate", "CoordinateYAxis", _coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.Y, 5), e.Document, docXS, docParameterMap).ToString(), ref errorColumns);
				SetCellValue(fw, "Coordinate", "CoordinateZAxis", _coordCurrentRow, SharedData.GetConvertedUnit(SharedData.UnitTypes.Linear, Math.Round(expPoint.Z, 5), e.Document, docXS, docParameterMap).ToString(), ref errorColumns);
			}
			SetCellValue(fw, "Coordinate", "ExtSystem", _coordCurrentRow, this._revitInfo, ref errorColumns);
			SetCellValue(fw, "Coordinate", "ExtObject", _coordCurrentRow, typeof(XYZ).ToString(), ref errorColumns);
			SetCellValue(fw, "Coordinate", "ExtIdentifier", _coordCurrentRow, typeof(XYZ).ToString(), ref errorColumns);
			// No rotation writes "0"; otherwise the LocationPoint rotation, in radians, is rounded
			// to 5 decimal places.
			if (rotation == null) SetCellValue(fw, "Coordinate", "ClockwiseRotation", _coordCurrentRow, "0", ref errorColumns);
			else SetCellValue(fw, "Coordinate", "ClockwiseRotation", _coordCurrentRow, Math.Round(Convert.ToDouble(rotation), 5).ToString(), ref errorColumns);
			SetCellValue(fw, "Coordinate", "ElevationalRotation", _coordCurrentRow, "0", ref errorColumns);
			SetCellValue(fw, "Coordinate", "YawRotation", _coordCurrentRow, "0", ref errorColumns);

			_coordCurrentRow++;
		}

		/// <summary>
		/// Picks the unit text for an Attribute row. Area, volume and length use the General unit
		/// setting unless it is Default, in which case the document's display symbol is used;
		/// volume and linear setting names pass through ExpandByCapitals, the area name is used as
		/// its enum text. Any other unit type falls back to the document's display symbol, or an
		/// empty string if reading it throws.
		/// </summary>
		private string GetUnitString(Parameter p, COBieXS docXS, ParameterMap docParameterMap)
		{
			Units u = p.Element.Document.GetUnits();

			// The parameter definition's unit type chooses which setting applies.
			UnitType utRes = p.Definition.UnitType;
			switch (utRes)
			{
				case UnitType.UT_Area:
					return (docXS.GetSettingVM(docParameterMap).SettingMgr.General.Area == Settings.Enums.AreaUnit.Default) ? GetDefaultUnitDisplay(UnitType.UT_Area, u) : docXS.GetSettingVM(docParameterMap).SettingMgr.General.Area.ToString();
				case UnitType.UT_Volume:
					return (docXS.GetSettingVM(docParameterMap).SettingMgr.General.Volume == Settings.Enums.VolumeUnit.Default) ? GetDefaultUnitDisplay(UnitType.UT_Volume, u) : SharedData.ExpandByCapitals(docXS.GetSettingVM(docParameterMap).SettingMgr.General.Volume.ToString());
				case UnitType.UT_Length:
					return (docXS.GetSettingVM(docParameterMap).SettingMgr.General.Linear == Settings.Enums.LinearUnit.Default) ? GetDefaultUnitDisplay(UnitType.UT_Length, u) : SharedData.ExpandByCapitals(docXS.GetSettingVM(docParameterMap).SettingMgr.General.Linear.ToString());
				default:
					// An empty result is later written as "n/a" by SetCellValue.
					string defRes;// default return result
					try
					{
						defRes = GetDefaultUnitDisplay(p.Definition.UnitType, u);
					}
					catch
					{
						defRes = string.Empty;
					}
					return defRes;
			}
		}
		/// <summary>
		/// Returns the unit symbol label the document uses to display the given unit type, or "n/a"
		/// when the format has no symbol.
		/// </summary>
		private string GetDefaultUnitDisplay(UnitType ut, Units un)
		{
			FormatOptions fo = un.GetFormatOptions(ut);

			// Feet-and-fractional-inches display is replaced by decimal feet before the symbol is
			// read.
			if (fo.DisplayUnits == DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES)
			{
				fo = new FormatOptions(DisplayUnitType.DUT_DECIMAL_FEET); // Feet and fractional inches has no single symbol, ignore that and set default to ft here
				if (fo.UnitSymbol != UnitSymbolType.UST_NONE)
				{
					return LabelUtils.GetLabelFor(fo.UnitSymbol);
				}
				else
				{
					return "ft"; // Catcher, also reports default parameters back in imperial
				}
			}

			// Formats that cannot carry a symbol, and formats whose symbol is unset, both return
			// "n/a".
			if (fo.CanHaveUnitSymbol())
			{
				if (fo.UnitSymbol != UnitSymbolType.UST_NONE)
				{
					return LabelUtils.GetLabelFor(fo.UnitSymbol);
				}
				else return "n/a";
			}
			else return "n/a";
		}
		/// <summary>
		/// Returns the space's COBie.Space.Name, the same value written as Name on the Space sheet,
		/// so zone rows match space rows.
		/// </summary>
		private string GetExportFromSpaceData(Document revDoc, ZoneManager.SpaceData sd, ParameterMap docParameterMap, COBieXS docXS, ref List<string> errorParams)
		{
			// The zone stores only an element id; an id that no longer resolves yields an empty
			// name.
			Element e = revDoc.GetElement(sd.ID);
			if (e != null)
			{
				return SharedData.GetExportParameterValue(e, "COBie.Space.Name", docParameterMap, docXS, ref errorParams);
			}
			else return string.Empty;
		}

		/// <summary>
		/// Midpoint on each axis, computed as Max minus half the extent; zOverride replaces only z.
		/// Example: min (2,4,0) and max (6,8,10) give (4,6,5).
		/// </summary>
		private XYZ GetBoundingBoxCenter(BoundingBoxXYZ box, double? zOverride = null)
		{
			double x = box.Max.X - ((box.Max.X - box.Min.X) / 2);
			double y = box.Max.Y - ((box.Max.Y - box.Min.Y) / 2);
			double z = box.Max.Z - ((box.Max.Z - box.Min.Z) / 2);
			if (zOverride != null) z = Convert.ToDouble(zOverride);
			return new XYZ(x, y, z);
		}

		/// <summary>
		/// Prefers the IFC class listed for the element's BuiltInCategory in IfcClassMap.csv.
		/// Categories whose id is not a defined BuiltInCategory, or that the file does not list,
		/// fall back to the category name, and an element with no category or an empty name falls
		/// back to its CLR type name.
		/// </summary>
		private string GetIfcClass(Element e)
		{
			// Loaded on first use; a null result leaves the field null, so the next call tries
			// again.
			if (_ifcClassMap == null) _ifcClassMap = GetIfcMap();

			// Use IFC class from IfcClassMap.csv
			if (_ifcClassMap != null && e.Category != null && Enum.IsDefined(typeof(BuiltInCategory), e.Category.Id.IntegerValue) && _ifcClassMap.ContainsKey((BuiltInCategory)e.Category.Id.IntegerValue))
			{
				return _ifcClassMap[(BuiltInCategory)e.Category.Id.IntegerValue];
			}
			// If the IFC class is not found then return the name of the category.
			else if (!string.IsNullOrEmpty(e.Category?.Name))
			{
				// Category?.Name guards elements with no category before this name is returned.
				return e.Category.Name;
			}
			// Catch-all return type
			else return e.GetType().ToString();
		}
		/// <summary>
		/// Reads IfcClassMap.csv from the assembly folder. Blank lines, lines made only of commas
		/// and lines starting with '#' are skipped; other lines need at least three comma-separated
		/// fields, with a BuiltInCategory name first and the IFC class third; the second field is
		/// not read. Example: "OST_Walls,x,IfcWall" maps OST_Walls to IfcWall.
		/// </summary>
		private static Dictionary<BuiltInCategory, string> GetIfcMap()
		{
			// Get the CSV file.
			string csvFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(DomainExporter).Assembly.Location), "IfcClassMap.csv");

			try
			{
				// A missing file returns null instead of an empty map.
				if (!System.IO.File.Exists(csvFile)) return null;
				else
				{
					// Import the CSV file.
					Dictionary<BuiltInCategory, string> res = new Dictionary<BuiltInCategory, string>();

					// The whole line must not be empty and must not start with '#'; leading spaces
					// before '#' keep the line.
					foreach (string line in System.IO.File.ReadLines(csvFile).Where(x => !string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(x.Trim(new char[] { ',' })) && x[0] != '#'))
					{
						string[] vals = line.Split(new char[] { ',' });
						// Lines with fewer than three fields or a first field that is not a
						// BuiltInCategory are skipped silently.
						if (vals.Length > 2 && Enum.TryParse<BuiltInCategory>(vals[0], out BuiltInCategory bic))
						{
							// A category listed twice makes Add throw; the catch then returns
							// null, so no mapped classes are used at all.
							res.Add(bic, vals[2]);
						}
					}

					return res;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Copies the template to the target path, deleting an existing target first. Returns false
		/// in two cases: the delete fails, after a dialog has been shown and with errorMessage left
		/// empty; or the template is missing, with errorMessage set for the caller.
		/// </summary>
		private bool CreateExcelFile(string templatePath, string newFilePath, out string errorMessage)
		{
			errorMessage = string.Empty;
			SharedData.Log.AddLine("Create New", modCode);

			// The template is checked before anything is deleted, so a missing template leaves an
			// existing target file in place.
			if (System.IO.File.Exists(templatePath))
			{
				SharedData.Log.AddLine("Template Exists", modCode);

				if (System.IO.File.Exists(newFilePath))
				{
					SharedData.Log.AddLine("File exists, attempting overwrite", modCode);
					try
					{
						System.IO.File.Delete(newFilePath);
					}
					catch (Exception ex)
					{
						SharedData.Log.AddLine("Failed to overwrite:\n" + ex, modCode);
						TaskDialog td = new TaskDialog("Export Failed");
						td.MainInstruction = "Failed to overwrite existing file.";
						td.MainContent = "COBie Extension failed to overwrite the existing file.  This could be due to file permissions or because the file is open in another program.  Please verify that the file is available to read/write by the current user and attempt export again.";
						td.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
						td.TitleAutoPrefix = false;
						td.CommonButtons = TaskDialogCommonButtons.Ok;
						td.Show();
						return false;
					}
				}

				SharedData.Log.AddLine("Copying Template to new file: " + templatePath + " / " + newFilePath, modCode);
				// File.Copy is called without overwrite, which the delete above allows for an
				// existing target.
				File.Copy(templatePath, newFilePath);
			}
			else
			{
				SharedData.Log.AddLine("Template does not exist", modCode);
				// This is the only failure path that sets errorMessage, which Execute copies into
				// message.
				errorMessage = "Template was not found, no export could be created.";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Opens the workbook and returns the wrapper, or null when loading fails. It first tries
		/// to obtain the wrapper from a DomainIsolator; if that throws or yields null, it creates a
		/// wrapper in the current AppDomain instead. di may be set even when null is returned, so
		/// callers dispose it on every path.
		/// </summary>
		private xlConnector.FileWrapper GetFileWrapper(string filePath, out DomainIsolator<xlConnector.FileWrapper> di)
		{
			SharedData.Log.AddLine("Getting domain isolator", modCode);
			// Set before anything else so the caller can test di on every return path.
			di = null;

			// Logs what SharedData reports as loaded in the current AppDomain before the isolator
			// is created.
			SharedData.Log.AddLine("Primary Domain:\r\n" + SharedData.GetDomainLoadedData(AppDomain.CurrentDomain), modCode);

			xlConnector.FileWrapper fw;
			try
			{
				di = new DomainIsolator<xlConnector.FileWrapper>();
				fw = di.Value;
				// A constructed isolator with no value still leaves di assigned, while the wrapper
				// used comes from the current domain.
				if (fw == null)
				{
					SharedData.Log.AddLine("Isolator constructed, but value was null, creating new wrapper", forceDuplicate: true);
					fw = new xlConnector.FileWrapper();
				}
				else SharedData.Log.AddLine("Isolator constructed successfully", modCode);
			}
			catch (Exception ex)
			{
				SharedData.Log.AddLine("Exception constructing isolator:\n" + ex, modCode);
				// On failure di keeps whatever value it had before the exception, which is null if
				// the constructor threw.
				fw = new xlConnector.FileWrapper();
			}

			SharedData.Log.AddLine("Initializing isolator", modCode);
			// Initialize runs on whichever wrapper was obtained, isolated or local.
			fw.Initialize(filePath, true);

			// A load error is logged with its text, type and inner exception, and the wrapper is
			// not returned.
			if (fw.LoadError != null)
			{
				SharedData.Log.AddLine("File Wrapper load error: " + fw.LoadError.UIText + " : " + fw.LoadError.eType, modCode);
				if (fw.LoadError.Ex != null) SharedData.Log.AddLine(fw.LoadError.Ex.ToString());

				return null;
			}
			return fw;
		}

		#endregion Private Methods

    }
}
