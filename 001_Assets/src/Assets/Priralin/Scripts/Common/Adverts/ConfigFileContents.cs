/*
 * Holds a config file's settings as strings keyed by name. The typed getters parse the text on
 * each read, using the invariant culture. When the key is missing or its text does not parse, they
 * return the caller's default.
 */
using System.Collections.Generic;
using System.Globalization;


namespace Priralin
{
	// The key=value pairs of a config file.
	public class ConfigFileContents
	{
		private Dictionary<string, string> values = new Dictionary<string, string>();
		
		public void Set(string key, string value)
		{
			// A repeated key overwrites the earlier value, so the last line read wins.
			values[key] = value;
		}
		
		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}
		
		// null when the key is absent
		public string GetString(string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : null;
		}
		
		public int GetInt(string key, int defaultValue)
		{
			int value;
			// A missing key gives null from GetString, which TryParse rejects, so the default
			// comes back.
			return int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}
		
		public float GetFloat(string key, float defaultValue)
		{
			float value;
			return float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}
	}
}
