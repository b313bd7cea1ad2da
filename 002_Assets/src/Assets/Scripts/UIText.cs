using System;
using System.Collections.Generic;
using UnityEngine;

namespace Priralin
{
	// The game's text by id, in the current language. A text sheet has a row per text id and a column per language id;
	// English ("en") is always filled, and stands in for a missing translation. Sheets loaded later override or extend
	// the earlier ones. In a text, "\n" is a line break and {0}, {1}... are replaced by Get's arguments.
	public static class UIText
	{
		private const string fallbackLanguageId = "en";

		private static List<Spreadsheet> sheets = new List<Spreadsheet>();
		private static Func<string> currentLanguageId;

		public static void Init(Spreadsheet sheet, Func<string> currentLanguageId)
		{
			UIText.currentLanguageId = currentLanguageId;
			sheets.Clear();
			LoadAdditionalText(sheet);
		}

		public static void LoadAdditionalText(Spreadsheet sheet)
		{
			if (sheet != null)
			{
				sheets.Insert(0, sheet);
			}
		}

		public static bool HasText(string textId)
		{
			return Find(textId) != null;
		}

		public static string Get(string textId, params object[] args)
		{
			string text = Find(textId);
			if (text == null)
			{
				Debug.LogWarning("No text for id " + textId);
				return textId;
			}

			text = text.Replace("\\n", "\n");
			for (int i = 0; i < args.Length; i++)
			{
				text = text.Replace("{" + i + "}", args[i] == null ? string.Empty : args[i].ToString());
			}
			return text;
		}

		private static string Find(string textId)
		{
			if (textId == null || sheets.Count == 0)
			{
				return null;
			}

			string languageId = currentLanguageId();
			foreach (Spreadsheet sheet in sheets)
			{
				string text = sheet.GetString(textId, languageId, null);
				if (text == null)
				{
					text = sheet.GetString(textId, fallbackLanguageId, null);
				}
				if (text != null)
				{
					return text;
				}
			}
			return null;
		}
	}
}
