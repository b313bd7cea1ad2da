using System.Collections.Generic;
using Priralin;
using UnityEngine;

// The spreadsheet of each object type, loaded the first time it is asked for. The index sheet (resource
// "Spreadsheets/Spreadsheets") names the resource of each object type's sheet:
//
// objectTypeId  path
// trap_mine     Spreadsheets/Structures/TrapMine
public static class SpreadsheetCache {
    public const string indexResourceName = "Spreadsheets/Spreadsheets";

    private static Spreadsheet index;
    private static Dictionary<string, Spreadsheet> sheets = new Dictionary<string, Spreadsheet>();

    public static void Init(Spreadsheet index) {
        SpreadsheetCache.index = index;
        sheets.Clear();
    }

    public static Spreadsheet Get(string objectTypeId) {
        Spreadsheet sheet;
        if (!sheets.TryGetValue(objectTypeId, out sheet)) {
            string path = index.GetString(objectTypeId, "path", null);
            if (path == null) {
                Debug.LogError("No spreadsheet for object type " + objectTypeId + " in " + indexResourceName);
                return null;
            }
            sheet = Spreadsheet.FromResourceName(path);
            sheets[objectTypeId] = sheet;
        }
        return sheet;
    }
}
