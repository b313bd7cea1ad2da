/*
 * Runs many stress-test clients at once and keeps its settings in PlayerPrefs so they persist
 * between runs. Every intervalToCreateNewDevice seconds, ActivateDevice sizes the client list to
 * maxActiveDevices and puts a new client, named from devicePrefix and the next currentDeviceIndex,
 * into the first empty or finished slot. Update ticks each client that is not done and, at most
 * once a second, writes a summary and every client's status to the log. OnGUI edits the settings
 * and toggles playing, and Main runs the same Start and Update loop directly with a 1 ms sleep
 * between updates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using UnityEngine;

public class StressTester : MonoBehaviour
{
	/// <summary>
	/// Points at the text file the client loads with Resources.Load, which takes the path without
	/// the .txt extension.
	/// </summary>
	public static string dataPath = "../../../gc.unity/Assets/Resources/" + DEStressTestClient.dataFilePath + ".txt";
	public static string serverURL = "http://203.0.113.10/";
	private int maxActiveDevices
	{
		get { return UnityEngine.PlayerPrefs.GetInt( "StressTester_maxActiveDevices", 5 ); }
		set { UnityEngine.PlayerPrefs.SetInt( "StressTester_maxActiveDevices", value ); }
	}
	/// <summary>
	/// Stored so device names keep counting up across runs. The default and OnGUI's lower bound are
	/// both 20000.
	/// </summary>
	private int currentDeviceIndex
	{
		get { return UnityEngine.PlayerPrefs.GetInt( "StressTester_currentDeviceIndex", 20000 ); }
		set { UnityEngine.PlayerPrefs.SetInt( "StressTester_currentDeviceIndex", value ); }
	}
	private float intervalToCreateNewDevice
	{
		get { return UnityEngine.PlayerPrefs.GetFloat( "StressTester_intervalToCreateNewDevice", 5.0f ); }
		set { UnityEngine.PlayerPrefs.SetFloat( "StressTester_intervalToCreateNewDevice", value ); }
	}
	/// <summary>
	/// Seconds a client keeps replaying its event list before it counts as done; DEStressTestClient
	/// reads this value.
	/// </summary>
	public static int sessionLength
	{
		get { return UnityEngine.PlayerPrefs.GetInt( "StressTester_sessionLength", 20000 ); }
		set { UnityEngine.PlayerPrefs.SetInt( "StressTester_sessionLength", value ); }
	}

		bool playing;
		string devicePrefix = "stress_test_device_";
		List< DEStressTestClient > clients = new List< DEStressTestClient >();
		DateTime lastActivation = DateTime.MinValue;
		DateTime lastSummary = DateTime.MinValue;
		Vector2 scrollPosition;

		void Start()
		{
			playing = false;

			// In the stand alone stress tester, we want to continue sending requests no matter what
			Application.runInBackground = true;
		}

		void UpdateActivations()
		{
			// lastActivation starts at MinValue, so the first playing frame activates a device at
			// once. Each call fills at most one slot, so with the defaults of 5 s and 5 devices
			// all slots fill in about 25 s.
			if ( DateTime.Now.Subtract( lastActivation ).TotalSeconds > intervalToCreateNewDevice )
			{
				ActivateDevice();
				lastActivation = DateTime.Now;
			}
		}

		void ActivateDevice()
		{
			while ( clients.Count < maxActiveDevices )
			{
				clients.Add( null );
			}
			// Shrinking drops clients from the end of the list, and Update no longer ticks them.
			while ( clients.Count > 0 && clients.Count > maxActiveDevices )
			{
				clients.RemoveAt( clients.Count -1 );
			}
			for ( int i = 0; i < clients.Count; ++i )
			{
				// A slot is reused once its client is done or dead, and the index moves on each
				// time, so no device name repeats.
				if ( clients[ i ] == null || clients[ i ].IsDone() )
				{
					clients[ i ] = new DEStressTestClient( devicePrefix + currentDeviceIndex );
					++currentDeviceIndex;
					return;
				}
			}
		}

		int CountCurrentlyAliveClients()
		{
			int runningClients = 0;

			for ( int i = 0; i < clients.Count; ++i )
			{
				if ( clients[ i ] != null && !clients[ i ].IsDone() )
				{
					++runningClients;
				}
			}
			return runningClients;
		}

		int CountCurrentlyDeadClients()
		{
			int deadClients = 0;

			for ( int i = 0; i < clients.Count; ++i )
			{
				// IsDone includes IsDead, so every client counted here is also excluded from the
				// alive count.
				if ( clients[ i ] != null && clients[ i ].IsDead() )
				{
					++deadClients;
				}
			}
			return deadClients;
		}

		long CalcAverageLifetimeofAliveClients()
		{
			// Integer average over the clients not yet done, or 0 when there are none.
			int runningClients = 0;
			long totalSeconds = 0;

			for ( int i = 0; i < clients.Count; ++i )
			{
				if ( clients[ i ] != null && !clients[ i ].IsDone() )
				{
					++runningClients;
					totalSeconds += clients[ i ].SecondsSinceStarted();
				}
			}
			if ( runningClients == 0 )
			{
				return 0; 
			}
			return totalSeconds/runningClients;
		}

		string GetSummary()
		{
			return string.Format( "Live={0} Dead={1} Avg.Time={2} currentIndex={3} maxActive={4} sessionLength={5} intervalToCreate={6}",
			                     CountCurrentlyAliveClients().ToString(), CountCurrentlyDeadClients().ToString(), CalcAverageLifetimeofAliveClients().ToString(),
							 		currentDeviceIndex.ToString(), maxActiveDevices.ToString(), sessionLength.ToString(), intervalToCreateNewDevice.ToString()); 
		}

		void UpdateWriteSummary()
		{
			// Logs at most once per second, and adds remaining-wait times only while playing.
			if ( DateTime.Now.Subtract( lastSummary ).TotalSeconds >= 1.0 )
			{
				lastSummary = DateTime.Now;
				Debug.Log( GetSummary() );
				for ( int i = 0; i < clients.Count; ++i )
				{
					if ( clients[ i ] != null )
					{
						Debug.Log( clients[ i ].GetStatusString( playing ) );
					}
				}
			}
		}

		void Update()
		{
			if ( playing )
			{
				UpdateActivations();
				for ( int i = 0; i < clients.Count; ++i )
				{
					if ( clients[ i ] != null && !clients[ i ].IsDone() )
					{
						clients[ i ].Update();
					}
				}
			}
			// Server time and the summary keep updating while paused; only activation and client
			// ticks stop.
			Priralin.ServerTime.Update();
			UpdateWriteSummary();
		}

		public static void Main(string[] args)
		{
			StressTester stressTester = new StressTester();
			stressTester.Start();
			stressTester.playing = true;
			while ( true )
			{
				stressTester.Update();
				System.Threading.Thread.Sleep( 1 );
			}
		}

		void OnGUI()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();

			for ( int i = 0; i < clients.Count; ++i )
			{
				if ( clients[ i ] != null )
				{
					builder.Append( clients[ i ].GetStatusString( playing ) );
					builder.Append( "\n" );
				}
			}

			// Each frame the parsed fields are written back through the PlayerPrefs setters.
			currentDeviceIndex = IntField( "currentDeviceIndex", currentDeviceIndex ); 
			maxActiveDevices =  IntField( "maxActiveDevices", maxActiveDevices ); 
			intervalToCreateNewDevice =  FloatField( "intervalToCreateNewDevice", intervalToCreateNewDevice ); 
			sessionLength =  IntField( "sessionLength (seconds)", sessionLength ); 

			int runningClients = CountCurrentlyAliveClients();
			int deadClients = CountCurrentlyDeadClients();
			GUILayout.Label( "Live clients: " + runningClients );
			GUILayout.Label( "Dead clients: " + deadClients );

			// These clamps run after the fields are read, so the corrected value is stored now and
			// shown next frame. An emptied index field therefore resets to 20000 rather than
			// staying at 0.
			if ( currentDeviceIndex < 20000 )
			{
				currentDeviceIndex = 20000;
			}
			if ( intervalToCreateNewDevice < 0.1f )
			{
				intervalToCreateNewDevice = 0.1f;
			}

			if ( GUILayout.Button( playing ? "pause" : "play" ) )
			{
				playing = !playing;
			}
			scrollPosition = GUILayout.BeginScrollView( scrollPosition, GUILayout.Width( Screen.width ), GUILayout.Height( 500 ) );
			GUILayout.Label( builder.ToString() );
			GUILayout.EndScrollView();
		}

		int IntField( string field, int value )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( field, GUILayout.Width( 200 ) );
			string s = GUILayout.TextField( value.ToString(), GUILayout.Width( 100 ) );
			// TryParse sets value to 0 when the text does not parse, so clearing a field gives 0.
			// Negative entries are then raised to 0 as well.
			int.TryParse( s, out value );
			GUILayout.EndHorizontal();

			if ( value < 0 )
			{
				value = 0;
			}
			return value;
		}

		float FloatField( string field, float value )
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label( field, GUILayout.Width( 200 ) );
			string s = GUILayout.TextField( value.ToString(), GUILayout.Width( 100 ) );
			float.TryParse( s, out value );
			GUILayout.EndHorizontal();

			if ( value < 0 )
			{
				value = 0;
			}
			return value;
		}
}
