// Stand-in for the Unity engine (UnityEngine): TextAsset, a text or binary file loaded by Resources.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        byte[] _bytes;

        internal TextAsset( byte[] bytes )
        {
            _bytes = bytes;
        }

        public string text
        {
            get { return new UTF8Encoding( false ).GetString( _bytes ).TrimStart( '\uFEFF' ); }
        }

        public byte[] bytes
        {
            get { return _bytes; }
        }
    }
}
