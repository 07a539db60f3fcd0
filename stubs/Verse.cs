// A plain stand-in for the game's Verse API, not the game: only what the mod calls. Settings are kept
// as XML files in ModSettings.Folder; widgets draw as one console line each, and the host names the
// row that is clicked in Widgets.ClickedLabel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
	public static class Log
	{
		public static void Message(string text) => Console.WriteLine(text);
		public static void Warning(string text) => Console.WriteLine("Warning: " + text);
		public static void Error(string text) => Console.WriteLine("Error: " + text);
	}

	public class Def
	{
		public string defName, label;

		public string LabelCap => string.IsNullOrEmpty(label) ? defName : char.ToUpper(label[0]) + label.Substring(1);
	}

	public class ThingDef : Def
	{
	}

	public static class DefDatabase<T> where T : Def
	{
		public static List<T> AllDefsListForReading { get; } = new List<T>();

		public static T GetNamedSilentFail(string defName) => AllDefsListForReading.Find(d => d.defName == defName);
	}

	public static class ModsConfig
	{
		public static bool IdeologyActive;
	}

	public class ModContentPack
	{
	}

	public static class Scribe
	{
		public static XElement node;
		public static bool saving;
	}

	public static class Scribe_Values
	{
		public static void Look<T>(ref T value, string label, T defaultValue = default)
		{
			if (Scribe.saving)
			{
				if (!Equals(value, defaultValue))
					Scribe.node.Add(new XElement(label, value));
				return;
			}
			var element = Scribe.node?.Element(label);
			value = element == null ? defaultValue : (T)Convert.ChangeType(element.Value, typeof(T));
		}
	}

	public abstract class ModSettings
	{
		public static string Folder = "Settings";

		private string Path => System.IO.Path.Combine(Folder, GetType().Name + ".xml");

		public virtual void ExposeData()
		{
		}

		public void Write()
		{
			Scribe.saving = true;
			Scribe.node = new XElement("SettingsBlock");
			ExposeData();
			Directory.CreateDirectory(Folder);
			Scribe.node.Save(Path);
		}

		internal void Read()
		{
			Scribe.saving = false;
			Scribe.node = File.Exists(Path) ? XElement.Load(Path) : null;
			ExposeData();
		}
	}

	public abstract class Mod
	{
		private ModSettings modSettings;

		public Mod(ModContentPack content)
		{
		}

		public T GetSettings<T>() where T : ModSettings, new()
		{
			if (modSettings == null)
			{
				modSettings = new T();
				modSettings.Read();
			}
			return (T)modSettings;
		}

		public virtual string SettingsCategory() => "";

		public virtual void DoSettingsWindowContents(Rect inRect)
		{
		}
	}

	public static class Widgets
	{
		public static string ClickedLabel;

		public static void Label(Rect rect, string label) => Console.WriteLine(label);

		public static void BeginScrollView(Rect outRect, ref Vector2 scrollPosition, Rect viewRect)
		{
		}

		public static void EndScrollView()
		{
		}
	}

	public class Listing_Standard
	{
		public void Begin(Rect rect)
		{
		}

		public void End()
		{
		}

		public void Label(string label) => Console.WriteLine(label);

		/// <summary>
		/// The game's radio button answers a mouse click; here a row counts as clicked when its
		/// label equals Widgets.ClickedLabel, which is then cleared, so only one row takes a given
		/// click.
		/// </summary>
		public bool RadioButton(string label, bool active)
		{
			Console.WriteLine((active ? "(*) " : "( ) ") + label);
			if (label != Widgets.ClickedLabel) return false;
			Widgets.ClickedLabel = null;
			return true;
		}
	}
}
