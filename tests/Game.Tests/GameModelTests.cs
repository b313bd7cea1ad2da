using System;
using Xunit;

// The game's model through its own code: data written and read back, currency, units' states.
public class GameModelTests
{
	[Fact]
	public void ObjectDataRoundTripsThroughItsBytesAndBase64()
	{
		DEObjectData inner = new DEObjectData();
		inner.SetString( "name", "Übung \u4e16" );
		inner.SetFloat( "speed", 1.5f );
		DEObjectData data = new DEObjectData();
		data.SetInt( "count", -7 );
		data.SetLong( "big", 1L << 40 );
		data.SetBool( "ok", true );
		data.SetVector2( "at", new UnityEngine.Vector2( 3, -4 ) );
		data.SetBytes( "raw", new byte[] { 0, 255, 9 } );
		data.SetDate( "when", new DateTime( 2026, 12, 18, 10, 30, 0 ) );
		data.SetData( "inner", inner );

		foreach( DEObjectData back in new[] { DEObjectData.FromBytes( data.ToBytes() ), DEObjectData.FromString( data.ToString() ) } )
		{
			Assert.Equal( -7, back.GetInt( "count" ) );
			Assert.Equal( 1L << 40, back.GetLong( "big" ) );
			Assert.True( back.GetBool( "ok" ) );
			Assert.Equal( new UnityEngine.Vector2( 3, -4 ), back.GetVector2( "at" ) );
			Assert.Equal( new byte[] { 0, 255, 9 }, back.GetBytes( "raw" ) );
			Assert.Equal( new DateTime( 2026, 12, 18, 10, 30, 0 ), back.GetDate( "when" ) );
			Assert.Equal( "Übung \u4e16", back.GetData( "inner" ).GetString( "name" ) );
			Assert.Equal( 1.5f, back.GetData( "inner" ).GetFloat( "speed" ) );
			Assert.Equal( 42, back.GetInt( "missing", 42 ) );
		}
	}
}
