/*
 * These tests start the mod against the stub game objects and check that it loads its settings and
 * patches both lookups. They also check what its settings window draws after a simulated click,
 * that a choice is kept across starts, and what the two patched lookups return. The constructor
 * resets the shared static state before each test: it clears the def list, uses a fresh settings
 * folder, advances the frame and removes the mod's patches.
 */
using System;
using System.IO;
using GlobalStyle;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

// One class, so that the tests take the mod's static state one at a time.
public class GlobalStyleModTests
{
	readonly ThingDef chair = new ThingDef { defName = "Chair" }, sword = new ThingDef { defName = "Sword" };
	readonly StyleCategoryDef rustic = new StyleCategoryDef { defName = "Rustic" }, modern = new StyleCategoryDef { defName = "Modern" };
	readonly Ideo ideo = new Ideo();
	readonly IdeoStyleTracker tracker;
	readonly StringWriter output = new StringWriter();

	public GlobalStyleModTests()
	{
		rustic.thingDefStyles[chair] = new ThingStyleDef { defName = "RusticChair" };
		modern.thingDefStyles[chair] = new ThingStyleDef { defName = "ModernChair" };
		modern.thingDefStyles[sword] = new ThingStyleDef { defName = "ModernSword" };
		// The def list is static and outlives the test instance, so it is emptied before this
		// test's two categories are added.
		DefDatabase<StyleCategoryDef>.AllDefsListForReading.Clear();
		DefDatabase<StyleCategoryDef>.AllDefsListForReading.AddRange(new[] { rustic, modern });
		// The ideology has only Rustic, so the game's own answer is Rustic/RusticChair for the
		// chair and null for the sword.
		ideo.thingStyleCategories.Add(new ThingStyleCategoryWithPriority { category = rustic });
		Faction.OfPlayer = new Faction();
		Faction.OfPlayer.ideos.PrimaryIdeo = ideo;
		tracker = new IdeoStyleTracker { ideo = ideo };
		ModsConfig.IdeologyActive = true;
		// Using a new temporary folder means no settings file from an earlier test is read, so a
		// first Start sees no chosen style.
		ModSettings.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		// Advancing the frame stops a per-frame answer cached in an earlier test from being reused
		// here.
		Time.frameCount++;
		// Console output is captured so that the mod's load message can be checked.
		Console.SetOut(output);
		// This removes patches left by an earlier test, so that Start patches the stub lookups
		// afresh.
		new Harmony("selnorel.GlobalStyle").UnpatchAll("selnorel.GlobalStyle");
	}

	static GlobalStyleMod Start() => new GlobalStyleMod(new ModContentPack());

	static void Choose(string defName)
	{
		Start();
		// This sets the choice directly, without a click, so no settings file is written.
		GlobalStyleMod.Settings.forcedStyleDefName = defName;
	}

	/// <summary>
	/// The console is redirected to a fresh writer, so the result holds only this one draw. The \r
	/// characters are stripped so the expected text can use \n on every platform. A null label
	/// draws the window without clicking anything.
	/// </summary>
	static string Click(GlobalStyleMod mod, string label)
	{
		var drawn = new StringWriter();
		Console.SetOut(drawn);
		Widgets.ClickedLabel = label;
		mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
		return drawn.ToString().Replace("\r", "");
	}

	string Pair(ThingDef thing)
	{
		var pair = tracker.StyleForThingDef(thing);
		return pair == null ? null : pair.category.defName + "/" + pair.styleDef.defName;
	}

	/// <summary>
	/// The comp's own category is named Own, so Own in a result means the mod left the game's
	/// answer in place.
	/// </summary>
	static StyleCategoryDef CompCategory() => new CompStyleable { category = new StyleCategoryDef { defName = "Own" } }.StyleCategoryDef;

	[Fact]
	public void StartLoadsSettingsAndPatchesBothLookups()
	{
		Start();
		Assert.NotNull(GlobalStyleMod.Settings);
		Assert.Contains("[Global Style] Loaded.", output.ToString());
		Assert.Contains("selnorel.GlobalStyle", Harmony.GetPatchInfo(AccessTools.Method(typeof(IdeoStyleTracker), "StyleForThingDef")).Owners);
		Assert.Contains("selnorel.GlobalStyle", Harmony.GetPatchInfo(AccessTools.PropertyGetter(typeof(CompStyleable), "StyleCategoryDef")).Owners);
	}

	[Fact]
	public void SettingsScreenDrawsRowsAndAClickChoosesAndWrites()
	{
		var mod = Start();
		Assert.Equal("Global Style", mod.SettingsCategory());
		Click(mod, "Modern");
		Assert.Equal("Modern", GlobalStyleMod.Settings.forcedStyleDefName);
		Assert.Contains("Modern", File.ReadAllText(Path.Combine(ModSettings.Folder, "GlobalStyleSettings.xml")));
		// The second draw, with no click, shows Modern as the selected row.
		Assert.EndsWith("\n( ) Follow player colony's ideology (default)\n( ) Rustic\n(*) Modern\n", Click(mod, null));
	}

	[Fact]
	public void DefaultRowClearsTheChoiceAndNoDefsDrawsTheNotice()
	{
		var mod = Start();
		Click(mod, "Modern");
		Click(mod, "Follow player colony's ideology (default)");
		Assert.Null(GlobalStyleMod.Settings.forcedStyleDefName);
		DefDatabase<StyleCategoryDef>.AllDefsListForReading.Clear();
		// With no categories defined, only the default row is drawn, followed by the notice.
		Assert.EndsWith("(*) Follow player colony's ideology (default)\n(No ideology styles found — load a save with the Ideology DLC active)\n", Click(mod, null));
	}

	[Fact]
	public void SettingsAreKeptAcrossStarts()
	{
		Start();
		Assert.Null(GlobalStyleMod.Settings.forcedStyleDefName);
		GlobalStyleMod.Settings.forcedStyleDefName = "Modern";
		GlobalStyleMod.Settings.Write();
		Start();
		Assert.Equal("Modern", GlobalStyleMod.Settings.forcedStyleDefName);
		GlobalStyleMod.Settings.forcedStyleDefName = null;
		GlobalStyleMod.Settings.Write();
		Start();
		Assert.Null(GlobalStyleMod.Settings.forcedStyleDefName);
	}

	[Fact]
	public void ChosenStyleAnswersForThings()
	{
		Choose("Modern");
		Assert.Equal("Modern/ModernChair", Pair(chair));
		Assert.Equal("Modern/ModernSword", Pair(sword));
		GlobalStyleMod.Settings.forcedStyleDefName = "Rustic";
		// Rustic has no sword style, so the forced lookup finds nothing and returns null.
		Assert.Null(Pair(sword));
	}

	[Fact]
	public void ChosenCategoryAnswersForAStyleableComp()
	{
		Choose("Modern");
		Assert.Same(modern, CompCategory());
	}

	[Fact]
	public void DefaultFollowsThePlayerColonyOncePerFrame()
	{
		Start();
		Assert.Same(rustic, CompCategory());
		ideo.thingStyleCategories[0].category = modern;
		// Within one frame the colony's category stays cached, so the changed ideology is seen
		// only after the frame advances.
		Assert.Same(rustic, CompCategory());
		Time.frameCount++;
		Assert.Same(modern, CompCategory());
	}

	[Fact]
	public void GameAnswerIsKeptWithoutIdeologyKnownNameOrPlayerIdeology()
	{
		// The game's answer is kept in three cases: when Ideology is off, when the chosen name
		// matches no def, and when there is no player faction.
		Choose("Modern");
		ModsConfig.IdeologyActive = false;
		Assert.Equal("Rustic/RusticChair", Pair(chair));
		Assert.Equal("Own", CompCategory().defName);
		ModsConfig.IdeologyActive = true;
		GlobalStyleMod.Settings.forcedStyleDefName = "Gone";
		Assert.Equal("Rustic/RusticChair", Pair(chair));
		Assert.Equal("Own", CompCategory().defName);
		GlobalStyleMod.Settings.forcedStyleDefName = null;
		Faction.OfPlayer = null;
		Time.frameCount++;
		Assert.Equal("Rustic/RusticChair", Pair(chair));
		Assert.Equal("Own", CompCategory().defName);
	}
}
