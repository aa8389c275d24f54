using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// Data of the Select Elements dialog: the categories mapped to the COBie flags, with their
    /// types and instances checked as the document's flags are set.
    /// </summary>
    public class IdentifyVM : NotifyBase
    {
        private bool _ungroup;

        public List<CategoryData> Categories { get; }

        /// <summary>
        /// Grouped instances are ungrouped so they can be set; otherwise they are left alone.
        /// </summary>
        public bool Ungroup {
            get { return _ungroup; }
            set {
                if (_ungroup == value) return;
                _ungroup = value;
                OnPropertyChanged(nameof(Ungroup));
            }
        }

        public IdentifyVM(Document doc) {
            Categories = new List<CategoryData>();

            string instParamName = SharedData.ParamMap.GetSingleParamName("COBie");
            string typeParamName = SharedData.ParamMap.GetSingleParamName("COBie.Type");

            List<BuiltInCategory> bics = SharedData.ParamMap.Mappings
                .Where(x => x.RootParameterName == "COBie" || x.RootParameterName == "COBie.Type")
                .SelectMany(x => x.BICategories).Distinct().ToList();

            foreach (BuiltInCategory bic in bics) {
                string catName;
                try {
                    Category cat = doc.Settings.Categories.get_Item(bic);
                    catName = cat.Parent == null ? cat.Name : cat.Parent.Name + " » " + cat.Name;
                }
                catch {
                    // Categories this document does not have are not listed.
                    continue;
                }

                List<TypeData> types = new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsElementType()
                    .Select(x => new TypeData(x.Name, x.Id.IntegerValue, IsFlagSet(x, typeParamName))).ToList();
                if (types.Count == 0) {
                    continue;
                }

                foreach (Element inst in new FilteredElementCollector(doc).OfCategory(bic).WhereElementIsNotElementType()) {
                    // These two categories keep every instance under the first type, as the
                    // Select Elements command reads them.
                    TypeData type = ((int) bic == -2008150 || (int) bic == -2008149)
                        ? types[0]
                        : types.FirstOrDefault(x => x.ElemID == inst.GetTypeId().IntegerValue);
                    type?.Instances.Add(new InstanceData(inst.Name + " [" + inst.Id.IntegerValue + "]", inst.Id.IntegerValue, IsFlagSet(inst, instParamName)));
                }

                Categories.Add(new CategoryData(catName, bic, types));
            }

            Categories = Categories.OrderBy(x => x.CategoryName).ToList();
        }

        /// <summary>
        /// The categories mapped to the given root parameter.
        /// </summary>
        public List<CategoryData> GetCatsByParameter(string rootParamName) {
            List<BuiltInCategory> bics = SharedData.ParamMap.Mappings.FirstOrDefault(x => x.RootParameterName == rootParamName).BICategories;
            return Categories.Where(x => bics.Contains(x.BIC)).ToList();
        }

        /// <summary>
        /// A flag is set when its Yes/No parameter holds 1.
        /// </summary>
        private static bool IsFlagSet(Element e, string paramName) {
            Parameter p = e.LookupParameter(paramName);
            return p != null && p.StorageType == StorageType.Integer && p.AsInteger() == 1;
        }
    }
}
