/*
 * Stores one chosen style category name from the settings screen and redirects the game's style
 * lookups to it through two Harmony patches. The mod constructor loads the saved settings, then
 * adds a postfix to the tracker's StyleForThingDef and a prefix to the styleable comp's
 * StyleCategoryDef getter. Both patches ask GetForcedStyle for a style. It returns the named
 * category when one is chosen, or else reads the first style category of the player faction's
 * belief by reflection and caches that answer per frame. A null answer from it leaves the game's
 * own result in place.
 */
using System;
using System.Collections;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace GlobalStyle
{
	public class GlobalStyleSettings : ModSettings
	{
		/// <summary>
		/// Holds the defName of the chosen category; null or empty means no override, which is also
		/// what loads when the key is absent.
		/// </summary>
		public string forcedStyleDefName = null;

		public override void ExposeData()
		{
			Scribe_Values.Look(ref forcedStyleDefName, "forcedStyleDefName", null);
			base.ExposeData();
		}
	}

	public class GlobalStyleMod : Mod
	{
		public static GlobalStyleSettings Settings = null;
		private static Vector2 _scrollPos;

		// Frame-level cache so we only compute the style once per frame.
		private static int _cacheFrame = -1;
		private static StyleCategoryDef _cachedStyle = null;

		public GlobalStyleMod(ModContentPack content) : base(content)
		{
			// Settings must be assigned before patching, since both patches read it through
			// GetForcedStyle.
			Settings = GetSettings<GlobalStyleSettings>();

			var harmony = new Harmony("selnorel.GlobalStyle");
			ApplyPatches(harmony);

			Log.Message("[Global Style] Loaded.");
		}

		private static void ApplyPatches(Harmony harmony)
		{
			// Each patch is applied only if its target is found, so a missing target logs a
			// message and the other patch still goes in.
			var styleForThingDefMethod = AccessTools.Method(typeof(IdeoStyleTracker), "StyleForThingDef");
			if (styleForThingDefMethod != null)
			{
				harmony.Patch(
					original: styleForThingDefMethod,
					postfix: new HarmonyMethod(typeof(Patch_IdeoStyleTracker_StyleForThingDef), nameof(Patch_IdeoStyleTracker_StyleForThingDef.Postfix))
				);
				Log.Message("[Global Style] Patched IdeoStyleTracker.StyleForThingDef ✓");
			}
			else
			{
				Log.Error("[Global Style] Could not find IdeoStyleTracker.StyleForThingDef — pawn/thing styles won't be redirected.");
			}

			var categoryGetter = AccessTools.PropertyGetter(typeof(CompStyleable), "StyleCategoryDef");
			if (categoryGetter != null)
			{
				harmony.Patch(
					original: categoryGetter,
					prefix: new HarmonyMethod(typeof(Patch_CompStyleable_StyleCategoryDef), nameof(Patch_CompStyleable_StyleCategoryDef.Prefix))
				);
				Log.Message("[Global Style] Patched CompStyleable.StyleCategoryDef ✓");
			}
			else
			{
				Log.Warning("[Global Style] Could not find CompStyleable.StyleCategoryDef — minor: category display may be off.");
			}
		}

		public override string SettingsCategory() => "Global Style";

		public override void DoSettingsWindowContents(Rect inRect)
		{
			var allStyles = DefDatabase<StyleCategoryDef>.AllDefsListForReading;

			Widgets.Label(
				new Rect(inRect.x, inRect.y, inRect.width, 30f),
				"Force all pawns, furniture, and weapons to use this ideology style:"
			);

			// One row for the default option plus one per style; with 10 styles the view is 11 ×
			// 30 + 8 = 338 high, scrolled inside the area below the 36-unit heading.
			int itemCount = 1 + allStyles.Count;
			float itemH = 30f;
			var outRect = new Rect(inRect.x, inRect.y + 36f, inRect.width, inRect.height - 36f);
			// The 16-unit narrowing keeps rows clear of the vertical scroll bar.
			var viewRect = new Rect(0f, 0f, inRect.width - 16f, itemCount * itemH + 8f);

			Widgets.BeginScrollView(outRect, ref _scrollPos, viewRect);

			var listing = new Listing_Standard();
			listing.Begin(viewRect);

			// Default option — clears the override
			bool isDefault = string.IsNullOrEmpty(Settings.forcedStyleDefName);
			// RadioButton returns true on the frame it is clicked, and the choice is written to
			// disk at once rather than when the window closes.
			if (listing.RadioButton("Follow player colony's ideology (default)", isDefault))
			{
				Settings.forcedStyleDefName = null;
				Settings.Write();
			}

			// The default button is already drawn above, so the override can still be cleared when
			// no styles exist.
			if (allStyles.Count == 0)
			{
				listing.Label("(No ideology styles found — load a save with the Ideology DLC active)");
			}
			else
			{
				foreach (var styleCategory in allStyles)
				{
					// Rows match by defName, so a saved name that no longer exists leaves no row
					// selected at all, not even the default.
					bool isSelected = Settings.forcedStyleDefName == styleCategory.defName;
					if (listing.RadioButton(styleCategory.LabelCap.ToString(), isSelected))
					{
						Settings.forcedStyleDefName = styleCategory.defName;
						Settings.Write();
					}
				}
			}

			listing.End();
			Widgets.EndScrollView();
		}

		// Returns the StyleCategoryDef we want to use globally.
		// Falls back to the player colony's primary ideology style.
		// The fallback is cached per-frame to avoid repeated reflection.
		public static StyleCategoryDef GetForcedStyle()
		{
			// Without Ideology active, null makes both patches keep the game's own result.
			if (!ModsConfig.IdeologyActive) return null;

			if (!string.IsNullOrEmpty(Settings.forcedStyleDefName))
				return DefDatabase<StyleCategoryDef>.GetNamedSilentFail(Settings.forcedStyleDefName);

			// Only the fallback is cached, keyed by frame count, so a null result is also reused
			// for the rest of that frame.
			int currentFrame = Time.frameCount;
			if (currentFrame == _cacheFrame)
				return _cachedStyle;

			_cacheFrame = currentFrame;
			_cachedStyle = ResolvePlayerStyleCategory();
			return _cachedStyle;
		}

		private static StyleCategoryDef ResolvePlayerStyleCategory()
		{
			try
			{
				var faction = Faction.OfPlayer;
				if (faction == null) return null;

				// Every reflection lookup here runs anew on each call; the frame cache limits that
				// to once per frame.
				var ideosField = AccessTools.Field(typeof(Faction), "ideos");
				var ideosVal = ideosField?.GetValue(faction);
				if (ideosVal == null) return null;

				// Try a 'PrimaryIdeo' property, then an 'Ideo' property.
				Ideo ideo = ideosVal as Ideo;
				if (ideo == null)
				{
					ideo = AccessTools.Property(ideosVal.GetType(), "PrimaryIdeo")?.GetValue(ideosVal) as Ideo;
					if (ideo == null)
					{
						ideo = AccessTools.Property(ideosVal.GetType(), "Ideo")?.GetValue(ideosVal) as Ideo;
					}
				}

				// If still null, try to enumerate the ideos collection
				if (ideo == null && ideosVal is IEnumerable enumerable)
				{
					foreach (var item in enumerable)
					{
						ideo = item as Ideo;
						if (ideo != null) break;
					}
				}

				if (ideo == null) return null;

				// Take the first entry of thingStyleCategories via reflection.
				var catsField = AccessTools.Field(typeof(Ideo), "thingStyleCategories");
				var cats = catsField?.GetValue(ideo) as IList;
				if (cats == null || cats.Count == 0) return null;

				// Only the first pair is used; its category is read from a styleDef field, then a
				// category field, then a StyleCategoryDef property, and the first that yields a
				// StyleCategoryDef wins.
				var firstPair = cats[0];
				if (firstPair == null) return null;

				var styleDefField = AccessTools.Field(firstPair.GetType(), "styleDef");
				var styleCategory = styleDefField?.GetValue(firstPair) as StyleCategoryDef;

				if (styleCategory == null)
				{
					styleCategory = AccessTools.Field(firstPair.GetType(), "category")?.GetValue(firstPair) as StyleCategoryDef
						?? AccessTools.Property(firstPair.GetType(), "StyleCategoryDef")?.GetValue(firstPair) as StyleCategoryDef;
				}

				return styleCategory;
			}
			catch
			{
				return null;
			}
		}
	}

	// ----- Patch 1: Override IdeoStyleTracker.StyleForThingDef() -----
	//
	// This method determines a Pawn's or Thing's style.
	// Forcing its result makes things use the chosen style.

	public static class Patch_IdeoStyleTracker_StyleForThingDef
	{
		private static FieldInfo _catField;
		private static FieldInfo _styleDefField;
		private static bool _fieldsResolved;

		/// <summary>
		/// Picks the pair's fields by type, not name; if two fields share a type, the later one in
		/// GetFields order is kept. The flag is set before the scan, so it runs once even when
		/// nothing matches.
		/// </summary>
		private static void EnsureFields()
		{
			if (_fieldsResolved) return;
			_fieldsResolved = true;

			// Find the StyleCategoryPair fields by type
			foreach (var f in typeof(StyleCategoryPair).GetFields(
				BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.FieldType == typeof(StyleCategoryDef))
					_catField = f;
				if (f.FieldType == typeof(ThingStyleDef))
					_styleDefField = f;
			}
		}

		public static void Postfix(ThingDef thing, ref StyleCategoryPair __result)
		{
			var forced = GlobalStyleMod.GetForcedStyle();
			if (forced == null) return;

			// Resolve the ThingStyleDef for this Thing within the forced style
			var styleDef = forced.GetStyleForThingDef(thing, null);
			if (styleDef == null) return;

			EnsureFields();

			// Without the category field nothing can be written, so the original result stands;
			// the style field is optional and is skipped through ?. below.
			if (_catField == null)
			{
				// Couldn't resolve fields.
				return;
			}

			// Reuse the result, or create one if it was null
			object boxed = __result;
			if (boxed == null)
			{
				try
				{
					boxed = Activator.CreateInstance(typeof(StyleCategoryPair));
				}
				catch
				{
					return;
				}
				if (boxed == null) return;
			}

			_catField.SetValue(boxed, forced);
			_styleDefField?.SetValue(boxed, styleDef);
			// The filled object replaces the result, so the caller sees the forced category and,
			// where found, its style for the thing.
			__result = (StyleCategoryPair)boxed;
		}
	}

	// ----- Patch 2: Override CompStyleable.StyleCategoryDef getter -----
	//
	// This is a simpler secondary hook that fires for some direct StyleCategoryDef checks.
	// Belt-and-braces even in cases where the main getter is bypassed.

	public static class Patch_CompStyleable_StyleCategoryDef
	{
		// Returns false to skip original when we can resolve the forced style
		public static bool Prefix(ref StyleCategoryDef __result)
		{
			var forced = GlobalStyleMod.GetForcedStyle();
			if (forced == null) return true; // let original run

			__result = forced;
			return false; // skip original
		}
	}
}
