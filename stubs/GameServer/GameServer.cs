// The game server stand-in (a plain server that lets the client run, not the product's server): the HTTP side.
// GET /game.aspx?lb_cmd=get names this server; POST /game.aspx carries DEObjectData bytes: the ClientSession handshake
// (the client's RSA key, then its RC4 secret under the server's RSA key) and then the requests, RC4 both ways.
// GET /buildinfo answers the latest build's number ("build=N;", the command "buildinfo N"), not found while none is set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Priralin;

public class GameServer
{
    class Session
    {
        public RC4 serverRC4;
        public RC4 clientRC4;
    }

    int port;
    DEObjectData publicRSA;
    RSAParameters privateRSA;
    Dictionary<string, Session> sessions = new Dictionary<string, Session>();
    GameActions actions = new GameActions();

    // The latest build's number that GET /buildinfo answers; 0 while none is set.
    public int latestBuild;

    public GameServer( int port )
    {
        this.port = port;
        RSA.GenerateKeyPair( 1024, out publicRSA, out privateRSA );
    }

    public void Run()
    {
        HttpListener listener = new HttpListener();
        string url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add( url );
        listener.Start();
        Console.WriteLine( "GameServer: listening on " + url + "game.aspx" );
        while( true )
        {
            HttpListenerContext context = listener.GetContext();
            if( context.Request.Url.AbsolutePath == "/buildinfo" && latestBuild > 0 )
            {
                Answer( context, 200, Encoding.UTF8.GetBytes( "build=" + latestBuild + ";" ) );
                Console.WriteLine( "GameServer: GET /buildinfo -> 200 build " + latestBuild );
            }
            else if( context.Request.Url.AbsolutePath != "/game.aspx" )
            {
                Answer( context, 404, Encoding.UTF8.GetBytes( "not found" ) );
                Console.WriteLine( "GameServer: " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> 404" );
            }
            else if( context.Request.HttpMethod == "GET" && context.Request.QueryString[ "lb_cmd" ] == "get" )
            {
                Answer( context, 200, Encoding.UTF8.GetBytes( "127.0.0.1:" + port ) );
                Console.WriteLine( "GameServer: GET lb_cmd=get -> 200" );
            }
            else if( context.Request.HttpMethod == "POST" )
            {
                MemoryStream body = new MemoryStream();
                context.Request.InputStream.CopyTo( body );
                Post( context, DEObjectData.FromBytes( body.ToArray() ) );
            }
            else
            {
                Answer( context, 400, Encoding.UTF8.GetBytes( "bad request" ) );
                Console.WriteLine( "GameServer: " + context.Request.HttpMethod + " /game.aspx -> 400" );
            }
        }
    }

    void Post( HttpListenerContext context, DEObjectData body )
    {
        if( body.ContainsKey( DE.newSessionIdentifier ) )
        {
            // The client's public key: answer the server's RC4 secret, the session id and the server's public key under it.
            string sessionId = RC4.CreateSecret( 32 );
            string serverSecret = RC4.CreateSecret( 204 );
            sessions[ sessionId ] = new Session { serverRC4 = new RC4( serverSecret ) };
            DEObjectData reply = new DEObjectData();
            reply.SetString( "rc4Secret", serverSecret );
            reply.SetString( "sessionId", sessionId );
            reply.SetData( "publicRSA", publicRSA );
            Answer( context, 200, RSA.EncryptToTransferrableData( reply, body.GetData( DE.newSessionIdentifier ) ).ToBytes() );
            Console.WriteLine( "GameServer: POST " + DE.newSessionIdentifier + " world -1 -> 200" );
            return;
        }

        Session session;
        string id = body.GetString( DE.sessionIdIdentifier );
        if( id == null || !sessions.TryGetValue( id, out session ) )
        {
            Answer( context, 400, Encoding.UTF8.GetBytes( "unknown session" ) );
            Console.WriteLine( "GameServer: POST ? world -1 -> unknown session" );
            return;
        }

        if( body.ContainsKey( "____CR-4" ) )
        {
            // The client's RC4 secret, under the server's public key.
            DEObjectData secret = RSA.DecryptFromTransferrableData( body.GetData( "____CR-4" ), privateRSA );
            session.clientRC4 = new RC4( secret.GetString( "rc4Secret" ) );
            DEObjectData reply = new DEObjectData();
            reply.SetString( "status", "ok" );
            Answer( context, 200, reply.ToBytes() );
            Console.WriteLine( "GameServer: POST ____CR-4 world -1 -> ok" );
            return;
        }

        DEObjectData request = session.clientRC4 != null ? session.clientRC4.DecodeWithChecksum( body.GetData( "E" ) ) : null;
        if( request == null )
        {
            Answer( context, 400, Encoding.UTF8.GetBytes( "bad checksum" ) );
            Console.WriteLine( "GameServer: POST ? world -1 -> bad checksum" );
            return;
        }

        string action = request.GetString( "action" );
        string status;
        ServerTime.InitServerDateTime( ServerClock.now );
        DEObjectData response;
        lock( actions )
        {
            response = actions.Handle( action, request, out status );
        }
        int worldId = response != null ? response.GetInt( "worldId", request.GetInt( "playerWorldId", -1 ) ) : request.GetInt( "playerWorldId", -1 );
        if( response == null )
        {
            Answer( context, 400, Encoding.UTF8.GetBytes( status ) );
        }
        else
        {
            Answer( context, 200, session.serverRC4.EncodeWithChecksum( response ).ToBytes() );
        }
        Console.WriteLine( "GameServer: POST " + action + " world " + worldId + " -> " + status );
    }

    // A new group led by the world, between requests (the command "group").
    public int CreateGroup( int leaderWorldId, string groupName )
    {
        lock( actions )
        {
            return actions.CreateGroup( leaderWorldId, groupName, true );
        }
    }

    static void Answer( HttpListenerContext context, int statusCode, byte[] bytes )
    {
        context.Response.StatusCode = statusCode;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write( bytes, 0, bytes.Length );
        context.Response.Close();
    }
}
