/*
 * Defines a machine-gun tower that reuses the inherited targeting and firing loop, changing only
 * its identifiers, firing sound and collision shape, and adding a shell-casing effect to every
 * shot.
 */
using UnityEngine;

public class DEObject_MachineGun : DEObject_ShootingDefensiveStructure
{
    public DEObject_MachineGun()
    {
        // The collision shape is 3x3 when DE.isGC is set and 2x2 otherwise, while gridArea reports
        // 3x3 either way.
        if (DE.isGC)
        {
            shape = new FShape_Rect(new Vector2(3,3));
        }
        else
        {
            shape = new FShape_Rect(new Vector2(2,2));
        }
    }

    public override Vector2 gridArea
    {
        get
        {
            return new Vector2(3,3);
        }
    }

    public override string objectTypeId
    {
        get
        {
            return "machinegun";
        }
    }

    public static string spreadsheetName
    {
        get
        {
            return "Spreadsheets/Structures/MachineGun";
        }
    }

    protected override string shootAudioId
    {
        get
        {
            return "auto_turret_fire";
        }
    }

    public override void DoFire()
    {
        base.DoFire();
        RenderObjectManager.CreatePrefabEffect("Effects/ShellCasings", position2D, 0.75f);
    }
}
