using System.Collections.Generic;

/// <summary>
/// Short messages for the player (toasts). The model reports them; UIGroup_UserMessages shows them one after the other.
/// </summary>
public static class UserMessages {
	public static bool enabled = true;

	// older messages are dropped when nobody shows them
	const int maxQueued = 3;
	static Queue<string> messages = new Queue<string>();

	public static void Report( string text ) {
		if( !enabled || string.IsNullOrEmpty( text ) ) {
			return;
		}
		DEDebug.Log( "UserMessage: " + text );
		messages.Enqueue( text );
		while( messages.Count > maxQueued ) {
			messages.Dequeue();
		}
	}

	public static void ReportId( string textId ) {
		Report( Priralin.UIText.Get( textId ) );
	}

	// the next message to show, or null
	public static string GetNext() {
		return messages.Count > 0 ? messages.Dequeue() : null;
	}
}
