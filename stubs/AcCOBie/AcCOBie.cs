// Stand-in for the COBie toolkit's stored contacts (outside code), not the real thing: the
// serializable classes the add-in reads back with BinaryFormatter.
using System;
using System.Collections.Generic;

namespace AcCOBie
{
	[Serializable]
	public class StoredCOBieContacts
	{
		public Dictionary<string, COBieContact> DictContacts { get; set; } = new Dictionary<string, COBieContact>();
	}

	[Serializable]
	public class COBieContact
	{
		public string Email { get; set; }
		public string Company { get; set; }
		public string Phone { get; set; }
		public string GivenName { get; set; }
		public string FamilyName { get; set; }
		public string Department { get; set; }
		public string OrganizationCode { get; set; }
		public string Street { get; set; }
		public string PostalBox { get; set; }
		public string Town { get; set; }
		public string StateRegion { get; set; }
		public string PostalCode { get; set; }
		public string Country { get; set; }
		public string Category { get; set; }
	}
}
