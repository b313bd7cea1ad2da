/*
 * Keeps recorded request events in order and serialises them into one DEObjectData keyed by
 * position. Playback takes events from the front with PeekNext and Next, and both return null once
 * the list is empty.
 */
using System.Collections.Generic;

public class DERequestEventList
{
	private List<DERequestEvent> list = new List<DERequestEvent>();

	public DERequestEventList()
	{
	}

	public void Add(DERequestEvent e)
	{
		list.Add(e);
	}

	public DEObjectData ToData()
	{
		DEObjectData dEObjectData = new DEObjectData();
		for (int i = 0; i < list.Count; i++)
		{
			dEObjectData.SetData(i.ToString(), list[i].ToData());
		}
		return dEObjectData;
	}

	public static DERequestEventList FromData(DEObjectData eventList)
	{
		DERequestEventList dERequestEventList = new DERequestEventList();
		// Reads keys 0, 1, 2 and onward until the first missing key, so entries after a gap are
		// not loaded; a present key with null data is skipped but does not stop the loop.
		for (int i = 0; eventList.ContainsKey(i.ToString()); i++)
		{
			DEObjectData data = eventList.GetData(i.ToString());
			if (data != null)
			{
				dERequestEventList.list.Add(DERequestEvent.FromData(data));
			}
		}
		return dERequestEventList;
	}

	public DERequestEvent PeekNext()
	{
		if (list.Count > 0)
		{
			return list[0];
		}
		return null;
	}

	public DERequestEvent Next()
	{
		DERequestEvent result = null;
		if (list.Count > 0)
		{
			result = list[0];
			list.RemoveAt(0);
		}
		return result;
	}
}
