/*
 * Holds an ordered list of DataConvertible items and converts it to and from a DEObjectData keyed
 * by position ("0", "1", "2", …). ToData stores each item under its index string. FromData reads
 * keys upward from "0" and builds each item by calling T's static FromData through reflection.
 * FromString parses text and then goes through FromData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class DataItemList<T> where T : DataConvertible
{
	public List<T> list = new List<T>();

	public int count
	{
		get
		{
			return list.Count;
		}
	}

	public void Add(T item)
	{
		// Null items are dropped, so stored indexes stay contiguous from zero.
		if (item != null)
		{
			list.Add(item);
		}
	}

	public T GetAt(int index)
	{
		if (index >= list.Count)
		{
            DEDebug.LogError("Invalid index!");
            return default(T);
		}
		return list[index];
	}

	public DEObjectData ToData()
	{
        var dEObjectData = new DEObjectData();
		for (int i = 0; i < count; i++)
		{
            dEObjectData.SetData(i.ToString(), GetAt(i).ToData());
		}
		return dEObjectData;
	}

	public override string ToString()
	{
		return ToData().ToString();
	}

	public static DataItemList<T> FromData(DEObjectData data)
	{
		if (data == null)
		{
			return null;
		}
		int num = 0;
		DataItemList<T> dataItemList = new DataItemList<T>();
		// Reading stops at the first missing key, so keys "0", "1", "3" load only two items.
		while (data.ContainsKey(num.ToString()))
		{
            var dEObjectData = data.GetData(num.ToString());
			if (dEObjectData != null)
			{
				// T must declare a public static FromData(DEObjectData), or the whole load returns
				// null.
				MethodInfo method = typeof(T).GetMethod("FromData", new Type[1]
				{
					typeof(DEObjectData)
				});
				if (method == null)
				{
                    DEDebug.LogError("methodInfo = null");
                    return null;
                }
				T val = (T)method.Invoke(null, new object[1]
				{
                    dEObjectData
				});
				// A null result is skipped, but num still advances past its key.
				if (val != null)
				{
					dataItemList.Add(val);
				}
			}
			num++;
		}
		return dataItemList;
	}

	public static DataItemList<T> FromString(string s)
	{
		var dEObjectData = DEObjectData.FromString(s);
		return FromData(dEObjectData);
	}
}
