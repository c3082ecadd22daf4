/*
 * JobDef with a CustomBodyRender flag that is true unless XML sets it.
 */
using Verse;

namespace RenlaLix
{
	public class WashingJobDef : JobDef
	{
		public bool CustomBodyRender = true;
	}
}
