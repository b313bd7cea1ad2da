using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

// Words players may not use in chat or names: the list is read from Resources/Config/VulgarWords (one word a line).
public static class DEVulgarityFilter
{
    const string resourceName = "Config/VulgarWords";

    static Regex wordsRegex;

    public static void Load()
    {
        TextAsset textAsset = Resources.Load(resourceName) as TextAsset;
        if (textAsset == null)
        {
            DEDebug.LogError("Unable to load the vulgarity word list " + resourceName);
            return;
        }

        List<string> words = new List<string>();
        foreach (string line in textAsset.text.Split('\n'))
        {
            string word = line.Trim();
            if (word.Length > 0)
            {
                words.Add(Regex.Escape(word));
            }
        }
        wordsRegex = words.Count > 0 ? new Regex(@"\b(" + string.Join("|", words.ToArray()) + @")\b", RegexOptions.IgnoreCase) : null;
    }

    public static bool HasVulgarity(string s)
    {
        return s != null && wordsRegex != null && wordsRegex.IsMatch(s);
    }

    // The text with each listed word replaced by asterisks.
    public static string Filter(string s)
    {
        if (s == null || wordsRegex == null)
        {
            return s;
        }
        return wordsRegex.Replace(s, m => new string('*', m.Length));
    }
}
