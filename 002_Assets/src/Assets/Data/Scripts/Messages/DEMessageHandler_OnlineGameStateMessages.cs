/// <summary>
/// Unpacks a batch message whose entries are keyed "0", "1", and so on, stopping at the first
/// missing key, and passes each entry to the last known home town. Null entries and rejected
/// entries are logged and skipped, and the method returns true whenever data is non-null.
/// </summary>
public class DEMessageHandler_OnlineGameStateMessages : DEMessageHandler
{
	public string messageType
	{
		get{ return "ogsm"; }
	}
	
	public bool HandleMessage( DEObjectData data )
	{
		if (data == null)
		{
			DEDebug.LogError( "DEMessageHandler_OnlineGameStateMessages - data is null!" );
			return false;
		}

		for (int i = 0; data.ContainsKey( i.ToString() ); i++)
		{
			DEObjectData messageData = data.GetData( i.ToString() );

			if (messageData == null)
			{
				DEDebug.LogError( "Unable to get message index "+i);
				continue;
			}

			if (Game.lastKnownHomeTown.ProcessMessage( messageData ) == false)
			{
				DEDebug.LogWarning( "Unable to handle online gamestate message: "+messageData.ToString() );
				continue;
			}
		}

		return true;
	}
}
