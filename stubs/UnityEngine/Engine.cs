// Stand-in for the Unity engine's services: Input, Time, Debug, Application, Random, Resources,
// PlayerPrefs, and the texture, material, renderer and audio classes. The start sets the input and
// the time each frame, and registers the prefabs that Resources.Load hands out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
	}

	public static class Input
	{
		// Down for one frame, as the start sets them.
		public static KeyCode	m_eKeyDown = KeyCode.None;
		public static int		m_nMouseButtonDown = -1;
		public static Vector3	mousePosition;

		public static bool GetKeyDown( KeyCode eKey )
		{
			return ( eKey != KeyCode.None && eKey == m_eKeyDown );
		}

		public static bool GetMouseButtonDown( int nButton )
		{
			return ( nButton == m_nMouseButtonDown );
		}
	}

	public static class Time
	{
		public static float	time = 0f;
		public static float	deltaTime = 0f;
	}

	public static class Debug
	{
		public static void Log( object message )
		{
			Console.WriteLine( message );
		}

		public static void LogError( object message )
		{
			Console.WriteLine( "Error: " + message );
		}
	}

	public static class Application
	{
		public static bool	runInBackground = false;
	}

	public static class Random
	{
		private static System.Random	s_pRandom = new System.Random();

		public static void InitState( int nSeed )
		{
			s_pRandom = new System.Random( nSeed );
		}

		// The maximum is excluded.
		public static int Range( int nMin, int nMax )
		{
			return s_pRandom.Next( nMin, nMax );
		}
	}

	public static class Resources
	{
		public static Dictionary<string, Object>	m_dicPrefab = new Dictionary<string, Object>();

		public static Object Load( string strPath, Type type )
		{
			Object obj;
			return ( m_dicPrefab.TryGetValue( strPath, out obj ) && type.IsInstanceOfType( obj ) ) ? obj : null;
		}
	}

	// Kept in a plain text file in the working folder, a "key<tab>value" line each, so that the next
	// launch finds what this one saved.
	public static class PlayerPrefs
	{
		private const string	FILE_NAME = "PlayerPrefs.txt";
		private static Dictionary<string, string>	s_dicPrefs;

		private static Dictionary<string, string> Prefs()
		{
			if ( s_dicPrefs == null ) {
				s_dicPrefs = new Dictionary<string, string>();
				if ( File.Exists( FILE_NAME ) ) {
					foreach ( string strLine in File.ReadAllLines( FILE_NAME ) ) {
						int n = strLine.IndexOf( '\t' );
						s_dicPrefs[strLine.Substring( 0, n )] = strLine.Substring( n + 1 );
					}
				}
			}
			return s_dicPrefs;
		}

		private static void Save()
		{
			File.WriteAllLines( FILE_NAME, Prefs().Select( pair => pair.Key + "\t" + pair.Value ) );
		}

		public static int GetInt( string strKey, int nDefault = 0 )
		{
			string strValue;
			int n;
			return ( Prefs().TryGetValue( strKey, out strValue ) && int.TryParse( strValue, out n ) ) ? n : nDefault;
		}

		public static void SetInt( string strKey, int nValue )
		{
			Prefs()[strKey] = nValue.ToString();
			Save();
		}

		public static string GetString( string strKey, string strDefault = "" )
		{
			string strValue;
			return Prefs().TryGetValue( strKey, out strValue ) ? strValue : strDefault;
		}

		public static void SetString( string strKey, string strValue )
		{
			Prefs()[strKey] = strValue;
			Save();
		}

		public static void DeleteKey( string strKey )
		{
			Prefs().Remove( strKey );
			Save();
		}

		public static void DeleteAll()
		{
			Prefs().Clear();
			Save();
		}
	}

	public class Texture : Object
	{
	}

	public class Material : Object
	{
		public	Texture	mainTexture;
	}

	public class MeshRenderer : Component
	{
		public	Material	material = new Material();
	}

	public class AudioClip : Object
	{
	}

	// Play writes a log line naming the clip: the stand-in's way of sounding it.
	public class AudioSource : Behaviour
	{
		public	AudioClip	clip;
		public	bool		loop;
		public	float		volume = 1f;

		public void Play()
		{
			Debug.Log( "Sound: " + clip.name + ( loop ? ", loop" : "" ) + ", volume " + volume );
		}
	}
}
