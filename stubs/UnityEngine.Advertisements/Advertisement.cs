// Stand-in for the Unity Ads service: no ad is fetched or shown. It is ready once initialised, and a
// show is logged and reported as played to the end.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult
	{
		Failed,
		Skipped,
		Finished,
	}

	public class ShowOptions
	{
		public	Action<ShowResult>	resultCallback;
	}

	public static class Advertisement
	{
		// False in a new run; a test sets it so again.
		public static bool	isInitialized = false;

		public static void Initialize( string strGameId )
		{
			isInitialized = true;
		}

		public static bool IsReady( string strPlacementId )
		{
			return isInitialized;
		}

		public static void Show( string strPlacementId, ShowOptions options )
		{
			Debug.Log( "Advertisement: " + strPlacementId + " shown" );
			if ( options.resultCallback != null ) {
				options.resultCallback( ShowResult.Finished );
			}
		}
	}
}
