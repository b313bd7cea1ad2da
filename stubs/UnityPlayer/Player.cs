// Stand-in for the Unity player (UnityPlayer): the host. It makes the objects the game's scene holds, runs the frames at 60 per
// second (Update/LateUpdate, then OnGUI) and feeds the input of a script.
//
// Script commands, one a line (coordinates are screen pixels, origin top-left):
//   wait N                  let N frames go by
//   click X Y               press the left mouse button at X,Y for one frame, release it the next
//   drag X1 Y1 X2 Y2 N      press at X1,Y1, move to X2,Y2 over N frames, release
//   key NAME                press the key of that KeyCode name (Return closes the on-screen keyboard)
//   type TEXT               type TEXT (into the on-screen keyboard when it is up)
//   scroll D                turn the mouse wheel by D
//   pause / resume          OnApplicationPause(true / false)
//   dump                    after the next frame, list the visible UI controls ("id x,y wxh [sprite] "text"") and the GUI
//                           controls drawn in it, then "end of screen"
//   quit                    OnApplicationQuit, then exit
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;

public class Player
{
    const float FrameTime = 1f / 60f;

    bool dumpRequested;
    bool quitRequested;

    public Player( int width, int height )
    {
        Screen.SetSize( width, height );
    }

    // The scene: the UI root, then the Game object (Awake as they are added, Start on the first frame).
    void CreateScene()
    {
        GameObject uiRoot = new GameObject( "UISystemRoot" );
        uiRoot.AddComponent<UISystemRoot>();
        GameObject game = new GameObject( "Game" );
        game.AddComponent<Game>();
    }

    public void Run( TextReader script, int frames )
    {
        CreateScene();
        IEnumerator<bool> commands = script != null ? Commands( script ) : null;
        Stopwatch clock = Stopwatch.StartNew();
        for( int frame = 0; frames < 0 || frame < frames; frame++ )
        {
            Input.BeginFrame();
            if( commands != null && !commands.MoveNext() )
            {
                commands = null;
            }
            if( quitRequested )
            {
                break;
            }
            PlayerLoop.Frame( FrameTime );
            PlayerLoop.GUI();
            if( dumpRequested )
            {
                Dump();
                dumpRequested = false;
            }
            double wait = ( frame + 1 ) * FrameTime - clock.Elapsed.TotalSeconds;
            if( wait > 0 )
            {
                Thread.Sleep( TimeSpan.FromSeconds( wait ) );
            }
        }
        PlayerLoop.Quit();
    }

    // Reads the script as the frames go: each step applies a command's input for one frame.
    // A script on standard input is read on a thread of its own, so the frames go on while no command has come.
    IEnumerator<bool> Commands( TextReader script )
    {
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread( () =>
        {
            string read;
            while( ( read = script.ReadLine() ) != null )
            {
                lines.Add( read );
            }
            lines.CompleteAdding();
        } );
        reader.IsBackground = true;
        reader.Start();
        while( !lines.IsCompleted )
        {
            string line;
            if( !lines.TryTake( out line ) )
            {
                yield return true;
                continue;
            }
            string[] a = line.Trim().Split( ' ', 2 );
            string rest = a.Length > 1 ? a[ 1 ] : string.Empty;
            float[] n = a[ 0 ] == "type" || a[ 0 ] == "key" ? null : Numbers( rest );
            switch( a[ 0 ] )
            {
                case "":
                    break;
                case "wait":
                    for( int i = 0; i < n[ 0 ]; i++ )
                    {
                        yield return true;
                    }
                    break;
                case "click":
                    MoveMouse( n[ 0 ], n[ 1 ] );
                    Input.SetMouseButton( 0, true );
                    yield return true;
                    Input.SetMouseButton( 0, false );
                    yield return true;
                    break;
                case "drag":
                    MoveMouse( n[ 0 ], n[ 1 ] );
                    Input.SetMouseButton( 0, true );
                    yield return true;
                    for( int i = 1; i <= n[ 4 ]; i++ )
                    {
                        MoveMouse( n[ 0 ] + ( n[ 2 ] - n[ 0 ] ) * i / n[ 4 ], n[ 1 ] + ( n[ 3 ] - n[ 1 ] ) * i / n[ 4 ] );
                        yield return true;
                    }
                    Input.SetMouseButton( 0, false );
                    yield return true;
                    break;
                case "key":
                    Input.PressKey( (KeyCode)Enum.Parse( typeof( KeyCode ), rest.Trim() ) );
                    yield return true;
                    break;
                case "type":
                    Input.TypeText( rest );
                    yield return true;
                    break;
                case "scroll":
                    Input.Scroll( n[ 0 ] );
                    yield return true;
                    break;
                case "pause":
                    PlayerLoop.Pause( true );
                    break;
                case "resume":
                    PlayerLoop.Pause( false );
                    break;
                case "dump":
                    dumpRequested = true;
                    yield return true;
                    break;
                case "quit":
                    quitRequested = true;
                    yield return true;
                    break;
                default:
                    throw new FormatException( "Unknown script command: " + line );
            }
        }
    }

    static float[] Numbers( string s )
    {
        string[] parts = s.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
        float[] n = new float[ parts.Length ];
        for( int i = 0; i < parts.Length; i++ )
        {
            n[ i ] = float.Parse( parts[ i ], CultureInfo.InvariantCulture );
        }
        return n;
    }

    // Script coordinates have their origin top-left; Unity's mouse has it bottom-left.
    static void MoveMouse( float x, float y )
    {
        Input.SetMousePosition( new Vector2( x, Screen.height - y ) );
    }

    // Each visible control of the game's UI: id, screen rect, [sprite] and "text", then the GUI controls of the frame.
    void Dump()
    {
        if( Game.uiDrawCall != null )
        {
            Game.uiDrawCall.Accept( new ControlPrinter() );
        }
        foreach( GUI.Control c in GUI.drawn )
        {
            Console.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0} \"{1}\" {2},{3} {4}x{5}", c.kind, c.text, c.rect.x, c.rect.y, c.rect.width, c.rect.height ) );
        }
        Console.WriteLine( "end of screen" );
    }

    class ControlPrinter : UIControlVisitor
    {
        public VisitResult Visit( UIControl c, int depth )
        {
            if( !c.visible )
            {
                return VisitResult.SkipBranch;
            }
            Rect r = c.ComputeScreenRect();
            string line = string.Format( CultureInfo.InvariantCulture, "{0} {1},{2} {3}x{4}", c.id, Math.Round( r.x ), Math.Round( r.y ), Math.Round( r.width ), Math.Round( r.height ) );
            if( c is UIControl_Sprite && !string.IsNullOrEmpty( c.info.spriteId ) )
            {
                line += " [" + c.info.spriteId + "]";
            }
            if( c is UIControl_Label )
            {
                line += " \"" + ( (UIControl_Label)c ).text + "\"";
            }
            Console.WriteLine( line );
            return VisitResult.Continue;
        }
    }
}
