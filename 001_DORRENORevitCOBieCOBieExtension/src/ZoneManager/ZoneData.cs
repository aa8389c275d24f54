using System;
using System.Collections.ObjectModel;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    /// <summary>
    /// A COBie zone: its attributes and the rooms/spaces assigned to it.
    /// </summary>
    public class ZoneData
    {
        public string Name { get; }
        public string ID { get; }
        public string ExternalID { get; set; }
        public string Category { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string CreatedBy { get; set; } = string.Empty;
        public string CreatedOn { get; set; } = string.Empty;
        public ObservableCollection<SpaceData> Spaces { get; } = new ObservableCollection<SpaceData>();

        /// <summary>
        /// An empty id gives the zone a new Guid; the external id starts as the id, as contacts do.
        /// </summary>
        public ZoneData(string name, string id)
        {
            Name = name;
            ID = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
            ExternalID = ID;
        }
    }
}
