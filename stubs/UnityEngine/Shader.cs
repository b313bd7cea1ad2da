// Stand-in for the Unity engine (UnityEngine): Shader, known by name (nothing is drawn, so every shader name is one the engine has).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find( string name )
        {
            Shader s;
            if( !shaders.TryGetValue( name, out s ) )
            {
                s = new Shader();
                s.name = name;
                shaders[ name ] = s;
            }
            return s;
        }
    }
}
