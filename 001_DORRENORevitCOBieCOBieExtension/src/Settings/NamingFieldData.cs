using System.Diagnostics;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// One part of an exported name. FieldText is the text for Manual and the parameter name for
    /// Custom; the other fields ignore it.
    /// </summary>
    [DebuggerDisplay("{FieldValue} : {FieldText}")]
    public class NamingFieldData : NotifyBase
    {
        private Enums.NameFields _value;
        private string _text = string.Empty;

        public Enums.NameFields FieldValue
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                _value = value;
                OnPropertyChanged("FieldValue");
            }
        }

        public string FieldText
        {
            get { return _text; }
            set
            {
                if (_text == value) return;
                _text = value;
                OnPropertyChanged("FieldText");
            }
        }

        public NamingFieldData Clone()
        {
            return new NamingFieldData() { FieldValue = FieldValue, FieldText = FieldText };
        }
    }
}
