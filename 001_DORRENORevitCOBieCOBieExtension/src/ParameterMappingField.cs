namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// One part of a mapped value: either literal text, or the name of a Revit parameter whose
    /// value is read from the element (or its type).
    /// </summary>
    public class ParameterMappingField
    {
        public string Text { get; set; }

        public bool IsPlainText { get; set; }

        public bool IsParameter
        {
            get { return !IsPlainText; }
        }

        public ParameterMappingField(string text, bool isPlainText)
        {
            Text = text;
            IsPlainText = isPlainText;
        }
    }
}
