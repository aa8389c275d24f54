// Stand-in for the COBie toolkit's stored contacts (outside code), not the real thing: the
// serializable classes the add-in reads back with BinaryFormatter.
using System;
using System.Collections.Generic;

namespace AcCOBie
{
	[Serializable]
	public class StoredCOBieContacts
	{
		public Dictionary<string, COBieContact> DictContacts = new Dictionary<string, COBieContact>();
	}

	[Serializable]
	public class COBieContact
	{
		public string Email;
		public string Company;
		public string Phone;
		public string GivenName;
		public string FamilyName;
		public string Department;
		public string OrganizationCode;
		public string Street;
		public string PostalBox;
		public string Town;
		public string StateRegion;
		public string PostalCode;
		public string Country;
		public string Category;
	}
}
