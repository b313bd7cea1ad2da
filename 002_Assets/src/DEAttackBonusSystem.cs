/*
 * Scales attack points by bonuses read from the attacker's spreadsheet rows attack_bonus_0,
 * attack_bonus_1 and so on, stopping at the first missing row. Each row is a comma list of names
 * plus a percentage. If any name equals one of the target's lowercase classes or its nice-name
 * text id, that row's multiplier applies. Results are cached per attacker type and level against
 * target type and level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class DEAttackBonusSystem
{
	private static Dictionary<string, float> cachedResults = new Dictionary<string, float>();
	public static float ApplyMultiplier(float attackPoints, DEObject attacker, DEObject target)
	{

		if (attacker == null || target == null)
		{
			DEDebug.LogWarning("DEAttackBonusSystem.CalcAttackMultiplier - null pointer");
			return attackPoints;
		}

		float multi = DEAttackBonusSystem.GetCachedResult(attacker, target);
		return attackPoints*multi;

	}

	private static float GetCachedResult(DEObject attacker, DEObject target)
	{
		// The key has the form type_level>type_level, so every pairing of the same types and
		// levels reuses one computed multiplier.
		string key = attacker.objectTypeId + "_" + attacker.level + ">" + target.objectTypeId + "_" + target.level;
		if (cachedResults.ContainsKey(key) == false)
		{
			lock (cachedResults)
			{
				cachedResults.Add(key, CalcAttackMultiplier(attacker, target));
			}
		}
		return cachedResults[key];
	}

	static float CalcAttackMultiplier(DEObject attacker, DEObject target)
	{

		// apply bonus
		float multiplier = 1.0f;
		string[] classes = GetClasses(target);
		// The loop has no upper bound; it ends only when a row index is missing from the
		// spreadsheet.
		for (int i=0; true; i++)
		{
			// get the airibute's value from spreadsheet
			string bonusValue = attacker.spreadsheet.GetString("attack_bonus_"+i, null, false);
			if (bonusValue == null) break;

			bool hit = false;
			string[] names;
			float multi;
			GetNamesAndMultiplier(bonusValue, out names, out multi);

			for (int j=0; j<names.Length; j++)
			{
				for (int k=0; k<classes.Length; k++)
				{
					if (classes[k]==names[j])
					{						
						hit = true;
						break;
					}
				}
				if (names[j] == target.spreadsheet.niceNameTextId)
				{
					hit = true;
				}
				if (hit) { break; }
			}

			// A later matching row replaces the multiplier rather than multiplying into it, so the
			// last match wins and a target with no match keeps 1.0.
			if (hit)
			{
				// found a match
				multiplier = multi;
			}
		}
		return multiplier;
	}

	static void GetNamesAndMultiplier(string s, out string[] names, out float multiplier)
	{
		s = s.Replace("%", string.Empty);
		multiplier = 1.0f;
		names = GetLowercaseSplitArray(s);

		for (int i=0; i<names.Length; i++)
		{
			float parsed;
			if (float.TryParse(names[i], out parsed))
			{
				// For example, "Cavalry, 50%" becomes names [cavalry] with multiplier 1.5. The
				// numeric entry is removed and i is stepped back so the following entry isn't
				// skipped.
				multiplier = 1.0f + parsed*0.01f;
				List<string> n = new List<string>(names);
				n.RemoveAt(i);
				names = n.ToArray();
				i--;
			}
		}
	}
	static string[] GetClasses(DEObject o)
	{
		return GetLowercaseSplitArray(o.spreadsheet.GetString("class", null, false));
	}
	
	static string[] GetLowercaseSplitArray(string s)
	{
		// A missing class string gives no classes, leaving only the nice-name comparison able to
		// match.
		if (s == null) return new string[0];

		string[] ss = s.Split(new char[] {','});
		for (int i=0; i<ss.Length; i++)
		{
			ss[i] = ss[i].ToLower().Trim();
		}
		return ss;
	}
}
