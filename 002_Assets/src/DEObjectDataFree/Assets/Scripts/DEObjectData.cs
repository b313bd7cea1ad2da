/*
 * A key-value container that stores strings, ints, floats, longs, nested containers and byte
 * arrays in six dictionaries keyed by DEJenkinsHash values of string keys, with typed getters and
 * setters layered on top. ToBytes writes a zero header byte, then WriteBytes reserves a flag byte,
 * writes one section per non-empty container and patches the flag byte at the end. FromBytes reads
 * the flag and decodes the flagged sections in the same order, recursing for nested containers.
 * ToString and FromString wrap that byte form in Base64, and FromString also sends text beginning
 * with '{' through DEObjectData_Old. GetObjectData and the protected constructor carry the same
 * bytes through BinaryFormatter, while ToData and FromData store any serializable object as
 * BinaryFormatter bytes under one key, read back through a type-restricting binder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;


/// <summary>
/// Protobuf reads and writes the public dictionaries directly, while BinaryFormatter goes through
/// GetObjectData and the protected constructor instead.
/// </summary>
[Serializable, ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)] // Data contracts are automatically implied for all public fields and properties
public class DEObjectData : ISerializable 
{
	/// <summary>
	/// Each container stays null until its first write, and every reader checks for null, so null
	/// and empty both mean no entries. Only hashes are kept, so the original key text cannot be
	/// recovered from stored data.
	/// </summary>
	public Dictionary<int, string> strings;
	/// <summary>
	/// Besides plain ints, this also holds bools as 1 or 0 and currency types cast to int.
	/// </summary>
	public Dictionary<int, int> ints;
	/// <summary>
	/// Also holds both halves of Vector2 values: x under the key's hash and y under the hash of the
	/// key plus "_deobjectDataV2Y".
	/// </summary>
	public Dictionary<int, float> floats;
	/// <summary>
	/// DateTime and TimeSpan values are kept here as their tick counts.
	/// </summary>
	public Dictionary<int, long> longs;
	/// <summary>
	/// SetData and MergeWith store nested containers by reference, so a child can be shared between
	/// parents.
	/// </summary>
	public Dictionary<int, DEObjectData> dataDict;
	/// <summary>
	/// SetBytes stores the caller's array itself, while MergeWith stores clones.
	/// </summary>
	public Dictionary<int, byte[]> byteArrays;
	
	
	/// <summary>
	/// Leaves every container null, so a new instance reports isEmpty as true.
	/// </summary>
	public DEObjectData()
	{
	}
	
	
	/// <summary>
	/// Deserialization constructor for BinaryFormatter: it decodes the single "bytes" entry written
	/// by GetObjectData and adopts the decoded dictionaries, so all state comes from the custom
	/// byte format.
	/// </summary>
	protected DEObjectData(SerializationInfo info, StreamingContext context)
	{
		byte[] bytes = (byte[])info.GetValue("bytes",typeof(byte[]));
		DEObjectData obj = FromBytes(bytes);		
		this.strings = obj.strings;
		this.ints = obj.ints;
		this.floats = obj.floats;
		this.longs = obj.longs;
		this.dataDict = obj.dataDict;
		this.byteArrays = obj.byteArrays;
	}
	
	
	public void RemoveAll()
	{
		strings = null;
		ints = null;
		floats = null;
		longs = null;
		dataDict = null;
		byteArrays = null;
	}
	
    /// <summary>
    /// Serializes the whole object as one byte array from ToBytes. An override that adds entries
    /// must be matched by a constructor that reads them.
    /// </summary>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("bytes",ToBytes(),typeof(byte[]));
    }
	
	
	// Property:
	
	[ProtoBuf.ProtoIgnore]
	public bool isEmpty
	{
		get
		{
			// A container counts as empty when it is null or has a count of zero. A nested
			// container that is itself empty still makes this false, because only dataDict's own
			// count is checked.
			return (strings == null || strings.Count <= 0) &&
				 (floats == null || floats.Count <= 0) &&
				 (ints == null || ints.Count <= 0) &&
				 (longs == null || longs.Count <= 0) &&
				 (dataDict == null || dataDict.Count <= 0) &&
				 (byteArrays == null || byteArrays.Count <= 0);
		}
	}
	
	
	// String key methods:
		
	public bool ContainsKey(string key)
	{
		// A null or empty key returns false before any hash is computed. The same guard appears in
		// every string-key method.
		if(key == null || key.Length == 0)
			return false;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		// True when the hash is in any of the six containers, so a Vector2 key is found through
		// its x entry and a bool through ints.
		return (strings != null && strings.ContainsKey(hash)) ||
				(floats != null && floats.ContainsKey(hash)) ||
				(ints != null && ints.ContainsKey(hash)) ||
				(longs != null && longs.ContainsKey(hash)) ||
				(dataDict != null && dataDict.ContainsKey(hash)) ||
				(byteArrays != null && byteArrays.ContainsKey(hash));
	}
	
	
	/// <summary>
	/// Removes the hash from every container that holds it and reports whether at least one removal
	/// happened.
	/// </summary>
	public bool RemoveKey(string key)
	{
		if(key == null || key.Length == 0)
			return false;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		bool removed = false;
		
		if(strings != null && strings.Remove(hash))
			removed = true;
		
		if(ints != null && ints.Remove(hash))
			removed = true;
				
		if(longs != null && longs.Remove(hash))
			removed = true;
		
		if(dataDict != null && dataDict.Remove(hash))
			removed = true;
		
		if(byteArrays != null && byteArrays.Remove(hash))
			removed = true;
		
		// The y half of a Vector2 is removed only when an x float existed under the key. A plain
		// float set with SetFloat also triggers this second removal, which does nothing when the
		// suffixed hash is absent.
		if(floats != null && floats.Remove(hash))
		{
			removed = true;
			hash = DEJenkinsHash.ComputeHash(key+"_deobjectDataV2Y");
			floats.Remove(hash);
		}
		
		return removed;
	}
	
	
	/// <summary>
	/// Returns raw hashes of the nested containers in dictionary enumeration order. Pair it with
	/// GetDataByKeyHash to walk children without knowing their string keys.
	/// </summary>
	public List<int> GetAllDataKeyHashes()	
	{
		List<int> keys = new List<int>();
		if(dataDict != null)
		{
			foreach(KeyValuePair<int, DEObjectData> pair in dataDict)
				keys.Add(pair.Key);
		}
		return keys;
	}
	
	
	/// <summary>
	/// Looks up a child by a precomputed hash, for example one returned by GetAllDataKeyHashes.
	/// </summary>
	public DEObjectData GetDataByKeyHash(int keyHash)
	{
		if(dataDict != null && dataDict.ContainsKey(keyHash))
			return dataDict[keyHash];
		return null;
	}
	
	
	/// <summary>
	/// Copies every entry of other into this object, one container at a time, creating any
	/// container that is missing. On a key clash the value from other replaces the existing one.
	/// Returns false only when other is null.
	/// </summary>
	public bool MergeWith(DEObjectData other, bool warnOnDuplicates)
	{
		if(other == null)
			return false;
		
		if(other.strings != null)
		{
			if(strings == null)
				strings = new Dictionary<int, string>();
			
			foreach(KeyValuePair<int, string> pair in other.strings)
			{
				if(!strings.ContainsKey(pair.Key))
					strings.Add(pair.Key, pair.Value);
				else
				{
					if(warnOnDuplicates)
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '"+pair.Key+"' already in object data. It will be replaced.");
					strings[pair.Key] = pair.Value;
				}
			}
		}
		
		if(other.floats != null)
		{
			if(floats == null)
				floats = new Dictionary<int, float>();
			
			foreach(KeyValuePair<int, float> pair in other.floats)
			{
				if(!floats.ContainsKey(pair.Key))
					floats.Add(pair.Key, pair.Value);
				else
				{
					if(warnOnDuplicates)
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '"+pair.Key+"' already in object data. It will be replaced.");
					floats[pair.Key] = pair.Value;
				}
			}
		}
		
		if(other.ints != null)
		{
			if(ints == null)
				ints = new Dictionary<int, int>();
			
			foreach(KeyValuePair<int, int> pair in other.ints)
			{
				if(!ints.ContainsKey(pair.Key))
					ints.Add(pair.Key, pair.Value);
				else
				{
					if(warnOnDuplicates)
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '"+pair.Key+"' already in object data. It will be replaced.");
					ints[pair.Key] = pair.Value;
				}
			}
		}
		
		if(other.longs != null)
		{
			if(longs == null)
				longs = new Dictionary<int, long>();
			
			foreach(KeyValuePair<int, long> pair in other.longs)
			{
				if(!longs.ContainsKey(pair.Key))
					longs.Add(pair.Key, pair.Value);
				else
				{
					if(warnOnDuplicates)						
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '"+pair.Key+"' already in object data. It will be replaced.");
					longs[pair.Key] = pair.Value;
				}
			}
		}
		
		if(other.dataDict != null)
		{
			if(dataDict == null)
				dataDict = new Dictionary<int, DEObjectData>();
			
			// Nested containers are shared, not copied, so later changes to a child show through
			// both objects. Call GetCopy on other first if the two must stay independent.
			foreach(KeyValuePair<int, DEObjectData> pair in other.dataDict)
			{
				if(!dataDict.ContainsKey(pair.Key))
					dataDict.Add(pair.Key, pair.Value);
				else
				{
					if(warnOnDuplicates)
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item (DEObjectData) already in object data. It will be replaced.");
					dataDict[pair.Key] = pair.Value;
				}
			}
		}
		
		if(other.byteArrays != null)
		{
			if(byteArrays == null)
				byteArrays = new Dictionary<int, byte[]>();
			
			foreach(KeyValuePair<int, byte[]> pair in other.byteArrays)
			{
				// Byte arrays are cloned here, so the merged object does not share buffers with
				// other.
				if(!byteArrays.ContainsKey(pair.Key))
					byteArrays.Add(pair.Key, (byte[])pair.Value.Clone());
				else
				{
					if(warnOnDuplicates)						
						DEDebug.LogWarning("DEObjectData.MergeWith() - Item '"+pair.Key+"' already in object data. It will be replaced.");
					byteArrays[pair.Key] = (byte[])pair.Value.Clone();
				}
			}
		}
		
		return true;
	}
	
	
	/// <summary>
	/// Makes a deep copy by round-tripping through the byte format, so nested containers and byte
	/// arrays become independent. The cost is one full serialization and one full parse.
	/// </summary>
	public DEObjectData GetCopy()
	{
		return DEObjectData.FromBytes(ToBytes());
	}	
	
	public List<int> GetAllDataKeysHashes()  // Deprecated method! Use GetAllDataKeyHashes() instead.
	{
		List<int> keys = new List<int>();
		if(dataDict != null)
		{
			foreach(KeyValuePair<int, DEObjectData> pair in dataDict)
				keys.Add(pair.Key);
		}
		return keys;
	}
	
	
	// Int key methods:
	
	public bool ContainsKey(int col, int row)
	{
		// Grid cells use a text key joining column and row with an underscore: col 3, row 7
		// becomes "3_7", which is then hashed like any other key.
		string key = (col+"_"+row);
		return ContainsKey(key);
	}
	
	
	// Get/Set methods:
	
	public long GetLong(string key, long defaultValue)
	{
		if(key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(longs != null && longs.ContainsKey(hash))
			return longs[hash];
		else if(ints != null && ints.ContainsKey(hash))
			return (long)ints[hash];
		else
			return defaultValue;
	}
	
	
	public long GetLong(string key)
	{
		return GetLong(key, 0);
	}
	
	
	/// <summary>
	/// Reads only from ints with no fallback, so a value stored by SetLong or SetFloat returns
	/// defaultValue.
	/// </summary>
	public int GetInt(string key, int defaultValue)
	{
		if(key == null || key.Length == 0 || ints == null)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
				
		if(ints.ContainsKey(hash))
			return ints[hash];
		else
			return defaultValue;
	}
	
	
	public int GetInt(string key)
	{
		return GetInt(key, 0);
	}
	
	
	/// <summary>
	/// Overwrites any int already under the hash. The same key is not removed from other
	/// containers, so one key can exist in several of them at once.
	/// </summary>
	public void SetInt(string key, int i)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(ints == null)
			ints = new Dictionary<int, int>();
		
		ints[hash] = i;
	}	
	
	
	public void SetLong(string key, long l)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(longs == null)
			longs = new Dictionary<int, long>();
		
		longs[hash] = l;
	}
	
	
	/// <summary>
	/// Stores the caller's array without copying it, so later changes to that array show up in this
	/// object. Passing null removes the entry, although the container is still created.
	/// </summary>
	public void SetBytes(string key, byte[] bytes)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(byteArrays == null)
			byteArrays = new Dictionary<int, byte[]>();
		
		// To remove bytes, just set the bytes parameter to null or call RemoveKey().
		if(bytes != null)
			byteArrays[hash] = bytes;
		else
			byteArrays.Remove(hash);
	}
	
	
	public byte[] GetBytes(string key)
	{
		if(key == null || key.Length == 0 || byteArrays == null)
			return null;
		
		int hash = DEJenkinsHash.ComputeHash(key);
				
		if(byteArrays.ContainsKey(hash))
			return byteArrays[hash];
		else
			return null;
	}
	
	
	/// <summary>
	/// Returns true only when the stored int is exactly 1. For example, an int of 2 written through
	/// SetInt reads back as false.
	/// </summary>
	public bool GetBool(string key, bool defaultValue)
	{
		if(key == null || key.Length == 0 || ints == null)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
				
		if(ints.ContainsKey(hash))
			return ints[hash] == 1;
		else
			return defaultValue;
	}
	
	
	public bool GetBool(string key)
	{
		return GetBool(key, false);
	}
	
	
	public void SetBool(string key, bool b)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(ints == null)
			ints = new Dictionary<int, int>();
		
		ints[hash] = b ? 1 : 0;
	}
	
	
	/// <summary>
	/// Searches the containers in a fixed order and converts the first match to text by
	/// concatenation. Floats and longs use their default formatting, and a byte array yields its
	/// type name rather than its contents.
	/// </summary>
	public string GetString(string key, string defaultValue)
	{
		if(key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
				
		if(strings != null && strings.ContainsKey(hash))
			return strings[hash];
		else if(ints != null && ints.ContainsKey(hash))
			return "" + ints[hash];
		else if(floats != null && floats.ContainsKey(hash))
			return "" + floats[hash];
		else if(longs != null && longs.ContainsKey(hash))
			return "" + longs[hash];
		else if(dataDict != null && dataDict.ContainsKey(hash))
			return ""+dataDict[hash];
		else if(byteArrays != null && byteArrays.ContainsKey(hash))
			return ""+byteArrays[hash];
		else
			return defaultValue;
	}
	
	
	public string GetString(string key)
	{
		return GetString(key, String.Empty);
	}
	
	
	/// <summary>
	/// With checkChars set, a value containing ';', '{' or '}' is rejected. A null value skips the
	/// check and is stored as null.
	/// </summary>
	public void SetString(string key, string s, bool checkChars)
	{
		if(key == null || key.Length == 0)
			return;
		
		// On rejection the method logs an error and returns, leaving any existing value under the
		// key untouched.
		if(s != null && checkChars && ContainsInvalidCharacters(s))
		{
			DEDebug.LogError("String property contains invalid or reserved characters.");
			return;
		}
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(strings == null)
			strings = new Dictionary<int, string>();
		
		strings[hash] = s;
	}
	
	
	public void SetString(string key, string s)
	{
		SetString(key, s, true);
	}

	
	/// <summary>
	/// Falls back to ints, so an int written with SetInt reads back as a float. For example, a
	/// stored 5 becomes 5.0f.
	/// </summary>
	public float GetFloat(string key, float defaultValue)
	{
		if(key == null || key.Length == 0)
			return defaultValue;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(floats != null && floats.ContainsKey(hash))
			return floats[hash];
		else if(ints != null && ints.ContainsKey(hash))
			return (float)ints[hash];
		else
			return defaultValue;
	}
	
	
	public float GetFloat(string key)
	{
		return GetFloat(key, 0.0f);
	}
	
	
	public void SetFloat(string key, float b)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(floats == null)
			floats = new Dictionary<int, float>();
		
		floats[hash] = b;
	}
	
	
	/// <summary>
	/// Both halves must exist. If only the x float is present, for instance because it was written
	/// with SetFloat, defaultValue is returned.
	/// </summary>
	public UnityEngine.Vector2 GetVector2(string key, UnityEngine.Vector2 defaultValue)
	{
		if(key == null || key.Length == 0 || floats == null)
			return defaultValue;
		
		int hashX = DEJenkinsHash.ComputeHash(key);
		// The y half lives under the hash of the key plus a fixed suffix, kept in the same floats
		// container as x.
		int hashY = DEJenkinsHash.ComputeHash(key+"_deobjectDataV2Y");
		
		if(floats.ContainsKey(hashX) && floats.ContainsKey(hashY))
		{
			float x = floats[hashX];
			float y = floats[hashY];
			return new UnityEngine.Vector2(x, y);
		}
		else
			return defaultValue;
	}

	
	public UnityEngine.Vector2 GetVector2(string key)
	{
		return GetVector2(key, UnityEngine.Vector2.zero);
	}
		
	
	/// <summary>
	/// x goes under the plain key hash, so GetFloat with the same key returns the x component.
	/// </summary>
	public void SetVector2(string key, UnityEngine.Vector2 v)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hashX = DEJenkinsHash.ComputeHash(key);
		int hashY = DEJenkinsHash.ComputeHash(key+"_deobjectDataV2Y");
		
		if(floats == null)
			floats = new Dictionary<int, float>();
		
		floats[hashX] = v.x;
		floats[hashY] = v.y;
	}


	public void SetCurrencyType(string key, DECurrencyType currencyType)
	{
		SetInt(key, (int)currencyType);
	}

	
	public DECurrencyType GetCurrencyType(string key)
	{
		return GetCurrencyType(key, DECurrencyType.INVALID);
	}
	
	
	/// <summary>
	/// ContainsKey looks at every container, but the value itself always comes from GetInt.
	/// </summary>
	public DECurrencyType GetCurrencyType(string key, DECurrencyType defaultValue)
	{
		DECurrencyType val = defaultValue;
		if(ContainsKey(key))
			val = (DECurrencyType)GetInt(key);
		return val;
	}

	
	/// <summary>
	/// Only ';', '{' and '}' are rejected, and a null string returns false.
	/// </summary>
	public static bool ContainsInvalidCharacters(string s)
	{
		char[] InvalidCharacters={';', '{', '}'};
		if(s != null && s.IndexOfAny(InvalidCharacters) != -1)
			return true;
		else
			return false;
	}

	
	// The object data class uses a key-value store, with the keys being computed internally via a Jenkins string hash.
	// To my surprise I have found that Jenkins hashes of different strings rarely, but sometimes do collide!  For example, 
	// "25_3" and "7_9" resolve to the same hash value.  It may be worth while for efficiency's sake to implement 
	// a two (or three) dimensional key-value store for specific cases, such as a level map or grid.
	public void SetString(int col, int row, string s)
	{
		// Goes through the two-argument SetString, so the reserved-character check applies to grid
		// cells as well.
		string key = (col+"_"+row);
		SetString(key, s);
	}
	
	
	/// <summary>
	/// Returns null rather than an empty string for a missing cell. Because ContainsKey checks
	/// every container, a non-string value stored at the cell comes back as text.
	/// </summary>
	public string GetString(int col, int row)
	{
		string key = (col+"_"+row);
		if(ContainsKey(key))
			return GetString(key);
		return null;
	}
	
	
	/// <summary>
	/// Only the tick count is stored, so DateTimeKind is not kept and the date is rebuilt as
	/// Unspecified.
	/// </summary>
	public void SetDate(string key, DateTime date)
	{
		SetLong(key, date.Ticks);
	}
	
	
	public DateTime GetDate(string key)
	{
		return GetDate(key, DateTime.MinValue);
	}
	
	
	/// <summary>
	/// The default's ticks are passed as the fallback, so a missing key gives back defaultValue
	/// unchanged. A negative stored long is refused with an error.
	/// </summary>
	public DateTime GetDate(string key, DateTime defaultValue)
	{
		long ticks = GetLong(key, defaultValue.Ticks);
		if(ticks < 0)
		{
			DEDebug.LogError("Invalid date!");
			return defaultValue;
		}
		return new DateTime(ticks);
	}
	
	
	public void SetTimeSpan(string key, TimeSpan timeSpan)
	{
		SetLong(key, timeSpan.Ticks);
	}
	
	
	/// <summary>
	/// No range check is made here, because every long is a valid TimeSpan tick count.
	/// </summary>
	public TimeSpan GetTimeSpan(string key, TimeSpan defaultValue)
	{
		long ticks = GetLong(key, defaultValue.Ticks);
		return new TimeSpan(ticks);
	}
	
	
	public TimeSpan GetTimeSpan(string key)
	{
		return GetTimeSpan(key, TimeSpan.Zero);
	}
	
	
	/// <summary>
	/// Returns the stored reference, so changes made to the result change this container's child
	/// directly.
	/// </summary>
	public DEObjectData GetData(string key)
	{
		if(key == null || key.Length == 0 || dataDict == null)
			return null;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(dataDict.ContainsKey(hash))
			return dataDict[hash];
		else
			return null;
	}
	
	
	/// <summary>
	/// Stores the reference itself, and a null value removes the entry. The container is created
	/// even when the call only removes.
	/// </summary>
	public void SetData(string key, DEObjectData data)
	{
		if(key == null || key.Length == 0)
			return;
		
		int hash = DEJenkinsHash.ComputeHash(key);
		
		if(dataDict == null)
			dataDict = new Dictionary<int, DEObjectData>();
		
		// To remove data, just set the data parameter to null or call RemoveKey().
		if(data != null)
			dataDict[hash] = data;
		else if(dataDict.ContainsKey(hash))
			dataDict.Remove(hash);
	}


	// Utility for properly enumerating indexed data items.  
	public int CountItems(string name)
	{
		int count = 0;
		while(ContainsKey(name+count))
			count++;
		
		return count;
	}

	
	// Utility for removing a data element that that is part of an indexed set.  
	public bool RemoveIndexedDataItem(int index)
	{
		int item = index+1;
		// The loop runs only while both the target slot and the next slot exist. If index is the
		// last item, nothing shifts and only that slot is removed.
		while(ContainsKey(""+index) && ContainsKey(""+item))
		{
			DEObjectData data = GetData(""+item);
			if(data == null)
			{
				DEDebug.LogError("RemoveIndexedDataItem can only be used for indexed data elements. Object may be in an invalid state!!!");
				return false;
			}
			SetData(""+(item-1), data);
			++item;
		}
		
		if(ContainsKey(""+(item-1)))
		{
			RemoveKey(""+(item-1));
			return true;
		}
		
		return false;
	}
	
	
	// Class methods:
	
	public static DEObjectData ToData<T>(T obj)
	{
		if(obj == null)
			return null;
		
		IFormatter formatter = new BinaryFormatter();
		
		MemoryStream stream = new MemoryStream();
		
		formatter.Serialize(stream, obj);
		stream.Close();
		
		byte[] bytes = stream.GetBuffer();
		
		DEObjectData data = new DEObjectData();
		
		data.SetBytes("serializedBytes", bytes);
		
		return data;
	}
	
	
	/// <summary>
	/// Reads the "serializedBytes" entry and deserializes it with a binder limited to the type
	/// graph of T. A missing entry logs an error and returns default(T).
	/// </summary>
	public static T FromData<T>(DEObjectData data)
	{
		if(data == null)
		{
			DEDebug.LogError("data is null");
			return default(T);
		}
		
		byte[] bytes = data.GetBytes("serializedBytes");		
		if(bytes != null)
		{
			MemoryStream stream = new MemoryStream(bytes);
			
			BinaryFormatter bFormatter = new BinaryFormatter();
			// The binder is built from typeof(T), so only T and the types it is made of can be
			// created from the bytes.
			bFormatter.Binder = new DeserializationBinder(typeof(T));
			return (T)bFormatter.Deserialize(stream);
		}
		else
		{
			DEDebug.LogError("Deserialization error");
			return default(T);
		}
	}
	
	
	// Serialization:
	
    sealed class DeserializationBinder: SerializationBinder 
    {
		// Only the types that make up the requested type are bound; any other type named in the bytes is refused before it is made.
		private readonly HashSet<Type> allowedTypes = new HashSet<Type>();
		
		
		/// <summary>
		/// Fills the allowed set with the requested type and, through recursion, every type
		/// reachable from it.
		/// </summary>
		public DeserializationBinder(Type requestedType)
		{
			AllowType(requestedType);
		}
		
		
        /// <summary>
        /// Resolves a type name first against the executing assembly, then against any loaded
        /// assembly that defines that name. Types outside the allowed set throw
        /// SerializationException, which propagates out of FromData.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            // The assembly name recorded in the serialized data is ignored, and only the type name
            // is used.
            string exeAssembly = Assembly.GetExecutingAssembly().FullName;
            
            // The following line of code returns the type.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, exeAssembly));
			
			// Get the assembly that contains this type
			if(typeToDeserialize == null)
				typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, GetAssemblyNameContainingType(typeName)));
			if(typeToDeserialize == null || !allowedTypes.Contains(typeToDeserialize))
				throw new SerializationException("Type not expected in the serialized data: " + typeName);
            return typeToDeserialize;
        }
		
		
		/// <summary>
		/// Walks a type graph recursively. When Add returns false the type was already visited,
		/// which stops cycles such as a class with a field of its own type. It covers array element
		/// types, generic arguments and the declared instance fields of each serializable class in
		/// the base chain, skipping NonSerialized fields.
		/// </summary>
		private void AllowType(Type type)
		{
			if(!allowedTypes.Add(type))
				return;
			if(type.HasElementType)
				AllowType(type.GetElementType());
			foreach(Type argument in type.GetGenericArguments())
				AllowType(argument);
			// The walk up the base chain stops at the first base class that is not serializable.
			for(Type declaringType = type; declaringType != null && declaringType.IsSerializable; declaringType = declaringType.BaseType)
			{
				foreach(FieldInfo field in declaringType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(!field.IsNotSerialized)
						AllowType(field.FieldType);
				}
			}
		}
		
		
		/// <summary>
		/// The lookup ignores case, and the first loaded assembly defining the name wins.
		/// </summary>
		private static string GetAssemblyNameContainingType(string typeName)
		{
			foreach(Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = asm.GetType(typeName, false, true);
				if(type != null)
					return asm.FullName;
			}
			return ("not found");
		}
    }
	
	
	/// <summary>
	/// Each constant is one bit of the flag byte that WriteBytes writes. Bytes marks ints stored as
	/// single bytes, while BytesArrays marks the byte-array section.
	/// </summary>
	class DataContained  // Bit flags
	{
		public const byte UTF8Strings = 0x1;
		public const byte UTF16Strings = 0x2;
		public const byte Ints = 0x4;
		public const byte Longs = 0x8;
		public const byte Floats = 0x10;
		public const byte DataDicts = 0x20;
		public const byte Bytes = 0x40;
		public const byte BytesArrays = 0x80;
	}
	
	
	/// <summary>
	/// Base64 of ToBytes, including the zero header byte. FromString reverses it, and GetString
	/// relies on it for nested containers.
	/// </summary>
	public override string ToString() 
	{
		return Convert.ToBase64String(ToBytes());
	}
	
	
	/// <summary>
	/// Null or empty text returns null. A leading '{' selects the old text format, because '{' is
	/// not a Base64 character and so cannot start the new form.
	/// </summary>
	public static DEObjectData FromString(string s)
	{
		if(s == null || s.Length == 0)
			return null;

		char firstChar = s[0];

		// Old format check:
		if(firstChar == '{')
		{
			DEObjectData_Old op = DEObjectData_Old.FromString(s);

			DEObjectData data = op.ToNewFormat();

			if(data != null)
			{
				// The old size is counted as characters times two, as an approximation of UTF-16
				// bytes.
				DEDebug.Log("Converted to new format. Old size="+op.ToString().Length*2+" new size="+data.ToBytes().Length);
				return data;
			}
			else
				DEDebug.LogError("Unable to read DEObjectData_Old ");
		}

		byte[] bytes = Convert.FromBase64String(s);
		return FromBytes(bytes);
	}
	
	
	/// <summary>
	/// A zero first byte is the new-format header and is skipped. A nonzero first byte is put back,
	/// so the reader overload reads it as the flag byte.
	/// </summary>
	public static DEObjectData FromBytes(byte[] bytes)
	{
		DEBufferReader reader = new DEBufferReader(bytes);
		
		// Check for new vs old format headers.
		byte containedData = reader.ReadByte();
		if(containedData != 0)  // Header in older format is '{' which is  not 0
			reader.ResetCursor();
		
		return FromBytes(reader);
	}
	
	
	/// <summary>
	/// The writer comes from a pool. GetBytes must run before Release, because after release the
	/// writer may be reused.
	/// </summary>
	public byte[] ToBytes()
	{
		DEBufferWriter writer = DEBufferWriter.Get();
		
		// the oobject data header is just zeroed out bytes to differentiate from the old format which start with '{' character.
		
		writer.AddByte(0);
		
		WriteBytes(writer);
		
		byte[] bytes = writer.GetBytes();
		
		DEBufferWriter.Release(writer);
		
		return bytes;
	}
	
	
	/// <summary>
	/// Reserves a flag byte, writes the sections in a fixed order, and sets the flag bits as each
	/// section is written. The order must match FromBytes: UTF-16 strings, UTF-8 strings, ints,
	/// small ints, floats, longs, nested containers, then byte arrays. Each section is a count
	/// followed by key and value pairs.
	/// </summary>
	private void WriteBytes(DEBufferWriter writer)
	{		
		int dataPrefixPos = writer.GetBuffer().nextPos;
		
		byte valuesPrefix = 0;
		writer.AddByte(valuesPrefix);
		
		if(strings != null)
		{
			int utf8Count = 0, unicodeCount = 0;
			// Pooled arrays start with at least one slot and double whenever they are full. For
			// example, three UTF-8 strings grow the array from 1 to 2 to 4 slots.
			KeyValuePair<int, string>[] utfStrings = DEObjectPools.intStringKeyPairArrayPool.Get(1);
			KeyValuePair<int, string>[] unicodeStrings = DEObjectPools.intStringKeyPairArrayPool.Get(1);
			
			foreach(KeyValuePair<int, string> pair in strings)
			{
				// Each string goes to the UTF-8 or the UTF-16 section depending on whether
				// CanBeRepresentedAsUTF8 accepts it.
				if(DEBufferWriter.CanBeRepresentedAsUTF8(pair.Value))
				{
					if(utfStrings.Length < utf8Count+1)
						Array.Resize<KeyValuePair<int, string>>(ref utfStrings, utfStrings.Length*2);
					
					utfStrings[utf8Count] = pair;
					++utf8Count;
				}
				else
				{
					if(unicodeStrings.Length < unicodeCount+1)
						Array.Resize<KeyValuePair<int, string>>(ref unicodeStrings, unicodeStrings.Length*2);
					
					unicodeStrings[unicodeCount] = pair;
					++unicodeCount;
				}
			}
			
			if(unicodeCount > 0)
			{
				writer.AddInt(unicodeCount);
				valuesPrefix |= DataContained.UTF16Strings;
				
				for(int i=0; i<unicodeCount; ++i)
				{
					writer.AddInt(unicodeStrings[i].Key);
					writer.AddStringAsUnicode(unicodeStrings[i].Value);
				}
			}
			
			if(utf8Count > 0)
			{
				writer.AddInt(utf8Count);
				valuesPrefix |= DataContained.UTF8Strings;
				
				for(int i=0; i<utf8Count; ++i)
				{
					writer.AddInt(utfStrings[i].Key);
					writer.AddStringAsUTF8(utfStrings[i].Value);
				}
			}
			
			DEObjectPools.intStringKeyPairArrayPool.Release(utfStrings);
			DEObjectPools.intStringKeyPairArrayPool.Release(unicodeStrings);
		}
		
		if(ints != null && ints.Count > 0)
		{
			List<KeyValuePair<int, int>> bigInts = null, smallInts = null;
			
			foreach(KeyValuePair<int, int> pair in ints)
			{
				// Values from 0 to 255 are written as one byte under the Bytes flag, while values
				// such as 300 or -1 take four bytes under Ints. On read both land in ints, so
				// callers never see the split.
				if(0 <= pair.Value && pair.Value < 256)
				{
					if(smallInts == null)
						smallInts = new List<KeyValuePair<int, int>>();
					smallInts.Add(pair);
				}
				else
				{
					if(bigInts == null)
						bigInts = new List<KeyValuePair<int, int>>();
					bigInts.Add(pair);
				}
			}
			
			if(bigInts != null && bigInts.Count > 0)
			{
				writer.AddInt(bigInts.Count);
				valuesPrefix |= DataContained.Ints;
				for(int i=0; i<bigInts.Count; ++i)
				{
					writer.AddInt(bigInts[i].Key);
					writer.AddInt(bigInts[i].Value);
				}
			}
			if(smallInts != null && smallInts.Count > 0)
			{
				writer.AddInt(smallInts.Count);
				valuesPrefix |= DataContained.Bytes;
				for(int i=0; i<smallInts.Count; ++i)
				{
					writer.AddInt(smallInts[i].Key);
					writer.AddByte((byte)smallInts[i].Value);
				}
			}
		}
		
		if(floats != null && floats.Count > 0)
		{
			writer.AddInt(floats.Count);
			valuesPrefix |= DataContained.Floats;
			foreach(KeyValuePair<int, float> pair in floats)
			{
				writer.AddInt(pair.Key);
				writer.AddFloat(pair.Value);
			}
		}
		
		if(longs != null && longs.Count > 0)
		{
			writer.AddInt(longs.Count);
			valuesPrefix |= DataContained.Longs;
			foreach(KeyValuePair<int, long> pair in longs)
			{
				writer.AddInt(pair.Key);
				writer.AddLong(pair.Value);
			}
		}
		
		if(dataDict != null && dataDict.Count > 0)
		{
			writer.AddInt(dataDict.Count);
			valuesPrefix |= DataContained.DataDicts;
			foreach(KeyValuePair<int, DEObjectData> pair in dataDict)
			{
				writer.AddInt(pair.Key);
				// A nested container is written without the zero header, as just its own flag byte
				// and sections, recursing into the same writer.
				pair.Value.WriteBytes(writer);
			}
		}
		
		if(byteArrays != null && byteArrays.Count > 0)
		{
			writer.AddInt(byteArrays.Count);
			valuesPrefix |= DataContained.BytesArrays;
			foreach(KeyValuePair<int, byte[]> pair in byteArrays)
			{
				writer.AddInt(pair.Key);
				// Each array is written as its length followed by its raw bytes, one byte at a
				// time.
				writer.AddInt(pair.Value.Length);
				for(int i=0; i<pair.Value.Length; ++i)
					writer.AddByte(pair.Value[i]);
			}
		}

		// The flag byte is patched last, because which sections exist is only known after all of
		// them have been written.
		writer.GetBuffer().SetByteAtPos(dataPrefixPos, valuesPrefix);
	}
	
	
	/// <summary>
	/// Reads the flag byte and decodes each flagged section in the order WriteBytes used, leaving
	/// absent containers null. A nested container is read from the shared reader, so it consumes
	/// exactly its own bytes and leaves the cursor at the next key.
	/// </summary>
	private static DEObjectData FromBytes(DEBufferReader reader)
	{
		DEObjectData obj = new DEObjectData();
		
		// Read in the byte prefix that tells which containers have elements:
		
		byte containedData = reader.ReadByte();
		
		// Unicode Strings:
		if((containedData & DataContained.UTF16Strings) != 0)
		{
			int count = reader.ReadInt();
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				string value = reader.ReadStringStoredAsUnicode();
				if(obj.strings == null)
					obj.strings = new Dictionary<int, string>();
						
				// Assignment through the indexer means a repeated key later in the data overwrites
				// the earlier value instead of throwing.
				obj.strings[key] = value;
			}
		}
		
		// UTF8 Strings:
		if((containedData & DataContained.UTF8Strings) != 0)
		{
			int count = reader.ReadInt();				
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				string value = reader.ReadStringStoredAsUTF8();					
				if(obj.strings == null)
					obj.strings = new Dictionary<int, string>();
				
				obj.strings[key] = value;
			}
		}
		
		// Int:
		if((containedData & DataContained.Ints) != 0)
		{
			int count = reader.ReadInt();
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				int value = reader.ReadInt();
				if(obj.ints == null)
					obj.ints = new Dictionary<int, int>();
						
				obj.ints[key] = value;
			}
		}
		
		// Byte:
		if((containedData & DataContained.Bytes) != 0)
		{
			int count = reader.ReadInt();
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				// The stored byte is widened back to int, so small ints come back with their
				// original values.
				int value = reader.ReadByte();
				if(obj.ints == null)
					obj.ints = new Dictionary<int, int>();
				
				obj.ints[key] = value;
			}
		}
		
		// Float:
		if((containedData & DataContained.Floats) != 0)
		{
			int count = reader.ReadInt();
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				float value = reader.ReadFloat();
				if(obj.floats == null)
					obj.floats = new Dictionary<int, float>();
				
				obj.floats[key] = value;
			}
		}
		
		// Long:
		if((containedData & DataContained.Longs) != 0)
		{
			int count = reader.ReadInt();				
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				long value = reader.ReadLong();					
				if(obj.longs == null)
					obj.longs = new Dictionary<int, long>();
				
				obj.longs[key] = value;
			}
		}
		
		// DataDict:
		if((containedData & DataContained.DataDicts) != 0)
		{
			int count = reader.ReadInt();	
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				DEObjectData dataItem = FromBytes(reader);					
				if(obj.dataDict == null)
					obj.dataDict = new Dictionary<int, DEObjectData>();
				
				obj.dataDict[key] = dataItem;
			}
		}
		
		// Byte Arrays:
		if((containedData & DataContained.BytesArrays) != 0)
		{
			int count = reader.ReadInt();			
			for(int i=0; i<count; ++i)
			{
				int key = reader.ReadInt();
				int length = reader.ReadInt();
				
				// The bytes are collected in a pooled list, and ToArray copies them before the
				// list is released, so the stored array does not depend on the pool.
				List<byte> bytes = DEObjectPools.byteListPool.Get();
				
				for(int j=0; j<length; ++j)
					bytes.Add(reader.ReadByte());				
				
				if(obj.byteArrays == null)
					obj.byteArrays = new Dictionary<int, byte[]>();
				
				obj.byteArrays[key] = bytes.ToArray();
				
				DEObjectPools.byteListPool.Release(bytes);
			}
		}
		
		return obj;
	}
}
