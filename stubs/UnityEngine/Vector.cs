// Stand-in for the Unity engine's Vector2 and Vector3: only what the game and the start use.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public	float	x;
		public	float	y;

		public Vector2( float fX, float fY )
		{
			x = fX;
			y = fY;
		}

		public void Set( float fX, float fY )
		{
			x = fX;
			y = fY;
		}
	}

	public struct Vector3
	{
		public	float	x;
		public	float	y;
		public	float	z;

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }

		public Vector3( float fX, float fY, float fZ )
		{
			x = fX;
			y = fY;
			z = fZ;
		}

		public static Vector3 operator +( Vector3 a, Vector3 b )
		{
			return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z );
		}

		public static Vector3 operator -( Vector3 a, Vector3 b )
		{
			return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z );
		}

		public static Vector3 operator *( Vector3 a, float f )
		{
			return new Vector3( a.x * f, a.y * f, a.z * f );
		}

		public static float Distance( Vector3 a, Vector3 b )
		{
			Vector3 d = a - b;
			return (float)Math.Sqrt( d.x * d.x + d.y * d.y + d.z * d.z );
		}

		public void Normalize()
		{
			float fLength = Distance( this, zero );
			this = ( fLength > 1e-5f ) ? this * ( 1f / fLength ) : zero;
		}
	}
}
