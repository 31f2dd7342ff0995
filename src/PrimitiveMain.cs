/*
 * Runs a tile-matching board game on a CELL_WIDTH by CELL_HEIGHT grid. The player taps one piece
 * and then another; if a path links them, the two animate along it and swap cells. Connected
 * groups of four or more same-type pieces are then removed and scored, and a turn with no match
 * drops a batch of new random pieces into empty cells. Update runs only the head of the FIFO
 * m_arrCommand each frame and drops it once its step method returns true, so Move, Remove, Add,
 * AutoRemove and RemoveAll play out over several frames, and input is read only while the queue is
 * empty. The grid, m_arrEmptyCell (free cells as x + y * CELL_WIDTH) and m_arrWaitForCheck (cells
 * to test for matches) are shared by every step. The board is saved to PlayerPrefs after each
 * finished step and restored in Start; a board left full after auto-removal is cleared, the score
 * saved, an ad shown and the game restarted.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PrimitiveMain : MonoBehaviour
{
	/// <summary>
	/// Steps queued in m_arrCommand and run in order by Update; a step may queue further steps
	/// behind itself.
	/// </summary>
	enum EGameCommand
	{
		ECommand_None = 0,
		ECommand_Move,
		ECommand_Remove,
		ECommand_AutoRemove,
		ECommand_Add,
		ECommand_RemoveAll,
	};
	public enum EGameState
	{
		EState_None = 0,
		EState_Normal,
		EState_Menu,
		EState_How,
		EState_Finished,
	};
	/// <summary>
	/// One grid cell: the piece type and its scene object are kept in step, and EChess_None means
	/// the cell is free.
	/// </summary>
	class tagChessCellInfo
	{
		public Chess.EChessType	eType = Chess.EChessType.EChess_None;
		public GameObject		pObject = null;
	};
	
	public	GameObject[]    m_ChessParepare;
	public	GameObject 		m_ChessParentNode;
	public	Texture[]		m_arrChessTexture;
	
	public	UIController	m_uiController;
	public	SoundManager	m_SoundManager;
	public	EffectManager	m_EffectManager;
	
	public	UILabel			m_UIScoreLabel;
	public	UILabel			m_UIRecordLabel;
	public	UILabel			m_UIMessageLabel;

	/// <summary>
	/// The grid arrays below are sized from these when the component is created, so the values must
	/// not change afterwards.
	/// </summary>
	public static int		CELL_WIDTH  = 8;
	public static int		CELL_HEIGHT = 10;
	
	private RaycastHit		hit = new RaycastHit();
	
	private tagChessCellInfo[,] m_arrChessCellInfo = new tagChessCellInfo[CELL_WIDTH,CELL_HEIGHT];
	
	/// <summary>
	/// Piece types of the upcoming batch, each in 0..8, used both as prefab indices and as preview
	/// texture indices.
	/// </summary>
	private List<int>		m_arrNextChess = new List<int>();
	/// <summary>
	/// Linear indices of free cells, x + y * CELL_WIDTH; for example cell (3, 2) is 3 + 2 * 8 = 19.
	/// Each index should appear at most once.
	/// </summary>
	private List<int>		m_arrEmptyCell = new List<int>();
	
	private List<string>	m_arrChessPrefab = new List<string>();

	/// <summary>
	/// (-1, -1) marks that no move animation is pending.
	/// </summary>
	private Vector2			m_vecMoveChessTarget = new Vector2( -1.0f, -1.0f );
	private float			m_fMoveSpeed   = 20.0f;
	private float			m_fMoveBaseSpeed = 20.0f;
	/// <summary>
	/// Step counter along m_lstRealPath for the current swap animation.
	/// </summary>
	private int				m_nMovingIndex = 0;
	
	private int				m_nScore       = 0;
	/// <summary>
	/// Size of the next batch and the number of preview slots shown.
	/// </summary>
	private int				m_nPrepareCount = 3;
	
	/// <summary>
	/// Time the last piece of the current batch was placed, or the time the batch was queued;
	/// pieces are spaced 0.3 s apart from it.
	/// </summary>
	private float			m_fAddTime = 0;
	private float			m_fRemoveAllTime = 0;
	
	private int				m_nAddIndex = 0;
	
	/// <summary>
	/// Points earned inside the current Remove step; reset once that step or an Add step completes.
	/// </summary>
	private int				m_nOnceScore = 0;
	
	private int				m_nRecord = 0;
	
	/// <summary>
	/// Groups cleared in a row without a failed turn; reset only when an Add batch finishes, which
	/// happens only after a move that cleared nothing.
	/// </summary>
	private int				m_nScoreCount = 0;
	
	private float			m_fSetMessageTime = 0.0f;
	
	private List<EGameCommand>  m_arrCommand = new List<EGameCommand>();
	
	private	EGameState		m_eGameState = EGameState.EState_None;

	private List<Vector2>		m_lstRealPath = new List<Vector2>();
	
	private Chess				m_pSelectedChess = null;
	private Chess				m_pTargetChess  = null;

	/// <summary>
	/// Scratch visited flags for CheckSameChess, cleared at the start of each call.
	/// </summary>
	private	bool[,]				m_visitedCheck = new bool[CELL_WIDTH, CELL_HEIGHT];

	
	/// <summary>
	/// Cells to test for matches, queued by swaps and placements and drained by
	/// UpdateRemoveSameChess.
	/// </summary>
	private List<int>			m_arrWaitForCheck = new List<int>();
	
	private AStarPath			m_pAStarPath = new AStarPath();
	
	private	bool				bPaused = false;
	
	// Ads
	const string		ios_game_id = "YOUR_IOS_GAME_ID";
	const string		android_game_id = "YOUR_ANDROID_GAME_ID";
	const string		rewarded_video_id = "rewardedVideo";
	
	private UnityEngine.Advertisements.ShowOptions		_ShowOpt = new UnityEngine.Advertisements.ShowOptions();
	public	delegate void	onAdsEndFunc();
	
	/// <summary>
	/// Called only when a rewarded ad finishes playing; replaced on each ShowUnityAds call.
	/// </summary>
	public	onAdsEndFunc	OnAdsEndFunc = null;

	private	bool IsInPanel( int x, int y )
	{
		if ( x < 0 || y < 0 || x >= CELL_WIDTH || y >= CELL_HEIGHT ) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Expects in-range coordinates; there is no bounds check here.
	/// </summary>
	public	bool IsEmptyCell( int x, int y )
	{
		return ( m_arrChessCellInfo[x, y].eType == Chess.EChessType.EChess_None );
	}
	
	/// <summary>
	/// Handler for AStarPath.OnRequestIsEmptyCell, which lets the path finder ask which cells are
	/// free.
	/// </summary>
	private	bool OnEventRequestIsEmptyCell( int x, int y )
	{
		return IsEmptyCell( x, y );
	}

	private void Awake()
	{
		Debug.Log( "Awake" );
		Application.runInBackground = true;
		// Ads
		UnityEngine.Advertisements.Advertisement.Initialize ( android_game_id );

		// Every ad shown with _ShowOpt reports back through OnAdsShowResultCallBack.
		_ShowOpt.resultCallback = OnAdsShowResultCallBack;
	}
	
	private void Start()
	{
		Debug.Log( "Start" );
		// The list order must match the EChessType values 0..8, because AddChess indexes it with
		// the type.
		if ( m_arrChessPrefab.Count == 0 ) {
			m_arrChessPrefab.Add( @"Prefabs/ChessRed" );
			m_arrChessPrefab.Add( @"Prefabs/ChessOrange" );
			m_arrChessPrefab.Add( @"Prefabs/ChessYellow" );
			m_arrChessPrefab.Add( @"Prefabs/ChessGreen" );
			m_arrChessPrefab.Add( @"Prefabs/ChessBlue" );
			m_arrChessPrefab.Add( @"Prefabs/ChessBlue2" );
			m_arrChessPrefab.Add( @"Prefabs/ChessPurple" );
			m_arrChessPrefab.Add( @"Prefabs/ChessGray" );
			m_arrChessPrefab.Add( @"Prefabs/ChessBlack" );
		}
		
		// Every cell starts free, so the list holds 0..79 for an 8 by 10 grid.
		for ( int i = 0; i < CELL_WIDTH * CELL_HEIGHT; i++ ) {
			m_arrEmptyCell.Add( i );
		}

		for ( int x = 0; x < CELL_WIDTH; x++ ) {
			for ( int y = 0; y < CELL_HEIGHT; y++ ) {
				m_arrChessCellInfo[x, y] = new tagChessCellInfo();
			}
		}
		
		// Must be wired before any input can trigger path finding.
		m_pAStarPath.OnRequestIsEmptyCell += OnEventRequestIsEmptyCell;

		// Fills the preview first; RestoreChess overwrites it when a saved batch exists.
		PrepareNextChess();
		
		m_eGameState = EGameState.EState_Normal;
		
		m_nRecord = PlayerPrefs.GetInt( @"Record" );
		UpdateRecord();
		
		// A saved board replaces the first batch; otherwise an Add step is queued, and it places
		// pieces 0.3 s apart once Update runs.
		if ( RestoreChess() == true ) {
;
		} else {
			AddChess();
		}
		
		UpdateScore();
		
		int nTimes = PlayerPrefs.GetInt( @"PlayTimes", 0 );
		nTimes++;
		PlayerPrefs.SetInt( @"PlayTimes", nTimes );
	}
	
	/// <summary>
	/// Clears the board and all per-game counters and queues a fresh first batch; the record is
	/// kept.
	/// </summary>
	public	void ReStart()
	{
		m_arrEmptyCell.Clear();
		for ( int i = 0; i < CELL_WIDTH * CELL_HEIGHT; i++ ) {
			m_arrEmptyCell.Add( i );
		}		
		for ( int x = 0; x < CELL_WIDTH; x++ ) {
			for ( int y = 0; y < CELL_HEIGHT; y++ ) {
				tagChessCellInfo info = m_arrChessCellInfo[x, y];
				if ( info.eType != Chess.EChessType.EChess_None ) {
					info.eType = Chess.EChessType.EChess_None;
					// Objects are destroyed at once so the new batch can reuse the same cells in
					// the same frame.
					DestroyImmediate( info.pObject );
					info.pObject = null;
				}
			}
		}
		
		m_nScore   = 0;
		m_nMovingIndex = 0;
		m_nAddIndex = 0;
		
		m_nPrepareCount = 3;
		m_fAddTime = 0f;
		m_fRemoveAllTime = 0f;
		m_nOnceScore = 0;
		m_nScoreCount = 0;

		m_arrCommand.Clear();

		PrepareNextChess();		
		AddChess();

		UpdateScore();
		
		// Removing the saved board stops a restart that is cut short from restoring the old board.
		PlayerPrefs.DeleteKey( "ChessTable" );
		
		SetGameState( EGameState.EState_Normal );
		
		// The play counter wraps, for example 15 -> 16 -> stored as 1.
		int nTimes = PlayerPrefs.GetInt( @"PlayTimes", 0 );
		nTimes++;
		PlayerPrefs.SetInt( @"PlayTimes", nTimes );
		
		if ( nTimes > 15 ) {
			nTimes = 1;
			PlayerPrefs.SetInt( @"PlayTimes", nTimes );
		}		
	}
	
	/// <summary>
	/// Only Normal, Menu and How change the UI; None and Finished store the state only.
	/// </summary>
	public void SetGameState( EGameState eState )
	{
		m_eGameState = eState;

		if ( m_eGameState == EGameState.EState_Normal ) {
			m_uiController.ShowMainMenu( false );
		} else if ( m_eGameState == EGameState.EState_Menu ) {
			m_uiController.ShowMainMenu( true );
		} else if ( m_eGameState == EGameState.EState_How ) {
			m_uiController.ShowHowPanel( true );
		}
	}
	
	public	EGameState GetGameState()
	{
		return m_eGameState;
	}

	/// <summary>
	/// Queues a whole batch: m_nAddIndex restarts at the first piece and the timer delays the first
	/// placement by 0.3 s.
	/// </summary>
	private void AddChess()
	{
		m_nAddIndex = 0;
		m_fAddTime = Time.time;
		
		m_arrCommand.Add( EGameCommand.ECommand_Add );
	}
	
	private void Update()
	{
		// Escape opens the menu from any state except the how-to panel and skips the rest of the
		// frame.
		if ( Input.GetKeyDown( KeyCode.Escape ) ) {
			if ( GetGameState() != EGameState.EState_How ) {
				SetGameState( EGameState.EState_Menu );
			}
			return;
		}
		
		// Outside Normal, commands, input and the message timer all stay frozen.
		if ( m_eGameState != EGameState.EState_Normal ) {
			return;
		}
		
		// Only the head command runs; it stays queued, and is polled again next frame, until its
		// step method returns true.
		if ( m_arrCommand.Count > 0 ) {
			EGameCommand eCommand = m_arrCommand[0];
			if ( eCommand == EGameCommand.ECommand_Remove ) {
				// Remove Same Chess
				if ( UpdateRemoveSameChess( false ) ) {
					m_arrCommand.RemoveAt( 0 );
					SaveChess();
					m_nOnceScore = 0;
				}
			} else if ( eCommand == EGameCommand.ECommand_AutoRemove ) {
				// Remove Same Chess Auto...
				if ( UpdateRemoveSameChess( true ) ) {
					m_arrCommand.RemoveAt( 0 );
					SaveChess();
					SetMessage( "AutoRemove" );

					// Auto-removal could not free any cell, so the board is cleared and a restart
					// is queued.
					if ( m_arrEmptyCell.Count <= 0 ) {
						RemoveAllChess();
					}
				}
			} else if ( eCommand == EGameCommand.ECommand_Move ) {	// Move	
				if ( UpdateMoveChess() ) {
					m_arrCommand.RemoveAt( 0 );		
				}
			} else if ( eCommand == EGameCommand.ECommand_Add ) {	// Add
				// Once the last piece of the batch is placed, the next batch is rolled right away
				// so the preview shows it, and the combo counters reset.
				if ( UpdateDoNextChess() ) {
					PrepareNextChess();
					m_arrCommand.RemoveAt( 0 );	
					SaveChess();
					m_nOnceScore = 0;
					m_nScoreCount = 0;
				}
			} else if ( eCommand == EGameCommand.ECommand_RemoveAll ) {
				// Score is saved before ReStart resets it; the ad is shown with no callback.
				if ( UpdateRemoveAll() ) {
					SaveScore();
					
					ShowUnityAds( null );
					ReStart();
				}
			}
		} else {
			UpdateNormal();
		}
		
		UpdateMessage();
	}

	/// <summary>
	/// Click handling: the first tap on a piece selects it, a tap on the same piece deselects it,
	/// and a tap on another piece picks it as the swap target.
	/// </summary>
	private void UpdateNormal()
	{
		if ( Input.GetMouseButtonDown( 0 ) ) {
			Ray		ray = Camera.main.ScreenPointToRay( Input.mousePosition );
			// Only colliders carrying TriggerInfo count; its x and y give the tapped cell.
			if ( Physics.Raycast( ray, out hit ) && hit.collider.gameObject.GetComponent<TriggerInfo>() ) {			
				TriggerInfo info = hit.collider.gameObject.GetComponent<TriggerInfo>();
				if ( info != null ) {
					bool	bPathFindingFailed = false;
					
					tagChessCellInfo	chessInfo = m_arrChessCellInfo[info.x, info.y];
					
					// Chess Select
					if ( chessInfo.pObject != null ) {
						Chess chess = chessInfo.pObject.GetComponent<Chess>();
	
						// Same Object
						if ( m_pSelectedChess == chess ) {
							chess.SetSelected( false );
							m_pSelectedChess = null;
							m_pTargetChess   = null;
						// Select Player OK
						} else if ( m_pSelectedChess == null ) {
							m_pSelectedChess = chess;
							m_pSelectedChess.SetSelected( true );
	
						// Select Target
						} else {
							m_pTargetChess = chess;
							m_pTargetChess.SetSelected( true, false );
						}
					} else {
						// Tapping a free cell cancels any selection.
						bPathFindingFailed = true;
					}
					
					// Check Player & Target
					if ( m_pSelectedChess && m_pTargetChess ) {
						Vector2 start = new Vector2( m_pSelectedChess.m_nPosX, m_pSelectedChess.m_nPosY );
						Vector2 end   = new Vector2( info.x, info.y );
	
						m_lstRealPath.Clear();
						// Path Finding
						if ( m_pAStarPath.AstarFindPath( start, end, m_lstRealPath ) ) {
							// Move Chess & Trans Data
							tagChessCellInfo	startInfo = m_arrChessCellInfo[(int)start.x, (int)start.y];
							
							// The two cells swap type and object, so the grid already shows the
							// end state while the pieces animate there.
							Chess.EChessType	tempType   = chessInfo.eType;
							GameObject			tempObject = chessInfo.pObject;
							
							chessInfo.eType   = startInfo.eType;
							chessInfo.pObject = startInfo.pObject;
							
							startInfo.eType   = tempType;
							startInfo.pObject = tempObject;
							
							m_pSelectedChess.m_nPosX = info.x;
							m_pSelectedChess.m_nPosY = info.y;
							m_pTargetChess.m_nPosX   = (int)start.x;
							m_pTargetChess.m_nPosY   = (int)start.y;
							
							m_pSelectedChess.StartMove();
							
							// Check Same Object
							int		nPos1 = info.x + (info.y * CELL_WIDTH);
							int		nPos2 = (int)(start.x + (start.y * CELL_WIDTH));
							m_arrWaitForCheck.Add( nPos1 );
							m_arrWaitForCheck.Add( nPos2 );
							
							m_vecMoveChessTarget = end;
							
							m_nMovingIndex = 0;
							
							m_fMoveSpeed = m_fMoveBaseSpeed;
							
							// Add Command
							m_arrCommand.Add( EGameCommand.ECommand_Move );
							m_arrCommand.Add( EGameCommand.ECommand_Remove );
						// PathFinding Error
						} else {
							bPathFindingFailed = true;
						}
					}
	
					// Don't Select
					if ( bPathFindingFailed ) {
						if ( m_pSelectedChess != null ) {
							m_pSelectedChess.SetSelected( false );
							m_pSelectedChess = null;
							
							m_SoundManager.PlaySound( 6, false, 1f );
						}
						if ( m_pTargetChess != null ) {
							m_pTargetChess.SetSelected( false, false );
							m_pTargetChess = null;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Moves both pieces one frame along the shared path in opposite directions and returns true
	/// when done. A bad path returns true as well, so the command is dropped.
	/// </summary>
	private bool UpdateMoveChess()
	{
		bool	bRet = false;
		// Error
		if ( m_vecMoveChessTarget.x == -1.0f || m_lstRealPath.Count == 0 ) {
			Debug.LogError( "Move Error" );
			return true;
		}
		
		// Finish
		if ( m_nMovingIndex >= m_lstRealPath.Count - 1 ) {
			m_lstRealPath.Clear();	
			m_nMovingIndex = 0;
			
			m_vecMoveChessTarget.Set(-1.0f, -1.0f);
			
			m_pSelectedChess.SetSelected( false );
			m_pSelectedChess.StopMove();
			m_pSelectedChess = null;
			m_pTargetChess.SetSelected( false );
			m_pTargetChess.StopMove();
			m_pTargetChess   = null;
			
			bRet = true;

		// Update
		} else {
			int j = m_nMovingIndex;					
			Vector2 posTarget = m_lstRealPath[j + 1];
			// Maps a grid cell to its world position, 4 units per cell and centred: x = 0 gives
			// -14 and x = 7 gives 14, which matches AddChess.
			Vector3 target = new Vector3( (posTarget.x - 4) * 4 + 2, 0.05f, (posTarget.y - 5) * 4 + 2 );
			
			Vector2 posTarget2 = m_lstRealPath[m_lstRealPath.Count - j - 2];
			Vector3 target2 = new Vector3( (posTarget2.x - 4) * 4 + 2, 0.05f, (posTarget2.y - 5) * 4 + 2 );
			
			float	fMoveDelta = Time.deltaTime * m_fMoveSpeed;
			
			// Speed grows by 12 units per second each second from the base of 20, so long paths
			// speed up.
			m_fMoveSpeed += Time.deltaTime * 12.0f;

			// The selected piece alone decides when a waypoint is reached; both pieces then snap
			// to their waypoints together.
			if ( Vector3.Distance( m_pSelectedChess.transform.position, target2 ) < fMoveDelta ) {
				m_pSelectedChess.transform.position = target2;
				m_pTargetChess.transform.position = target;
				
				m_nMovingIndex++;
				
			} else {
				Vector3 velocity = target2 - m_pSelectedChess.transform.position;
				velocity.Normalize();
				
				m_pSelectedChess.transform.position += velocity * fMoveDelta; 
				
				velocity = target - m_pTargetChess.transform.position;
				velocity.Normalize();
				m_pTargetChess.transform.position += velocity * fMoveDelta; 
			}
		}
		
		return bRet;
	}
	
	/// <summary>
	/// Drains the whole wait list in one call, so it always returns true. Each cell whose group
	/// reaches 4 is cleared and scored; a cell already cleared by an earlier group is free and is
	/// skipped.
	/// </summary>
	private bool UpdateRemoveSameChess( bool bAutoRemove )
	{
		bool bRet = false;
		bool bRemoveSuccess = false;
		
		while ( m_arrWaitForCheck.Count > 0 ) {
			int nPos = m_arrWaitForCheck[0];
			int x = nPos % CELL_WIDTH;
			int y = nPos / CELL_WIDTH;
			
			var result = new List<Vector2>();
			
			// Remove Chess
			if ( CheckSameChess( x, y, result ) ) {
				int nCount = result.Count;
				
				tagChessCellInfo info = m_arrChessCellInfo[x, y];
				// The type is read before removal, because RemoveChess resets the cell to
				// EChess_None.
				Chess.EChessType eType = info.eType;
				
				for ( int j = 0; j < result.Count; j++ ) {
					Vector2 cellPos = result[j];
					int pos = (int)cellPos.x + (int)(cellPos.y * CELL_WIDTH);
					
					RemoveChess( pos );
				}
				
				AddScore( eType, nCount, bAutoRemove );
				
				bRemoveSuccess = true;
				
				Debug.Log( "CheckSameChess Succ" );
			}
			m_arrWaitForCheck.RemoveAt( 0 );
		}
		
		// A manual move that cleared nothing ends the turn by queuing a new batch; a match gives
		// the player another move with no new pieces.
		if ( bRemoveSuccess == false ) {
			if ( bAutoRemove == false ) {
				AddChess();
			}
		}
		
		if ( m_arrWaitForCheck.Count == 0 ) {
			bRet = true;
		}

		return bRet;
	}

	/// <summary>
	/// Places at most one piece per call, 0.3 s after the previous one, and returns true once the
	/// batch is placed or no free cell is left, queuing AutoRemove to check the new pieces.
	/// </summary>
	private bool UpdateDoNextChess()
	{
		bool bRet = false;
		
		if ( Time.time < m_fAddTime + 0.3f ) {
			return false;
		}
		
		// A full board skips placement and goes straight to AutoRemove, which may lead to
		// RemoveAll.
		if ( m_arrEmptyCell.Count > 0 ) {
		} else {
			Debug.Log( "m_arrEmptyCell Empty" );
			m_arrCommand.Add( EGameCommand.ECommand_AutoRemove );
			
			return true;
		}
		
		int nPos;		
		// Resumes at m_nAddIndex and breaks after one placement, so a batch of 5 takes about 1.5
		// s.
		for ( int i = m_nAddIndex; i < m_arrNextChess.Count; i++ ) {
			if ( m_arrEmptyCell.Count > 0 ) {
				int nIndex = UnityEngine.Random.Range( 0, m_arrEmptyCell.Count );
				
				nPos = m_arrEmptyCell[nIndex];
				AddChess( (Chess.EChessType)m_arrNextChess[i], nPos );
				m_arrWaitForCheck.Add( nPos );
				
				m_nAddIndex++;
				m_fAddTime = Time.time;
				break;
			} else {
				bRet = true;
			}
		}
		
		if ( m_nAddIndex >= m_arrNextChess.Count ) {
			bRet = true;
		}
		
		if ( bRet ) {
			m_arrCommand.Add( EGameCommand.ECommand_AutoRemove );
		}
		
		return bRet;
	}
	
	/// <summary>
	/// Spawns a piece of the given type at a linear cell index, records it in the grid and takes
	/// the cell off the free list.
	/// </summary>
	private void AddChess( Chess.EChessType eType, int nPos )
	{
		int x = nPos % CELL_WIDTH;
		int y = nPos / CELL_WIDTH;
		
		// The enum value indexes m_arrChessPrefab, so it must lie in 0..8.
		string strPrefab = m_arrChessPrefab[(int)eType];
		GameObject newChessObject = (GameObject)Resources.Load(strPrefab, typeof(GameObject));
		if ( newChessObject != null ) {
			GameObject chessObject = GameObject.Instantiate( newChessObject );
			chessObject.transform.parent = m_ChessParentNode.transform;
			// Same mapping as UpdateMoveChess: cell (0, 0) sits at (-14, -18).
			chessObject.transform.position = new Vector3( x * 4 - 14, 0.05f, y * 4 - 18 ); 
			Chess chess = chessObject.GetComponent<Chess>();
			chess.Appear();
			chess.m_nPosX = x;
			chess.m_nPosY = y;
			
			tagChessCellInfo info = m_arrChessCellInfo[x, y];
			
			if ( info.pObject != null ) {
				Debug.LogError( "Occupy Object" );		
			} else {
				info.eType   = eType;
				info.pObject = chessObject;
			}	
			
			// Walks backwards so RemoveAt does not skip an entry.
			for ( int i = m_arrEmptyCell.Count - 1; i >= 0; i-- ) {
				if ( m_arrEmptyCell[i] == nPos ) {
					m_arrEmptyCell.RemoveAt( i );
				}
			}
		}
	}
	
	/// <summary>
	/// Clears an occupied cell and returns its index to the free list; a free cell is left as it
	/// is.
	/// </summary>
	private void RemoveChess( int nPos )
	{
		int x = nPos % CELL_WIDTH;
		int y = nPos / CELL_WIDTH;
		
		tagChessCellInfo info = m_arrChessCellInfo[x, y];

		if ( info.eType != Chess.EChessType.EChess_None ) {
			info.eType = Chess.EChessType.EChess_None;
			info.pObject.GetComponent<Chess>().Destroy();
			info.pObject = null;
			
			// The index should not already be listed; a hit is only logged.
			for ( int i = m_arrEmptyCell.Count - 1; i >= 0; i-- ) {
				if ( m_arrEmptyCell[i] == nPos ) {
					Debug.LogError( "RemoveChess Error" );
				}
			}
			
			m_arrEmptyCell.Add( nPos );
		}
	}

	/// <summary>
	/// Rolls a new batch of random types in 0..8 and shows them in the preview slots. Every branch
	/// sets a batch size of 5, so m_ChessParepare needs at least 5 slots and m_arrChessTexture at
	/// least 9 textures.
	/// </summary>
	private void PrepareNextChess()
	{	
		if ( m_arrEmptyCell.Count < 8 ) {
			m_nPrepareCount = 5;
		} else if ( m_arrEmptyCell.Count < 12 ) {
			m_nPrepareCount = 5;
		} else {
			if ( m_nScoreCount < 2 ) {
				m_nPrepareCount = 5;
			} else if ( m_nScoreCount < 5 ) {
				m_nPrepareCount = 5;
			} else {
				m_nPrepareCount = 5;
			}
		}
		
		int		nRand = 0;
		int     nMax  = 9;
		
		m_arrNextChess.Clear();
		
		for ( int i = 0; i < m_nPrepareCount; i++ ) {
			nRand = UnityEngine.Random.Range( 0, nMax );
			m_arrNextChess.Add( nRand );
			
			MeshRenderer meshRenderer = m_ChessParepare[i].GetComponent<MeshRenderer>();
			meshRenderer.material.mainTexture = m_arrChessTexture[nRand];
			m_ChessParepare[i].gameObject.SetActive( true );
		}
		// Preview slots beyond the batch size are hidden.
		for ( int i = m_nPrepareCount; i < m_ChessParepare.Length; i++ ) {
			m_ChessParepare[i].SetActive( false );
		}
	}
	
	/// <summary>
	/// Breadth-first flood fill from (x, y) over the four orthogonal neighbours of the same type.
	/// It fills arrResult with the group and returns true when the group has 4 or more cells, for
	/// either branch. For example, an L of four red cells gives true; a free start cell gives
	/// false.
	/// </summary>
	private bool CheckSameChess( int x, int y, List<Vector2> arrResult )
	{
		if ( IsInPanel( x, y ) == false ) {
			return false;
		}
		
		bool bRet = false;
		Chess.EChessType eType = Chess.EChessType.EChess_None;
		
		var queue = new Queue<Vector2>();	 
		
		for ( int i = 0; i < CELL_WIDTH; i++ ) {
			for ( int j = 0; j < CELL_HEIGHT; j++ ) {
				m_visitedCheck[i, j] = false;
			}
		}
		
		arrResult.Clear();
			
		queue.Enqueue( new Vector2( x, y ) );

		eType = m_arrChessCellInfo[x, y].eType;
		if ( eType == Chess.EChessType.EChess_None ) {
			return false;
		}
		
		m_visitedCheck[x, y] = true;
		arrResult.Add( new Vector2( x, y ) );
		
		// Left, down, up, right; diagonals never join a group.
		int[,]	arrNext = { { -1, 0 }, { 0, -1 }, { 0, 1 }, { 1, 0 } }; 
		while ( queue.Count > 0 ) {
			Vector2 currentPos = queue.Dequeue();
			
			for ( int i = 0; i < 4; i++ ) {
				int		cx = (int)currentPos.x + arrNext[i, 0];
				int		cy = (int)currentPos.y + arrNext[i, 1];
				
				if ( IsInPanel( cx, cy ) ) {
					if ( m_arrChessCellInfo[cx, cy].eType == eType ) {
						if ( m_visitedCheck[cx, cy] == false ) {
							Vector2    pos = new Vector2( cx, cy );
							
							queue.Enqueue( pos );
							m_visitedCheck[cx, cy] = true;
							
							arrResult.Add( pos );
						}
					}
				}			
			}
		}
		
		if ( eType == Chess.EChessType.EChess_Black ) {
			bRet = (arrResult.Count >= 4);
		} else {
			bRet = (arrResult.Count >= 4);
		}
		
		return bRet;
	}
	
	private void UpdateScore()
	{
		string strScore = "score";

		m_UIScoreLabel.text = strScore + ": [99FF66]" + m_nScore + "[-]";
	}
	
	/// <summary>
	/// Manual clears earn one point per piece plus a bonus. Six or more pieces, or the fourth group
	/// in a row, add min(nCount, 8); for example 10 pieces give 10 + 8 = 18. Five pieces, or the
	/// third group in a row, add 2. Auto-removal only plays a sound.
	/// </summary>
	private void AddScore( Chess.EChessType eType, int nCount, bool bAutoRemove )
	{
		if ( bAutoRemove == false ) {
			m_nScore += nCount;
			m_nOnceScore += nCount;
			
			m_nScoreCount++;
			
			if ( m_nScoreCount >= 2 ) {
				m_EffectManager.PlayComboObject( m_nScoreCount );
			}
			if ( m_nOnceScore >= 5 ) {
				m_EffectManager.PlayPointObject( m_nOnceScore );
			}
			
			if ( nCount >= 6 || m_nScoreCount >= 4 ) {
				m_EffectManager.PlayPerfectObject();
				m_SoundManager.PlaySound( 2, false, 1f );
				int nAdd = nCount;
				if ( nCount > 8 ) {
					nAdd = 8;
				}
				m_nScore += nAdd;
				m_EffectManager.PlayAddPointObject( nAdd );
				
			} else if ( nCount == 5 || (m_nScoreCount >= 3) ) {
				m_EffectManager.PlayGreatObject();
				m_SoundManager.PlaySound( 1, false, 1f );
				m_nScore += 2;
				m_EffectManager.PlayAddPointObject( 2 );
				
			} else {
				m_SoundManager.PlaySound( 3, false, 1f );
			}
			
			// The record is raised as the score passes it, but it is written to PlayerPrefs only
			// by SaveScore.
			if ( m_nScore > m_nRecord ) {
				m_nRecord = m_nScore;
				UpdateRecord();
			}
			
			UpdateScore();
		} else {
			m_SoundManager.PlaySound( 4, false, 0.6f );
		}
	}
	
	/// <summary>
	/// Writes each cell type as an integer followed by '_', outer loop x and inner loop y, plus the
	/// upcoming batch in the same format.
	/// </summary>
	private void SaveChess()
	{
		String strChessCell = string.Empty;
		for ( int i = 0; i < CELL_WIDTH; i++ ) {
			for ( int j = 0; j < CELL_HEIGHT; j++ ) {
				tagChessCellInfo info = m_arrChessCellInfo[i, j];
				strChessCell += (int)info.eType + "_";
			}
		 }
		String strChessPrepare = string.Empty;
		for ( int i = 0; i < m_arrNextChess.Count; i++ ) {
			strChessPrepare += m_arrNextChess[i] + "_";
		}
	
		PlayerPrefs.SetString( "ChessTable", strChessCell );
		PlayerPrefs.SetString( "ChessPrepare", strChessPrepare );
	}
	
	/// <summary>
	/// Written on RemoveAll, pause and quit; RestoreChess reads Score, ScoreCount and OnceScore
	/// back.
	/// </summary>
	private void SaveScore()
	{
		Debug.Log( "SaveScore : " + m_nRecord + ", " + m_nScore + ", " + m_nScoreCount + ", " + m_nOnceScore );

		PlayerPrefs.SetInt( "Record", m_nRecord );
		PlayerPrefs.SetInt( "Score", m_nScore );
		PlayerPrefs.SetInt( "ScoreCount", m_nScoreCount );
		PlayerPrefs.SetInt( "OnceScore", m_nOnceScore );
	}
	
	/// <summary>
	/// Rebuilds the board, batch and score from PlayerPrefs and returns true if a saved board
	/// exists. It needs the grid built and m_arrEmptyCell filled first, as Start does.
	/// </summary>
	private	bool RestoreChess()
	{
		bool bRet = false;
		
		string	strChessTable = PlayerPrefs.GetString( "ChessTable", string.Empty );
		string	strChessPrepare = PlayerPrefs.GetString( "ChessPrepare", string.Empty );
		
		if ( string.IsNullOrEmpty( strChessTable ) == false ) {		
			m_nScore = PlayerPrefs.GetInt( "Score" );
			m_nScoreCount = PlayerPrefs.GetInt( "ScoreCount" );
			m_nOnceScore = PlayerPrefs.GetInt( "OnceScore" );
			
			bRet = true;
			
			int n = 0;
			
			// Tokens are read in the same x-then-y order SaveChess writes them, so the two loops
			// must stay in step.
			for ( int x = 0; x < CELL_WIDTH; x++ ) {
				for ( int y = 0; y < CELL_HEIGHT; y++ ) {				
					int index = strChessTable.IndexOf( '_', n );
					
					if ( index != -1 ) {
						String strTemp = strChessTable.Substring( n, index - n );
						
						int	nType = Convert.ToInt32( strTemp );
						// Only values 0..8 place a piece; any other token leaves the cell free.
						if ( nType >= 0 && nType < 9 ) {
							AddChess( (Chess.EChessType)nType, x + y * CELL_WIDTH );
						}						
						n = index + 1;				
					} else {
					}
				}
			}
			
			int	nPrepareCount = 0;
			int nPrepareMax   = 5;
			n = 0;
			
			m_arrNextChess.Clear();
			int nIndexPrepare = strChessPrepare.IndexOf( '_', n );
			// Reads at most 5 tokens and stops at the end of the string or on an empty first
			// token.
			while ( nIndexPrepare > 0 && nPrepareCount < nPrepareMax ) {
				String strTemp = strChessPrepare.Substring( n, nIndexPrepare - n );

				int	nType = Convert.ToInt32( strTemp );
				if ( nType >= 0 && nType < 9 ) {
					m_arrNextChess.Add( nType );										
				}				
				
				n = nIndexPrepare + 1;				
				nPrepareCount++;	
				nIndexPrepare = strChessPrepare.IndexOf( '_', n );
			}
			
			m_nPrepareCount = nPrepareCount;
			for ( int i = 0; i < m_nPrepareCount; i++ ) {
				int nType = m_arrNextChess[i];

				MeshRenderer meshRenderer = m_ChessParepare[i].GetComponent<MeshRenderer>();
				meshRenderer.material.mainTexture = m_arrChessTexture[nType];
				m_ChessParepare[i].gameObject.SetActive( true );
			}
			for ( int i = m_nPrepareCount; i < m_ChessParepare.Length; i++ ) {
				m_ChessParepare[i].SetActive( false );
			}
			
			UpdateScore();
		}
		
		return bRet;
	}

	private void LoadChess()
	{
	}
	
	/// <summary>
	/// Uses the same colour markup as UpdateScore.
	/// </summary>
	private void UpdateRecord()
	{
		string strRecord = "record";

		m_UIRecordLabel.text = strRecord + ": [99FF66]" + m_nRecord + "[-]";
	}
	
	public	void SaveAll()
	{
		SaveScore();
	}
	
	/// <summary>
	/// Clears every piece at once and queues RemoveAll, which waits 0.3 s before saving and
	/// restarting.
	/// </summary>
	private void RemoveAllChess()
	{
		for ( int x = 0; x < CELL_WIDTH; x++ ) {
			for ( int y = 0; y < CELL_HEIGHT; y++ ) {
				tagChessCellInfo info = m_arrChessCellInfo[x, y];
				if ( info.eType != Chess.EChessType.EChess_None ) {
					RemoveChess( x + (y * CELL_WIDTH) );
				}
			}
		}
		
		m_fRemoveAllTime = Time.time;

		m_arrCommand.Add( EGameCommand.ECommand_RemoveAll );
	}
	
	/// <summary>
	/// True once 0.3 s have passed since RemoveAllChess, or at once if the time was never set.
	/// </summary>
	private	bool UpdateRemoveAll()
	{
		bool	bRet = false;
		if ( Time.time > m_fRemoveAllTime + 0.3f ) {
			bRet = true;
		} else if ( m_fRemoveAllTime == 0.0f ) {
			bRet = true;
		}
		
		return bRet;
	}
	
	private void OnApplicationQuit()
	{
		SaveAll();
	}

	/// <summary>
	/// Only the score is saved here; the board is already saved after each finished step.
	/// </summary>
	private	void OnApplicationPause( bool pause )
	{
		if ( pause ) {
			SaveAll();
			bPaused = true;
		}
		else if ( bPaused ) {
			bPaused = false;
		}
	}
	
	/// <summary>
	/// Shows a message that UpdateMessage clears after 8 s; a later call restarts the timer.
	/// </summary>
	public	void SetMessage( string str )
	{
		m_UIMessageLabel.text = str;
		m_fSetMessageTime = Time.time;
	}
	
	private void UpdateMessage()
	{
		// A time of 0 means no message is waiting to be cleared.
		if ( m_fSetMessageTime != 0.0f && Time.time > m_fSetMessageTime + 8.0f ) {
			m_UIMessageLabel.text = string.Empty;
			m_fSetMessageTime = 0.0f;
		}
	}
	
	// Ads ------------------------------------------
	private void OnAdsShowResultCallBack ( UnityEngine.Advertisements.ShowResult result )
	{
		if ( result == UnityEngine.Advertisements.ShowResult.Finished ) {
			if ( OnAdsEndFunc != null ) {
				OnAdsEndFunc();
			}
		} else {
		}
	}
	
	/// <summary>
	/// Performs the same checks as ShowUnityAds, logging the reason for the first one that fails,
	/// without showing anything.
	/// </summary>
	public	bool	AdsReady()
	{
		if ( UnityEngine.Advertisements.Advertisement.isInitialized == false ) {
			UnityEngine.Debug.LogError ( "Unity Ads, not initialized..." );
			
			return false;
		}
		
		if ( UnityEngine.Advertisements.Advertisement.IsReady( rewarded_video_id ) == false ) {
			UnityEngine.Debug.LogError ( "Unity Ads, not ready... rewardedVideo" );
			
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Returns false without showing when ads are not initialized or the rewarded placement is not
	/// ready; otherwise it stores the callback and starts the ad.
	/// </summary>
	public	bool	ShowUnityAds( onAdsEndFunc callBackFunc = null )
	{
		if ( UnityEngine.Advertisements.Advertisement.isInitialized == false ) {
			UnityEngine.Debug.LogError ( "Unity Ads, not initialized..." );
			
			return false;
		}
		
		if ( UnityEngine.Advertisements.Advertisement.IsReady( rewarded_video_id ) == false ) {
			UnityEngine.Debug.LogError ( "Unity Ads, not ready... rewardedVideo" );
			
			return false;
		}
		
		OnAdsEndFunc = callBackFunc;
		
		UnityEngine.Advertisements.Advertisement.Show( rewarded_video_id, _ShowOpt );
		
		return true;
	}
};
