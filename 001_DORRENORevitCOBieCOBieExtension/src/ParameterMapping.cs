using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// One COBie root parameter (such as "COBie.Type.Name"): the sheet and column it fills, the
    /// Revit categories it applies to, and the fields whose values are joined in order to make it.
    /// </summary>
    public class ParameterMapping
    {
        public string RootParameterName { get; set; }

        public string COBieSheet { get; set; }

        public string COBieColumn { get; set; }

        public List<BuiltInCategory> BICategories { get; }

        public ObservableCollection<ParameterMappingField> Fields { get; }

        public ParameterMapping(string rootParameterName, string cobieSheet, string cobieColumn)
        {
            RootParameterName = rootParameterName;
            COBieSheet = cobieSheet;
            COBieColumn = cobieColumn;
            BICategories = new List<BuiltInCategory>();
            Fields = new ObservableCollection<ParameterMappingField>();
        }
    }
}
