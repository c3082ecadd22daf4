/*
 * Two empty building subclasses; Building_basin derives from Building_AssignableFixture and adds
 * nothing.
 */
using Verse;

namespace RenlaLix
{
    public class Building_AssignableFixture : Building
    {
    }

    public class Building_basin : Building_AssignableFixture
    {
    }
}
