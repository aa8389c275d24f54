using System.Collections.Generic;

namespace DORRENO.Revit.COBie.COBieExtension.ZoneManager
{
    /// <summary>
    /// A level header in the room list, holding the listed rooms/spaces of that level.
    /// </summary>
    public class LevelGrouping
    {
        public string Name { get; }
        public List<SpaceData> Spaces { get; }

        public LevelGrouping(string name, List<SpaceData> spaces)
        {
            Name = name;
            Spaces = spaces;
        }
    }
}
