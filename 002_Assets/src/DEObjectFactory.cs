/// <summary>
/// Creates game objects from their objectTypeId, as they are saved and sent in messages.
/// </summary>
public static class DEObjectFactory
{
    /// <summary>
    /// Each call builds a new object with its parameterless constructor; the id is the only input,
    /// so level and house are left to the caller, as UnitDescriptor.Instantiate sets them.
    /// </summary>
    public static DEObject Create(string objectTypeId)
    {
        // Ids must match exactly, including case; an unknown or null id matches no case and falls
        // through to the null below.
        switch (objectTypeId)
        {
            // structures
            case "highCommand": return new DEObject_HighCommand();
            case "hutch": return new DEObject_Hutch();
            case "extractorSilver": return new DEObject_ExtractorSilver();
            case "extractorLifeForce": return new DEObject_ExtractorLifeForce();
            case "storageSilver": return new DEObject_StorageSilver();
            case "storageLifeForce": return new DEObject_StorageLifeForce();
            case "barracks": return new DEObject_Barracks();
            case "trainingCamp": return new DEObject_TrainingCamp();
            case "workshop": return new DEObject_Workshop();
            case "bunker": return new DEObject_Bunker();
            case "embassy": return new DEObject_Embassy();
            case "wall": return new DEObject_Wall();
            case "connection": return new DEObject_Connection();
            case "guardtower": return new DEObject_GuardTower();
            case "machinegun": return new DEObject_MachineGun();
            case "mortar": return new DEObject_Mortar();
            case "trap_jaws": return new DEObject_Trap_Jaws();
            case "trap_mine": return new DEObject_Trap_Mine();
            case "leaderboardStatue": return new DEObject_LeaderboardStatue();
            case "topPlayerStatue": return new DEObject_TopPlayerStatue();
            case "removable": return new DEObject_Removable();

            // units
            case "soldier": return new DEObject_Unit_Soldier();
            case "warrior": return new DEObject_Unit_Warrior();
            case "sniper": return new DEObject_Unit_Sniper();
            case "wrecker": return new DEObject_Unit_Wrecker();
            case "thief": return new DEObject_Unit_Thief();
            case "demexp": return new DEObject_Unit_DemExp();
            case "grenadier": return new DEObject_Unit_Grenadier();
            case "medic": return new DEObject_Unit_Medic();
            case "forcesdeployer": return new DEObject_Unit_ForcesDeployer();
            case "builder": return new DEObject_Unit_NPC_Builder();

            // projectiles and effects
            case "projectile_shot": return new DEObject_Projectile_Shot();
            case "projectile_mortar": return new DEObject_Projectile_Mortar();
            case "projectile_grenade": return new DEObject_Projectile_Grenade();
            case "c4bomb": return new DEObject_C4Bomb();
        }
        // Callers such as UnitDescriptor.Instantiate and DEObject_UnitProducer's train message
        // check for this null and treat it as failure.
        return null;
    }

    /// <summary>
    /// Because the cast uses as, null comes back both for an unknown id and for a known id whose
    /// object is not a T.
    /// </summary>
    public static T Create<T>(string objectTypeId) where T : DEObject
    {
        return Create(objectTypeId) as T;
    }
}
