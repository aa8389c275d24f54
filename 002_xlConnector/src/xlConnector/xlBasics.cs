/*
 * Wraps one OpenXML worksheet so callers can read and write cells by column letters and row
 * number. Reads turn a cell into text according to its data type, looking shared strings up
 * through the owning xlFile, and can also return OLE Automation dates and formula text. Writes
 * find or create the row and the cell in reference order, store the text inline or in the shared
 * string table, and can copy a style from a per-column cache. CacheHeaders and CacheColumnStyles
 * fill the caches that the header lookup and the column-style option read. SetCellValue, the copy
 * methods and CacheColumnStyles catch exceptions and return an xlError, with null meaning success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using System.IO.IsolatedStorage;

namespace xlConnector
{
    public class xlSheet : MarshalByRefObject
    {
        /// <summary>
        /// The first SheetData of the worksheet, taken once in the constructor; every row lookup
        /// and GetLastUsedCell read through it.
        /// </summary>
        SheetData mySD;

        /// <summary>
        /// Column letters mapped to header text, filled by CacheHeaders and searched by
        /// GetCellReferenceFromHeaderCache.
        /// </summary>
        Dictionary<string, string> _headerCache = new Dictionary<string, string>();

        /// <summary>
        /// Column letters mapped to the StyleIndex of that column's cell in the style row, filled
        /// by CacheColumnStyles and applied by SetCellValue when setStyleFromColumnCache is true.
        /// </summary>
        Dictionary<string, DocumentFormat.OpenXml.UInt32Value> _columnStyleCache = new Dictionary<string, DocumentFormat.OpenXml.UInt32Value>();

        /// <summary>
        /// The last IsolatedStorageException seen while saving, set by Save and
        /// InsertCellInWorksheet and attached to the error SetCellValue returns when no cell could
        /// be created.
        /// </summary>
        private IsolatedStorageException _storageException;
        public Worksheet mySheet { get; set; }
        public xlFile myFile { get; set; }
        public string SheetName { get; set; }
        /// <summary>
        /// If the worksheet has no SheetData child, mySD stays null and the row-based methods
        /// cannot work.
        /// </summary>
        public xlSheet(xlFile f, Worksheet s, string name)
        {
            this.mySheet = s;
            this.mySD = mySheet.GetFirstChild<SheetData>();
            this.myFile = f;
            this.SheetName = name;


        }

        public string GetCellValue(string ColumnName, int RowIndex, bool useCachedStringTable = false)
        {
            Cell c = GetCell(ColumnName, RowIndex);

            if (c == null)
                return null;
            else
                return GetCellValue(c, useCachedStringTable);
        }

        /// <summary>
        /// Returns null for a null cell or an unknown data type, and an empty string for an untyped
        /// cell with no value.
        /// </summary>
        public string GetCellValue(Cell c, bool useCachedStringTable = false)
        {
            if (c == null)
                return null;


            // An untyped cell holds its raw text, a number for example, so that text is returned
            // as it is.
            if (c.DataType == null)
            {
                if (c.CellValue == null)
                    return string.Empty;
                else
                    return c.CellValue.InnerText;
            }
            else
            {
                switch (c.DataType.Value)
                {
                    case CellValues.Boolean:
                        return c.CellValue.InnerText;
                    case CellValues.Date:
                        return c.CellValue.InnerText;
                    case CellValues.Error:
                        return c.CellValue.InnerText;
                    case CellValues.Number:
                        return c.CellValue.InnerText;
                    case CellValues.String:
                        return c.CellValue.InnerText;
                    case CellValues.SharedString:
                        // A shared-string cell stores only the item's index, for example "3" for
                        // the fourth item in the table.
                        int i = int.Parse(c.CellValue.InnerText);
                        // The cached path indexes xlFile's SharedStrings directly, while the other
                        // path walks the table's children up to the index on every call.
                        if (useCachedStringTable)
                            return myFile.SharedStrings[i].InnerText;
                        else
                            return myFile.StringTable.ElementAt(i).InnerText;
                    // Inline strings are kept in an InlineString child, not in CellValue.
                    case CellValues.InlineString:
                        return c.InlineString.InnerText;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Only untyped cells are read as dates; a typed cell, a missing cell or text that does not
        /// parse gives null.
        /// </summary>
        public DateTime? GetCellValueAsDate(string ColumnName, int RowIndex)
        {
            Cell c = GetCell(ColumnName, RowIndex);

            if (c == null)
                return null;


            if (c.DataType == null)
            {
                try
                {
                    // The text is parsed with the invariant culture, so "1.5" reads the same under
                    // every locale, and FromOADate counts in days, with the fraction giving the
                    // time of day (0.5 is noon).
                    double d = double.Parse(c.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    return DateTime.FromOADate(d);
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public string GetCellFormula(string ColumnName, int RowIndex)
        {
            Cell c = GetCell(ColumnName, RowIndex);
            if (c == null)
                return null;
            else
                return GetCellFormula(c);
        }

        /// <summary>
        /// The cell must not be null; the overload that takes a column and row checks for that
        /// first.
        /// </summary>
        public string GetCellFormula(Cell c)
        {
            if (c.CellFormula == null)
                return null;
            else
                return c.CellFormula.Text;
        }

        /// <summary>
        /// Returns null on success. With useSharedStrings the text goes into the workbook's shared
        /// string table and the cell keeps the index; otherwise it is stored in the cell as a
        /// String value.
        /// </summary>
        public xlError SetCellValue(string ColumnIndex, uint RowIndex, string value , bool SaveNow, bool useSharedStrings = false, bool setStyleFromColumnCache = false)
        {
            try
            {
                Cell c = InsertCellInWorksheet(ColumnIndex, RowIndex, mySheet.WorksheetPart, SaveNow);
                // A null cell means InsertCellInWorksheet caught a storage failure while saving,
                // so that exception goes into the error.
                if (c == null)
                    return new xlError(xlError.erType.Unknown, "Failed to set cell '" + ColumnIndex + RowIndex + "' value to '" + value + ".", _storageException);
                // Creates the shared string part and table on first use and records the table on
                // the file, so later calls reuse it.
                if (useSharedStrings)
                {
                    if (myFile.StringTable == null)
                    {
                        // If the part does not contain a SharedStringTable, create it.
                        if (myFile.Document.WorkbookPart.SharedStringTablePart == null)
                        {
                            myFile.Document.WorkbookPart.AddNewPart<SharedStringTablePart>();
                        }
                        if (myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable == null)
                        {
                            myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable = new SharedStringTable();
                        }
                        myFile.StringTable = myFile.Document.WorkbookPart.SharedStringTablePart.SharedStringTable;
                    }


                    // Insert the text into the SharedStringTablePart.
                    int stringIndex = InsertSharedStringItem(value, myFile.StringTable.SharedStringTablePart, SaveNow);
                    // Set the value of cell
                    c.CellValue = new CellValue(stringIndex.ToString());
                    c.DataType =
                        new DocumentFormat.OpenXml.EnumValue<CellValues>(CellValues.SharedString);
                }
                else
                {
                    // The String type is set even for numeric text, so the value is stored as
                    // text.
                    c.CellValue = new CellValue(value);
                    c.DataType = new DocumentFormat.OpenXml.EnumValue<CellValues>(CellValues.String);

                }
                // A column missing from the cache leaves the cell's style unchanged.
                if (setStyleFromColumnCache)
                    if (_columnStyleCache.ContainsKey(ColumnIndex))
                        c.StyleIndex = _columnStyleCache[ColumnIndex];

                //Save
                if (SaveNow)
                {
                    mySheet.Save();

                }
                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.erType.Unknown, "Failed to set cell '" + ColumnIndex + RowIndex + "' value to '" + value + ".", ex);

            }
        }

        /// <summary>
        /// Saves the worksheet first, then the shared string table if the file has one, because
        /// string indexes written into cells refer to that table.
        /// </summary>
        public void Save()
        {
            try
            {
                mySheet.Save();
                myFile.StringTable?.Save();

            }
            catch (IsolatedStorageException ex)
            {
                // A storage failure is kept, so that the next failed SetCellValue can report it,
                // and passed on to the caller, whose save did not happen.
                _storageException = ex;
                throw;
            }
        }

        /// <summary>
        /// A missing source or target cell causes a NullReferenceException, which comes back as an
        /// xlError; neither cell is created.
        /// </summary>
        public xlError CopyCellStyle(string sourceColumn, uint sourceRow, string targetColumn, uint targetRow)
        {
            try
            {
                // The unsigned row is converted to int through its text form to match GetCell's
                // parameter.
                Cell sc = GetCell(sourceColumn, int.Parse(sourceRow.ToString()));
                Cell tc = GetCell(targetColumn, int.Parse(targetRow.ToString()));

                tc.StyleIndex = sc.StyleIndex;
                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.erType.Unknown, "Failed to copy cell style from cell '" + sourceColumn + sourceRow + "' to cell '" + targetColumn + targetRow + "'.", ex);
            }
        }

        /// <summary>
        /// Copies only the row-level StyleIndex; a missing row is reported through the caught
        /// exception.
        /// </summary>
        public xlError CopyRowStyle( uint sourceRow, uint targetRow)
        {
            try
            {
                Row sc = GetRow(int.Parse(sourceRow.ToString()));
                Row tc = GetRow(int.Parse(targetRow.ToString()));

                tc.StyleIndex = sc.StyleIndex;
                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.erType.Unknown, "Failed to copy row style from row " + sourceRow + " to row " + targetRow + ".", ex);
            }
        }

        /// <summary>
        /// Returns the column letters, not a full reference, of the first cell in the row whose
        /// text equals searchValue, or an empty string if the row or a match is missing.
        /// </summary>
        public string GetCellReferenceFromValue(int rowIndex, string searchValue)
        {
            Row r = GetRow(rowIndex);
            if (r == null)
                return string.Empty;
            foreach (Cell c in r.Elements<Cell>())
            {
                if (GetCellValue(c) == searchValue)
                    return getColumn(c.CellReference.Value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Caches headers (row as defined as argument). Can be used to later retrieve indices by their name. Does not check for duplicates.
        /// </summary>
        /// <param name="headerRow">row in which headers are found.</param>
        /// <returns>xlError</returns>
        public xlError CacheHeaders(int headerRow)
        {
            // If the row is missing, the old cache is kept, because Clear runs only after this
            // check.
            Row r = GetRow(headerRow);
            if (r == null)
                return new xlError(xlError.erType.Unknown, "The row '" + headerRow + "' does not exist", null);
            _headerCache.Clear();
            // Add throws on a repeated column key; this method has no catch, so that exception
            // reaches the caller.
            foreach (Cell c in r.Elements<Cell>())
                _headerCache.Add(getColumn(c.CellReference.Value), GetCellValue(c));
            return null;
        }

        /// <summary>
        /// Assumes presence of hidden styleRow
        /// </summary>
        /// <param name="styleRow">Default: 2</param>
        /// <returns></returns>
        public xlError CacheColumnStyles(int styleRow)
        {
            // Add throws on a repeated column key, which the catch below turns into an xlError.
            try
            {
                // When the style row is missing, an existing row 2 is used instead.
                Row r = GetRow(styleRow) ?? GetRow(2);
                if (r == null)
                {
                    // Without either, row 2 is built from the header row's references and put
                    // before any higher row, but the new row takes no style of its own. It is
                    // always created as row 2, whatever styleRow was passed.
                    Row HeaderRow = GetRow(1);
                    if (HeaderRow == null)
                        return new xlError(xlError.erType.Unknown, "The row '" + styleRow + "' does not exist", null);
                    // The row-2 cells are named by replacing "1" with "2" in each header
                    // reference, so A1 becomes A2.
                    r = new DocumentFormat.OpenXml.Spreadsheet.Row { RowIndex = 2 };
                    mySD.InsertBefore(r, mySD.Elements<Row>().FirstOrDefault(x => x.RowIndex > 2));
                    foreach (Cell c in HeaderRow.Elements<Cell>())
                    {
                        r.Append(new Cell() { CellReference = c.CellReference.Value.Replace("1", "2") });
                    }

                }

                // Cells in a newly built row have no StyleIndex, so their cache entries are null.
                _columnStyleCache.Clear();
                foreach (Cell c in r.Elements<Cell>())
                    _columnStyleCache.Add(getColumn(c.CellReference.Value), c.StyleIndex);

                return null;
            }
            catch (Exception ex)
            {
                return new xlError(xlError.erType.Unknown, "Failed to cache column styles", ex);
            }
        }


        /// <summary>
        /// Needs CacheHeaders to have run. When several headers share a text, the key returned is
        /// the first one the dictionary enumerates; with no match the result is an empty string.
        /// </summary>
        public string GetCellReferenceFromHeaderCache(string searchValue)
        {
            if (_headerCache.ContainsValue(searchValue))
                return _headerCache.Where(x => x.Value == searchValue).FirstOrDefault().Key;
            return string.Empty;
        }

        public Dictionary<string, string> GetCellDataForRow(int rowIndex)
        {
            Row r = GetRow(rowIndex);
            // A missing row gives null, while a row with no usable values gives an empty
            // dictionary.
            if (r == null)
                return null;
            Dictionary<string, string> values = new Dictionary<string, string>();
            string cellValue;
            // Keys are cell values and the values are column letters. When two cells in one row
            // hold the same text, the first one's column is kept.
            foreach (Cell c in r.Elements<Cell>().Where(x => x.CellValue != null))
            {
                cellValue = GetCellValue(c);
                // Empty values are skipped. Cells without a CellValue element, inline strings
                // among them, are filtered out before this point.
                if (!string.IsNullOrEmpty(cellValue) && !values.ContainsKey(cellValue))
                    values.Add(GetCellValue(c), getColumn(c.CellReference.Value));
            }
            return values;
        }

        /// <summary>
        /// Expects 1 as minimum
        /// </summary>
        /// <param name="targetColumn"></param>
        /// <returns></returns>
        public uint GetLastUsedCell(string targetColumn)
        {
            // An empty sheet gives 1, the same result as a column with no values, so callers
            // cannot tell the two apart.
            if (this.mySD.Elements<Row>().Count() == 0)
                return 1;

            // Starts from the last row element and walks down one index at a time. For example, if
            // column B is filled in rows 1–3 of a five-row sheet, rows 5 and 4 are checked and 3
            // is returned.
            uint LastRow = this.mySD.Elements<Row>().LastOrDefault().RowIndex;

            while (true)
            {
                // Each step repeats a linear row search, so large gaps cost one scan per skipped
                // index.
                Cell c = GetCell(targetColumn, (int)LastRow);
                
                if (c != null && !string.IsNullOrEmpty(GetCellValue(c))) 
                    return LastRow;
                // Stops at row 1 so the unsigned counter never wraps below zero.
                if (LastRow == 1u)
                    return 1u;
                LastRow--;

            }
        }

        /// <summary>
        /// Scans the rows in order and returns null if no row has that index.
        /// </summary>
        public Row GetRow(int rowIndex)
        {
            return mySD.Elements<Row>().Where(rw => rw.RowIndex == rowIndex).FirstOrDefault();
        }
        /// <summary>
        /// Matches the full reference text, so column "C" and row 7 look for "C7" exactly, case
        /// included.
        /// </summary>
        public Cell GetCell(string columnIndex, Row row)
        {
            return row.Elements<Cell>().Where(x => x.CellReference.Value == columnIndex + row.RowIndex.ToString()).FirstOrDefault();
        }
        /// <summary>
        /// Returns null for a missing row instead of failing.
        /// </summary>
        Cell GetCell(string columnIndex, int rowIndex)
        {
            Row row = GetRow(rowIndex);
            if (row == null)
                return null;
            return GetCell(columnIndex, row);
        }


        /// <summary>
        /// Returns the zero-based index of the text in the shared string table, adding it if
        /// absent. A repeated text reuses its first index.
        /// </summary>
        private static int InsertSharedStringItem(string text, SharedStringTablePart shareStringPart, bool SaveNow)
        {
            // If the part does not contain a SharedStringTable, create one.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            int i = 0;

            // Iterate through all the items in the SharedStringTable. If the text already exists, return its index.
            foreach (SharedStringItem item in shareStringPart.SharedStringTable.Elements<SharedStringItem>())
            {
                if (item.InnerText == text)
                {
                    // Return the index of the item.
                    return i;
                }

                i++;
            }

            // The text does not exist in the part. Create the SharedStringItem and return its index.
            shareStringPart.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
            if (SaveNow)
                shareStringPart.SharedStringTable.Save();
            // After the loop, i equals the number of existing items, which is the index of the
            // newly appended one; for example, a table with 3 items gives 3.
            return i;
        }

        /// <summary>
        /// Finds or creates the row and the cell for the reference, keeping both in the order
        /// OpenXML expects. Only storage failures while saving are caught, and they give null;
        /// other exceptions reach SetCellValue's catch.
        /// </summary>
        private Cell InsertCellInWorksheet(string columnName, uint rowIndex, WorksheetPart worksheetPart, bool SaveNow)
        {
            Worksheet worksheet = worksheetPart.Worksheet;
            SheetData sheetData = worksheet.GetFirstChild<SheetData>();
            string cellReference = columnName + rowIndex;

            try
            {
                // If the worksheet does not contain a row with the specified row index, insert one.
                Row row = sheetData.Elements<Row>().Where(r => r.RowIndex == rowIndex).FirstOrDefault();
                // When no higher row exists, the reference passed to InsertBefore is null and the
                // new row is appended at the end.
                if (row == null)
                {
                    // If the row does not exist, create it.
                    row = new Row() { RowIndex = rowIndex };
                    // The new row goes before the first row with a higher index, so rows stay in order.
                    sheetData.InsertBefore(row, sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex > rowIndex));
                }


                // If there is not a cell with the specified column name, insert one.  
                Cell foundCell = row.Elements<Cell>().Where(c => c.CellReference.Value == columnName + rowIndex).FirstOrDefault();
                // An existing cell is returned as it is, with its value and style untouched.
                if (foundCell != null)
                {
                    return foundCell;
                }
                else
                {
                    // Cells must be in sequential order according to CellReference. Determine where to insert the new cell.
                    Cell refCell = null;
                    // The new cell goes before the first cell whose column sorts after it. In a
                    // row holding A5 and C5, adding B5 stops at C5 and inserts before it.
                    refCompare rc = new refCompare();
                    foreach (Cell cell in row.Elements<Cell>())
                    {
                        if (rc.Compare(cell.CellReference.Value, cellReference) > 0)
                        {
                            refCell = cell;
                            break;
                        }
                    }

                    Cell newCell = new Cell { CellReference = cellReference };
                    // No later column was found, so the cell is added last; AA5 goes after Z5
                    // because longer column names sort after shorter ones.
                    if (refCell == null)
                        row.Append(newCell);
                    else
                        row.InsertBefore(newCell, refCell);

                    if (SaveNow)
                        worksheet.Save();
                    return newCell;
                }
            }
            catch (IsolatedStorageException ex)
            {
                // Kept for SetCellValue, which reports it when it receives this null.
                _storageException = ex;
                return null;
            }
        }

        /// <summary>
        /// Reads digits from the end of the reference until the first non-digit and parses them, so
        /// "AB12" gives 12. A reference made only of digits gives -1, and one that ends in a letter
        /// makes int.Parse throw.
        /// </summary>
        public static int getRow(string cellRef)
        {
            String rowDigits = string.Empty;
            for (int ii = 0; ii < cellRef.Length; ii++)
            {
                if (char.IsNumber(cellRef, (cellRef.Length - 1 - ii)))
                {
                    rowDigits = rowDigits.Insert(0, cellRef[cellRef.Length - 1 - ii].ToString());
                }
                else
                {
                    return int.Parse(rowDigits);
                }
            }
            return -1;
        }
        /// <summary>
        /// Removes the row number's text from the reference, so "AB12" gives "AB".
        /// </summary>
        public static string getColumn(string cellRef)
        {
            int i = getRow(cellRef);
            return cellRef.Replace(i.ToString(), string.Empty);
        }

    }



    /// <summary>
    /// Orders cell references by column only, ignoring the row. Shorter column names come first,
    /// and names of equal length compare alphabetically without regard to case.
    /// </summary>
    public class refCompare : System.Collections.Generic.IComparer<string>
    {

        public int Compare(string x, string y)
        {
            int xr = xlSheet.getRow(x);
            int yr = xlSheet.getRow(y);

            // "B3" and "AA3" become "B" and "AA".
            string xp = x.Replace(xr.ToString(), "");
            string yp = y.Replace(yr.ToString(), "");
            // A longer name sorts later, so "AA" follows "B" even though "A" sorts before "B"
            // alphabetically.
            if (xp.Length > yp.Length)
                return 1;
            if (xp.Length < yp.Length)
                return -1;
            else
                return string.Compare(xp, yp, true);
        }
    }
}
