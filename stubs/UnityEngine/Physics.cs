// Stand-in for the Unity engine's camera, rays and colliders: a camera looking straight down, whose
// screen point (sx, sy) is the world point x = sx, z = sy, and a ray test against box colliders.
using System;

namespace UnityEngine
{
	public struct Ray
	{
		public	Vector3	origin;
		public	Vector3	direction;

		public Ray( Vector3 vecOrigin, Vector3 vecDirection )
		{
			origin = vecOrigin;
			direction = vecDirection;
		}
	}

	public struct RaycastHit
	{
		public	Collider	collider;
	}

	public class Collider : Component
	{
	}

	public class BoxCollider : Collider
	{
		public	Vector3	size = Vector3.one;
	}

	public class Camera : Behaviour
	{
		public static Camera main {
			get {
				foreach ( GameObject pObject in GameObject.m_arrLive ) {
					Camera camera = pObject.GetComponent<Camera>();
					if ( camera != null ) {
						return camera;
					}
				}
				return null;
			}
		}

		public Ray ScreenPointToRay( Vector3 pos )
		{
			return new Ray( new Vector3( pos.x, transform.position.y, pos.y ), new Vector3( 0f, -1f, 0f ) );
		}
	}

	public static class Physics
	{
		// The nearest active box collider, centred on its transform, that the ray crosses.
		public static bool Raycast( Ray ray, out RaycastHit hitInfo )
		{
			hitInfo = new RaycastHit();
			float fNearest = float.MaxValue;
			foreach ( GameObject pObject in GameObject.m_arrLive ) {
				BoxCollider box = pObject.GetComponent<BoxCollider>();
				if ( box == null || pObject.activeSelf == false ) {
					continue;
				}
				float fEnter = Enter( ray, box.transform.position - box.size * 0.5f, box.transform.position + box.size * 0.5f );
				if ( fEnter < fNearest ) {
					fNearest = fEnter;
					hitInfo.collider = box;
				}
			}
			return ( hitInfo.collider != null );
		}

		// Slab test: the distance along the ray where it enters the box, or MaxValue when it misses.
		private static float Enter( Ray ray, Vector3 vecMin, Vector3 vecMax )
		{
			float[] arrOrigin = { ray.origin.x, ray.origin.y, ray.origin.z };
			float[] arrDir = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] arrMin = { vecMin.x, vecMin.y, vecMin.z };
			float[] arrMax = { vecMax.x, vecMax.y, vecMax.z };
			float fNear = 0f;
			float fFar = float.MaxValue;
			for ( int i = 0; i < 3; i++ ) {
				if ( arrDir[i] == 0f ) {
					if ( arrOrigin[i] < arrMin[i] || arrOrigin[i] > arrMax[i] ) {
						return float.MaxValue;
					}
					continue;
				}
				float t1 = ( arrMin[i] - arrOrigin[i] ) / arrDir[i];
				float t2 = ( arrMax[i] - arrOrigin[i] ) / arrDir[i];
				fNear = Math.Max( fNear, Math.Min( t1, t2 ) );
				fFar = Math.Min( fFar, Math.Max( t1, t2 ) );
			}
			return ( fNear <= fFar ) ? fNear : float.MaxValue;
		}
	}
}
