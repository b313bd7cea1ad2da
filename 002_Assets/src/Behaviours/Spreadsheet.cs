/*
 * Reads a tab-separated TextAsset from Resources into maps of row key to column to cell, storing
 * only non-empty cells; the typed getters read through GetString and return the caller's default
 * when a cell is absent or unparsable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Priralin
{
    /// <summary>
    /// A table read from a text resource: tab-separated cells, the first row the column names, the first column the
    /// row key. An empty cell holds no value.
    ///
    /// key       LVL0   LVL1
    /// hitPoints 100    120
    /// </summary>
    public class Spreadsheet
    {
        /// <summary>
        /// Row key, then column name, to cell text; an empty cell has no entry, so it reads the
        /// same as a missing column.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> rows = new Dictionary<string, Dictionary<string, string>>();

        public static Spreadsheet FromResourceName(string resourceName)
        {
            TextAsset asset = Resources.Load(resourceName) as TextAsset;
            if (asset == null)
            {
                Debug.LogError("Unable to load spreadsheet " + resourceName);
                return null;
            }
            return FromText(asset.text);
        }

        private static Spreadsheet FromText(string text)
        {
            Spreadsheet sheet = new Spreadsheet();
            // Splitting on '\n' and trimming '\r' from each line reads LF and CRLF files alike;
            // the first line names the columns.
            string[] lines = text.Split('\n');
            string[] columns = lines[0].TrimEnd('\r').Split('\t');

            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].TrimEnd('\r').Split('\t');
                // Rows with an empty key, such as the empty last line after a trailing newline,
                // are skipped.
                if (cells[0].Length == 0)
                {
                    continue;
                }

                Dictionary<string, string> row = new Dictionary<string, string>();
                // Starts after the key column and stops at the shorter of row and header, so extra
                // cells are dropped. Example: header 'key LVL0 LVL1' and row 'hp 100' store only
                // hp/LVL0 = 100.
                for (int c = 1; c < cells.Length && c < columns.Length; c++)
                {
                    if (cells[c].Length > 0)
                    {
                        row[columns[c]] = cells[c];
                    }
                }
                // A repeated key replaces the earlier row whole; cells are not merged.
                sheet.rows[cells[0]] = row;
            }
            return sheet;
        }

        public bool ContainsKey(string row, string column)
        {
            Dictionary<string, string> cells;
            return rows.TryGetValue(row, out cells) && cells.ContainsKey(column);
        }

        public string GetString(string row, string column, string defaultValue)
        {
            Dictionary<string, string> cells;
            string value;
            if (rows.TryGetValue(row, out cells) && cells.TryGetValue(column, out value))
            {
                return value;
            }
            return defaultValue;
        }

        public int GetInt(string row, string column, int defaultValue)
        {
            int value;
            // A missing cell passes null to TryParse, which fails, so the default is returned, as
            // it is for non-numeric or out-of-range text.
            return int.TryParse(GetString(row, column, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public float GetFloat(string row, string column, float defaultValue)
        {
            float value;
            return float.TryParse(GetString(row, column, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public bool GetBool(string row, string column, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetString(row, column, null), out value) ? value : defaultValue;
        }

        // "d.hh:mm:ss" or "hh:mm:ss"
        public TimeSpan GetTimeSpan(string row, string column, TimeSpan defaultValue)
        {
            TimeSpan value;
            return TimeSpan.TryParse(GetString(row, column, null), CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
