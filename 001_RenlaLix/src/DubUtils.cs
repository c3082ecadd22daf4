/*
 * Map lookups. Both methods return the same thing: the map's MapComponent_Hygiene.
 */
using Verse;

namespace RenlaLix
{
    public static class DubUtils
    {
        public static MapComponent_Hygiene Hygiene(Map map)
        {
            return map.GetComponent<MapComponent_Hygiene>();
        }

        public static MapComponent_Hygiene PipeNet(Map map)
        {
            return map.GetComponent<MapComponent_Hygiene>();
        }
    }
}
