/*
 * Jaws trap that plays a sound when it becomes visible and, on activation, deals damage to every
 * non-friendly unit within attackRange.
 */
using UnityEngine;
using System.Collections.Generic;

public class DEObject_Trap_Jaws : DEObject_Trap {

    public DEObject_Trap_Jaws() {
        
    }

    public override string objectTypeId {
        get { return "trap_jaws"; }
    }

    public static string spreadsheetName {
        get { return "Spreadsheets/Structures/TrapJaws"; }
    }

    protected override void OnBecameVisible() {
        AudioManager.Play("game_jaws_becamevisible", this);
    }

    public override void Activate() {
        base.Activate();
        AudioManager.Play("game_jaws_close", this);
        List<DEObject_Unit> enemies = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(this.position2D, spreadsheet.attackRange), false);
        for(int i = 0; enemies != null && i < enemies.Count; i++) {
            if(!enemies[i].friendly) {
                // The hit direction points from the trap to each unit, and each unit takes the
                // full damage per attack.
                enemies[i].TakeHit(this.CalcDamagePerAttack(), enemies[i].position2D - this.position2D, this);
            }
        }
    }
}
