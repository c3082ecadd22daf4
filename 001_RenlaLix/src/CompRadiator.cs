/*
 * An empty comp class with no behaviour of its own.
 */
using Verse;

namespace RenlaLix
{
    public class CompRadiator : ThingComp
    {
    }
}
