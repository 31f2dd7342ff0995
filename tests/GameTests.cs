/*
 * Tests that drive PrimitiveMain through Program's scene and commands. xUnit makes a new instance
 * for each test, so the constructor clears the saved prefs, seeds Random, resets the ads flag and
 * captures the console before each one. Launch writes a board and preview into PlayerPrefs, then
 * builds the scene, so the game's own start loads them. The assertions read the board through
 * Program.Piece, the labels through Shown, the prefs, and the printed log of labels, sounds and
 * ads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// PlayerPrefs, Time, Input and the object list are shared statics.
[assembly: CollectionBehavior( DisableTestParallelization = true )]

// Each test drives PrimitiveMain in the start's scene, with its commands and frames.
public class GameTests
{
	/// <summary>
	/// Collects everything printed: label changes, sound and ad logs, and boards. Tests look for
	/// lines such as "Sound: Sound6" in it.
	/// </summary>
	private	StringWriter	m_Output = new StringWriter();

	// Empty cells of the full boards below, none next to another.
	private	static (int, int)[]	s_arrEmpty = { ( 3, 0 ), ( 7, 9 ), ( 5, 5 ), ( 7, 3 ), ( 2, 7 ) };

	// Four clearing moves, one a row: the piece at (7, y) goes to (3, y).
	private	static string[]	s_arrFourMoves = { "0001...0", "........", "2221...2", "........", "3331...3", "........", "4441...4" };

	public GameTests()
	{
		// This writes an empty prefs file, so nothing saved by an earlier test or launch carries
		// over.
		PlayerPrefs.DeleteAll();
		// Seed 1 fixes which types are drawn.
		UnityEngine.Random.InitState( 1 );
		Advertisement.isInitialized = false;
		// Console.SetOut is global, which is one reason the tests must not run in parallel.
		Console.SetOut( m_Output );
	}

	// Saves a board as the game does (row y of arrRow holds x = 0..7, '.' empty), then launches.
	private	static void Launch( string strPrepare, params string[] arrRow )
	{
		string strTable = string.Empty;
		// The table runs column by column, x outer and y inner, 80 entries each ending in '_'. For
		// "0.1....." it starts "0_" for (0, 0), then "-1_" for (0, 1) to (0, 9), and rows not
		// given are empty.
		for ( int x = 0; x < 8; x++ ) {
			for ( int y = 0; y < 10; y++ ) {
				char c = ( y < arrRow.Length ) ? arrRow[y][x] : '.';
				strTable += ( c == '.' ? -1 : c - '0' ) + "_";
			}
		}
		PlayerPrefs.SetString( "ChessTable", strTable );
		PlayerPrefs.SetString( "ChessPrepare", strPrepare );
		Program.BuildScene();
		// Three frames are enough for Awake and Start to load the save.
		Program.RunFrames( 0.1f );
	}

	// A full board with no two neighbours alike, but for the empty cells.
	private	static string[] FullBoard()
	{
		string[] arrRow = new string[10];
		for ( int y = 0; y < 10; y++ ) {
			// Types run 1 to 8 as 1 + (x + 3y) % 8, so neighbours across differ by 1 and
			// neighbours up and down by 3 (mod 8), and none match: (0, 0) is 1, (1, 0) is 2, (0,
			// 1) is 4. Type 0 never appears.
			arrRow[y] = string.Concat( Enumerable.Range( 0, 8 ).Select( x => s_arrEmpty.Contains( ( x, y ) ) ? '.' : (char)( '1' + ( x + 3 * y ) % 8 ) ) );
		}
		return arrRow;
	}

	private	static List<Chess> Pieces()
	{
		List<Chess> arrChess = new List<Chess>();
		foreach ( Transform child in Program.m_pMain.m_ChessParentNode.transform ) {
			arrChess.Add( child.GetComponent<Chess>() );
		}
		return arrChess;
	}

	private	static Chess PieceAt( int x, int y )
	{
		// Single throws if no piece or two pieces claim the cell.
		return Pieces().Single( chess => chess.m_nPosX == x && chess.m_nPosY == y );
	}

	private	static string Shown( string strLabel )
	{
		UILabel label = GameObject.m_arrLive.Select( pObject => pObject.GetComponent<UILabel>() ).Single( found => found != null && found.gameObject.name == strLabel );
		return label.gameObject.activeSelf ? label.text : string.Empty;
	}

	private	static string Score( int n )
	{
		// The score text carries NGUI colour tags around the number.
		return "score: [99FF66]" + n + "[-]";
	}

	/// <summary>
	/// Each click runs its five seconds of frames, enough for a walk and any drop that follows.
	/// </summary>
	private	static void Move( int x1, int y1, int x2, int y2 )
	{
		Program.Command( "click " + x1 + " " + y1 );
		Program.Command( "click " + x2 + " " + y2 );
	}

	[Fact]
	public void LaunchInitialisesAdsShowsRecordAndDropsFivePieces()
	{
		PlayerPrefs.SetInt( "Record", 7 );
		Program.BuildScene();
		Program.Command( "wait 5" );

		Assert.True( Advertisement.isInitialized );
		Assert.Equal( 5, Program.Preview().Length );
		Assert.Equal( "record: [99FF66]7[-]", Shown( "Record" ) );
		Assert.Equal( Score( 0 ), Shown( "Score" ) );
		Assert.Equal( 5, Pieces().Count );
		// PlayTimes counts from 1 on prefs that were cleared.
		Assert.Equal( 1, PlayerPrefs.GetInt( "PlayTimes" ) );
	}

	[Fact]
	public void DropPlacesThePreviewOneAtATimeThenDrawsAndSaves()
	{
		Program.BuildScene();
		Program.RunFrames( 0.1f );
		int[] arrPreview = Program.Preview();

		// With 0.1 s already run, one piece is out after 0.5 s in all, and a second one only about
		// 0.35 s later.
		Program.RunFrames( 0.4f );
		Assert.Single( Pieces() );
		Program.RunFrames( 0.35f );
		Assert.Equal( 2, Pieces().Count );
		Program.Command( "wait 5" );

		// Every cell is scanned; the placed types must equal the earlier preview as a multiset.
		int[] arrTypes = Enumerable.Range( 0, 80 ).Select( n => Program.Piece( n % 8, n / 8 ) ).Where( n => n >= 0 ).ToArray();
		Assert.Equal( arrPreview.OrderBy( n => n ), arrTypes.OrderBy( n => n ) );
		Assert.NotEqual( arrPreview, Program.Preview() );
		// Empty cells save as "-1", and the final '_' leaves a trailing empty entry, so both are
		// excluded from the count.
		Assert.Equal( 5, PlayerPrefs.GetString( "ChessTable" ).Split( '_' ).Count( str => str != string.Empty && str != "-1" ) );
		Assert.Equal( string.Concat( Program.Preview().Select( n => n + "_" ) ), PlayerPrefs.GetString( "ChessPrepare" ) );
	}

	[Fact]
	public void ClickPicksAPieceThatJumpsAndASecondClickDropsThePick()
	{
		Launch( "1_1_1_1_1_", "0.1....." );

		Program.Command( "click 0 0" );
		Assert.True( PieceAt( 0, 0 ).transform.position.y > 0.1f );

		Program.Command( "click 0 0" );
		// Clicking the picked piece again drops the pick, and the piece snaps back to exactly
		// 0.05.
		Assert.Equal( 0.05f, PieceAt( 0, 0 ).transform.position.y );
		Program.Command( "click 2 0" );
		// With no pick, the click on (2, 0) only picks, so nothing moves and no new pieces come.
		Assert.Equal( 0, Program.Piece( 0, 0 ) );
		Assert.Equal( 1, Program.Piece( 2, 0 ) );
		Assert.Equal( 2, Pieces().Count );
	}

	[Fact]
	public void SwapWalksBothPiecesAlongTheFreePathInOppositeDirections()
	{
		// (0, 0) holds 0, (1, 0) holds 2 and (1, 1) holds 1; with (1, 0) taken, the only shortest
		// path runs through (0, 1).
		Launch( "1_1_1_1_1_", "02......", ".1......" );

		Program.Command( "click 0 0" );
		// Only 0.1 s of frames, so both pieces are still walking when they are looked at.
		Program.Command( "click 1 1", 0.1f );
		// The only free path is (0, 0), (0, 1), (1, 1): the picked piece heads up, the target left.
		Vector3 posPicked = PieceAt( 1, 1 ).transform.position;
		Vector3 posTarget = PieceAt( 0, 0 ).transform.position;
		// The picked piece already has its new cell (1, 1) but stands in column 0 (x = -14),
		// moving up in z; the target stands in row 1 (z = -14), left of column 1's centre at -10.
		Assert.True( posPicked.x == -14f && posPicked.z > -18f );
		Assert.True( posTarget.z == -14f && posTarget.x < -10f );

		Program.Command( "wait 1" );
		Assert.Equal( 1, Program.Piece( 0, 0 ) );
		Assert.Equal( 0, Program.Piece( 1, 1 ) );
		// Settled, it stands at the centre of cell (0, 0) at board height.
		Assert.Equal( new Vector3( -14f, 0.05f, -18f ), PieceAt( 0, 0 ).transform.position );
	}

	[Fact]
	public void ClickOnAnEmptyCellDropsThePickWithTheMissSound()
	{
		Launch( "1_1_1_1_1_", "0.1....." );

		Program.Command( "click 0 0" );
		// Clicking the empty (1, 0) with a pick plays clip 6.
		Program.Command( "click 1 0" );
		Assert.Contains( "Sound: Sound6", m_Output.ToString() );
		Assert.Equal( 0.05f, PieceAt( 0, 0 ).transform.position.y );

		// The next click picks again rather than naming a target, and nothing moves or drops.
		Program.Command( "click 2 0" );
		Assert.Equal( 0, Program.Piece( 0, 0 ) );
		Assert.Equal( 2, Pieces().Count );
	}

	[Fact]
	public void TargetWalledInGivesNoSwapAndTheMissSound()
	{
		// The 1 at (1, 0) and the 2 at (0, 1) wall in (0, 0), so the 3 picked at (5, 5) has no
		// path to it.
		Launch( "1_1_1_1_1_", "01......", "2.......", "........", "........", "........", ".....3.." );

		Move( 5, 5, 0, 0 );

		Assert.Contains( "Sound: Sound6", m_Output.ToString() );
		Assert.Equal( 0, Program.Piece( 0, 0 ) );
		Assert.Equal( 3, Program.Piece( 5, 5 ) );
		Assert.Equal( 4, Pieces().Count );
	}

	[Fact]
	public void ClearingMovesScoreWithComboGreatAndPerfect()
	{
		// Row 0 "0001...0": moving the 0 at (7, 0) onto the 1 at (3, 0) makes four 0s in a row,
		// and each later row repeats this with its own type. The expected totals 4, 8, 14, 22 mean
		// the four moves add 4, 4, 6 and 8.
		Launch( "1_1_1_1_1_", s_arrFourMoves );

		Move( 7, 0, 3, 0 );
		Assert.Equal( Score( 4 ), Shown( "Score" ) );
		Assert.Equal( "record: [99FF66]4[-]", Shown( "Record" ) );
		Assert.Contains( "Sound: Sound3", m_Output.ToString() );
		// A first clear shows no combo.
		Assert.DoesNotContain( "Combo:", m_Output.ToString() );
		Assert.True( Enumerable.Range( 0, 4 ).All( x => Program.Piece( x, 0 ) < 0 ) );

		Move( 7, 2, 3, 2 );
		Assert.Equal( Score( 8 ), Shown( "Score" ) );
		Assert.Contains( "Combo: 2 Combo", m_Output.ToString() );
		Assert.Contains( "Combo: (hidden)", m_Output.ToString() );

		Move( 7, 4, 3, 4 );
		Assert.Equal( Score( 14 ), Shown( "Score" ) );
		Assert.Contains( "Great: Great", m_Output.ToString() );
		Assert.Contains( "Sound: Sound1", m_Output.ToString() );

		Move( 7, 6, 3, 6 );
		Assert.Equal( Score( 22 ), Shown( "Score" ) );
		Assert.Contains( "Perfect: Perfect", m_Output.ToString() );
		Assert.Contains( "AddPoint: +4", m_Output.ToString() );
		Assert.Contains( "Sound: Sound2", m_Output.ToString() );
		// Only the four swapped-out 1s are left at (7, y): a clear brings no drop.
		Assert.Equal( 4, Pieces().Count );
	}

	[Fact]
	public void GroupsOfFiveSixAndNineScoreTheirBonus()
	{
		// The first move makes five 0s in row 0 (+7). The second makes six 2s at x 0 to 5 in row 2
		// (+12). The third moves (7, 6) to (3, 4), making seven 3s in row 4 that join the two at
		// (0, 5) and (1, 5), nine in all (+17).
		Launch( "1_1_1_1_1_", "00100..0", "........", "221222.2", "........", "3331333.", "33......", ".......3" );

		Move( 7, 0, 2, 0 );
		Assert.Equal( Score( 7 ), Shown( "Score" ) );
		Assert.Contains( "Great: Great", m_Output.ToString() );
		Assert.Contains( "Point: 5", m_Output.ToString() );

		Move( 7, 2, 2, 2 );
		Assert.Equal( Score( 19 ), Shown( "Score" ) );
		Assert.Contains( "AddPoint: +6", m_Output.ToString() );

		// The Perfect bonus stops at 8.
		Move( 7, 6, 3, 4 );
		Assert.Equal( Score( 36 ), Shown( "Score" ) );
		// Nine pieces, yet the bonus shown is +8.
		Assert.Contains( "AddPoint: +8", m_Output.ToString() );
	}

	[Fact]
	public void SwapThatClearsNothingBringsTheNextFivePieces()
	{
		// Preview types 4 to 8 differ from the board's 0, 1 and 2, so a new piece can only have
		// come from the drop.
		Launch( "4_5_6_7_8_", "02......", ".1......" );

		Move( 0, 0, 1, 1 );

		// 3 on the board plus 5 dropped.
		Assert.Equal( 8, Pieces().Count );
		Assert.Equal( new[] { 0, 1, 2, 4, 5, 6, 7, 8 }, Pieces().Select( chess => Program.Piece( chess.m_nPosX, chess.m_nPosY ) ).Distinct().OrderBy( n => n ) );
	}

	[Fact]
	public void DroppedGroupClearsWithoutScoreAndShowsAutoRemove()
	{
		string[] arrRow = FullBoard();
		// (3, 0) is empty in FullBoard, so a dropped 0 landing there makes four 0s with the three
		// set here.
		arrRow[0] = "000" + arrRow[0].Substring( 3 );
		Launch( "0_0_0_0_0_", arrRow );

		// The swap clears nothing, so five 0s drop into the five empty cells. 75 + 5 = 80, and the
		// four cleared 0s leave 76.
		Move( 4, 8, 5, 8 );

		Assert.True( Enumerable.Range( 0, 4 ).All( x => Program.Piece( x, 0 ) < 0 ) );
		Assert.Equal( 76, Pieces().Count );
		Assert.Equal( Score( 0 ), Shown( "Score" ) );
		Assert.Contains( "Sound: Sound4", m_Output.ToString() );
		Assert.Equal( "AutoRemove", Shown( "Message" ) );
	}

	[Fact]
	public void FullBoardEndsTheRoundSavesScoreShowsAnAdAndRestarts()
	{
		PlayerPrefs.SetInt( "Score", 9 );
		PlayerPrefs.SetInt( "Record", 20 );
		PlayerPrefs.SetInt( "PlayTimes", 14 );
		Launch( "1_2_3_4_5_", FullBoard() );
		Assert.Equal( Score( 9 ), Shown( "Score" ) );
		// Deleted so that the 9 checked below must be saved again when the round ends.
		PlayerPrefs.DeleteKey( "Score" );

		// The five dropped pieces fill the last five empty cells, and a full board ends the round.
		Move( 4, 8, 5, 8 );

		Assert.Equal( 9, PlayerPrefs.GetInt( "Score" ) );
		// 9 did not beat the record of 20, so the record stays.
		Assert.Equal( 20, PlayerPrefs.GetInt( "Record" ) );
		Assert.Contains( "Advertisement: rewardedVideo shown", m_Output.ToString() );
		Assert.Equal( Score( 0 ), Shown( "Score" ) );
		Assert.Equal( 5, Pieces().Count );
		Assert.Equal( 5, PlayerPrefs.GetString( "ChessTable" ).Split( '_' ).Count( str => str != string.Empty && str != "-1" ) );
		// The new round counts PlayTimes from 1 again.
		Assert.Equal( 1, PlayerPrefs.GetInt( "PlayTimes" ) );
	}

	[Fact]
	public void NewLaunchRestoresBoardPreviewScoreAndCombo()
	{
		Launch( "1_2_3_0_8_", s_arrFourMoves );
		Move( 7, 0, 3, 0 );
		string strBoard = Program.Board();
		Program.Command( "quit" );

		// PlayerPrefs is not cleared here, so the new scene loads what quit saved.
		Program.BuildScene();
		Program.Command( "wait 1" );
		Assert.Equal( strBoard, Program.Board() );
		Assert.Equal( new[] { 1, 2, 3, 0, 8 }, Program.Preview() );
		Assert.Equal( Score( 4 ), Shown( "Score" ) );

		Move( 7, 2, 3, 2 );
		// The combo count survives the relaunch: the next clear is the second one.
		Assert.Contains( "Combo: 2 Combo", m_Output.ToString() );
	}

	[Fact]
	public void MenuStopsPlayAndItsButtonsResumeShowHowGoBackAndRestart()
	{
		Program.BuildScene();
		// The menu opens at once, and no pieces drop during the five seconds it is shown.
		Program.Command( "esc" );
		Assert.Equal( "resume | how | restart", Shown( "Menu" ) );
		Assert.Empty( Pieces() );

		Program.Command( "how" );
		// Escape leaves the help panel shown.
		Program.Command( "esc" );
		Assert.NotEqual( string.Empty, Shown( "How" ) );
		Program.Command( "back" );
		Assert.Equal( string.Empty, Shown( "How" ) );
		Assert.NotEqual( string.Empty, Shown( "Menu" ) );

		Program.Command( "resume" );
		Assert.Equal( string.Empty, Shown( "Menu" ) );
		Assert.Equal( 5, Pieces().Count );

		// A pick left from the round before does not outlive the restart.
		Chess chess = Pieces()[0];
		// Picks a piece, then restarts from the menu with the pick still held.
		Program.Command( "click " + chess.m_nPosX + " " + chess.m_nPosY );
		Program.Command( "esc" );
		Program.Command( "restart" );
		Assert.Equal( 5, Pieces().Count );
		Assert.DoesNotContain( chess, Pieces() );
		Assert.Equal( 2, PlayerPrefs.GetInt( "PlayTimes" ) );

		chess = Pieces()[0];
		Program.Command( "click " + chess.m_nPosX + " " + chess.m_nPosY );
		// The first click after the restart picks and lifts a new piece.
		Assert.True( chess.transform.position.y > 0.1f );
	}

	[Fact]
	public void PauseAndQuitSaveScoreAndRecord()
	{
		Launch( "1_1_1_1_1_", s_arrFourMoves );
		Move( 7, 0, 3, 0 );
		// A move alone saves no score; pause and quit do.
		Assert.Equal( 0, PlayerPrefs.GetInt( "Score" ) );

		Program.Command( "pause" );
		Assert.Equal( 4, PlayerPrefs.GetInt( "Score" ) );
		Assert.Equal( 4, PlayerPrefs.GetInt( "Record" ) );

		Move( 7, 2, 3, 2 );
		Program.Command( "quit" );
		Assert.Equal( 8, PlayerPrefs.GetInt( "Score" ) );
		Assert.Equal( 8, PlayerPrefs.GetInt( "Record" ) );
	}

	[Fact]
	public void MessageShowsForEightSeconds()
	{
		Launch( "1_1_1_1_1_", "0......." );

		Program.m_pMain.SetMessage( "Hello" );
		// The message is still shown at 7.5 s and gone by 8.5 s.
		Program.RunFrames( 7.5f );
		Assert.Equal( "Hello", Shown( "Message" ) );
		Program.RunFrames( 1f );
		Assert.Equal( string.Empty, Shown( "Message" ) );
	}

	[Fact]
	public void AdsAnswerFalseUntilInitialisedThenRunTheCallbackOfAFinishedShow()
	{
		Program.BuildScene();
		// No frame has run, so Awake and Start have not initialised ads. The callback throws if it
		// is ever called, so it must not be called.
		Assert.False( Program.m_pMain.AdsReady() );
		Assert.False( Program.m_pMain.ShowUnityAds( () => throw new Exception( "not shown" ) ) );
		Assert.Contains( "Error: Unity Ads, not initialized...", m_Output.ToString() );

		// Three frames run the start-up, which initialises ads.
		Program.RunFrames( 0.1f );
		bool bEnded = false;
		Assert.True( Program.m_pMain.AdsReady() );
		Assert.True( Program.m_pMain.ShowUnityAds( () => bEnded = true ) );
		// The Advertisement class in the stubs reports Finished at once, so the callback has run
		// before ShowUnityAds returns.
		Assert.True( bEnded );
	}

	[Fact]
	public void IsEmptyCellAnswersWhetherACellIsFree()
	{
		Launch( "1_1_1_1_1_", "........", ".3......" );

		Assert.False( Program.m_pMain.IsEmptyCell( 1, 1 ) );
		Assert.True( Program.m_pMain.IsEmptyCell( 1, 0 ) );
	}

	[Fact]
	public void AStarPathGivesTheShortestPathFromEndBackToStartOrFalse()
	{
		AStarPath pAStarPath = new AStarPath();
		HashSet<(int, int)> setWall = new HashSet<(int, int)> { ( 1, 0 ), ( 0, 2 ), ( 1, 2 ), ( 2, 0 ) };
		// Every cell outside the set counts as empty.
		pAStarPath.OnRequestIsEmptyCell += ( x, y ) => setWall.Contains( ( x, y ) ) == false;

		List<Vector2> arrPath = new List<Vector2>();
		Assert.True( pAStarPath.AstarFindPath( new Vector2( 0, 0 ), new Vector2( 2, 0 ), arrPath ) );
		// (1, 0) is a wall, so the path goes round through row 1, four steps long. It enters the
		// end (2, 0) although that cell is a wall too, and it is listed from the end back to the
		// start.
		Assert.Equal( new[] { "2,0", "2,1", "1,1", "0,1", "0,0" }, arrPath.Select( pos => pos.x + "," + pos.y ) );

		// The end cell is entered though it is not empty; walled in, it is not reached.
		setWall.Add( ( 2, 1 ) );
		setWall.Add( ( 3, 0 ) );
		arrPath.Clear();
		// With (2, 1) and (3, 0) added, all three neighbours of (2, 0) are walls, so the search
		// fails and leaves the list untouched.
		Assert.False( pAStarPath.AstarFindPath( new Vector2( 0, 0 ), new Vector2( 2, 0 ), arrPath ) );
		Assert.Empty( arrPath );
	}
}
