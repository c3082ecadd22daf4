/*
 * An empty comp class that defs can attach but that adds no behaviour.
 */
using Verse;

namespace RenlaLix
{
    public class CompAirconBaseUnit : ThingComp
    {
    }
}
