/*
 * Base for projectiles, which are never targetable and carry a target, owner, damage and
 * attacking-faction flag for subclasses.
 */
using UnityEngine;

public abstract class DEObject_Projectile : DEObject
{
	public DEObject target = null;	
	public DEObject owner = null;
	public int damageCaused = 1;
	public bool isFromAttackingFaction = true;
	
	protected DEObject_Projectile() {}

    public override bool isTargetable
    {
        get
        {
            return false;
        }
    }
}
