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

	// The server stand-in, once it listens.
	public static GameProcess Server()
	{
		GameProcess server = new GameProcess( "GameServer", "", null );
		server.WaitFor( l => l.StartsWith( "GameServer: listening" ) );
		return server;
	}

	// The game in the player, fed its script through standard input; dataDir keeps its PlayerPrefs between starts.
	public static GameProcess Game( string dataDir )
	{
		return new GameProcess( "UnityPlayer", "--script -", dataDir );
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
