// Stand-in for the LitJson library: JsonMapper reads and writes objects by the names of their public fields and
// properties. It hands the work on to System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        static readonly JsonSerializerOptions prettyOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static T ToObject<T>( string json )
        {
            return JsonSerializer.Deserialize<T>( json, options );
        }

        public static string ToJson( object obj, bool pretty )
        {
            return JsonSerializer.Serialize( obj, obj.GetType(), pretty ? prettyOptions : options );
        }
    }
}
