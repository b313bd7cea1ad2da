/*
 * Base class for a screen whose lifecycle hooks are all empty here, so subclasses override only
 * the hooks they need. It also declares the delegate type for sending a message, with optional
 * queue flushing.
 */
using UnityEngine;

public class GameScreen
{
	public GameScreen ()
	{
	}
	
	public delegate bool SendMessageFunc(DEObjectData message, bool flushQueue = false);

    public virtual void Init()
    {
    }

    public virtual void OnApplicationFocus(bool gain)
    {
    }

    public virtual void OnApplicationPause(bool start)
    {

    }

    public virtual void Update()
    {
    }

    public virtual void LateUpdate()
    {

    }
    public virtual void OnActivate()
    {
        
    }

    public virtual void OnDeactivate()
    {
        
    }

    public virtual void OnGUI()
    {
    }

    public virtual void AtlasChanged(string atlasPath)
    {
        
    }
}
