using System.Diagnostics;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// A base category of the document with its display name ("Parent » Child" for a
    /// subcategory) and whether it is chosen.
    /// </summary>
    [DebuggerDisplay("{Name} : {Cat} Checked={IsChecked}")]
    public class CategoryCheckData
    {
        public BuiltInCategory Cat { get; }

        public string Name { get; }

        public bool IsChecked { get; }

        public CategoryCheckData(BuiltInCategory cat, string name, bool isChecked)
        {
            Cat = cat;
            Name = name;
            IsChecked = isChecked;
        }
    }
}
