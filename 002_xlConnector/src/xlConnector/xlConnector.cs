using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Collections;
using System.IO;

namespace xlConnector
{
	[Serializable]
	public class xlError
	{
		/// <summary>
		/// Failures are kept in the returned object instead of being thrown, so the caller must
		/// check LoadError or the xlError that comes back.
		/// </summary>
		public xlError(erType ty, string uiText, Exception x = null)
		{
			eType = ty;
			UIText = uiText;
			Ex = x;
		}

		[Serializable]
		public enum erType
		{
			Unknown, FileOpen
		}

		public string UIText { get; set; }
		public Exception Ex { get; set; }
		public erType eType { get; set; }
	}

	public class xlFile
	{
		// Open Excel file
		// Class Fields
		public SpreadsheetDocument Document { get; set; }
		public List<xlSheet> Sheets { get; set; }
		public SharedStringTable StringTable { get; set; }
		public SharedStringItem[] SharedStrings { get; set; }
		public xlError LoadError { get; set; }

		/// <summary>
		/// Creates a new xlFile
		/// </summary>
		/// <param name="filePath">Path of new Excel file</param>
		public xlFile(string filePath, string DefaultSheetName = "Sheet1")
		{
			try
			{
				Document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);

				WorkbookPart workbookpart = Document.AddWorkbookPart();
				workbookpart.Workbook = new Workbook();

				// Create worksheet for our workbook xl/sheets/sheet1.xml
				WorksheetPart worksheetPart = workbookpart.AddNewPart<WorksheetPart>();
				Worksheet sheet = new Worksheet(new SheetData());
				worksheetPart.Worksheet = sheet;

				// Add Sheets to the Workbook
				Sheets sheets = Document.WorkbookPart.Workbook.AppendChild(new Sheets());

				// Append a new worksheet and associate it with the workbook
				Sheet wbSheet = new Sheet()
				{
					Id = Document.WorkbookPart.GetIdOfPart(worksheetPart),
					SheetId = 1,
					Name = DefaultSheetName
				};
				sheets.Append(wbSheet);
				Sheets = new List<xlSheet>();
				// The sheet is listed before the shared string part exists, so only StringTable is
				// set and SharedStrings stays null until UpdateSharedStringsFromTable is called.
				xlSheet xlsheet = new xlSheet(this, sheet, DefaultSheetName);
				Sheets.Add(xlsheet);

				// Add a SharedStringTablePart to the workbook
				SharedStringTablePart shareStringPart = Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
				SharedStringTable stringtable = new SharedStringTable();
				shareStringPart.SharedStringTable = stringtable;
				StringTable = stringtable;

				// Save Workbook
				workbookpart.Workbook.Save();
			}
			catch (Exception x)
			{
				// On failure, Sheets and StringTable may be null or only partly set, and any
				// earlier step may already have created the file on disk.
				LoadError = new xlError(xlError.erType.Unknown, "Failed to create Excel file.", x);
			}
		}

		/// <summary>
		/// Opens an xlFile
		/// </summary>
		/// <param name="filePath">Path of the Excel file</param>
		/// <param name="openEditable">Is the file editable?</param>
		public xlFile(string filePath, bool openEditable)
		{
			var openSettings = new OpenSettings();
			// Markup compatibility is processed in every part against Office 2010, so parts
			// written by newer versions are read through their Office 2010 fallback content.
			openSettings.MarkupCompatibilityProcessSettings
			   = new MarkupCompatibilityProcessSettings(
				 MarkupCompatibilityProcessMode.ProcessAllParts,
				 FileFormatVersions.Office2010);
			try
			{
				// Open SpreadsheetDocument
				Document = SpreadsheetDocument.Open(filePath, openEditable, openSettings);

				// Instantiate StringTable from the shared string part, if the workbook has one
				if (Document.WorkbookPart.SharedStringTablePart == null)
					StringTable = null;
				else
					StringTable = Document.WorkbookPart.SharedStringTablePart.SharedStringTable;

				// Instantiate Sheets
				Sheets = new List<xlSheet>();
				IEnumerable<Sheet> sheets = Document.WorkbookPart.Workbook.Descendants<Sheet>();
				foreach (var s in sheets)
				{
					// Only worksheet parts hold cells. A chartsheet or other part type is skipped.
					var wsp = Document.WorkbookPart.GetPartById(s.Id) as WorksheetPart;
					if (wsp == null)
						continue;
					string sheetName = "";
					// The name is read from the raw "name" attribute, and an empty string is used
					// if the sheet has none.
					foreach (OpenXmlAttribute attribute in s.GetAttributes())
					{
						if (attribute.LocalName == "name")
							sheetName = attribute.Value;
					}
					Sheets.Add(new xlSheet(this, wsp.Worksheet, sheetName));
				}

				// This refreshes the cached array of shared strings. With no shared string part,
				// SharedStrings stays null.
				UpdateSharedStringsFromTable();
			}
			catch (IOException x)
			{
				// Typically, this happens when the file is locked
				LoadError = new xlError(xlError.erType.FileOpen, x.Message, x);
			}
			catch (Exception x)
			{
				// Both catch blocks set LoadError instead of throwing, and Sheets may hold only
				// the sheets read before the failure. A document already opened is closed here.
				Document?.Dispose();
				LoadError = new xlError(xlError.erType.Unknown, "Failed to load Excel file.", x);
			}
		}

		// Get a worksheet by sheet name
		// /////////////////// GET SHEET BY NAME /////////////////////
		public xlSheet GetSheet(string name)
		{
			foreach (xlSheet sheet in Sheets)
			{
				// The name match is exact and case-sensitive. If names repeat, the first sheet in
				// the list wins.
				if (sheet.SheetName == name)
				{
					return sheet;
				}
			}
			return null;
		}

		// Add a new worksheet
		// /////////////// ADD NEW SHEET /////////////////
		public xlSheet AddNewSheet(string name = "")
		{
			try
			{
				// Create a new WorksheetPart
				var worksheetPart = Document.WorkbookPart.AddNewPart<WorksheetPart>();
				worksheetPart.Worksheet = new Worksheet(new SheetData());
				worksheetPart.Worksheet.Save();

				// Create a new Sheet
				var sheets = Document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
				string relId = Document.WorkbookPart.GetIdOfPart(worksheetPart);

				// Get an unused sheet ID
				uint sheetId = 1; // set default sheetID to 1, since IDs begin at 1
				// Sheet IDs must be unique, so the new ID is one more than the current highest.
				// For example, with IDs 1 and 3 the new sheet gets 4, and gaps are never reused.
				if (sheets.Elements<Sheet>().Count() > 0)
				{
					sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
				}

				// Name the sheet that we are creating
				if (name == "")
				{
					// The default name counts up from the new ID, e.g. "Sheet4", until no sheet
					// has it (sheet names are unique whatever their case).
					for (uint n = sheetId; name == "" || sheets.Elements<Sheet>().Any(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); n++)
						name = "Sheet" + n;
				}

				// Append a new worksheet and associate it with the workbook
				Sheet sheet = new Sheet()
				{
					Id = relId,
					SheetId = sheetId,
					Name = name
				};
				sheets.Append(sheet);

				// Try to get access to the worksheetpart by ID
				var wsPart = (WorksheetPart)Document.WorkbookPart.GetPartById(sheet.Id);
				xlSheet newSheet = new xlSheet(this, wsPart.Worksheet, name);

				// The sheet is added to Sheets only after the save succeeds, so a failure never
				// leaves a cached xlSheet with no saved workbook entry.
				Document.WorkbookPart.Workbook.Save();                // Ensure updates retained

				// Add to list of sheets (AFTER Save() is called)
				Sheets.Add(newSheet);

				return newSheet;
			}
			catch
			{
				// Any failure returns null, and the exception is dropped.
				return null;
			}
		}

		// Close the Excel file
		// ////////////////// CLOSE THE FILE /////////////////////
		public void Close()
		{
			Document.Close();
		}

		// Update cache of shared strings based on the String Table
		// //////////////// UPDATE SHARED STRING CACHE //////////////
		public void UpdateSharedStringsFromTable()
		{
			if (StringTable != null)
				SharedStrings = StringTable.Elements<SharedStringItem>().ToArray();
		}
	}
}
