using System.Windows.Controls;

namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    /// <summary>
    /// WPF validation rule for one field; ValidatingField must be set before Validate runs, or it
    /// throws.
    /// </summary>
    public class ContactValidator : ValidationRule
    {
        public ContactField ValidatingField { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var val = value as string;

            #region Field Not Required
            //If the field is not required, we don't care about the value (it may or may not have a value)
            if ((ValidatingField.Required == null) || (ValidatingField.Required == false))
            {
                return new ValidationResult(true, null);
            }
            #endregion
            #region HasData?
            //Check to see if the field is empty
            if (string.IsNullOrEmpty(val))
            {
                return new ValidationResult(false,
                    $"{ValidatingField.FieldName} is a required field, you must fill in data to save this contact.");
            }
            #endregion

            return new ValidationResult(true, null);
        }
    }
}
