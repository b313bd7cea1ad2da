/// <summary>
/// The attacker's embassy garrison, deployed as one: where it is dropped, it brings every unit the embassy holds
/// into the battle and leaves.
/// </summary>
public class DEObject_Unit_ForcesDeployer : DEObject_Unit {

    public override string objectTypeId {
        get {
            return "forcesdeployer";
        }
    }

    public static string spreadsheetName {
        get {
            return "Spreadsheets/Units/ForcesDeployer";
        }
    }

    public override void Update() {
        DeployForces();
        RemoveFromWorld();
    }

    void DeployForces() {
        DEObject_Embassy embassy = world.attacker.RetrieveFirst<DEObject_Embassy>();
        if( embassy == null || embassy.forcesToDeploy == null ) {
            DEDebug.LogError( "The attacker has no embassy forces to deploy" );
            return;
        }
        foreach( HousedUnit housedUnit in embassy.forcesToDeploy ) {
            DEObject_Unit unit = housedUnit.Instantiate();
            if( unit == null ) {
                DEDebug.LogError( "Couldn't create embassy unit " + housedUnit );
                continue;
            }
            unit.houseId = embassy.id;
            unit.SetPosition( position2D );
            unit.RestoreHitpoints();
            world.AddObject( unit );
        }
    }
}
