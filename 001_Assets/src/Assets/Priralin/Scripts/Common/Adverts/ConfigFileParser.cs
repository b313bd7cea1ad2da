/*
 * Loads a text resource and turns it into ConfigFileContents. Each line is trimmed and cut at its
 * first '='. Both halves are trimmed again to form the key and the value.
 */
using UnityEngine;


namespace Priralin
{
	// Reads config files made of "key=value" lines; blank lines and lines starting with '#' are skipped.
	public static class ConfigFileParser
	{
		public static ConfigFileContents ParseTextResource(string resourceName)
		{
			TextAsset textAsset = Resources.Load(resourceName) as TextAsset;
			return ParseString(textAsset.text);
		}
		
		public static ConfigFileContents ParseString(string text)
		{
			ConfigFileContents contents = new ConfigFileContents();
			// Trim also drops a trailing '\r', so files with CRLF line ends parse the same.
			foreach (string rawLine in text.Split('\n'))
			{
				string line = rawLine.Trim();
				int separator = line.IndexOf('=');
				// When separator is 0 or below, the line has no '=' or an empty key, and it is
				// dropped. A later '=' stays in the value: "a=b=c" gives key a and value b=c.
				if (line.Length == 0 || line[0] == '#' || separator <= 0)
				{
					continue;
				}
				contents.Set(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
			}
			return contents;
		}
	}
}
