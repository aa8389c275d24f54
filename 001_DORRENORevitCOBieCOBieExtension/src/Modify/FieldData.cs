namespace DORRENO.Revit.COBie.COBieExtension.Modify
{
    /// <summary>
    /// One COBie sheet/column the Modify Fields command can fill, with how it is filled.
    /// </summary>
    public class FieldData : NotifyBase
    {
        /// <summary>
        /// None leaves the field alone, OnlyBlanks fills only empty values, OverwriteAll
        /// replaces every value.
        /// </summary>
        public enum FieldSettings { None, OnlyBlanks, OverwriteAll }

        private FieldSettings _setting = FieldSettings.None;

        public string SheetName { get; }
        public string FieldName { get; }

        public FieldSettings FieldSetting {
            get { return _setting; }
            set {
                if (_setting == value) return;
                _setting = value;
                OnPropertyChanged(nameof(FieldSetting));
            }
        }

        public FieldData(string sheetName, string fieldName) {
            SheetName = sheetName;
            FieldName = fieldName;
        }
    }
}
