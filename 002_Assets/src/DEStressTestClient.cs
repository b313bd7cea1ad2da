/*
 * Simulates one player device against the server by replaying a recorded list of requests. Reset
 * builds a new connection, boot process and event list. Update, called each frame, waits for the
 * session and boot to complete, then sends the next event once no reply is pending and its
 * interval has passed. Each request is patched with values that ResponseReceived captured from
 * earlier replies, such as toTime, battleId and the group. When the list runs out it is reloaded
 * until StressTester.sessionLength seconds have passed, and then the client is done.
 */
using UnityEngine;
using System;
using System.Text;
using System.IO;

public class DEStressTestClient
{
	public const string dataFilePath = "Config/StressTestData";


		string deviceIdentifier;
		DEServerConnection serverConnection;
		DEBootProcess bootProcess;
		bool errorState;
		int gameStateId;
		string playerKey;
		/// <summary>
		/// Starts at MaxValue, so IsDead's 60-second timeout cannot fire before the first replayed
		/// request is sent.
		/// </summary>
		DateTime lastCommandSentTime = DateTime.MaxValue;
		DERequestEventList eventList;
		DateTime lastEventTime;
		Boolean waitingResponse;
		DateTime lastToTime;
		int battleId;
		int groupId;
		string groupName;
		bool requestWasRetrieveForEditing;
		string status;
		static System.Random random = new System.Random();

		bool isDone;
		DateTime startTime;

		public DEStressTestClient( string deviceIdentifier )
		{
			this.deviceIdentifier = deviceIdentifier;
			Reset();
		}

		public bool IsDone()
		{
			return isDone || IsDead();
		}
		
		void Reset()
		{
			bootProcess = null;
			errorState = false;
			gameStateId = -1;
			playerKey = null;
			eventList = null;
			lastEventTime = DateTime.MinValue;
			waitingResponse = false;
			lastToTime = DateTime.MinValue;
			battleId = -1;
			// Group
			groupId = -1;
			groupName = null;
			requestWasRetrieveForEditing = false;
			status = null;
			isDone = false;

			RestoreEventList();

			// Any error reported through this session callback sets errorState, which stops Update
			// and makes IsDead true from then on.
			serverConnection = new DEStressTestServerConnection( new ClientSession( ( title, message ) => {
				DEDebug.LogError( "Stress test client error: " + title + ": " + message );
				errorState = true;
			} ), this );

				bootProcess = new DEStressTestBootProcess( serverConnection, this );
				bootProcess.Start();

				startTime = DateTime.Now;
		}

		public string GetDeviceIdentifier()
		{
			return deviceIdentifier;
		}
	
		/// <summary>
		/// If the load fails, eventList keeps its previous value: null after Reset, or the
		/// exhausted list on a reload. Update then retries the load on the next frame.
		/// </summary>
		void RestoreEventList()
		{
			TextAsset ta = Resources.Load( dataFilePath ) as TextAsset;
				if ( ta == null )
				{
					DEDebug.LogError( "Unable to load Config/StressTestData" );
					return;
				}
			eventList = DERequestEventList.FromData( DEObjectData.FromString( ta.text ) );
		}

		/// <summary>
		/// ResponseReceived calls this after a retrieve_for_editing reply. It renames the player to
		/// the device identifier and sets waitingResponse again, so replay stays paused until this
		/// reply arrives.
		/// </summary>
		public void SendSetPlayerNameCommand()
		{
			DEServerRequest request = new DEServerRequest();

			request.SetString( "action", "edit_action" );
			request.SetString( "worldId", gameStateId.ToString() );
			DEObjectData editingObjectData = new DEObjectData();
			editingObjectData.SetString( "id", "setPlayerName" );
			editingObjectData.SetString( "playerName", GetDeviceIdentifier() );
			DEObjectData dataData = new DEObjectData();
			dataData.SetData( "0", editingObjectData );
			request.SetData( "data", dataData );
			
			request.SetResponseCallback( new DEServerRequest.ServerResponseCallback( ResponseReceived ) );
			serverConnection.Enqueue( request );
			waitingResponse = true;
			lastEventTime = DateTime.Now;
			status = "setPlayerName";
		}

		public void Update()
		{
			if ( errorState )
			{
				return;
			}

			serverConnection.Update();
			// The first frame with a session starts the interval clock, so the first event waits
			// its interval from then rather than from MinValue.
			if ( serverConnection.SessionEstablished() && lastEventTime == DateTime.MinValue )
			{
				lastEventTime = DateTime.Now;
			}
			if ( serverConnection.SessionEstablished() && bootProcess.isBootComplete )
			{
				DERequestEvent requestEvent;

				if ( eventList == null || eventList.PeekNext() == null )
				{
					// We've run out of events to send for this device, and it's marked as done.

					if ( SecondsSinceStarted() < StressTester.sessionLength )
					{
						// Before sessionLength seconds have elapsed, the list is reloaded and
						// replayed from the start; after that the client is done.
						RestoreEventList();
						return;
					}

					isDone = true;
					return;
				}

				requestEvent = eventList.PeekNext();
				if ( requestEvent != null )
				{
					// While a reply is pending the clock keeps moving, so the next interval counts
					// from when the reply arrived.
					if ( waitingResponse )
					{
						lastEventTime = DateTime.Now;
					}
					else
					{
						TimeSpan difference = DateTime.Now.Subtract( lastEventTime );
						// The comparison is strict: an event with a 2-second interval goes out on
						// the first frame more than 2 s after the last event or reply.
						if ( difference > requestEvent.interval )
						{
							DEServerRequest request;

							request = DEServerRequest.FromData( requestEvent.requestData );
							request.SetResponseCallback( new DEServerRequest.ServerResponseCallback( ResponseReceived ) );
							status = request.GetString( "action" );
							if ( request.GetString( "action" ) == "request_messages" )
							{
								// Asks only for messages after the toTime of the last reply that
								// carried one, which stays MinValue until then.
								request.SetDate( "fromTime", lastToTime );
							}
							if ( request.GetString( "action" ) == "battle_commands" )
							{
								// battleId stays -1 until a reply has carried one.
								request.SetString( "battleId", battleId.ToString() );
							}
							if ( request.GetString( "action" ) == "retrieve_for_editing" )
							{
								// Marks the next reply as a game state. Requests go out one at a
								// time, so that reply belongs to this request.
								requestWasRetrieveForEditing = true;
							}
							if ( request.GetString( "action" ) == "post_public_message" )
							{
								DEChatMessage chatMessage;

								chatMessage = DEChatMessage.FromData( request.GetData( "message" ) );
								// Only text messages are replayed. Other types are logged and
								// skipped without sending, and the interval clock is left
								// unchanged.
								if ( chatMessage.chatMessageType != DEChatMessage.ChatMessageType.Text )
								{
									DEDebug.LogError( "Unable to handle message of type: " + chatMessage.chatMessageType );
									eventList.Next();
									return;
								}
								// The recorded text is resent under this device's identifier and
								// current group, with a random number from 0 to 999 appended.
								chatMessage = DEChatMessage.Create( GetDeviceIdentifier(), chatMessage.messageText + " " + ( int )( random.NextDouble() * 1000.0 ), null, gameStateId, groupId, groupName, 100, Priralin.ServerTime.now, DEChatMessage.ChatMessageType.Text, PlayerSummary.GroupStatus._Min, DateTime.MinValue );
								request.SetData( "message", chatMessage.ToData() );
							}
							// With no known group the event is skipped and the clock restarted, as
							// if a reply had come back.
							if ( request.GetString( "action" ) == "get_group_messages" && groupId == -1 )
							{
								eventList.Next();
								lastEventTime = DateTime.Now;
								waitingResponse = false;
								return;
							}

							if ( request.ContainsKey( "battleSummary" ) )
							{
								DEBattleSummary battleSummary;

								battleSummary = DEBattleSummary.FromData( request.GetData( "battleSummary" ) );
								if ( battleSummary != null )
								{
									// The recorded summary is rewritten to carry the battle id
									// this client received.
									battleSummary.id = battleId;
									request.SetData( "battleSummary", battleSummary.ToData() );
								}
							}

							serverConnection.Enqueue( request );
							eventList.Next();
							lastEventTime = DateTime.Now;
							waitingResponse = true;
							// Feeds IsDead: if more than 60 seconds pass after this without
							// another send, the client is dead, even while it is still waiting for
							// a reply.
							lastCommandSentTime = DateTime.Now;
						}
					}
				}
			}
		}
		public void ResponseReceived(DEObjectData response)
		{
			if ( response.ContainsKey( "toTime" ) )
			{
				lastToTime = response.GetDate( "toTime" );
			}
			if ( response.ContainsKey( "battleId" ) )
			{
				battleId = response.GetInt( "battleId" );
				DEDebug.Log( "battleId=" + battleId );
			}
			// This reply is parsed as a game state only to read the group fields. The method
			// returns before clearing waitingResponse because SendSetPlayerNameCommand sets it
			// again.
			if ( requestWasRetrieveForEditing )
			{
				DEGameState gameState;

				gameState = DEGameState.FromData( response );
				if ( gameState != null )
				{
					groupId = gameState.groupId;
					groupName = gameState.groupName;
				}

				requestWasRetrieveForEditing = false;
				SendSetPlayerNameCommand();
				return;
			}

			lastEventTime = DateTime.Now;
			waitingResponse = false;
		}
		public void SetGameStateId( int gameStateId )
		{
			this.gameStateId = gameStateId;
		}
		public void SetPlayerKey( string playerKey )
		{
			this.playerKey = playerKey;
		}
		public string GetPlayerKey()
		{
			return playerKey;
		}
		public int GetGameStateId()
		{
			return gameStateId;
		}

		public bool IsDead()
		{
			// A dead client is also reported as done by IsDone.
			return errorState || DateTime.Now.Subtract( lastCommandSentTime ).TotalSeconds > 60.0;
		}

		public int SecondsSinceStarted()
		{
			TimeSpan lifespan;

			lifespan = DateTime.Now.Subtract( startTime );
			// Truncated toward zero, so 12.9 s gives 12.
			return ( int ) lifespan.TotalSeconds;
		}

		public string GetStatusString( bool addTime )
		{
			string text = string.Format( "{0}s {1} ", SecondsSinceStarted().ToString(), GetDeviceIdentifier() );
			// Checks run in the order dead, done, booted, booting. The remaining wait is interval
			// minus elapsed, goes negative once overdue, and is shown only when addTime is true.
			if ( IsDead() )
			{
				text += "* DEAD *";
				return text;
			}
			if ( IsDone() )
			{
				text += "* Done *";
				return text;
			}
			if ( bootProcess.isBootComplete )
			{
				text += status;
				if ( !waitingResponse )
				{
					DERequestEvent requestEvent;

					requestEvent = eventList.PeekNext();
					if ( requestEvent != null )
					{
						TimeSpan difference = DateTime.Now.Subtract( lastEventTime );
						difference = requestEvent.interval.Subtract( difference );
						if ( addTime )
						{
							text += " (w)" + difference.TotalSeconds.ToString( "0.00" );
						}
					}
				}
				return text;
			}
			text += "(booting)";
			return text;
		}
}

public class DEStressTestServerConnection : DEServerConnection
{
	DEStressTestClient stressTestClient;

	public DEStressTestServerConnection(ClientSession clientSession, DEStressTestClient stressTestClient ) : base(clientSession)
	{
		this.stressTestClient = stressTestClient;
	}

	protected override int GetPlayersGameStateId()
	{
		return stressTestClient.GetGameStateId();
	}

	protected override string GetPlayerKey()
	{
		return stressTestClient.GetPlayerKey();
	}
}
