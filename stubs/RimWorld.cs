// A plain stand-in for the game's RimWorld API, not the game: only what the mod calls. The patched
// members keep the game's names and are not inlined, so that Harmony reaches them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Verse;

namespace RimWorld
{
	public class ThingStyleDef : Def
	{
	}

	public class StyleCategoryDef : Def
	{
		public Dictionary<ThingDef, ThingStyleDef> thingDefStyles = new Dictionary<ThingDef, ThingStyleDef>();

		public ThingStyleDef GetStyleForThingDef(ThingDef thing, object precept = null) => thingDefStyles.TryGetValue(thing, out var style) ? style : null;
	}

	public class StyleCategoryPair
	{
		public StyleCategoryDef category;
		public ThingStyleDef styleDef;
	}

	public class ThingStyleCategoryWithPriority
	{
		public StyleCategoryDef category;
		public float priority;
	}

	public class Ideo
	{
		public List<ThingStyleCategoryWithPriority> thingStyleCategories = new List<ThingStyleCategoryWithPriority>();
	}

	public class IdeoStyleTracker
	{
		public Ideo ideo;

		// The game's own answer: the first of the ideology's categories that has a style for the thing.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public StyleCategoryPair StyleForThingDef(ThingDef thing)
		{
			foreach (var entry in ideo.thingStyleCategories)
			{
				var style = entry.category.GetStyleForThingDef(thing);
				if (style != null)
					return new StyleCategoryPair { category = entry.category, styleDef = style };
			}
			return null;
		}
	}

	public class CompStyleable
	{
		public StyleCategoryDef category;

		public StyleCategoryDef StyleCategoryDef
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => category;
		}
	}

	public class FactionIdeosTracker
	{
		public Ideo PrimaryIdeo { get; set; }
	}

	public class Faction
	{
		public static Faction OfPlayer;

		public FactionIdeosTracker ideos = new FactionIdeosTracker();
	}
}
