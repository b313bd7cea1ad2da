/*
 * Training camp unit producer whose shape is set from its fixed 3x3 footprint, and which can be
 * targeted only when DE.isGC is not set.
 */
using UnityEngine;

public class DEObject_TrainingCamp : DEObject_UnitProducer {

    public DEObject_TrainingCamp() {
        shape = new FShape_Rect(this.gridArea);
    }

    public override Vector2 gridArea {
        get { return new Vector2(3, 3); }
    }

    public override string objectTypeId {
        get { return "trainingCamp"; }
    }

    public static string spreadsheetName {
        get { return "Spreadsheets/Structures/TrainingCamp"; }
    }

    public override bool isTargetable {
        get { return DE.isGC ? false : true; }
    }
}
