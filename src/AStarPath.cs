using UnityEngine;
using System.Collections.Generic;

public class AStarPath
{
	public	delegate bool	RequestIsEmptyCell( int x, int y );

	public	event RequestIsEmptyCell	OnRequestIsEmptyCell;

	/// <summary>
	/// A* over the board, 4 neighbours, each step costing 1, with the Manhattan distance as the
	/// estimate. Only empty cells are crossed, but the end cell is always entered. On success, path
	/// receives the shortest path from end back to start, both included.
	/// </summary>
	public	bool AstarFindPath( Vector2 start, Vector2 end, List<Vector2> path )
	{
		int		nWidth = PrimitiveMain.CELL_WIDTH;
		int		nCellCount = nWidth * PrimitiveMain.CELL_HEIGHT;
		int		nStart = (int)start.x + (int)start.y * nWidth;
		int		nEnd = (int)end.x + (int)end.y * nWidth;

		int[]	arrCost = new int[nCellCount];
		int[]	arrParent = new int[nCellCount];
		bool[]	arrClosed = new bool[nCellCount];
		for ( int i = 0; i < nCellCount; i++ ) {
			arrCost[i] = int.MaxValue;
			arrParent[i] = -1;
		}

		List<int>	arrOpen = new List<int>();
		arrCost[nStart] = 0;
		arrOpen.Add( nStart );

		int[,]	arrNext = { { -1, 0 }, { 0, -1 }, { 0, 1 }, { 1, 0 } };
		while ( arrOpen.Count > 0 ) {
			// The open cell with the lowest cost plus estimate.
			int nBest = 0;
			for ( int i = 1; i < arrOpen.Count; i++ ) {
				if ( arrCost[arrOpen[i]] + Estimate( arrOpen[i], nEnd ) < arrCost[arrOpen[nBest]] + Estimate( arrOpen[nBest], nEnd ) ) {
					nBest = i;
				}
			}
			int nCurrent = arrOpen[nBest];
			arrOpen.RemoveAt( nBest );

			if ( nCurrent == nEnd ) {
				for ( int n = nEnd; n != -1; n = arrParent[n] ) {
					path.Add( new Vector2( n % nWidth, n / nWidth ) );
				}
				return true;
			}
			arrClosed[nCurrent] = true;

			for ( int i = 0; i < 4; i++ ) {
				int		cx = nCurrent % nWidth + arrNext[i, 0];
				int		cy = nCurrent / nWidth + arrNext[i, 1];
				int		nNext = cx + cy * nWidth;

				if ( cx < 0 || cy < 0 || cx >= nWidth || cy >= PrimitiveMain.CELL_HEIGHT || arrClosed[nNext] ) {
					continue;
				}
				if ( nNext != nEnd && OnRequestIsEmptyCell( cx, cy ) == false ) {
					continue;
				}
				if ( arrCost[nCurrent] + 1 < arrCost[nNext] ) {
					if ( arrCost[nNext] == int.MaxValue ) {
						arrOpen.Add( nNext );
					}
					arrCost[nNext] = arrCost[nCurrent] + 1;
					arrParent[nNext] = nCurrent;
				}
			}
		}

		return false;
	}

	private	int Estimate( int nCell, int nEnd )
	{
		int nWidth = PrimitiveMain.CELL_WIDTH;
		return System.Math.Abs( nCell % nWidth - nEnd % nWidth ) + System.Math.Abs( nCell / nWidth - nEnd / nWidth );
	}
};
