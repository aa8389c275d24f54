using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace xlConnector
{
	/// <summary>
	/// Inherits MarshalByRefObject so DomainIsolator can create it in a separate domain and call it
	/// through a proxy. The xlError values it returns are serializable so they can cross that
	/// boundary.
	/// </summary>
	public class FileWrapper : MarshalByRefObject
	{
		private xlFile MyFile { get; set; }

		/// <summary>
		/// Initialize must be called before any other member. Until then MyFile is null and every
		/// call throws.
		/// </summary>
		public void Initialize(string filePath, string defaultSheetName = "Sheet1")
		{
			// Create the file
			MyFile = new xlFile(filePath, defaultSheetName);
		}

		public void Initialize(string filePath, bool openEditable)
		{
			// Open the file
			MyFile = new xlFile(filePath, openEditable);
		}

		// //////////////// BATCH OPERATIONS /////////////////////////
		public xlError CacheAllHeaders(int headerRow)
		{
			// Stops at the first sheet that returns an error, so the sheets after it are left
			// without cached headers.
			foreach (xlSheet mySheet in MyFile.Sheets)
			{
				xlError err = mySheet.CacheHeaders(headerRow);
				if (err != null)
					return err;
			}

			return null;
		}

		public xlError CacheAllColumnStyles(int styleRow)
		{
			foreach (xlSheet mySheet in MyFile.Sheets)
			{
				xlError err = mySheet.CacheColumnStyles(styleRow);
				if (err != null)
					return err;
			}

			return null;
		}

		// ////////////// SHUTDOWN PROCESSES ///////////////
		public void Close()
		{
			MyFile.Close();
		}

		// //////////// GET CELL REFERENCES AND CACHES //////////////
		// Get a cell reference index by searching for specific value
		public string GetCellReferenceFromValue(string sheetName, int rowIndex, string searchValue)
		{
			xlSheet foundSheet = FindSheet(sheetName);

			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet == null)
			{
				// A missing sheet gives an empty string, the same result a caller gets when the
				// value is not found.
				return string.Empty;
			}

			// Determine the cell reference + range
			return foundSheet.GetCellReferenceFromValue(rowIndex, searchValue);
		}

		// Get a cell reference index by searching through cache of specific value
		public string GetCellReferenceFromHeaderCache(string sheetName, string searchValue)
		{
			xlSheet foundSheet = FindSheet(sheetName);
			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet == null)
			{
				return string.Empty;
			}

			// Determine the cell reference + range
			return foundSheet.GetCellReferenceFromHeaderCache(searchValue);
		}

		// //////////////// SET CELLS AND MODIFY THINGS ///////////////
		// Set the value in a cell
		public xlError SetCellValue(string sheetName, string colRef, uint rowIndex, string Value, bool SaveNow, bool useSharedStrings = false, bool setStyleFromColumnCache = false)
		{
			xlSheet foundSheet = FindSheet(sheetName);
			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet == null)
			{
				// Methods that return xlError report a missing sheet as an error, while SaveSheet
				// just does nothing.
				return new xlError(xlError.erType.Unknown, "Sheet '" + sheetName + "' does not exist.");
			}
			else
				return foundSheet.SetCellValue(colRef, rowIndex, Value, SaveNow, useSharedStrings, setStyleFromColumnCache);
		}

		// Copy a cell's StyleIndex to another cell (AND SaveSheet)
		public xlError CopyCellStyle(string sheetName, string sourceColumn, uint sourceRow, string targetColumn, uint targetRow)
		{
			xlSheet foundSheet = FindSheet(sheetName);
			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet == null)
			{
				return new xlError(xlError.erType.Unknown, "Sheet '" + sheetName + "' does not exist.");
			}
			else
				return foundSheet.CopyCellStyle(sourceColumn, sourceRow, targetColumn, targetRow);
		}

		// ////////////////// CLEANUP ////////////////
		// Save the sheet
		public void SaveSheet(string sheetName)
		{
			xlSheet foundSheet = FindSheet(sheetName);
			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet != null)
			{
				foundSheet.Save();
			}
		}

		// ///////////////// FIND DATA ////////////////
		public uint GetLastUsedCell(string sheetName, string targetColumn)
		{
			xlSheet foundSheet = FindSheet(sheetName);
			// If we still don't have the sheet, then the sheet does not exist
			if (foundSheet == null)
			{
				// A missing sheet returns 1, so a caller cannot tell it apart from a sheet whose
				// column is in use only up to row 1.
				return 1;
			}

			return foundSheet.GetLastUsedCell(targetColumn);
		}

		// //////////////// INTERNAL //////////////////////
		public xlError LoadError
		{
			// Check this right after Initialize, because a failed load leaves Sheets possibly null
			// and later calls would throw.
			get { return MyFile.LoadError; }
		}

		// Search utility to retrieve a sheet
		private xlSheet FindSheet(string sheetName)
		{
			return MyFile.Sheets.Where(x => x.SheetName == sheetName).FirstOrDefault();
		}
	}
}
