/*
 * Batches command messages and sends them as one server request once no new message has arrived
 * for messageTimer seconds (4 by default). Add restarts the timer, Update advances it each frame
 * and calls Flush when it is exceeded. Flush copies the SetField values into the request, packs
 * the messages under keys "0", "1" and so on, and hands the batch to
 * DEObject_Embassy.GroupDispatchUnitsMessages before queueing it.
 */
using System.Collections.Generic;
using Priralin;

public class DECommandQueue
{
    private float timer = 0f;
    private Dictionary<string, string> fields = new Dictionary<string, string>();
    private List<DEObjectData> messages = new List<DEObjectData>();
    public float messageTimer = 4f;

    public void Add( DEObjectData m )
    {
        if ( m != null )
        {
            messages.Add( m );
            timer = 0f;
        }
    }

    public void SetField( string id, string content )
    {
        // Dictionary.Add throws on a duplicate id, so each field can be set only once.
        fields.Add( id, content );
    }

    public bool Update()
    {
        timer += UnityEngine.Time.deltaTime;

        if ( timer > messageTimer && messages != null && messages.Count > 0 )
        {
            Flush();
        }
        return true;
    }

    public void Flush()
    {
        if ( messages != null && messages.Count > 0 )
        {
            DEServerRequest message = new DEServerRequest();
            foreach ( KeyValuePair<string, string> item in fields )
            {
                message.SetString( item.Key, item.Value );
            }

            DEObjectData messagesData = new DEObjectData();
            for ( int i = 0; i < messages.Count; i++ )
            {
                messagesData.SetData( i.ToString(), messages[ i ] );
            }

            DEObject_Embassy.GroupDispatchUnitsMessages( messagesData, 0 );

            message.SetData( "data", messagesData );
            Game.serverConnection.Enqueue( message );
            messages = new List<DEObjectData>();
        }
    }
}
