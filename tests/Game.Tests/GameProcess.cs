using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

// Runs the player or the server stand-in as the README starts them, each with its own data folder, and reads what they print.
public sealed class GameProcess : IDisposable
{
	public static readonly string Root = FindRoot();

	readonly Process process;
	readonly List<string> lines = new List<string>();

	GameProcess( string project, string arguments, string dataDir )
	{
		string dll = Path.Combine( Root, "stubs", project, "bin", Configuration(), "net10.0", project + ".dll" );
		ProcessStartInfo info = new ProcessStartInfo( "dotnet", "\"" + dll + "\" " + arguments );
		info.RedirectStandardInput = true;
		info.RedirectStandardOutput = true;
		info.RedirectStandardError = true;
		info.UseShellExecute = false;
		info.WorkingDirectory = Root;
		if( dataDir != null )
		{
			info.Environment[ "GAME_DATA_DIR" ] = dataDir;
		}
		process = Process.Start( info );
		process.OutputDataReceived += ( s, e ) => { if( e.Data != null ) lock( lines ) lines.Add( e.Data ); };
		process.ErrorDataReceived += ( s, e ) => { if( e.Data != null ) lock( lines ) lines.Add( e.Data ); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
	}

	// The server stand-in, once it listens and has answered each command typed on its input (e.g. "buildinfo 154").
	public static GameProcess Server( params string[] commands )
	{
		GameProcess server = new GameProcess( "GameServer", "", null );
		server.WaitFor( l => l.StartsWith( "GameServer: listening" ) );
		foreach( string command in commands )
		{
			int answers = server.Count( l => l.StartsWith( "GameServer: " ) );
			server.Send( command );
			server.WaitFor( l => server.Count( m => m.StartsWith( "GameServer: " ) ) > answers );
		}
		return server;
	}

	// The game in the player, fed its script through standard input; dataDir keeps its PlayerPrefs between starts;
	// options: more of the player's command line (e.g. "--build 153").
	public static GameProcess Game( string dataDir, string options = "" )
	{
		return new GameProcess( "UnityPlayer", ( "--script - " + options ).Trim(), dataDir );
	}

	// The stand-alone stress tester (StressTester.Main) as the README starts it; its settings are the PlayerPrefs of dataDir.
	public static GameProcess StressTest( string dataDir )
	{
		return new GameProcess( "StressTester", "", dataDir );
	}

	public static string NewDataDir()
	{
		string dir = Path.Combine( Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString( "N" ) );
		Directory.CreateDirectory( dir );
		return dir;
	}

	public void Send( string command )
	{
		process.StandardInput.WriteLine( command );
		process.StandardInput.Flush();
	}

	public string[] Printed()
	{
		lock( lines )
		{
			return lines.ToArray();
		}
	}

	// Waits until a line printed matches; returns it.
	public string WaitFor( Func<string, bool> match, int seconds = 60 )
	{
		Stopwatch clock = Stopwatch.StartNew();
		while( clock.Elapsed.TotalSeconds < seconds )
		{
			string found = Printed().FirstOrDefault( match );
			if( found != null )
			{
				return found;
			}
			if( process.HasExited )
			{
				Thread.Sleep( 200 );
				found = Printed().FirstOrDefault( match );
				if( found != null )
				{
					return found;
				}
				break;
			}
			Thread.Sleep( 50 );
		}
		throw new TimeoutException( "Waited in vain; it printed:\n" + string.Join( "\n", Printed().TakeLast( 60 ) ) );
	}

	// Counts the lines printed so far that match.
	public int Count( Func<string, bool> match )
	{
		return Printed().Count( match );
	}

	// The controls on screen now: the lines of one dump ("id x,y wxh [sprite] "text"").
	public string[] Screen()
	{
		int before = Count( l => l == "end of screen" );
		Send( "dump" );
		Stopwatch clock = Stopwatch.StartNew();
		while( Count( l => l == "end of screen" ) == before )
		{
			if( clock.Elapsed.TotalSeconds > 30 || process.HasExited )
			{
				throw new TimeoutException( "No dump came; it printed:\n" + string.Join( "\n", Printed().TakeLast( 60 ) ) );
			}
			Thread.Sleep( 20 );
		}
		string[] all = Printed();
		int end = Array.FindLastIndex( all, l => l == "end of screen" );
		int start = Array.FindLastIndex( all, end - 1, l => l == "end of screen" ) + 1;
		return all.Skip( start ).Take( end - start ).Where( l => Control( l ) != null ).ToArray();
	}

	// Dumps until a control line matches, and returns it.
	public string WaitForScreen( Func<string, bool> match, int seconds = 60 )
	{
		Stopwatch clock = Stopwatch.StartNew();
		string[] screen;
		do
		{
			screen = Screen();
			string found = screen.FirstOrDefault( match );
			if( found != null )
			{
				return found;
			}
			Thread.Sleep( 200 );
		}
		while( clock.Elapsed.TotalSeconds < seconds );
		throw new TimeoutException( "Not on screen; the screen was:\n" + string.Join( "\n", screen ) );
	}

	// Clicks the centre of a control line of a dump, then lets the game take it.
	public void ClickLine( string line )
	{
		float[] r = Control( line );
		Send( string.Format( System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", r[ 0 ] + r[ 2 ] / 2, r[ 1 ] + r[ 3 ] / 2 ) );
		Send( "wait 20" );
	}

	// Clicks the first control on screen whose line matches.
	public void Click( Func<string, bool> match )
	{
		ClickLine( WaitForScreen( match ) );
	}

	// A new player's first start: the name window takes the name, and Continue leads to the town.
	public void EnterName( string name )
	{
		WaitForScreen( l => l.StartsWith( "dataEntryPage " ) );
		Send( "type " + name );
		WaitForScreen( l => l.StartsWith( "input " ) && l.EndsWith( "\"" + name + "\"" ) );
		Click( l => l.StartsWith( "createButton " ) );
		WaitForScreen( l => l.StartsWith( "playerName " ) && l.EndsWith( "\"" + name + "\"" ) );
	}

	// x, y, width, height of a control line, or null for another line.
	public static float[] Control( string line )
	{
		System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match( line, @"^(\S+) (-?[\d.]+),(-?[\d.]+) ([\d.]+)x([\d.]+)" );
		if( !m.Success )
		{
			return null;
		}
		return Enumerable.Range( 2, 4 ).Select( i => float.Parse( m.Groups[ i ].Value, System.Globalization.CultureInfo.InvariantCulture ) ).ToArray();
	}

	public bool WaitForExit( int seconds = 30 )
	{
		return process.WaitForExit( seconds * 1000 );
	}

	public void Dispose()
	{
		if( !process.HasExited )
		{
			process.Kill( true );
			process.WaitForExit( 5000 );
		}
		process.Dispose();
	}

	static string Configuration()
	{
		return Path.GetFileName( Path.GetDirectoryName( Path.GetDirectoryName( typeof( GameProcess ).Assembly.Location ) ) );
	}

	static string FindRoot()
	{
		string dir = AppContext.BaseDirectory;
		while( dir != null && !File.Exists( Path.Combine( dir, "Game.csproj" ) ) )
		{
			dir = Path.GetDirectoryName( dir );
		}
		return dir;
	}
}
