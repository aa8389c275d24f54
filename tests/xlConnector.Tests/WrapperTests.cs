using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using DocumentFormat.OpenXml.Spreadsheet;
using DORRENO.Common.Excel;
using Xunit;

namespace xlConnector.Tests
{
	public class WrapperTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "xlTests" + Guid.NewGuid().ToString("N"));

		public WrapperTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		string NewPath() { return Path.Combine(dir, Guid.NewGuid().ToString("N") + ".xlsx"); }

		// Sheet "S": headers in row 1, a style row 2 (A2 style 3, B2 style 4), an untyped
		// number in B3, a String-typed number in A3 and values in column A down to row 4.
		string MakeWorkbook()
		{
			string path = NewPath();
			var f = new xlFile(path, "S");
			xlSheet s = f.Sheets[0];
			s.SetCellValue("A", 1, "Name", false);
			s.SetCellValue("B", 1, "Date", false);
			s.SetCellValue("C", 1, "Count", false);
			s.SetCellValue("A", 2, "", false);
			s.SetCellValue("B", 2, "", false);
			s.GetCell("A", s.GetRow(2)).StyleIndex = 3;
			s.GetCell("B", s.GetRow(2)).StyleIndex = 4;
			s.SetCellValue("A", 3, "7", false);
			s.SetCellValue("B", 3, "45000.5", false);
			s.GetCell("B", s.GetRow(3)).DataType = null;
			s.SetCellValue("A", 4, "y", false);
			f.Close();
			return path;
		}

		FileWrapper Open(string path)
		{
			var w = new FileWrapper();
			w.Initialize(path, true);
			Assert.Null(w.LoadError);
			return w;
		}

		static Cell CellAt(xlSheet s, string col, int row) { return s.GetCell(col, s.GetRow(row)); }

		[Fact]
		public void CreatedWorkbookKeepsNamedAndAddedSheetsWhenReopenedAndSkipsAChartSheet()
		{
			string path = NewPath();
			var f = new xlFile(path, "Data");
			Assert.Equal("Data", f.Sheets[0].SheetName);
			Assert.Same(f.AddNewSheet("Extra"), f.GetSheet("Extra"));
			Assert.Equal("Sheet3", f.AddNewSheet().SheetName);
			var chart = f.Document.WorkbookPart.AddNewPart<DocumentFormat.OpenXml.Packaging.ChartsheetPart>();
			chart.Chartsheet = new Chartsheet();
			f.Document.WorkbookPart.Workbook.Sheets.Append(new Sheet { Id = f.Document.WorkbookPart.GetIdOfPart(chart), SheetId = 4, Name = "Chart" });
			f.Close();

			var g = new xlFile(path, true);
			Assert.Null(g.LoadError);
			Assert.Equal(new[] { "Data", "Extra", "Sheet3" }, g.Sheets.Select(s => s.SheetName));
			Assert.Same(g.Sheets[1], g.GetSheet("Extra"));
			Assert.Null(g.GetSheet("extra"));
			g.Close();
		}

		[Fact]
		public void SetCellValueWritesPlainSharedAndStyledCellsInColumnOrder()
		{
			string path = MakeWorkbook();
			FileWrapper w = Open(path);
			Assert.Null(w.CacheAllColumnStyles(2));
			Assert.Null(w.SetCellValue("S", "AA", 5, "plain", true));
			Assert.Null(w.SetCellValue("S", "Z", 5, "one", true, true));
			Assert.Null(w.SetCellValue("S", "B", 5, "styled", false, false, true));
			Assert.Null(w.SetCellValue("S", "AB", 5, "two", false, true));
			Assert.Null(w.SetCellValue("S", "AC", 5, "one", false, true));
			w.Close();

			var f = new xlFile(path, false);
			xlSheet s = f.GetSheet("S");
			Assert.Equal(new[] { "B5", "Z5", "AA5", "AB5", "AC5" }, s.GetRow(5).Elements<Cell>().Select(c => c.CellReference.Value));
			Assert.Equal(4u, CellAt(s, "B", 5).StyleIndex.Value);
			Assert.Equal(CellValues.SharedString, CellAt(s, "Z", 5).DataType.Value);
			Assert.Equal(CellAt(s, "Z", 5).CellValue.Text, CellAt(s, "AC", 5).CellValue.Text);
			foreach (bool cached in new[] { false, true })
			{
				Assert.Equal("plain", s.GetCellValue("AA", 5, cached));
				Assert.Equal("one", s.GetCellValue("Z", 5, cached));
				Assert.Equal("two", s.GetCellValue("AB", 5, cached));
				Assert.Equal("styled", s.GetCellValue("B", 5, cached));
			}
			f.Close();
		}

		[Fact]
		public void ColumnIsFoundByHeaderTextFromCacheAndFromRow()
		{
			FileWrapper w = Open(MakeWorkbook());
			Assert.Null(w.CacheAllHeaders(1));
			Assert.Equal("B", w.GetCellReferenceFromHeaderCache("S", "Date"));
			Assert.Equal("C", w.GetCellReferenceFromValue("S", 1, "Count"));
			Assert.Equal("", w.GetCellReferenceFromHeaderCache("S", "Nope"));
			Assert.Equal("", w.GetCellReferenceFromValue("S", 1, "Nope"));
			w.Close();
		}

		[Fact]
		public void GetLastUsedCellSkipsRowsWhereTheColumnIsMissingOrEmpty()
		{
			FileWrapper w = Open(MakeWorkbook());
			Assert.Null(w.SetCellValue("S", "B", 4, "", false));
			Assert.Equal(4u, w.GetLastUsedCell("S", "A"));
			Assert.Equal(3u, w.GetLastUsedCell("S", "B"));
			Assert.Equal(1u, w.GetLastUsedCell("S", "C"));
			Assert.Null(w.SetCellValue("S", "A", 9, "z", false));
			Assert.Null(w.SetCellValue("S", "A", 6, "x", false));
			Assert.Equal(9u, w.GetLastUsedCell("S", "A"));
			w.Close();
		}

		[Fact]
		public void CopyCellStyleCopiesTheStyleIndexAndNeedsBothCells()
		{
			string path = MakeWorkbook();
			FileWrapper w = Open(path);
			Assert.Null(w.CopyCellStyle("S", "B", 2, "A", 4));
			Assert.NotNull(w.CopyCellStyle("S", "B", 2, "D", 4));
			w.Close();

			var f = new xlFile(path, false);
			Assert.Equal(4u, CellAt(f.Sheets[0], "A", 4).StyleIndex.Value);
			f.Close();
		}

		[Fact]
		public void CacheColumnStylesBuildsAMissingStyleRowFromTheHeaders()
		{
			var f = new xlFile(NewPath(), "S");
			xlSheet s = f.Sheets[0];
			Assert.NotNull(s.CacheColumnStyles(2));
			s.SetCellValue("A", 1, "Name", false);
			s.SetCellValue("B", 1, "Date", false);
			s.SetCellValue("A", 3, "x", false);
			Assert.Null(s.CacheColumnStyles(2));
			Assert.Equal(new[] { "A2", "B2" }, s.GetRow(2).Elements<Cell>().Select(c => c.CellReference.Value));
			Assert.Null(s.CacheColumnStyles(5));
			Assert.Equal(new uint[] { 1, 2, 3 }, s.GetRow(1).Parent.Elements<Row>().Select(r => r.RowIndex.Value));
			f.Close();
		}

		// An element whose writing fails in storage, as a part too large to buffer does.
		class StorageFailure : DocumentFormat.OpenXml.OpenXmlLeafElement
		{
			public override void WriteTo(System.Xml.XmlWriter w) { throw new System.IO.IsolatedStorage.IsolatedStorageException(); }
			public override DocumentFormat.OpenXml.OpenXmlElement CloneNode(bool deep) { return this; }
		}

		[Fact]
		public void SaveWorksWithoutSharedStringsAndReportsAStorageFailure()
		{
			string path = MakeWorkbook();
			var f = new xlFile(path, true);
			f.Document.WorkbookPart.DeletePart(f.Document.WorkbookPart.SharedStringTablePart);
			f.Close();
			f = new xlFile(path, true);
			xlSheet s = f.Sheets[0];
			s.Save();
			s.mySheet.AppendChild(new StorageFailure());
			Assert.Throws<System.IO.IsolatedStorage.IsolatedStorageException>(() => s.Save());
			s.mySheet.LastChild.Remove();
			f.Close();
		}

		[Fact]
		public void GetCellValueAsDateReadsOnlyUntypedNumbers()
		{
			var f = new xlFile(MakeWorkbook(), false);
			xlSheet s = f.Sheets[0];
			Assert.Equal(DateTime.FromOADate(45000.5), s.GetCellValueAsDate("B", 3));
			Assert.Null(s.GetCellValueAsDate("A", 3));
			Assert.Null(s.GetCellValueAsDate("A", 9));
			// The file stores numbers in invariant form, whatever the culture of the machine.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try { Assert.Equal(DateTime.FromOADate(45000.5), s.GetCellValueAsDate("B", 3)); }
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
			f.Close();
		}

		[Fact]
		public void RowValuesMapToTheirFirstColumnAndInlineTextIsRead()
		{
			var f = new xlFile(MakeWorkbook(), false);
			xlSheet s = f.Sheets[0];
			var row1 = s.GetCellDataForRow(1);
			Assert.Equal(3, row1.Count);
			Assert.Equal("B", row1["Date"]);
			Assert.Empty(s.GetCellDataForRow(2));
			Assert.Null(s.GetCellDataForRow(9));
			s.SetCellValue("C", 3, "7", false);
			Assert.Equal("A", s.GetCellDataForRow(3)["7"]);
			s.GetRow(4).Append(new Cell { CellReference = "D4", DataType = CellValues.InlineString, InlineString = new InlineString(new Text("in")) });
			Assert.Equal("in", s.GetCellValue("D", 4));
			f.Close();
		}

		[Fact]
		public void MissingSheetGivesErrorEmptyReferenceAndRowOne()
		{
			FileWrapper w = Open(MakeWorkbook());
			Assert.Null(w.CacheAllHeaders(1));
			Assert.NotNull(w.SetCellValue("T", "A", 1, "v", false));
			Assert.NotNull(w.CopyCellStyle("T", "A", 2, "A", 3));
			Assert.Equal("", w.GetCellReferenceFromValue("T", 1, "Name"));
			Assert.Equal("", w.GetCellReferenceFromHeaderCache("T", "Name"));
			Assert.Equal(1u, w.GetLastUsedCell("T", "A"));
			w.Close();
		}

		[Fact]
		public void LoadErrorTellsAMissingFileFromAFileThatIsNotAWorkbook()
		{
			var missing = new FileWrapper();
			missing.Initialize(NewPath(), true);
			Assert.Equal(xlError.erType.FileOpen, missing.LoadError.eType);
			Assert.IsAssignableFrom<IOException>(missing.LoadError.Ex);

			string text = NewPath();
			File.WriteAllText(text, "not a workbook");
			var bad = new FileWrapper();
			bad.Initialize(text, true);
			Assert.Equal(xlError.erType.Unknown, bad.LoadError.eType);
		}

		[Fact]
		public void DomainIsolatorRunsTheWrapperInAnotherDomainAndUnloadsIt()
		{
			string path = NewPath();
			var iso = new DomainIsolator<FileWrapper>();
			var domain = (AppDomain)typeof(DomainIsolator<FileWrapper>)
				.GetField("_domain", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iso);
			Assert.StartsWith("Isolated:", domain.FriendlyName);
			Assert.True(RemotingServices.IsTransparentProxy(iso.Value));

			iso.Value.Initialize(path, "S");
			Assert.Null(iso.Value.SetCellValue("S", "A", 1, "far", true));
			iso.Value.Close();
			var f = new xlFile(path, false);
			Assert.Equal("far", f.GetSheet("S").GetCellValue("A", 1));
			f.Close();

			iso.Dispose();
			Assert.ThrowsAny<Exception>(() => domain.FriendlyName);
			Assert.ThrowsAny<Exception>(() => iso.Value.LoadError);
		}
	}
}
