// Stand-in for the Unity engine (UnityEngine): WWW, a web request (GET, or POST of raw bytes) run in the background and polled through isDone.
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static HttpClient client = new HttpClient();

        string _url;
        volatile bool done;
        string _error;
        byte[] _bytes;

        public WWW( string url ) : this( url, null )
        {
        }

        public WWW( string url, byte[] postData )
        {
            _url = url;
            HttpRequestMessage request = new HttpRequestMessage( postData == null ? HttpMethod.Get : HttpMethod.Post, url );
            if( postData != null )
            {
                request.Content = new ByteArrayContent( postData );
            }
            Task.Run( () => Send( request ) );
        }

        async Task Send( HttpRequestMessage request )
        {
            try
            {
                using( HttpResponseMessage response = await client.SendAsync( request ) )
                {
                    _bytes = await response.Content.ReadAsByteArrayAsync();
                    if( !response.IsSuccessStatusCode )
                    {
                        _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch( System.Exception e )
            {
                _error = e.Message;
            }
            done = true;
        }

        public string url
        {
            get { return _url; }
        }

        public bool isDone
        {
            get { return done; }
        }

        // null when the request succeeded.
        public string error
        {
            get { return done ? _error : null; }
        }

        public byte[] bytes
        {
            get { return done && _bytes != null ? _bytes : new byte[ 0 ]; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString( bytes ); }
        }

        public int bytesDownloaded
        {
            get { return bytes.Length; }
        }

        // The downloaded PNG as a texture.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D( 2, 2 );
                t.LoadImage( bytes );
                return t;
            }
        }
    }
}
