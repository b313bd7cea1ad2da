/*
 * OnClick starts a timer unless one is already running (-1 means idle). Update calls OnClick_Impl
 * once the timer passes maxTime seconds, then resets it to -1.
 */
using Priralin;
using UnityEngine;

public class UIButtonClickHandler : UIControlHandler
{
	private float timer	= -1f;
	public float maxTime	= 0.075f;
	
	public override void OnClick()
	{
		if (timer < 0f)
		{
			timer = 0f;
		}
	}
	
	public override bool Update()
	{
		if (timer >= 0f)
		{
			timer += Time.deltaTime;
			
			if (timer > maxTime)
			{
				this.OnClick_Impl();			
				timer = -1f;
			}
		}
		
		return base.Update ();
	}
	
	public virtual void OnClick_Impl()
	{
	}
}
