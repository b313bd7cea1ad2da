using UnityEngine;

using System;

public class Content
{
	private const int EditorImageChunkSize = 200000; // 200,000 bytes per PersistentData.SetString call

	public static int GetLocalFileRevision(string path)
	{
		path = StripExtension(path);
		
		string key = path + "_revision";
		if (!PersistentData.HasKey(key))
		{
			return 0;
		}
		else
		{
			return PersistentData.GetInt(key);
		}
	}
	
	/// The client will get whatever extension it wants from this path.
	/// So strip .png or .txt if it's there.
	static string StripExtension(string path)
	{
		if (path.EndsWith(".txt") || path.EndsWith(".jpg") || path.EndsWith(".png"))
		{
			path = path.Substring(0, path.Length - 4);
		}
		
		return path;
	}

	/// Saves a remotely downloaded texture in the persistent game data.
	/// Returns true if the texture was successfully saved; false otherwise.
	public static bool SaveTexture(Texture2D texture, string path, int revision)
	{
		path = StripExtension(path);
		
		if (texture == null)
		{
			Middleware.LogError("texture is null!");
			return false;
		}
		
		byte[] imageBytes = texture.EncodeToPNG();
		string base64ImageData = Convert.ToBase64String(imageBytes);

		PersistentData.DeleteKey(path);
		PersistentData.SetString(path, base64ImageData);
		
		if (!PersistentData.HasKey(path))
		{
			Middleware.LogError("Failed storing texture: " + path);
			return false;
		}
		
		imageBytes = null;
		base64ImageData = null;
		
		System.GC.Collect();
		
		PersistentData.SetInt(path + "_w", texture.width);
		PersistentData.SetInt(path + "_h", texture.height);
		PersistentData.SetInt(path + "_revision", revision);
		
		Middleware.Log("Saved texture " + path);
		
		return true;
	}

	/// Saves remotely downloaded strings in the game's persistent data.
	/// Returns true if the string was saved successfully; false otherwise.
	public static bool SaveText(string text, string path, int revision)
	{
		path = StripExtension(path);
		
		if (text == null)
		{
			Middleware.LogError("text is null!");
			return false;
		}
		
		PersistentData.SetString(path, text);
		if (!PersistentData.HasKey(path) || PersistentData.GetString(path).CompareTo(text) != 0)
		{
			Middleware.LogError("Failed storing text: " + path);
			return false;
		}
		
		PersistentData.SetInt(path + "_revision", revision);
		
		Middleware.Log("Saved text " + path);
		
		return true;
	}

	/// Loads a texture from the game's persistent data or resources if the file cannot be found.
	/// Returns null if no file matching the inpath path could be found.
	public static Texture2D LoadTexture(string path)
	{
		if (path == null || path.Length == 0)
		{
			return null;
		}
		
		if (PersistentData.HasKey(path))
		{
			// We've already downloaded it. Load and return.
			string base64ImageData = PersistentData.GetString(path);
			if (base64ImageData != null && base64ImageData.Length != 0)
			{
				int w = PersistentData.GetInt(path + "_w");
				int h = PersistentData.GetInt(path + "_h");
				
				byte[] imageBytes = Convert.FromBase64String(base64ImageData);
				
				base64ImageData = null;
				System.GC.Collect();
				
				Texture2D result = new Texture2D(w, h);
				result.LoadImage(imageBytes);
				
				return result;
			}
			else
			{
				Middleware.LogError("Invalid locally stored texture: " + path);
			}
		}

		// We haven't downloaded it yet. Return one from the resources folder instead, if it exists
		return Resources.Load(path) as Texture2D;
	}

	/// Attempts to load a string from the game's persistent data or resources directory.
	/// Returns the string if it was found, otherwise; null.
	public static string LoadText(string path)
	{
		if (path == null || path.Length == 0)
		{
			return null;
		}
		
		if (PersistentData.HasKey(path))
		{
			// see if it was remotely downloaded
			return PersistentData.GetString(path);
		}
		
		TextAsset textAsset = Resources.Load(path) as TextAsset;
		if (textAsset != null)
		{
			return textAsset.text;
		}
		
		Middleware.LogError("Unable to load TextAsset: " + path);
		return null;
	}
}
