/*
 * Stores one float per map cell and serves it to the cell overlay drawer and to section-layer
 * meshes. The per-cell setters change Grid and can flag the overlay drawer dirty. They can also
 * mark the cell's map section in DirtyFlags, which RefreshSections later consumes by regenerating
 * that section's layer. The radial methods write Grid only and flag nothing. Saving packs each
 * value into a ushort over 0..100.
 */
using System;
using RimWorld;
using UnityEngine;
using Verse;

namespace RenlaLix
{
	public class GridLayer : ICellBoolGiver, IExposable
	{
		/// <summary>
		/// One flag per map drawing section, indexed by section coordinates. Dirtify sets it and
		/// RefreshSections clears it.
		/// </summary>
		public bool[,] DirtyFlags;

		public CellBoolDrawer Drawer;

		public float[] Grid;

		public Color GridColour;

		public Color GridColourClear;

		public float GridLimit = 100f;

		public Map map;

		/// <summary>
		/// Regenerates the layer of type t in section (x, z) only if that section was flagged,
		/// clears the flag, and returns whether it regenerated.
		/// </summary>
		public bool RefreshSections(int x, int z, Type t)
		{
			var result = false;
			if (DirtyFlags[x, z])
			{
				DirtyFlags[x, z] = false;
				map.mapDrawer.sections[x, z].GetLayer(t).Regenerate();
				result = true;
			}
			return result;
		}

		public void RegenAllSections(Type layer)
		{
			var array = map.mapDrawer.sections;
			var upperBound = array.GetUpperBound(0);
			var upperBound2 = array.GetUpperBound(1);
			for (var i = array.GetLowerBound(0); i <= upperBound; i++)
			{
				for (var j = array.GetLowerBound(1); j <= upperBound2; j++)
				{
					array[i, j].GetLayer(layer).Regenerate();
				}
			}
		}

		public void Dirtify(IntVec3 c)
		{
			var section = map.mapDrawer.SectionCoordsAt(c);
			DirtyFlags[section.x, section.z] = true;
		}

		/// <summary>
		/// GridColourClear is the same colour at zero alpha, the low end of the overlay tint.
		/// </summary>
		public GridLayer(Map map, Color col)
		{
			GridColour = col;
			GridColourClear = col;
			GridColourClear.a = 0;
			this.map = map;
			Grid = new float[map.cellIndices.NumGridCells];
			Drawer = new CellBoolDrawer(this, map.Size.x, map.Size.z);
			DirtyFlags = new bool[map.mapDrawer.SectionCount.x, map.mapDrawer.SectionCount.z];
		}

		public Color Color
		{
			get
			{
				return Color.white;
			}
		}

		public bool GetCellBool(int index)
		{
			return Grid[index] > 0f;
		}

		/// <summary>
		/// With GridLimit 100, a value of 50 gives t = 0.5, a half-transparent GridColour. Values
		/// of 100 and above give the full colour.
		/// </summary>
		public Color GetCellExtraColor(int index)
		{
			var t = GenMath.LerpDoubleClamped(0f, GridLimit, 0f, 1f, Grid[index]);
			return Color.Lerp(GridColourClear, GridColour, t);
		}

		public void ExposeData()
		{
			// Saves each cell as a ushort via CompoundFloatToShort, and on load writes the decoded
			// float back into Grid.
			MapExposeUtility.ExposeUshort(map, c => CompoundFloatToShort(ValueAtFloat(c)), delegate (IntVec3 c, ushort val)
			{
				Grid[map.cellIndices.CellToIndex(c)] = compoundShortToFloat(val);
			}, "Grid");
		}

		private static ushort CompoundFloatToShort(float depth)
		{
			// Values outside 0..100 are clamped to it, so they load as 0 or 100.
			return (ushort)Mathf.RoundToInt(Mathf.Clamp(depth, 0f, 100f) / 100f * 65535f);
		}

		/// <summary>
		/// Inverse of CompoundFloatToShort: a saved 25 is stored as 16384 and loads as about
		/// 25.0004.
		/// </summary>
		private static float compoundShortToFloat(ushort depth)
		{
			return (depth / 65535f) * 100f;
		}

		/// <summary>
		/// Only raises cells, to at least (1 - d / radius) * depth. With radius 4 and depth 10, a
		/// cell 2 away is lifted to 5 if it is below that, and the center gets the full depth.
		/// </summary>
		public void AddRadial(IntVec3 center, Map map, float radius, float depth)
		{
			var cellCount = GenRadial.NumCellsInRadius(radius);
			for (var i = 0; i < cellCount; i++)
			{
				var cell = center + GenRadial.RadialPattern[i];
				var index = map.cellIndices.CellToIndex(cell);
				if (cell.InBounds(map))
				{
					var distance = (center - cell).LengthHorizontal;
					var falloff = 1f - (distance / radius);
					if (Grid[index] < (falloff * depth))
					{
						Grid[index] = falloff * depth;
					}
				}
			}
		}

		/// <summary>
		/// Only lowers cells, capping each at (d / radius) * depth. The center drops to 0, and with
		/// radius 4 and depth 10 a cell 2 away is cut to 5 if it is above that.
		/// </summary>
		public void RemoveRadial(IntVec3 center, Map map, float radius, float depth)
		{
			var cellCount = GenRadial.NumCellsInRadius(radius);
			for (var i = 0; i < cellCount; i++)
			{
				var cell = center + GenRadial.RadialPattern[i];
				var index = map.cellIndices.CellToIndex(cell);
				if (cell.InBounds(map))
				{
					var distance = (center - cell).LengthHorizontal;
					var cap = (distance / radius) * depth;
					if (cap < Grid[index])
					{
						Grid[index] = cap;
					}
				}
			}
		}

		public void MarkForDraw()
		{
			if (map == Find.CurrentMap)
			{
				Drawer.MarkForDraw();
			}
		}

		/// <summary>
		/// Integer reads truncate, so 2.9 reads as 2.
		/// </summary>
		public int ValueAt(int c)
		{
			return (int)Grid[c];
		}

		public float ValueAtFloat(int c)
		{
			return Grid[c];
		}

		public int ValueAt(IntVec3 c)
		{
			return (int)Grid[map.cellIndices.CellToIndex(c)];
		}

		public float ValueAtFloat(IntVec3 c)
		{
			return Grid[map.cellIndices.CellToIndex(c)];
		}

		/// <summary>
		/// Clamps the result to 0..cap, so 8 plus 5 with cap 10 stores 10. The drawer and section
		/// are flagged only when the value actually changed.
		/// </summary>
		public void AddAtCapped(IntVec3 c, float added, float cap, bool regen = true, bool setdirty = true, MapMeshFlag Flag = MapMeshFlag.None)
		{
			var index = map.cellIndices.CellToIndex(c);
			var before = Grid[index];
			var after = Mathf.Clamp(before + added, 0f, cap);
			Grid[index] = after;
			if (Mathf.Abs(after - before) > 0f)
			{
				if (setdirty)
				{
					Drawer.SetDirty();
				}

				if (regen)
				{
					Dirtify(c);
					if (Flag != MapMeshFlag.None)
					{
						map.mapDrawer.MapMeshDirty(c, Flag);
					}
				}
			}
		}

		/// <summary>
		/// Unclamped, so values can go negative or past GridLimit.
		/// </summary>
		public void AddAt(IntVec3 c, float v, bool regen = true, bool setdirty = true, MapMeshFlag Flag = MapMeshFlag.None)
		{
			var index = map.cellIndices.CellToIndex(c);
			var before = Grid[index];
			var after = before + v;
			Grid[index] = after;
			if (Mathf.Abs(before - after) > 0f)
			{
				if (setdirty)
				{
					Drawer.SetDirty();
				}
				if (regen)
				{
					Dirtify(c);

					if (Flag != MapMeshFlag.None)
					{
						map.mapDrawer.MapMeshDirty(c, Flag);
					}
				}
			}
		}

		/// <summary>
		/// Writing the value already stored returns early without flagging anything.
		/// </summary>
		public void SetAt(IntVec3 c, float val, bool regen = true, bool setdirty = true, MapMeshFlag Flag = MapMeshFlag.None)
		{
			var index = map.cellIndices.CellToIndex(c);
			if (Grid[index] == val)
			{
				return;
			}
			Grid[index] = val;
			if (setdirty)
			{
				Drawer.SetDirty();
			}
			if (regen)
			{
				Dirtify(c);
				if (Flag != MapMeshFlag.None)
				{
					map.mapDrawer.MapMeshDirty(c, Flag);
				}
			}
		}
	}
}
