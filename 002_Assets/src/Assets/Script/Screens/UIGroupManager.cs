using UnityEngine;
using System.Collections.Generic;
using Priralin;

/// <summary>
/// Class to allow control over groups of controls as to where and when they get toggled depending on certain states, condtions etc.
/// </summary>
public class UIGroupManager
{
	List <UIGroup> groups = new List<UIGroup>();

	public UIGroupManager()
	{

	}

	public T GetFirst<T>() where T : UIGroup
	{
		for(int i = 0; groups != null && i<groups.Count; i++)
		{
			if(groups[i] is T)
			{
				return groups[i] as T;
			}
		}

		return null;
	}

	public T RemoveFirst<T>() where T : UIGroup
	{
		T found = GetFirst<T>();
		if(found != null)
		{
			found.Shutdown();
			groups.Remove(found);
		}

		return found;
	}

	public void Add(UIGroup g)
	{
		if(g != null)
		{
			groups.Add(g);
		}
	}

	public void Update()
	{
		if(groups == null)
		{
			Debug.LogError("This UIGroupManager has been shutdown.");
			return;
		}
		for(int i = 0; i < groups.Count; i++)
	    {
	    	UIGroup group = groups[i];
	    	group.Update();
	    }
	}

	public void Shutdown()
	{
		for(int i = 0; groups != null && i < groups.Count; i++)
	    {
	    	groups[i].Shutdown();
	    }

	    groups = null;
	}
}
