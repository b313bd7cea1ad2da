using UnityEngine;

// A web request over UnityEngine.WWW: a GET, or a POST of raw bytes; polled through isDone.
public class MWWW
{
	WWW www;

	public MWWW (string url)
	{
		www = new WWW (url);
	}

	public MWWW (string url, byte[] postData)
	{
		www = new WWW (url, postData);
	}

	public bool isDone {
		get {
			return www.isDone;
		}
	}

	public string error {
		get {
			return www.error;
		}
	}

	public string text {
		get {
			return www.text;
		}
	}

	public byte[] bytes {
		get {
			return www.bytes;
		}
	}

	public int bytesDownloaded {
		get {
			return www.bytesDownloaded;
		}
	}

	public string url {
		get {
			return www.url;
		}
	}

	public Texture2D texture {
		get {
			return www.texture;
		}
	}
}
