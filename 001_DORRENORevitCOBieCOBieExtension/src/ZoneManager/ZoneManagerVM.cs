using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    /// <summary>
    /// View model of the zone manager: the document's rooms/spaces, its stored zones, the
    /// selection, and the filters of the room list.
    /// </summary>
    public class ZoneManagerVM : NotifyBase
    {
        public enum RoomOption { All, Rooms, Spaces }

        private readonly Document _doc;
        private readonly COBieXS _docXS;
        private RoomOption _roomOption = RoomOption.All;
        private bool _groupByLevel;
        private bool _unassignedOnly;

        #region <<Properties>>
        /// <summary>
        /// Every room and space of the document, ordered by level elevation and then name.
        /// </summary>
        public List<SpaceData> AllSpaces { get; }
        public ObservableCollection<ZoneData> Zones { get; } = new ObservableCollection<ZoneData>();

        /// <summary>
        /// Selected zones, spaces and level headers.
        /// </summary>
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
        public List<ZoneData> SelectedZones => SelectedItems.OfType<ZoneData>().ToList();
        public List<SpaceData> SelectedSpaces => SelectedItems.OfType<SpaceData>().ToList();

        public bool ShowPreview { get; set; } = true;
        public View3D PreviewView { get; set; }

        /// <summary>
        /// Room/space UniqueId to the temporary preview slab made for it.
        /// </summary>
        public Dictionary<string, ElementId> RoomRoofMap { get; } = new Dictionary<string, ElementId>();

        /// <summary>
        /// True once zones or their spaces changed since loading or the last SaveTempData.
        /// </summary>
        public bool Dirty { get; private set; }

        /// <summary>
        /// The zones XML written by SaveTempData; null until then.
        /// </summary>
        public XmlDocument TempSaveData { get; private set; }

        /// <summary>
        /// The contact email of the current Revit user, written as the creator of new zones.
        /// </summary>
        public string CurrentUser => _docXS.GetRefMgr(SharedData.ParamMap).GetReference(_doc.Application.Username).ContactEmail;

        public RoomOption RoomOptionValue
        {
            get { return _roomOption; }
            set
            {
                if (_roomOption == value) return;
                _roomOption = value;
                OnPropertyChanged(nameof(RoomOptionValue));
                OnPropertyChanged(nameof(TopItems));
            }
        }

        public bool GroupByLevel
        {
            get { return _groupByLevel; }
            set
            {
                if (_groupByLevel == value) return;
                _groupByLevel = value;
                OnPropertyChanged(nameof(GroupByLevel));
                OnPropertyChanged(nameof(TopItems));
            }
        }

        public bool UnassignedOnly
        {
            get { return _unassignedOnly; }
            set
            {
                if (_unassignedOnly == value) return;
                _unassignedOnly = value;
                OnPropertyChanged(nameof(UnassignedOnly));
                OnPropertyChanged(nameof(TopItems));
            }
        }

        /// <summary>
        /// The room list: the spaces passing the room/space and unassigned filters, either
        /// plain or under one header per level.
        /// </summary>
        public List<object> TopItems
        {
            get
            {
                List<string> assigned = Zones.SelectMany(x => x.Spaces).Select(x => x.ID).ToList();
                List<SpaceData> listed = AllSpaces.Where(x =>
                    (RoomOptionValue == RoomOption.All || x.IsRoom == (RoomOptionValue == RoomOption.Rooms)) &&
                    (!UnassignedOnly || !assigned.Contains(x.ID))).ToList();

                if (!GroupByLevel)
                    return listed.Cast<object>().ToList();

                return listed.GroupBy(x => x.LevelName)
                    .Select(x => (object)new LevelGrouping(x.Key, x.ToList())).ToList();
            }
        }
        #endregion

        #region <<Constructors>>
        /// <param name="docXS">The storage to read zones from; null uses SharedData.myXS.</param>
        public ZoneManagerVM(Document doc, COBieXS docXS)
        {
            _doc = doc;
            _docXS = docXS ?? SharedData.myXS;

            AllSpaces = new FilteredElementCollector(doc).OfClass(typeof(SpatialElement))
                .Where(x => x is Room || x is Space).Cast<SpatialElement>()
                .Select(x => new SpaceData(x))
                .OrderBy(x => x.LevelElevation).ThenBy(x => x.Name).ToList();

            Zones.CollectionChanged += Zones_CollectionChanged;

            Exception ex = _docXS.GetZones(this, doc);
            if (ex != null)
                SharedData.Log.AddLine("Exception loading zones:\n" + ex + "\n\n");

            Dirty = false;
        }
        #endregion

        #region <<Methods>>
        /// <summary>
        /// Writes the zones to TempSaveData in the form COBieXS.GetZones reads: a Zone element
        /// per zone with one Space child per assigned room/space.
        /// </summary>
        public void SaveTempData()
        {
            XmlDocument xDoc = new XmlDocument();
            XmlElement root = xDoc.CreateElement("Zones");

            foreach (ZoneData z in Zones)
            {
                XmlElement zone = xDoc.CreateElement("Zone");
                SharedData.AddXmlAttribute(zone, "Name", z.Name);
                SharedData.AddXmlAttribute(zone, "ID", z.ID);
                SharedData.AddXmlAttribute(zone, "ExternalID", z.ExternalID);
                SharedData.AddXmlAttribute(zone, "Category", z.Category);
                SharedData.AddXmlAttribute(zone, "Description", z.Description);
                SharedData.AddXmlAttribute(zone, "CreatedBy", z.CreatedBy);
                SharedData.AddXmlAttribute(zone, "CreatedOn", z.CreatedOn);

                foreach (SpaceData s in z.Spaces)
                {
                    XmlElement space = xDoc.CreateElement("Space");
                    SharedData.AddXmlAttribute(space, "ID", s.ID);
                    zone.AppendChild(space);
                }

                root.AppendChild(zone);
            }

            xDoc.AppendChild(root);
            TempSaveData = xDoc;
            Dirty = false;
        }

        private void Zones_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (ZoneData z in e.NewItems)
                    z.Spaces.CollectionChanged += Spaces_CollectionChanged;
            if (e.OldItems != null)
                foreach (ZoneData z in e.OldItems)
                {
                    z.Spaces.CollectionChanged -= Spaces_CollectionChanged;
                    SelectedItems.Remove(z);
                }

            Dirty = true;
            OnPropertyChanged(nameof(TopItems));
        }

        private void Spaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dirty = true;
        }
        #endregion
    }
}
