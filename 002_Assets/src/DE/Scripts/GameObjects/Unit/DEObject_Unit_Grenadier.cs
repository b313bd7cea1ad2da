/*
 * Sets up the shared ranged-unit states with a structure-favouring target search, and overrides
 * DoFire to launch a grenade aimed where the target stands when it fires.
 */
using UnityEngine;

/// <summary>
/// Lobs grenades that explode where the target stood, hurting everything around it.
/// </summary>
public class DEObject_Unit_Grenadier : DEObject_Unit_RangeAttack {

    public DEObject_Unit_Grenadier() {
        ConfigureStates_RangeAttack( FindTarget_FavorStructure, new UnitState_Pursue_Distance( this ) );
        SetState( StateId.Idle );
    }

    public override string objectTypeId {
        get {
            return "grenadier";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/Grenadier";
        }
    }

    public override void DoFire() {
        DEObject_Projectile_Grenade grenade = new DEObject_Projectile_Grenade();
        grenade.owner = this;
        grenade.target = targetObject;
        // Damage comes from the grenadier's spreadsheet; the faction flag is the inverse of
        // friendly, so a non-friendly grenadier's grenade counts as the attacking faction.
        grenade.damageCaused = spreadsheet.damagePerAttack;
        grenade.isFromAttackingFaction = !friendly;
        // Launched 0.4 above the unit, like the base shot; Vector3 is a value type, so the target
        // point is fixed now even if the target moves.
        grenade.initialPosition = position3D + new Vector3( 0, 0, 0.4f );
        grenade.targetPosition = targetObject.position3D;
        grenade.SetPosition( grenade.initialPosition );
        world.AddObject( grenade );
    }
}
