/*
 * Loads the audio setup from a JSON text resource into channel group settings and clip entries,
 * which LitJson fills by matching field names. Create returns null when the resource is missing or
 * parsing throws. Otherwise it logs every clip id that is used more than once before returning the
 * config.
 */
using UnityEngine;
using LitJson;

public class ChannelGroupConfig
{
    public string id;
	public int channelCount;
	public bool is3D;
	public double min3DMultiplier;
	public double threeDRadius;
	public double threeDCutoff;
	public double highPassMin;
	public double highPassMax;
	public string comment;
}

public class AudioConfig
{
    public ChannelGroupConfig[] channelGroups;
    public AudioClipInfo[] audioClips;

	public static AudioConfig Create(string resourcePath)
	{
        TextAsset file = Resources.Load(resourcePath) as TextAsset;

        if (file == null)
        {
            Debug.LogError("Failed loading audio config file: " + resourcePath);            
            return null;
        }

        AudioConfig config = null;

        if (file.text != null)
        {
                try
                {
                    config = JsonMapper.ToObject<AudioConfig>(file.text);
                }
                catch
                {
                    Debug.LogWarning("Error parsing Json file.");
                }
        }

        if (config != null)
        {
            config.WarnOnDuplicates();
        }

        return config;
	}

    /// <summary>
    /// Compares every pair once, so an id appearing three times logs three errors (pairs 0-1, 0-2
    /// and 1-2); duplicates are reported but kept.
    /// </summary>
    private void WarnOnDuplicates()
    {
        if (audioClips == null)
        {
            return;
        }

        for (int i = 0; i < audioClips.Length; i++)
        {
            for (int j = i + 1; j < audioClips.Length; j++)
            {
                if (audioClips[i].id == audioClips[j].id)
                {
                    DEDebug.LogError("Duplicated audio clip id: " + audioClips[j].id);
                }
            }
        }
    }
}
