/*
 * Holds battle summaries in a list and serialises them as DEObjectData under keys 0, 1, 2 and so
 * on in list order. InsertOrdered keeps ids in descending order and rejects a duplicate id. Add
 * appends without ordering or duplicate checks, and null summaries are dropped.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEBattleSummaryList
{
	private List<DEBattleSummary> list = new List<DEBattleSummary>();

	public int count {get {return list.Count;}}

	public void Add(DEBattleSummary summary)
	{
		if (summary != null)
		{
			this.list.Add(summary);
		}
	}

	public DEBattleSummary GetAt(int index)
	{
		// An index at or past count logs an error and gives null instead of throwing.
		if (index >= this.list.Count)
		{
			DEDebug.LogError("Invalid index!");
			return null;
		}
		return this.list[index];
	}

	/// <summary>
	/// Insert an item an ensures the items are sorted by id.
	/// </summary>
	/// <returns><c>true</c>, if item was added, false if the item was a duplicate id.</returns>
	/// <param name="item">Item.</param>
	public bool InsertOrdered(DEBattleSummary item)
	{
		for(int i=0; i<this.list.Count; i++)
		{
			// check for duplicates
			if (item.id == this.list[i].id)
			{
				return false;
			}
			
			// Inserts before the first smaller id, so the highest ids come first; inserting 7 into
			// [9, 5] gives [9, 7, 5]. In a descending list any equal id appears before that point,
			// so the duplicate check above catches it.
			if (item.id > this.list[i].id)
			{
				this.list.Insert(i, item);
				return true;
			}
		}
		// Reached when the list is empty or every id is larger, placing the item last.
		this.list.Add(item);
		return true;
	}

	public DEObjectData ToData()
	{
		DEObjectData ret = new DEObjectData();
		for (int i=0; i<this.count; i++)
		{
			ret.SetData(i.ToString(), this.GetAt(i).ToData());
		}
		return ret;
	}

	public void MakeLightWeight()
	{
		for (int i=0; i<this.count; i++)
		{
			this.GetAt(i).MakeLightWeight();
		}
	}

	public override string ToString()
	{
		return this.ToData().ToString ();
	}

	public static DEBattleSummaryList FromData(DEObjectData data)
	{

		if (data == null)
		{
			return null;
		}

		int i = 0;
		DEBattleSummaryList ret = new DEBattleSummaryList();

		// Reads consecutive keys from 0 and stops at the first gap. Entries that FromData turns
		// into null are silently skipped by Add.
		while (data.ContainsKey(i + ""))
		{
			ret.Add(DEBattleSummary.FromData(data.GetData(i+"")));
			i++;
		}

		return ret;
	}
	
	public static DEBattleSummaryList FromString(string s)
	{
		// Null or one-character input gives null rather than an empty list.
		if (s == null || s.Length < 2) return null;
		
		DEObjectData data = DEObjectData.FromString(s);
		return FromData(data);
	}
};
