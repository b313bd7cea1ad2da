/*
 * Mine trap that plays a sound when it becomes visible and, on activation, creates an explosion at
 * its position with its damage per attack and a 2.5 radius, then shakes the camera.
 */
using UnityEngine;

public class DEObject_Trap_Mine : DEObject_Trap {

    public DEObject_Trap_Mine() {
        
    }

    public override string objectTypeId {
        get { return "trap_mine"; }
    }

    public static string spreadsheetName {
        get { return "Spreadsheets/Structures/TrapMine"; }
    }

    public override void Activate() {
        base.Activate();
        DEExplosion.Create(this.world, this.position3D, this.CalcDamagePerAttack(), 2.5f, "Effects/MineExplosion", "game_mine_explode", true, 2, this, false, true);
        RenderObjectManager.CameraShakeEffect();
    }

    protected override void OnBecameVisible() {
        AudioManager.Play("game_mine_becamevisible", this);
    }
}
