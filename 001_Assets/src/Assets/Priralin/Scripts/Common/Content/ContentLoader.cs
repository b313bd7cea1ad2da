/*
 * Downloads a content manifest and then the files it lists, advanced by repeated Update calls. The
 * constructor starts fetching data.json. Update parses it into RemoteFile entries and then works
 * through them step by step. It skips files whose stored revision already matches and saves images
 * and text through Content. State moves from CheckingForNewContent to UpdatingLocalContent to
 * Complete, or to Failed with an error type and message on the first problem.
 */
using UnityEngine;

using LitJson;

/// <summary>
/// JsonMapper fills these fields by name from each manifest entry.
/// </summary>
public class RemoteFile
{
	public string path;
	public int revision;
	public string type;
	
	public override string ToString()
	{
		return "path=" + path + " revision=" + revision + " type=" + type;
	}
}

public class ContentLoader
{
	public enum ErrorType
	{
		None,
		Error_Generic,
		Error_NotEnoughLocalSpace,
		Error_CantConnectToServer
	}
	
	public enum State
	{
		NotStarted,
		CheckingForNewContent,
		UpdatingLocalContent,
		Complete,
		Failed
	}
	
	private MWWW www = null;
	private RemoteFile[] files = null;
	/// <summary>
	/// A value of -1 means no entry has been started. Update_DownloadFiles increments before use,
	/// so the first entry is index 0.
	/// </summary>
	private int currentFileIndex = -1;
	
	private string contentURL = null;

	private MWWW fileWWW = null;
	private RemoteFile currentFile = null;
	
	private State state;
	private ErrorType errorType;
	private string errorMessage;

	public ContentLoader(string contentURL)
	{
		// With an invalid URL the constructor returns with state NotStarted. Update has no case
		// for that state, so it then does nothing.
		Cleanup();
		
		if (contentURL == null || contentURL.Length == 0)
		{
			Middleware.LogError("Invalid url");
			return;
		}
		
		this.contentURL = contentURL;
		
		
		// This forces Unity to redownload the data.json every time even if PersistentData
		// was developer reset (so PlayerPrefs are gone but WWW cache wasn't).
		int loaderCounter = PersistentData.GetInt("ContentLoaderCounter", 0);
		// The old value goes into the query. The first run sends a=0, the next sends a=1, and so
		// on.
		PersistentData.SetInt("ContentLoaderCounter", loaderCounter + 1);
		
		string url = contentURL + "/data.json?a=" + loaderCounter;
		www = new MWWW(url);
		
		state = State.CheckingForNewContent;
		
		errorMessage = null;
	}
	
	void Cleanup()
	{
		www = null;
		files = null;
		currentFileIndex = -1;
		contentURL = null;
		fileWWW = null;
		currentFile = null;
	}
	
	public State GetState()
	{
		return state;
	}
	
	public ErrorType GetErrorType()
	{
		return errorType;
	}
	
	public string GetErrorMessage()
	{
		return errorMessage;
	}
	
	void SetFailed(ErrorType error, string msg)
	{
		state = State.Failed;
		errorType = error;
		errorMessage = msg;
	}

	public void Update()
	{
		// Stage 1.
		// Check for the remote data.json file to see which files require updating.
		
		switch (state)
		{
		case State.CheckingForNewContent:
			if (www == null)
			{
				Middleware.LogError("www is null");
				SetFailed(ErrorType.Error_Generic, "Download error.");
				return;
			}
			
			if (www.isDone)
			{
				if (www.error == null)
				{
					state = State.UpdatingLocalContent;
		
					string data = www.text;
					if (data == null || data.Length == 0)
					{
						Middleware.LogWarning("www.text is empty");
						SetFailed(ErrorType.Error_Generic, "Returned data is invalid.");
						return;
					}
					
					// The manifest must be a top-level JSON array of entries.
					files = JsonMapper.ToObject<RemoteFile[]>(data);
					state = State.UpdatingLocalContent;
					
					// A null result becomes an empty array, so the next step completes at once.
					if (files == null) { files = new RemoteFile[0]; }
					currentFileIndex = -1;
				}
				else
				{
					SetFailed(ErrorType.Error_CantConnectToServer, "Cannot connect to server.");
					return;
				}
			}
			break;
		case State.UpdatingLocalContent:
			Update_DownloadFiles();
			break;
		}
	}

	void Update_DownloadFiles()
	{		
		if (contentURL == null || contentURL.Length == 0 || files == null)
		{
			Middleware.LogError("Invalid serverURL");
			SetFailed(ErrorType.Error_Generic, "Invalid server url.");
			return;
		}
		
		// A null fileWWW means no download is in flight, so the loader moves to the next entry.
		if (fileWWW == null)
		{
			currentFileIndex++;
			
			if (currentFileIndex >= files.Length)
			{
				// Reached the end. Finish
				Cleanup();
				Resources.UnloadUnusedAssets();
				
				state = State.Complete;
				
				return;
			}
			
			currentFile = files[currentFileIndex];

			// Check if the file already exists and we don't need to download it.
			if (Content.GetLocalFileRevision(currentFile.path) == currentFile.revision)
			{
				// fileWWW stays null, so the next Update advances again. Up-to-date files are
				// skipped at one per call.
				return;
			}
			
			string fileURL = contentURL + "/" + currentFile.path;
			fileWWW = new MWWW(fileURL);
			
			// Unused assets are also unloaded before each new download starts.
			Resources.UnloadUnusedAssets();
		}
		
		if (fileWWW.isDone)
		{
			if (fileWWW.error != null)
			{
				Middleware.LogWarning(fileWWW.error + " url=" + fileWWW.url);
				SetFailed(ErrorType.Error_CantConnectToServer, "Cannot connect to server");
				
				return;
			}
			
			if (currentFile.type == "png" || currentFile.type == "jpg")
			{
				if (fileWWW.texture == null)
				{
					Middleware.LogError("Failed downloading texture " + currentFile.path);
					SetFailed(ErrorType.Error_Generic, "Failed downloading file " + currentFile.path);
					return;
				}
				
				if (!Content.SaveTexture(fileWWW.texture, currentFile.path, currentFile.revision))
				{
					SetFailed(ErrorType.Error_NotEnoughLocalSpace, "Not enough free space on device");
					return;
				}
			}
			else if (currentFile.type == "txt")
			{
				// TextAssets eg: json files, text files
				if (fileWWW.text == null)
				{
					Middleware.LogError("Failed downloading text asset " + currentFile.path);
					SetFailed(ErrorType.Error_Generic, "Failed downloading file " + currentFile.path);
					return;
				}
				
				if (!Content.SaveText(fileWWW.text, currentFile.path, currentFile.revision))
				{
					SetFailed(ErrorType.Error_NotEnoughLocalSpace, "Not enough free space on device");
					return;
				}
			}
			else
			{
				// An unknown type is only logged. The loader moves on without storing a revision,
				// so that file is requested again on the next run.
				Middleware.LogError("Unhandled file type: " + currentFile.type);
			}
			
			fileWWW = null;
		}
	}
	
	public float GetProgress()
	{
		if (state == State.Complete)
		{
			return 1;
		}
		
		// Returns 0 until the manifest is parsed and the first entry is started.
		if (files == null || currentFileIndex == -1)
		{
			return 0;
		}
		
		if (files.Length <= 0) { return 1; }
		// The index counts the entry in progress as not yet done. For example, index 2 of 5 gives
		// 0.4.
		return (((float) currentFileIndex) / (float) files.Length);
	}

}
