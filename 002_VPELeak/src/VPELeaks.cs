/*
 * Psycast ability extensions that change targeted pawns' bladder and hygiene needs, give them
 * diarrhea and cholera, add mood and social thoughts, and lower prisoner resistance. Each Cast
 * override walks the targets array, keeps only living pawns whose flesh type is not Mechanoid, and
 * writes need levels directly or adds hediffs. The two leak extensions also call the static
 * helpers in VPELeaks: they lower resistance, then choose thoughts by the Masochist trait, with
 * the social thought pointing at the caster. No state is kept between casts.
 */
using RimWorld;
using RimWorld.Planet;
using VFECore.Abilities;
using RenlaLix;
using Verse;
using Verse.AI;
using System;
using System.Linq;
using UnityEngine;
using Ability = VFECore.Abilities.Ability;


namespace VPELeak
{
    [StaticConstructorOnStartup]
    public static class VPELeaks
    {
        /// <summary>
        /// Because of StaticConstructorOnStartup, this runs once at startup and only writes a log
        /// line.
        /// </summary>
        static VPELeaks()
        {
            Log.Message("Leak Mod Loaded - Modder.VPELeak1");
        }

        /// <summary>
        /// Resistance drops by a random 3 to 5 when it is at least 10, and by 1 when it is above 0.
        /// The result is clamped at 0. For example, 12 becomes a value between 7 and 9, 0.5 becomes
        /// 0, and 0 stays 0. A null pawn or a non-prisoner is left unchanged.
        /// </summary>
        public static void LowerPrisonerResistance(Pawn pawn)
        {
            if (pawn?.IsPrisoner == true)
            {
                float resistanceReduction = 0f;

                if (pawn.guest.resistance >= 10f)
                {
                    resistanceReduction = Rand.Range(3f, 5f);
                }
                else if (pawn.guest.resistance > 0f)
                {
                    resistanceReduction = 1f; // Reduce by 1 if resistance is between 0 and 10
                }

                pawn.guest.resistance = Math.Max(0f, pawn.guest.resistance - resistanceReduction);
            }
        }

        /// <summary>
        /// The named def's thought must be a Thought_Memory, or the cast throws
        /// InvalidCastException. The def is looked up by name on every call.
        /// </summary>
        public static void VPELeak_SetPawnMemory(Pawn TargetPawn, string strMemory = "AteWithoutTable")
        {
            Thought_Memory LeakThought = (Thought_Memory)ThoughtMaker.MakeThought(ThoughtDef.Named(strMemory));
            TargetPawn.needs.mood.thoughts.memories.TryGainMemory(LeakThought);
        }

        /// <summary>
        /// The def's thought must be a Thought_MemorySocial. The thought is tied to ParentPawn as
        /// its other pawn, and its moodPowerFactor of -1 reverses the sign of the def's mood
        /// effect.
        /// </summary>
        public static void VPELeak_SetPawnSocialThought(Pawn TargetPawn, Pawn ParentPawn, string strThought = "TH_SOCIAL_PEN1")
        {
            Thought_MemorySocial LeakThought = (Thought_MemorySocial)ThoughtMaker.MakeThought(ThoughtDef.Named(strThought));
            LeakThought.otherPawn = ParentPawn;
            LeakThought.moodPowerFactor = -1;
            TargetPawn.needs.mood.thoughts.memories.TryGainMemory(LeakThought);
        }
    }

    public class VPELeakConfig : Mod
    {
        /// <summary>
        /// Runs when the mod is constructed at load time and only logs.
        /// </summary>
        public VPELeakConfig(ModContentPack content) : base(content)
        {
            Log.Message("Inherited Project Mod - Modder.VPELeak1");
        }

        /// <summary>
        /// An empty HediffDef subclass with no members of its own.
        /// </summary>
        public class HediffDef_VPE_CurseSilenced : HediffDef
        {
        }
    }

    class VPELeakFunctions
    {

    }

    public class AbilityExtentsion_VPEBladderTap : AbilityExtension_AbilityMod
    {
        /// <summary>
        /// Only the first qualifying target is drained, because the method returns as soon as one
        /// is found. For example, with targets [mechanoid, pawn at 0.995, pawn at 0.5], the third
        /// pawn drops to 0.01 and the caster is set to 0.99. If no target qualifies, the caster's
        /// bladder is left unchanged.
        /// </summary>
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            var Caster = ability.Caster as Pawn;
            if (Caster == null) return;

            var casterBladder = Caster.needs.TryGetNeed<Need_Bladder>();
            // The bladder need is checked up front, so targets are never drained when there is
            // nowhere to move the level.
            if (casterBladder == null) return; // Caster must have the bladder need

            foreach (var targetInfo in targets)
            {
                var target = targetInfo.Thing as Pawn;

                // Ensure target is a living pawn and exclude Mechanoids
                if (target != null && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    var targetBladder = target.needs.TryGetNeed<Need_Bladder>();

                    if (targetBladder != null && targetBladder.CurLevel < 0.99f) // Apply only if target has a bladder need and isn't full
                    {
                        targetBladder.CurLevel = 0.01f;
                        casterBladder.CurLevel = 0.99f; // Set caster's bladder to full
                        return;
                    }
                }


            }
        }
    }

    public class AbilityExtentsion_VPEDirtMagnet : AbilityExtension_AbilityMod
    {
        /// <summary>
        /// Sets the hygiene need of every qualifying target to 0.01. Targets without the need are
        /// skipped, and the ability argument is not read.
        /// </summary>
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            foreach (var targetInfo in targets)
            {
                var target = targetInfo.Thing as Pawn;

                // Ensure target is a living pawn and exclude Mechanoids
                if (target != null && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    var targetHygiene = target.needs.TryGetNeed<Need_Hygiene>();

                    if (targetHygiene != null)
                    {
                        targetHygiene.CurLevel = 0.01f;
                    }
                }
            }
        }
    }
    public class AbilityExtentsion_VPEIronBladder : AbilityExtension_AbilityMod
    {
        /// <summary>
        /// Sets the bladder need of every qualifying target to 0.99.
        /// </summary>
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            foreach (var targetInfo in targets)
            {
                var target = targetInfo.Thing as Pawn;

                // Ensure target is a living pawn and exclude Mechanoids
                if (target != null && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    var targetBladder = target.needs.TryGetNeed<Need_Bladder>();

                    if (targetBladder != null)
                    {
                        targetBladder.CurLevel = 0.99f;
                    }
                }
            }
        }
    }

    public class AbilityExtentsion_VPESqueakyClean : AbilityExtension_AbilityMod
    {
        /// <summary>
        /// Sets the hygiene need of every qualifying target to 0.99, the reverse of the dirt
        /// magnet.
        /// </summary>
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            foreach (var targetInfo in targets)
            {
                var target = targetInfo.Thing as Pawn;

                // Ensure target is a living pawn and exclude Mechanoids
                if (target != null && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    var targetHygiene = target.needs.TryGetNeed<Need_Hygiene>();

                    if (targetHygiene != null)
                    {
                        targetHygiene.CurLevel = 0.99f;
                    }
                }
            }
        }
    }

    public class AbilityExtentsion_VPEAddBladderHedfiffs : AbilityExtension_AbilityMod
    {
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            // Caster may be null if the ability's caster is not a pawn. That null is then passed
            // on as the other pawn of the social thought.
            Pawn Caster = ability.Caster as Pawn;

            foreach (var targetInfo in targets)
            {
                if (targetInfo.Thing is Pawn target && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    // Check if the target already has the "Diarrhea" or "Cholera" hediff
                    var ExistingDiarrhea = target.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("Diarrhea"));
                    var ExistingCholera = target.health.hediffSet.GetFirstHediffOfDef(HediffDef.Named("Cholera"));

                    // This runs before the trait check, so a masochist prisoner has resistance
                    // lowered twice in one cast, once here and once in the masochist branch below.
                    VPELeaks.LowerPrisonerResistance(target);

                    // Diarrhea and cholera are each added at severity 0.40 only when absent. A
                    // hediff the pawn already has keeps its current severity.
                    if (ExistingDiarrhea == null)
                    {
                        var LeakDiarrhea = HediffMaker.MakeHediff(HediffDef.Named("Diarrhea"), target);
                        LeakDiarrhea.Severity = 0.40f;
                        target.health.AddHediff(LeakDiarrhea, null);
                    }

                    if (ExistingCholera == null)
                    {
                        var LeakCholera = HediffMaker.MakeHediff(HediffDef.Named("Cholera"), target);
                        LeakCholera.Severity = 0.40f;
                        target.health.AddHediff(LeakCholera, null);
                    }

                    // A masochist gets only the masochist memory and no social thought toward the
                    // caster. Everyone else gets both negative thoughts, but an animal, which has
                    // no story, gets neither.
                    if (target.story?.traits.HasTrait(TraitDefOf.Masochist) == false)
                    {
                        VPELeaks.VPELeak_SetPawnMemory(target, "VPELEAK_NEGATIVE_SOILED");
                        VPELeaks.VPELeak_SetPawnSocialThought(target, Caster, "VPELEAK_SOILMYSELF");
                    }

                    if (target.story?.traits.HasTrait(TraitDefOf.Masochist) == true)
                    {
                        VPELeaks.LowerPrisonerResistance(target);
                        VPELeaks.VPELeak_SetPawnMemory(target, "VPELEAK_MASOCHIST_SOILED");
                    }
                }
            }
        }
    }


    public class AbilityExtentsion_VPELeakEmptyBladder : AbilityExtension_AbilityMod
    {
        public override void Cast(GlobalTargetInfo[] targets, Ability ability)
        {
            // As in the hediff ability, Caster is null when the caster is not a pawn.
            Pawn Caster = ability.Caster as Pawn;

            foreach (var targetInfo in targets)
            {
                if (targetInfo.Thing is Pawn target && !target.Dead && target.RaceProps.FleshType != FleshTypeDefOf.Mechanoid)
                {
                    var bladderNeed = target.needs.TryGetNeed<Need_Bladder>();
                    // Targets without a bladder need get no job, no resistance change and no
                    // thoughts.
                    if (bladderNeed != null)
                    {
                        bladderNeed.CurLevel = 0.0f; // Set bladder to 0%
                        // The bladder is emptied directly, and then a haveWildPoo job is issued as
                        // an ordered job for the target.
                        Job job = new Job(DubDef.haveWildPoo);
                        target.jobs.TryTakeOrderedJob(job);

                        VPELeaks.LowerPrisonerResistance(target);

                        // The null-conditional comparisons split pawns three ways. A non-masochist
                        // gets the negative memory and the social thought toward Caster, a
                        // masochist gets only the masochist memory, and a pawn without a story,
                        // such as an animal, gets neither. Unlike the hediff ability, resistance
                        // is lowered only once here.
                        if (target.story?.traits.HasTrait(TraitDefOf.Masochist) == false)
                        {
                            VPELeaks.VPELeak_SetPawnMemory(target, "VPELEAK_NEGATIVE_PEED");
                            VPELeaks.VPELeak_SetPawnSocialThought(target, Caster, "VPELEAK_PEEMYSELF");
                        }

                        if (target.story?.traits.HasTrait(TraitDefOf.Masochist) == true)
                        {
                            VPELeaks.VPELeak_SetPawnMemory(target, "VPELEAK_MASOCHIST_PEED");
                        }

                    }
                }
            }
        }
    }
}
