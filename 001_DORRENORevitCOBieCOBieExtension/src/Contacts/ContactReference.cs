/*
 * Pairs a Revit user identifier with the email of the contact that user has claimed.
 */
namespace DORRENO.Revit.COBie.COBieExtension.Contacts
{
    [System.Diagnostics.DebuggerDisplay("{RevitID} : {ContactEmail}")]
    public class ContactReference
    {
        public string RevitID { get; set; }
        public string ContactEmail { get; set; }

        public ContactReference(string revID, string email)
        {
            RevitID = revID;
            ContactEmail = email;
        }
    }
}
