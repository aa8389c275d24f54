/*
 * Records one validation finding: the sheet it concerns, its message and the model elements
 * involved.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Export
{
	public class ValidationResult
	{
		public string COBieSheet { get; set; }
		public string Message { get; set; }
		public List<ElementId> RelatedElements { get; set; }
		private readonly List<string> _showableSheets = new List<string> {"Component", "Type", "Floor", "Space", "System"};

		public ValidationResult()
		{
			RelatedElements = new List<ElementId>();
		}

		public bool CanShow
		{
			get
			{
				// True only when there are elements to show and the sheet is one of the five
				// listed, so a Contact finding never qualifies.
				return RelatedElements.Count > 0 && _showableSheets.Contains(COBieSheet);
			}
		}
	}
}
