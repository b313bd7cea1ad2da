using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Issue 9, jobs 3 and 9: buying crystals from the shop against the billing stand-in, and the stand-alone stress tester
// replaying the recorded session against the server stand-in.
public class ExtrasPurchaseTests
{
	[Fact]
	public void CrystalPageShowsStorePricesAnOrderStaysUnpaidAndAPurchaseTheStoreDidNotSignIsRefused()
	{
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess game = GameProcess.Game( GameProcess.NewDataDir() ) )
		{
			game.EnterName( "Buyer" );
			game.Click( l => l.StartsWith( "premiumCurrencyButton " ) );
			game.WaitForScreen( l => l.StartsWith( "upperText " ) && l.EndsWith( "\"4.99\"" ) );
			string[] page = game.Screen();
			for( int i = 0; i < 5; i++ )
			{
				int icon = Array.FindIndex( page, l => l.EndsWith( "[icon_crystals_iap_" + i + "]" ) );
				Assert.EndsWith( "\"" + i + ".99\"", page[ icon + 1 ] );
			}

			// the billing stand-in answers unpaid: no command reaches the server, the crystals stay
			game.ClickLine( page.First( l => l.EndsWith( "[icon_crystals_iap_0]" ) ) );
			game.WaitFor( l => l.Contains( "purchase of com.renroza.dark.iap_0 failed: Payment cancelled" ) );
			game.Click( l => l.EndsWith( "[icon_back]" ) );
			game.Click( l => l.EndsWith( "[icon_close]" ) );
			game.WaitForScreen( l => l.StartsWith( "premiumCurrencyButton " ) );
			Assert.EndsWith( "\"500\"", game.Screen().SkipWhile( l => !l.StartsWith( "premiumCurrencyButton " ) ).First( l => l.StartsWith( "text " ) ) );
			Assert.Equal( 0, server.Count( l => l.Contains( "inAppPurchase" ) ) );
		}

		// behind the check: a paid purchase that this test makes itself (the stand-in never pays), signed by a key that is not
		// the store's, is delivered once as "inAppPurchase", and the town refuses it as it refuses a forged product
		Middleware.InitSpreadsheetSystem();
		Priralin.UIText.Init( Priralin.Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), DELanguageSetting.CurrentLanguageId );
		DEGameState world = DEGameState.FromData( DEDefaultGameState.Create().ToData() );
		int runes = world.runes;
		GameInAppPurchaseManager.Init();
		StorePurchase paid = new StorePurchase();
		paid.productId = "com.renroza.dark.iap_1";
		paid.orderId = "GPA.1234";
		string purchaseData = "{\"orderId\":\"GPA.1234\",\"productId\":\"com.renroza.dark.iap_1\"}";
		using( System.Security.Cryptography.RSA key = System.Security.Cryptography.RSA.Create( 2048 ) )
		{
			string signature = Convert.ToBase64String( key.SignData( System.Text.Encoding.UTF8.GetBytes( purchaseData ), System.Security.Cryptography.HashAlgorithmName.SHA1, System.Security.Cryptography.RSASignaturePadding.Pkcs1 ) );
			paid.receipt = Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( System.Text.Json.JsonSerializer.Serialize( new { purchaseData, signature } ) ) );
		}
		object billing = typeof( InAppPurchaseManager_Store ).GetField( "billing", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( InAppPurchaseManager.Get() );
		( (Action<StorePurchase>)typeof( StoreBilling ).GetField( "purchaseSucceededEvent", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( billing ) )( paid );

		List<DEObjectData> sent = new List<DEObjectData>();
		GameInAppPurchaseManager.UpdateDeliverItems( world, ( m, flush ) => { sent.Add( m ); return true; } );
		DEObjectData purchase = Assert.Single( sent );
		Assert.Equal( "inAppPurchase", purchase.GetString( "id" ) );
		Assert.Equal( "GPA.1234", purchase.GetString( "orderId" ) );
		DEObjectData forged = purchase.GetCopy();
		forged.SetString( "productId", "com.renroza.dark.iap_4" );
		Assert.False( world.ProcessMessage( forged ) );
		Assert.False( world.ProcessMessage( purchase ) );
		Assert.Equal( runes, world.runes );
	}

	[Fact]
	public void StressTesterBootsNewDevicesThatReplayTheRecordingUntilTheirSessionEnds()
	{
		string[] settings = { "StressTester_sessionLength\ti\t1", "StressTester_maxActiveDevices\ti\t1", "StressTester_intervalToCreateNewDevice\tf\t0.5" };
		string dir = GameProcess.NewDataDir();
		File.WriteAllLines( Path.Combine( dir, "PlayerPrefs.txt" ), settings );

		// started before the server: its device reports that the server can't be reached, is dead, and the tester boots the next in its place
		string earlyDir = GameProcess.NewDataDir();
		File.WriteAllLines( Path.Combine( earlyDir, "PlayerPrefs.txt" ), settings );
		using( GameProcess early = GameProcess.StressTest( earlyDir ) )
		{
			early.WaitFor( l => l.EndsWith( "Stress test client error: error: unable_to_reach_server" ) );
			early.WaitFor( l => l.StartsWith( "Live=" ) && !l.Contains( " currentIndex=20001 " ) );
		}
		using( GameProcess server = GameProcess.Server() )
		using( GameProcess tester = GameProcess.StressTest( dir ) )
		{
			// one device at a time: the second is only booted once the first has replayed the session and its length has passed
			tester.WaitFor( l => l.Contains( "s stress_test_device_20000 player_name_available" ) );
			tester.WaitFor( l => l.StartsWith( "Live=1 Dead=0 " ) && l.Contains( " currentIndex=20002 " ), 90 );
			tester.WaitFor( l => l.Contains( "s stress_test_device_20001 " ) );
			server.WaitFor( l => l.StartsWith( "GameServer: POST new_game world 2 " ) );
			Assert.True( server.Count( l => l.StartsWith( "GameServer: POST player_name_available " ) ) >= 1 );
		}
	}
}
