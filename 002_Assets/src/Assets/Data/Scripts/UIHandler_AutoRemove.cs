/*
 * Removes its owner control once a countdown ends. For prefab controls, the countdown is taken
 * from an AutoRemovePrefab component in the instance, which is then destroyed.
 */
using System;
using UnityEngine;
using Priralin;

public class UIHandler_AutoRemove : UIControlHandler
{
	bool initialised = false;
	public float timer = 1f;
	
	public override bool Update()
	{
		base.Update ();

		if (initialised == false)
		{
			UIControl_Prefab control = owner as UIControl_Prefab;
			
			if (control != null)
			{
				GameObject go = control.prefabInstance;
				
				if (go != null)
				{
					AutoRemovePrefab component = go.GetComponentInChildren<AutoRemovePrefab>();
					
					if (component != null)
					{
						timer = component.time;
						UnityEngine.Object.Destroy( component );
					}
				
					// Initialisation waits until the prefab instance exists. A timer at or below
					// zero never removes the owner.
					initialised = true;
				}
			}
		}

		if (timer > 0f)
		{
			timer -= Time.deltaTime;
			
			if (timer <= 0f)
			{
				owner.RemoveFromTree();
				
				return false;
			}
		}
		
		return true;
	}
}
