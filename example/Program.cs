// The start: plays the Unity player's part for src/PrimitiveMain.cs. It builds the scene and sets the
// script's fields as the inspector would, runs the frames at 30 a second of game time, turns the
// commands it reads into clicks, keys and the menu's buttons, and shows the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// One frame is a thirtieth of a second of game time, so "wait 5" runs Math.Round(5 /
	/// FRAME_TIME) = 150 frames and "wait 0.1" runs 3.
	/// </summary>
	private	const float		FRAME_TIME = 1.0f / 30.0f;
	private	const string	USAGE = "commands: click X Y | esc | resume | how | back | restart | pause | unpause | wait S | quit";

	public	static PrimitiveMain	m_pMain;

	/// <summary>
	/// Objects that have had Awake and Start. An object joins in the first frame it is found
	/// active, so one made or shown during a frame is woken on the next one.
	/// </summary>
	private	static HashSet<GameObject>			m_setStarted = new HashSet<GameObject>();
	/// <summary>
	/// The text last printed for each label, empty while hidden, so RunFrames prints a label only
	/// when what it shows changes.
	/// </summary>
	private	static Dictionary<UILabel, string>	m_dicShown = new Dictionary<UILabel, string>();

	public	static void Main( string[] args )
	{
		// An optional first argument seeds Random so that a run repeats its pieces; a non-numeric
		// one makes int.Parse throw.
		if ( args.Length > 0 ) {
			UnityEngine.Random.InitState( int.Parse( args[0] ) );
		}
		BuildScene();
		Console.WriteLine( USAGE );
		Command( "wait 5" );

		string strLine;
		while ( ( strLine = Console.ReadLine() ) != null ) {
			if ( Command( strLine ) == false ) {
				return;
			}
		}
		// Input ended without a quit command: quit still runs so that OnApplicationQuit reaches
		// every live object.
		Command( "quit" );
	}

	// The scene that the script expects, built from an empty world as a new run of the player is.
	public	static PrimitiveMain BuildScene()
	{
		// The engine's statics are reset so that a second call, as each test makes, starts from an
		// empty world with the time at zero.
		GameObject.m_arrLive.Clear();
		Resources.m_dicPrefab.Clear();
		Time.time = 0f;
		m_setStarted.Clear();
		m_dicShown.Clear();

		// Through Camera.ScreenPointToRay, a screen point (sx, sy) becomes a downward ray from
		// this height at world x = sx, z = sy.
		new GameObject( "Camera" ).AddComponent<Camera>().transform.position = new Vector3( 0f, 100f, 0f );
		for ( int x = 0; x < PrimitiveMain.CELL_WIDTH; x++ ) {
			for ( int y = 0; y < PrimitiveMain.CELL_HEIGHT; y++ ) {
				GameObject cell = new GameObject( "Cell" );
				// Cell (x, y) is centred at world x = 4x - 14, z = 4y - 18: (0, 0) at (-14, -18),
				// (7, 9) at (14, 18), and the 4-wide boxes tile the board with no gap.
				cell.transform.position = new Vector3( x * 4 - 14, 0f, y * 4 - 18 );
				cell.AddComponent<BoxCollider>().size = new Vector3( 4f, 1f, 4f );
				TriggerInfo info = cell.AddComponent<TriggerInfo>();
				info.x = x;
				info.y = y;
			}
		}

		m_pMain = new GameObject( "PrimitiveMain" ).AddComponent<PrimitiveMain>();
		m_pMain.m_arrChessTexture = new Texture[9];
		for ( int i = 0; i < 9; i++ ) {
			// The nine prefabs are named from the piece types, and texture i pairs with type i;
			// Piece and Preview rely on both to read types back.
			GameObject prefab = new GameObject( PrefabName( i ) );
			prefab.AddComponent<Chess>();
			// Off the live list, the prefab gets no frames and no ray hits it; Resources.Load
			// still finds it by a path such as "Prefabs/ChessRed".
			GameObject.m_arrLive.Remove( prefab );
			Resources.m_dicPrefab["Prefabs/" + prefab.name] = prefab;
			m_pMain.m_arrChessTexture[i] = new Texture();
		}
		m_pMain.m_ChessParepare = new GameObject[5];
		for ( int i = 0; i < 5; i++ ) {
			m_pMain.m_ChessParepare[i] = new GameObject( "Prepare" + i );
			m_pMain.m_ChessParepare[i].AddComponent<MeshRenderer>();
		}
		m_pMain.m_ChessParentNode = new GameObject( "Chess" );
		m_pMain.m_UIScoreLabel = Label( "Score", string.Empty, true );
		m_pMain.m_UIRecordLabel = Label( "Record", string.Empty, true );
		m_pMain.m_UIMessageLabel = Label( "Message", string.Empty, true );

		m_pMain.m_uiController = new GameObject( "UIController" ).AddComponent<UIController>();
		m_pMain.m_uiController.m_MainMenuPanel = Label( "Menu", "resume | how | restart", false ).gameObject;
		m_pMain.m_uiController.m_HowPanel = Label( "How", "pick a piece, then a target; four of a colour clear | back", false ).gameObject;

		m_pMain.m_SoundManager = new GameObject( "SoundManager" ).AddComponent<SoundManager>();
		m_pMain.m_SoundManager.m_arrSound = new AudioClip[7];
		for ( int i = 0; i < 7; i++ ) {
			// Clips are named by index, so the AudioSource log line tells which index played, as
			// in "Sound: Sound6".
			m_pMain.m_SoundManager.m_arrSound[i] = new AudioClip();
			m_pMain.m_SoundManager.m_arrSound[i].name = "Sound" + i;
		}
		m_pMain.m_SoundManager.m_AudioSource = m_pMain.m_SoundManager.gameObject.AddComponent<AudioSource>();

		EffectManager effect = new GameObject( "EffectManager" ).AddComponent<EffectManager>();
		effect.m_ComboLabel = Label( "Combo", string.Empty, false );
		effect.m_PointLabel = Label( "Point", string.Empty, false );
		effect.m_PerfectLabel = Label( "Perfect", "Perfect", false );
		effect.m_GreatLabel = Label( "Great", "Great", false );
		effect.m_AddPointLabel = Label( "AddPoint", string.Empty, false );
		m_pMain.m_EffectManager = effect;

		return m_pMain;
	}

	private	static string PrefabName( int nType )
	{
		// Drops the "EChess_" prefix: type 4 is EChess_Blue, which gives "ChessBlue".
		return "Chess" + ( (Chess.EChessType)nType ).ToString().Substring( "EChess_".Length );
	}

	private	static UILabel Label( string strName, string strText, bool bActive )
	{
		UILabel label = new GameObject( strName ).AddComponent<UILabel>();
		label.text = strText;
		label.gameObject.SetActive( bActive );
		m_dicShown[label] = string.Empty;
		return label;
	}

	// Frames as the player runs them: Awake, then Start, before an object's first Update.
	public	static void RunFrames( float fSeconds )
	{
		// The frame count is rounded, so 0.4 s runs 12 frames and a wait under half a frame runs
		// none.
		for ( int n = (int)Math.Round( fSeconds / FRAME_TIME ); n > 0; n-- ) {
			Time.deltaTime = FRAME_TIME;
			Time.time += FRAME_TIME;

			// The active objects are fixed before any call, so an object made during this frame
			// first runs in the next.
			GameObject[] arrActive = GameObject.m_arrLive.Where( pObject => pObject.activeSelf ).ToArray();
			// HashSet.Add is true only the first time, so this both picks the newly seen objects
			// and marks them as started.
			GameObject[] arrNew = arrActive.Where( pObject => m_setStarted.Add( pObject ) ).ToArray();
			foreach ( GameObject pObject in arrNew ) {
				pObject.SendMessage( "Awake" );
			}
			foreach ( GameObject pObject in arrNew ) {
				pObject.SendMessage( "Start" );
			}
			foreach ( GameObject pObject in arrActive ) {
				if ( pObject && pObject.activeSelf ) {
					pObject.SendMessage( "Update" );
				}
			}
			// Input is cleared after the Updates, so a click or key is seen in exactly one frame,
			// the first after the command.
			Input.m_eKeyDown = KeyCode.None;
			Input.m_nMouseButtonDown = -1;

			// Each label that appears, changes or hides.
			foreach ( UILabel label in m_dicShown.Keys.ToArray() ) {
				string strShown = label.gameObject.activeSelf ? label.text : string.Empty;
				if ( strShown != m_dicShown[label] ) {
					m_dicShown[label] = strShown;
					Console.WriteLine( label.gameObject.name + ": " + ( strShown == string.Empty ? "(hidden)" : strShown ) );
				}
			}
		}
	}

	// Runs a command, then its frames, and shows the board; false once the game has quit.
	public	static bool Command( string strLine, float fSeconds = 5.0f )
	{
		string[] arr = strLine.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
		int nX = 0;
		int nY = 0;
		switch ( arr.Length > 0 ? arr[0] : string.Empty ) {
		case "click" when arr.Length == 3 && int.TryParse( arr[1], out nX ) && int.TryParse( arr[2], out nY ):
			Input.m_nMouseButtonDown = 0;
			// Cell (2, 3) is clicked at (-6, -6), the centre of its box, which then catches the
			// ray.
			Input.mousePosition = new Vector3( nX * 4 - 14, nY * 4 - 18, 0f );
			break;
		case "esc":
			Input.m_eKeyDown = KeyCode.Escape;
			break;
		case "resume":
			m_pMain.SetGameState( PrimitiveMain.EGameState.EState_Normal );
			break;
		case "how":
			m_pMain.SetGameState( PrimitiveMain.EGameState.EState_How );
			break;
		case "back":
			m_pMain.SetGameState( PrimitiveMain.EGameState.EState_Menu );
			break;
		case "restart":
			m_pMain.ReStart();
			break;
		case "pause":
		case "unpause":
			SendToAll( "OnApplicationPause", arr[0] == "pause" );
			break;
		case "wait" when arr.Length == 2 && float.TryParse( arr[1], out fSeconds ):
			break;
		case "quit":
			SendToAll( "OnApplicationQuit", null );
			return false;
		default:
			Console.WriteLine( USAGE );
			return true;
		}
		RunFrames( fSeconds );
		Console.WriteLine( Board() );
		return true;
	}

	private	static void SendToAll( string strMethod, object value )
	{
		foreach ( GameObject pObject in GameObject.m_arrLive.ToArray() ) {
			pObject.SendMessage( strMethod, value );
		}
	}

	// The piece type 0-8 on a cell, or -1.
	public	static int Piece( int x, int y )
	{
		foreach ( Transform child in m_pMain.m_ChessParentNode.transform ) {
			Chess chess = child.GetComponent<Chess>();
			if ( chess.m_nPosX == x && chess.m_nPosY == y ) {
				// The type is read back from the clone's name: "ChessBlue(Clone)" gives 4. A name
				// that matches no prefab makes First throw.
				return Enumerable.Range( 0, 9 ).First( i => child.gameObject.name == PrefabName( i ) + "(Clone)" );
			}
		}
		return -1;
	}

	// The board, a row for each y from the top, then the preview.
	public	static string Board()
	{
		StringBuilder str = new StringBuilder();
		for ( int y = PrimitiveMain.CELL_HEIGHT - 1; y >= 0; y-- ) {
			str.Append( y );
			for ( int x = 0; x < PrimitiveMain.CELL_WIDTH; x++ ) {
				int nType = Piece( x, y );
				str.Append( ' ' ).Append( nType < 0 ? "." : nType.ToString() );
			}
			str.AppendLine();
		}
		return str.Append( "  0 1 2 3 4 5 6 7" ).AppendLine().Append( "preview: " ).Append( string.Join( " ", Preview() ) ).ToString();
	}

	// The types in the shown preview slots.
	public	static int[] Preview()
	{
		// Hidden slots are skipped. A slot's type is its texture's index in m_arrChessTexture, or
		// -1 if the texture is not one of them.
		return m_pMain.m_ChessParepare.Where( slot => slot.activeSelf ).Select( slot => Array.IndexOf( m_pMain.m_arrChessTexture, slot.GetComponent<MeshRenderer>().material.mainTexture ) ).ToArray();
	}
}
