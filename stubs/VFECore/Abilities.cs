// Stand-in for VFECore's abilities framework: an ability casts by running its def's ability extensions.
using RimWorld.Planet;
using Verse;

namespace VFECore.Abilities
{
	public class AbilityDef : Def { }

	public class AbilityExtension_AbilityMod : DefModExtension
	{
		public virtual void Cast(GlobalTargetInfo[] targets, Ability ability) { }
	}

	public class Ability
	{
		public Pawn pawn;
		public AbilityDef def;
		public Thing Caster => pawn;
		public Ability(Pawn pawn, AbilityDef def) { this.pawn = pawn; this.def = def; }

		public virtual void Cast(params GlobalTargetInfo[] targets)
		{
			foreach (var ext in def.modExtensions)
			{
				(ext as AbilityExtension_AbilityMod)?.Cast(targets, this);
			}
		}
	}
}
