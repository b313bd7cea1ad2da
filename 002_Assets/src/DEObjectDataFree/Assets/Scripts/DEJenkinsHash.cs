using System.Text;

// Bob Jenkins' one-at-a-time hash; DEObjectData keys are stored by it, so the server must use the same one.
public static class DEJenkinsHash
{
	public static int ComputeHash(string key)
	{
		return ComputeHash(Encoding.UTF8.GetBytes(key));
	}
	
	
	public static int ComputeHash(byte[] bytes)
	{
		uint hash = 0;
		for(int i=0; i<bytes.Length; ++i)
		{
			hash += bytes[i];
			hash += hash << 10;
			hash ^= hash >> 6;
		}
		hash += hash << 3;
		hash ^= hash >> 11;
		hash += hash << 15;
		return (int)hash;
	}
}
