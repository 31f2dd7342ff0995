/*
 * A piece on the board that keeps its cell in m_nPosX and m_nPosY and animates itself each frame
 * from Time.time. Appear starts a 0.3 s growth from zero scale. SetSelected starts a bounce that
 * StartMove pauses and StopMove allows again, and deselecting puts the piece back at board height.
 */
using UnityEngine;
using System;

public class Chess : MonoBehaviour
{
	// The pieces follow the order of the prefab list in PrimitiveMain.Start.
	public enum EChessType
	{
		EChess_None = -1,
		EChess_Red,
		EChess_Orange,
		EChess_Yellow,
		EChess_Green,
		EChess_Blue,
		EChess_Blue2,
		EChess_Purple,
		EChess_Gray,
		EChess_Black,
	};

	public	int		m_nPosX = 0;
	public	int		m_nPosY = 0;

	private	bool	m_bSelected = false;
	private	bool	m_bJump = false;
	private	bool	m_bMoving = false;

	private	float	m_fAppearTime = -1.0f;
	private	float	m_fSelectTime = 0.0f;

	private	const float	APPEAR_TIME = 0.3f;
	private	const float	JUMP_HEIGHT = 1.0f;
	private	const float	BOARD_HEIGHT = 0.05f;

	public	void Appear()
	{
		m_fAppearTime = Time.time;
		transform.localScale = Vector3.zero;
	}

	public	void SetSelected( bool bSelected, bool bJump = true )
	{
		m_bSelected = bSelected;
		m_bJump = bJump;
		m_fSelectTime = Time.time;

		if ( bSelected == false ) {
			Vector3 pos = transform.position;
			pos.y = BOARD_HEIGHT;
			transform.position = pos;
		}
	}

	public	void StartMove()
	{
		m_bMoving = true;
	}

	public	void StopMove()
	{
		m_bMoving = false;
	}

	public	void Destroy()
	{
		Destroy( gameObject );
	}

	private void Update()
	{
		// The piece grows from nothing to its full size.
		if ( m_fAppearTime >= 0.0f ) {
			float fScale = ( Time.time - m_fAppearTime ) / APPEAR_TIME;
			if ( fScale >= 1.0f ) {
				fScale = 1.0f;
				m_fAppearTime = -1.0f;
			}
			transform.localScale = Vector3.one * fScale;
		}

		// The picked piece jumps in place until it moves.
		if ( m_bSelected && m_bJump && m_bMoving == false ) {
			Vector3 pos = transform.position;
			// The height is 0.05 + |sin(10t)|, repeating every π/10, about 0.31 s; at t = 0.157 s
			// it peaks near 1.05.
			pos.y = BOARD_HEIGHT + JUMP_HEIGHT * (float)Math.Abs( Math.Sin( ( Time.time - m_fSelectTime ) * 10.0 ) );
			transform.position = pos;
		}
	}
};
