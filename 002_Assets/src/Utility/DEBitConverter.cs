/*
 * Converts a fixed set of types (string, DateTime, int, uint and DEObjectData) to and from byte
 * arrays. FromBytes and ToBytes pick a branch by comparing typeof(T) and cast through object.
 * Strings are stored as raw UTF-16 code units with no length prefix. DateTime is stored as its
 * round-trip text in that same form, ints and uints use BitConverter in host byte order, and
 * DEObjectData handles its own bytes. Unsupported types log with a stack trace and return default
 * or null.
 */
using System;
using System.Text;

using UnityEngine;

public static class DEBitConverter
{

    /// <summary>
    /// This list matches the branches in FromBytes and ToBytes, and all three must change together.
    /// </summary>
    public static bool CanConvert(System.Type t) {
        if (t == typeof(string)) { return true; }
        if (t == typeof(DateTime)) { return true; }
        if (t == typeof(int)) { return true; }
        if (t == typeof(uint)) { return true; }
        if (t == typeof(DEObjectData)) { return true; }

        return false;
    }

    public static T FromBytes<T>(byte[] value) {

        // A null array gives default(T), for example 0 for int or null for string.
        if (value == null) {
            DEDebug.LogErrorWithStackTrace("DEBitConverter.ConvertFromBytes<T>: value is null!");
            return default(T);
        }

        // The cast through object is needed because the compiler cannot convert string or DateTime
        // to an open T directly.
        if (typeof(T) == typeof(string)) { return (T)(object)ConvertFromByteArray(value); }
        if (typeof(T) == typeof(System.DateTime)) { return (T)(object)BytesToDateTime(value); }
        // This reads the first four bytes in host byte order, matching GetBytes in ToBytes, so
        // values round-trip on hosts of the same endianness.
        if (typeof(T) == typeof(int)) { return (T)(object)System.BitConverter.ToInt32(value, 0); }
        if (typeof(T) == typeof(uint)) { return (T)(object)System.BitConverter.ToUInt32(value, 0); }
        if (typeof(T) == typeof(DEObjectData)) { return (T)(object)DEObjectData.FromBytes(value); }


        DEDebug.LogErrorWithStackTrace("DEBitConverter - Unable to convert to type " + typeof(T) + ". Returning default value");
        return default(T);

    }

    public static byte[] ToBytes<T>(T value) {
        // A null string becomes a null array rather than an empty one.
        if (typeof(T) == typeof(string)) { return ConvertToByteArray((string)(object)value); }
        if (typeof(T) == typeof(System.DateTime)) { return ConvertToByteArray((DateTime)(object)value); }
        if (typeof(T) == typeof(int)) { return System.BitConverter.GetBytes((int)(object)value); }
        if (typeof(T) == typeof(uint)) { return System.BitConverter.GetBytes((uint)(object)value); }
        if (typeof(T) == typeof(DEObjectData)) { return ((DEObjectData)(object)value).ToBytes(); }

        DEDebug.LogErrorWithStackTrace("DEBitConverter.ConvertToByteA<T>() - Unable to convert to type " + typeof(T) + ". Returning null.");
        return null;
    }



    static byte[] ConvertToByteArray(string s) {
        if (s == null) { return null; }

        // Each char takes two bytes, so "hi" becomes four bytes copied straight from the char
        // memory.
        byte[] bytes = new byte[s.Length * sizeof(char)];

        System.Buffer.BlockCopy(s.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    static string ConvertFromByteArray(byte[] bytes) {

        if (bytes == null) { return null; }

        // The char count is the byte count halved, so four bytes rebuild two chars.
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);

        return new string(chars);
    }

    public static byte[] ConvertToByteArray(DateTime dt) {

        // The "o" format with invariant culture keeps the full tick precision and the Kind, so
        // BytesToDateTime can restore the same value.
        return DEBitConverter.ConvertToByteArray(dt.ToString("o", System.Globalization.CultureInfo.InvariantCulture));

    }

    public static DateTime BytesToDateTime(byte[] bytes) {

        string s = DEBitConverter.ConvertFromByteArray(bytes);
        DateTime dt;
        // The exact round-trip parse is tried first. The general parse, which uses the current
        // culture, is the fallback for text in other formats.
        if (DateTime.TryParseExact(s, "o", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out dt) || DateTime.TryParse(s, out dt)) {
            return dt;
        } else {
            DEDebug.LogError("Unable to convert date time: " + s);
        }

        // DateTime.MinValue marks a failed parse, since the method has no other way to report it.
        return DateTime.MinValue;

    }

    /// <summary>
    /// Round-trips one value of several supported types and logs the results for visual comparison.
    /// It asserts nothing.
    /// </summary>
    public static void DoTests() {

        DEObjectData objData = new DEObjectData();
        objData.SetString("name", "alex");
        DEDebug.Log(FromBytes<DEObjectData>(ToBytes<DEObjectData>(objData)).ToString());

        DEDebug.Log(FromBytes<string>(ToBytes<string>("TESTING MY NAME IS ALEX")));
        DEDebug.Log(FromBytes<int>(ToBytes<int>(1234123412)).ToString());
        DEDebug.Log(FromBytes<DateTime>(ToBytes<DateTime>(DateTime.Now)).ToString());
    }

}
