using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    /// <summary>
    /// A room or space of the document that can be assigned to zones.
    /// </summary>
    public class SpaceData
    {
        private readonly SpatialElement _elem;

        /// <summary>
        /// The element's UniqueId.
        /// </summary>
        public string ID { get; }
        public string Name { get; }
        public bool IsRoom { get; }
        public string LevelName { get; }
        public double LevelElevation { get; }

        /// <summary>
        /// A placed, bounded room/space has area and at least one boundary loop. It is read
        /// when asked for, because the boundary is only needed for the preview.
        /// </summary>
        public bool HasValidOutline => _elem.Area > 0 && _elem.GetBoundarySegments(new SpatialElementBoundaryOptions()).Count > 0;

        public SpaceData(SpatialElement elem)
        {
            _elem = elem;
            ID = elem.UniqueId;
            Name = elem.Name;
            IsRoom = elem is Room;
            LevelName = elem.Level?.Name ?? string.Empty;
            LevelElevation = elem.Level?.Elevation ?? double.MinValue;
        }
    }
}
