/*
 * Tests pawn-side behaviour: hygiene and bladder needs falling over time, the swimming joy giver's
 * choice of pool, a full swim job, and the VPELeak abilities cast on pawns. The helpers share the
 * static map m, which NewMap or Pool reassigns. P spawns a player-faction human at (5,5) on m, so
 * it must run only after m is set. L reads a need's CurLevel by defName, Bladder by default. Cast
 * builds an Ability from a def named "VPELeak_" plus the given suffix and casts it at the pawns as
 * GlobalTargetInfo targets.
 */
using System.Linq;
using RenlaLix;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;
using VFECore.Abilities;
using Xunit;

namespace Tests
{
	public class PawnTests
	{
		static Map m;

		static Pawn P()
		{
			var p = Boot.Spawn<Pawn>("Human", m, 5, 5);
			p.Faction = Faction.OfPlayer;
			return p;
		}

		static float L(Pawn p, string n = "Bladder") => p.needs.allNeeds.First(q => q.def.defName == n).CurLevel;

		static void Cast(string n, Pawn c, params Pawn[] t) => new Ability(c, DefDatabase<AbilityDef>.GetNamed("VPELeak_" + n)).Cast(t.Select(p => (GlobalTargetInfo)p).ToArray());

		/// <summary>
		/// Builds a new map, spawns a pool at (10,10), roofs its cells unless told not to, and
		/// fills it with 500 water.
		/// </summary>
		static Building_FillableThing Pool(bool roof = true)
		{
			m = Boot.NewMap();
			var t = Boot.Spawn<Building_FillableThing>("SwimmingPool", m, 10, 10);
			if (roof) m.roofed.UnionWith(t.OccupiedRect());
			t.GetComp<CompWaterFillable>().Refuel(500);
			return t;
		}

		/// <summary>
		/// Uses the worker of the first JoyGiverDef whose class is JoyGiver_GoSwimming. A null
		/// result means the giver refused.
		/// </summary>
		static Job Give(Pawn p) => DefDatabase<JoyGiverDef>.AllDefs.First(d => d.giverClass == typeof(JoyGiver_GoSwimming)).Worker.TryGiveJob(p);

		[Fact]
		public void NeedsFall()
		{
			m = Boot.NewMap();
			// The second pawn gets food poisoning and the third an alcohol high. These give
			// bladder fall factors of 1.1 and 1.2 against 1 for the first pawn.
			var p = new[] { P(), P(), P() };
			p[1].health.AddHediff(HediffMaker.MakeHediff(HediffDefOf.FoodPoisoning, p[1]));
			p[2].health.AddHediff(HediffMaker.MakeHediff(HediffDefOf.AlcoholHigh, p[2]));
			Boot.Tick(150);
			var r = new[] { 1, 1.1, 1.2 };
			for (var i = 0; i < 3; i++)
			{
				var n = p[i].needs.allNeeds.Where(q => q.def is Needy).ToList();
				// Only needs whose def is Needy are checked, and they must come in the order
				// Hygiene, then Bladder.
				Assert.Equal(new[] { "Hygiene", "Bladder" }, n.Select(q => q.def.defName));
				Assert.Equal(.5 - n[0].def.fallPerDay / 400, n[0].CurLevel, 1e-6);
				// Over 150 ticks each need drops from 0.5 by fallPerDay/400 times the factor. For
				// example, a fallPerDay of 4 leaves the alcohol-high pawn's bladder at 0.5 -
				// 1.2*4/400 = 0.488.
				Assert.Equal(.5 - r[i] * n[1].def.fallPerDay / 400, n[1].CurLevel, 1e-6);
			}
		}

		[Fact]
		public void PoolChoice()
		{
			var t = Pool();
			var p = P();
			Assert.Same(t, Give(p).targetA.Thing);
			// A roofed pool is refused at 19 degrees and chosen at 21. It is also refused when
			// forbidden or empty.
			m.room.Temperature = 19;
			Assert.Null(Give(p));
			m.room.Temperature = 21;
			t.forbidden = true;
			Assert.Null(Give(p));
			t.forbidden = false;
			t.GetComp<CompWaterFillable>().ConsumeFuel(500);
			Assert.Null(Give(p));
			// An unroofed pool is chosen at an outdoor temperature of 25, then refused once the
			// weather has a rain rate.
			Pool(false);
			p = P();
			m.outdoorTemperature = 25;
			Assert.NotNull(Give(p));
			m.weatherManager.curWeather = new WeatherDef { rainRate = 1 };
			Assert.Null(Give(p));
		}

		[Fact]
		public void Swim()
		{
			// Runs the swim twice, the second time with a steam geyser spawned next to the pool.
			foreach (var g in new[] { false, true })
			{
				var t = Pool();
				if (g) Boot.Spawn<Thing>("SteamGeyser", m, 11, 11);
				var p = P();
				// An injury is added so the test can check that one tick of swimming lowers its
				// severity below 0.5.
				var i = HediffMaker.MakeHediff(new HediffDef { hediffClass = typeof(Hediff_Injury) }, p);
				p.health.AddHediff(i);
				var w = p.health.hediffSet;
				p.jobs.StartJob(Give(p));
				t.cleanedPerTick = .1f;
				Boot.Tick(1);
				Assert.Equal(t.Position, p.Position);
				Assert.True(w.HasHediff(DubDef.Washing) && i.Severity < .5f && L(p, "Joy") > .5f);
				Assert.Equal(.6, L(p, "Hygiene"), .002);
				Boot.Tick(200);
				// The pawn is taken out of the occupant list by hand. Loading the job driver from
				// its saved form must register the pawn again.
				Assert.True(t.occupants.Remove(p));
				var d = p.jobs.curDriver;
				Scribe.LoadFromString(d, Scribe.SaveToString(d));
				Assert.Equal(new[] { p }, t.occupants);
				// With the geyser the start tick is moved back 4000 ticks; without it joy is
				// filled. Either way the job must end within the next 40 ticks.
				if (g) d.startTick -= 4000;
				else p.needs.joy.CurLevel = 1;
				Boot.Tick(40);
				Assert.Null(p.CurJob);
				Assert.Empty(t.occupants);
				Assert.False(w.HasHediff(DubDef.Washing));
				// The HeatedPool memory appears only in the geyser run.
				Assert.Equal(g, p.needs.mood.thoughts.memories.Memories.Any(x => x.def.defName == "HeatedPool"));
			}
		}

		static Pawn[] Curse(Pawn c, Pawn[] s, string n, string neg, string soc, string mas)
		{
			// Builds five pawns: the first four are prisoners, with resistance 12, 12, 0.5 and 5,
			// and the last is not. Odd indexes get the Masochist trait.
			var x = new[] { P(), P(), P(), P(), P() };
			var r = new[] { 12, 12, .5f, 5, 12 };
			for (var i = 0; i < 5; i++)
			{
				x[i].guest.IsPrisoner = i < 4;
				x[i].guest.resistance = r[i];
				if (i % 2 > 0) x[i].story.traits.allTraits.Add(new Trait(TraitDefOf.Masochist));
			}
			Cast(n, c, s.Concat(x).ToArray());
			for (var i = 0; i < 5; i++)
			{
				// Masochists get only the masochist memory, not tied to the caster. The others get
				// the negative memory untied and the social memory tied to the caster.
				Assert.Equal(i % 2 > 0 ? new[] { mas + false } : new[] { neg + false, soc + true }, x[i].needs.mood.thoughts.memories.Memories.Select(q => q.def.defName + (q.otherPawn == c)));
			}
			return x;
		}

		[Fact]
		public void Abilities()
		{
			m = Boot.NewMap();
			var c = P();
			var s = new[] { new ThingDef { thingClass = typeof(Pawn), race = new RaceProperties { fleshType = FleshTypeDefOf.Mechanoid } }, ThingDef.Named("Human") }.Select(d => (Pawn)ThingMaker.MakeThing(d)).ToArray();
			s[1].health.Dead = true;
			var a = P();
			var b = P();
			var f = P();
			f.needs.allNeeds.First(q => q is Need_Bladder).CurLevel = 1;
			Cast("BladderTap", c, s.Concat(new[] { f, a, b }).ToArray());
			// With targets in the order f, a, b, only a is drained, to 0.01. The caster rises to
			// 0.99, while f stays at 1 and b at 0.5.
			Assert.Equal(new[] { 1, .01f, .5f, .99f }, new[] { f, a, b, c }.Select(p => L(p)));
			// Each of these three abilities sets one of b's needs to a fixed level.
			foreach (var (n, v, k) in new[] { ("DirtMagnet", .01f, "Hygiene"), ("SqueakyClean", .99f, "Hygiene"), ("IronBladder", .99f, "Bladder") })
			{
				Cast(n, c, s.Append(b).ToArray());
				Assert.Equal(v, L(b, k));
			}
			// Once the caster has no bladder need, BladderTap leaves the target at 0.5.
			c.needs.allNeeds.RemoveAll(q => q is Need_Bladder);
			Cast("BladderTap", c, a = P());
			Assert.Equal(.5f, L(a));

			var x = Curse(c, s, "BladderIllness", "VPELEAK_NEGATIVE_SOILED", "VPELEAK_SOILMYSELF", "VPELEAK_MASOCHIST_SOILED");
			// BladderIllness lowers the first two prisoners from 12 into random ranges. Resistance
			// 0.5 drops to 0 and 5 drops to 3, and the non-prisoner keeps 12.
			Assert.InRange(x[0].guest.resistance, 7, 9);
			Assert.InRange(x[1].guest.resistance, 6, 8);
			Assert.Equal(new[] { 0, 3f, 12 }, x.Skip(2).Select(p => p.guest.resistance));
			Cast("BladderIllness", c, x);
			// A second cast on the same pawns leaves each with Diarrhea and Cholera, both at
			// severity 0.4.
			Assert.All(x, p => Assert.Equal("DiarrheaTrueCholeraTrue", string.Concat(p.health.hediffSet.hediffs.Select(h => h.def.defName + (h.Severity == .4f)))));

			x = Curse(c, s, "EmptyBladder", "VPELEAK_NEGATIVE_PEED", "VPELEAK_PEEMYSELF", "VPELEAK_MASOCHIST_PEED");
			// EmptyBladder zeroes the bladder and starts the haveWildPoo job. Within 60 ticks the
			// bladder is back above 0.99, the job has ended and faeces filth lies at the first
			// pawn's cell.
			Assert.All(x, p => Assert.True(L(p) == 0 && p.CurJob.def == DubDef.haveWildPoo));
			Boot.Tick(60);
			Assert.All(x, p => Assert.True(L(p) > .99f && p.CurJob == null));
			Assert.NotNull(x[0].Position.GetFirstThing(m, DubDef.FilthFaeces));
			Assert.All(s, p => Assert.True(p.needs.allNeeds.All(q => q.CurLevel == .5f) && p.health.hediffSet.hediffs.Count + p.needs.mood.thoughts.memories.Memories.Count == 0 && p.CurJob == null));
			var an = P();
			// A pawn with no story and no mood need must still take both curses without error.
			an.story = null;
			an.needs.allNeeds.RemoveAll(q => q is Need_Mood);
			Cast("BladderIllness", c, an);
			Cast("EmptyBladder", c, an);
			Assert.True(an.health.hediffSet.hediffs.Count == 2 && L(an) == 0);
		}
	}
}
