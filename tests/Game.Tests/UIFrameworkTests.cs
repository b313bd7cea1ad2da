using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Priralin;
using UnityEngine;
using Xunit;

// The engine stand-in is static (screen, input, player loop): the tests run one at a time.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// The UI framework as the game drives it: definitions from XML (Data/Resources/Tests/TestUI.xml), controls from the
// factory under a UI root and a draw call, frames of the player loop with the stand-in's screen and mouse.
public class UIFrameworkTests : IDisposable
{
	readonly string gameDataPath = Application.dataPath;
	readonly UI ui;
	readonly UIControl_DrawCall drawCall;

	public UIFrameworkTests()
	{
		Application.dataPath = Path.Combine( gameDataPath, "..", "..", "..", "tests", "Game.Tests", "Data" );
		Screen.SetSize( 800, 600 );
		new GameObject( "UISystemRoot" ).AddComponent<UISystemRoot>();
		Assert.True( UISystem.RegisterConfig( "Tests/TestUI" ) );
		ui = new UI();
		drawCall = UISystem.CreateControl<UIControl_DrawCall>( "testDrawCall" );
		ui.Add( drawCall );
	}

	public void Dispose()
	{
		Input.SetMouseButton( 0, false );
		Input.BeginFrame();
		PlayerLoop.Reset();
		Screen.SetSize( 1024, 768 );
		Application.dataPath = gameDataPath;
	}

	// One frame with the mouse at x, y (top-left origin, as the player's script has it).
	void Frame( float x, float y, bool pressed )
	{
		Input.BeginFrame();
		Input.SetMousePosition( new Vector2( x, Screen.height - y ) );
		Input.SetMouseButton( 0, pressed );
		PlayerLoop.Frame( 1f / 60f );
		ui.Update();
	}

	Mesh DrawnMesh()
	{
		ui.Update();
		return drawCall.GetGameObject().GetComponent<MeshFilter>().mesh;
	}

	[Fact]
	public void DerivedControlFromXmlInheritsItsTemplateAndOverridesAChild()
	{
		UIControl_Container derived = UISystem.CreateControl<UIControl_Container>( "smallPanel" );
		UIControl_Container template = UISystem.CreateControl<UIControl_Container>( "panel" );

		Assert.Equal( 2, derived.ChildCount() );
		Assert.NotNull( derived.FindControl<UIControl_Sprite>( "icon" ) );
		UIControl_Label caption = derived.FindControl<UIControl_Label>( "caption" );
		Assert.Equal( "BA", caption.text );
		Assert.Same( UISystem.GetFont( "testFont" ), caption.font );
		Assert.Equal( "AB", template.FindControl<UIControl_Label>( "caption" ).text );
	}

	[Fact]
	public void LayoutFollowsSizesAlignmentAndOffsetsAgainstTheScreen()
	{
		UIControl_Container panel = drawCall.Add( UISystem.CreateControl<UIControl_Container>( "panel" ) );
		UIControl_Container small = drawCall.Add( UISystem.CreateControl<UIControl_Container>( "smallPanel" ) );

		Assert.Equal( new Rect( 390, 420, 400, 150 ), panel.dimensions );
		Assert.Equal( new Rect( 150, 45, 100, 60 ), panel.FindControl<UIControl_Sprite>( "icon" ).dimensions );
		Assert.Equal( new Rect( 290, 225, 300, 150 ), small.dimensions );
		Assert.Equal( new Rect( 112.5f, 45, 75, 60 ), small.FindControl<UIControl_Sprite>( "icon" ).dimensions );

		Screen.SetSize( 1000, 500 );
		ui.Update();
		Assert.Equal( new Rect( 490, 350, 500, 125 ), panel.dimensions );

		// a grid of one row of two cells puts its third child on a row below; a control whose info is not set yet repositions
		UIControl_Grid grid = drawCall.Add( UISystem.CreateControl<UIControl_Grid>( "cells" ) );
		Assert.Equal( new Vector2( 0, 20 ), grid.FindControl<UIControl>( "c" ).position );
		new UIControl_Container().Reposition();
	}

	[Fact]
	public void DrawCallMeshHoldsTheQuadsOfSpriteAndLabel()
	{
		drawCall.Add( UISystem.CreateControl<UIControl_Container>( "panel" ) );

		Mesh mesh = DrawnMesh();

		Assert.Equal( 12, mesh.vertices.Length );
		Assert.Equal( 18, mesh.triangles.Length );
		Assert.Equal( new[] { 0, 2, 1, 1, 2, 3 }, mesh.triangles[ 0..6 ] );
		Assert.Equal( new Vector3( 540, 465, 0 ), mesh.vertices[ 0 ] );
		Assert.Equal( new Vector3( 640, 525, 0 ), mesh.vertices[ 3 ] );
		Assert.Equal( new Vector2( 0.5f, 0.5f ), mesh.uv[ 0 ] );
		Assert.Equal( new Vector2( 0.75f, 0.25f ), mesh.uv[ 3 ] );
		// the glyph 'A' of the 20 px bitmap: 12 px wide, its cell at the top left of the sheet (the atlas' top right quarter)
		Assert.Equal( new Vector3( 390, 420, 0 ), mesh.vertices[ 4 ] );
		Assert.Equal( new Vector3( 402, 440, 0 ), mesh.vertices[ 7 ] );
		Assert.Equal( new Vector2( 0.5f, 1f ), mesh.uv[ 4 ] );
		Assert.Equal( new Vector2( 0.59375f, 0.6875f ), mesh.uv[ 7 ] );
		Assert.Equal( new Vector3( 403, 420, 0 ), mesh.vertices[ 8 ] );
	}

	[Fact]
	public void ButtonClickedWithTheMouseCallsItsHandler()
	{
		UIControl_Button button = drawCall.Add( UISystem.CreateControl<UIControl_Button>( "okButton" ) );
		int clicks = 0;
		button.AddHandler( new UIButtonClickHandler_Delegate( delegate() { clicks++; } ) );

		Frame( 50, 30, true );
		Assert.True( button.FindControl<UIControl_Sprite>( "down" ).visible );
		Assert.False( button.FindControl<UIControl_Sprite>( "normal" ).visible );
		Frame( 50, 30, false );
		for( int i = 0; i < 5; i++ )
		{
			Frame( 50, 30, false );
		}
		Assert.Equal( 1, clicks );
		Assert.True( button.FindControl<UIControl_Sprite>( "normal" ).visible );

		// pressed, then let go outside: no click
		Frame( 50, 30, true );
		Frame( 300, 30, true );
		Frame( 300, 30, false );
		for( int i = 0; i < 5; i++ )
		{
			Frame( 300, 30, false );
		}
		Assert.Equal( 1, clicks );
	}

	[Fact]
	public void ScrollPaneDraggedMovesItsContentWithinItsEnds()
	{
		UIControl_ScrollPane pane = drawCall.Add( UISystem.CreateControl<UIControl_ScrollPane>( "list" ) );
		UIControl content = pane.FindControl<UIControl>( "content" );

		// the first 25 px of a drag only tell it from a tap; it scrolls on the y axis only
		Frame( 200, 250, true );
		Frame( 200, 220, true );
		Frame( 150, 120, true );
		Assert.Equal( new Vector2( 0, -106 ), content.position );

		// let go: it goes on by momentum and stops with the content's bottom at the pane's
		for( int i = 0; i < 60; i++ )
		{
			Frame( 150, 120, false );
		}
		Assert.Equal( new Vector2( 0, -400 ), content.position );

		Frame( 200, 110, true );
		Frame( 200, 140, true );
		Frame( 200, 290, true );
		for( int i = 0; i < 60; i++ )
		{
			Frame( 200, 290, false );
		}
		Assert.Equal( 0, content.position.x );
		Assert.Equal( 0, content.position.y, 1 );

		// content 50 px taller than the pane: it scrolls by those 50 px
		pane.RemoveFromTree();
		UIControl shortContent = drawCall.Add( UISystem.CreateControl<UIControl_ScrollPane>( "shortList" ) ).FindControl<UIControl>( "content" );
		Frame( 200, 250, true );
		Frame( 200, 220, true );
		Frame( 150, 120, true );
		for( int i = 0; i < 60; i++ )
		{
			Frame( 150, 120, false );
		}
		Assert.Equal( -50, shortContent.position.y, 1 );
	}

	[Fact]
	public void ButtonsHeldOneAtATimeAndAutoRepeatFollowTheirOptions()
	{
		UIControl_Button left = drawCall.Add( UISystem.CreateControl<UIControl_Button>( "leftButton" ) );
		UIControl_Button right = drawCall.Add( UISystem.CreateControl<UIControl_Button>( "rightButton" ) );

		// one button held at a time: once the first is let go, the other can be pressed
		Frame( 50, 30, true );
		Assert.True( left.IsPressed() );
		Frame( 50, 30, false );
		Frame( 250, 30, true );
		Assert.True( right.IsPressed() );
		Frame( 250, 30, false );

		// a disabled auto-repeat button held for a second fires nothing (a click counts 0.25 s after another button's)
		UIControl_Button repeat = drawCall.Add( UISystem.CreateControl<UIControl_Button>( "repeatButton" ) );
		int clicks = 0;
		repeat.AddHandler( new UIButtonClickHandler_Delegate( delegate() { clicks++; } ) );
		repeat.enabled = false;
		Thread.Sleep( 300 );
		for( int i = 0; i < 60; i++ )
		{
			Frame( 50, 120, true );
		}
		Assert.Equal( 0, clicks );
	}

	[Fact]
	public void ConfigWithAnXmlDeclarationReadsDecimalPointsInACommaCulture()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo( "de-DE" );
		try
		{
			UIConfig config = UIConfigXMLReader.Load( "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ui><controls><sprite id=\"half\" zOffset=\"0.5\" innerUVs=\"0.25,0,0.75,1\"/></controls></ui>" );
			Assert.Equal( 0.5f, config.controls[ 0 ].zOffset );
			Assert.Equal( new Vector4( 0.25f, 0, 0.75f, 1 ), config.controls[ 0 ].innerUVs );
			// and the sizes: 12.5% of the 800 px screen
			Assert.Equal( 100, drawCall.Add( UISystem.CreateControl<UIControl_Container>( "strip" ) ).width );
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void SpriteGeometryFindsAPointByIdOnlyWhileItHoldsIt()
	{
		UISpriteGeometryData geometry = new UISpriteGeometryData();
		Assert.Null( geometry.GetPointById( "tip" ) );
		UISprite3DPoint tip = new UISprite3DPoint();
		tip.id = "tip";
		geometry.Add( tip );
		Assert.Same( tip, geometry.GetPointById( "tip" ) );
		geometry.DeletePointByIndex( 0 );
		Assert.Null( geometry.GetPointById( "tip" ) );
	}

	[Fact]
	public void LabelTextIsMeasuredAndWrappedWithTheBitmapFontOfItsSize()
	{
		UIControl_Container panel = drawCall.Add( UISystem.CreateControl<UIControl_Container>( "panel" ) );
		UIControl_Label caption = panel.FindControl<UIControl_Label>( "caption" );
		caption.text = "BAB";
		Assert.Equal( 31, caption.width );
		Assert.Equal( 22, caption.height );
		panel.RemoveFromTree();

		// fontSize 10 takes the 10 px bitmap; "AB BA AB BA" breaks before the last word in 50 px, each line centred
		UIControl_Label text = drawCall.Add( UISystem.CreateControl<UIControl_Container>( "note" ) ).FindControl<UIControl_Label>( "text" );
		Assert.Equal( new Rect( 0, 0, 50, 24 ), text.dimensions );
		Mesh mesh = DrawnMesh();
		Assert.Equal( new Vector3( 6, 0, 0 ), mesh.vertices[ 0 ] );
		Assert.Equal( new Vector3( 20, 12, 0 ), mesh.vertices[ 32 ] );
		Assert.Equal( new Vector3( 23, 22, 0 ), mesh.vertices[ 35 ] );
		Assert.Equal( new Vector2( 0.078125f, 1 ), mesh.uv[ 32 ] );
		Assert.Equal( new Vector2( 0.1015625f, 0.84375f ), mesh.uv[ 35 ] );
	}
}
