using UnityEngine;

/// <summary>
/// The map generator's record of the space each placed room takes, used to keep new rooms from
/// overlapping the ones already laid out.
/// </summary>
public static class eMapData
{
    public enum eBoxType
    {
        Room,
        Corridor,
        Store,
        Portal,
    }

    public class eBoxData
    {
        public Rect m_rect;
        public eBoxType m_type;
        public Room m_room;

        public eBoxData(Rect rect, eBoxType type, Room room)
        {
            m_rect = rect;
            m_type = type;
            m_room = room;
        }

        /// <summary>
        /// Boxes that only share an edge, as two rooms joined at a door do, do not overlap.
        /// </summary>
        public bool Overlaps(Rect rect)
        {
            return rect.xMin < m_rect.xMax && rect.xMax > m_rect.xMin && rect.yMin < m_rect.yMax && rect.yMax > m_rect.yMin;
        }
    }
}
