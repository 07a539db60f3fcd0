// The start: does the game's part and no more. It loads a few defs and a player faction, starts the
// mod as the game does, draws its settings window, clicks the row named by the argument, draws it
// again and prints what the two style lookups answer for each thing.
using System;
using System.IO;
using GlobalStyle;
using RimWorld;
using UnityEngine;
using Verse;

var chair = new ThingDef { defName = "Chair", label = "chair" };
var sword = new ThingDef { defName = "Sword", label = "sword" };
StyleCategoryDef Category(string name, params ThingDef[] things)
{
	var category = new StyleCategoryDef { defName = name, label = name.ToLower() };
	foreach (var thing in things)
		category.thingDefStyles[thing] = new ThingStyleDef { defName = name + thing.defName };
	DefDatabase<StyleCategoryDef>.AllDefsListForReading.Add(category);
	return category;
}
var rustic = Category("Rustic", chair, sword);
var modern = Category("Modern", chair);
var ideo = new Ideo();
ideo.thingStyleCategories.Add(new ThingStyleCategoryWithPriority { category = rustic, priority = 2 });
ideo.thingStyleCategories.Add(new ThingStyleCategoryWithPriority { category = modern, priority = 1 });
Faction.OfPlayer = new Faction();
Faction.OfPlayer.ideos.PrimaryIdeo = ideo;
ModsConfig.IdeologyActive = true;
ModSettings.Folder = Path.Combine(AppContext.BaseDirectory, "../../../Settings");

var mod = new GlobalStyleMod(new ModContentPack());
void Draw()
{
	Console.WriteLine("== " + mod.SettingsCategory() + " ==");
	mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
	Time.frameCount++;
}
Widgets.ClickedLabel = args.Length > 0 ? args[0] : null;
Draw();
Draw();

var tracker = new IdeoStyleTracker { ideo = ideo };
var comp = new CompStyleable { category = modern };
foreach (var thing in new[] { chair, sword })
{
	var pair = tracker.StyleForThingDef(thing);
	Console.WriteLine($"{thing.LabelCap}: StyleForThingDef = {pair?.category.defName ?? "none"}/{pair?.styleDef?.defName ?? "none"}, CompStyleable.StyleCategoryDef = {comp.StyleCategoryDef?.defName ?? "none"}");
}
