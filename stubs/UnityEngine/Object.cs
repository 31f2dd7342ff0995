// Stand-in for the Unity engine's objects (Object, GameObject, Component, MonoBehaviour, Transform):
// only what the game and the start call. It keeps the list of live objects for Physics and the
// start's frame loop.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public	string	name = string.Empty;
		internal bool	m_bDestroyed = false;

		// As in Unity, a destroyed object counts as null.
		public static implicit operator bool( Object obj )
		{
			return ( (object)obj != null && obj.m_bDestroyed == false );
		}

		public static bool operator ==( Object a, Object b )
		{
			return ReferenceEquals( a, b ) || ( !a && !b );
		}

		public static bool operator !=( Object a, Object b )
		{
			return !( a == b );
		}

		public override bool Equals( object obj )
		{
			return base.Equals( obj );
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static GameObject Instantiate( GameObject original )
		{
			// This clone copies the components shallowly, with no children, and calls no Awake,
			// unlike Unity, which copies the whole hierarchy and wakes an active clone at once.
			GameObject copy = new GameObject( original.name + "(Clone)" );
			copy.SetActive( original.activeSelf );
			copy.transform.position = original.transform.position;
			copy.transform.localScale = original.transform.localScale;
			foreach ( Component component in original.m_arrComponent ) {
				if ( component is Transform ) {
					continue;
				}
				Component clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				copy.m_arrComponent.Add( clone );
			}
			return copy;
		}

		public static void Destroy( Object obj )
		{
			// This destroys at once, unlike Unity, whose Destroy waits until the end of the frame.
			DestroyImmediate( obj );
		}

		public static void DestroyImmediate( Object obj )
		{
			if ( obj is GameObject pObject ) {
				pObject.transform.parent = null;
				GameObject.m_arrLive.Remove( pObject );
				foreach ( Component component in pObject.m_arrComponent ) {
					component.m_bDestroyed = true;
				}
			}
			obj.m_bDestroyed = true;
		}
	}

	public class GameObject : Object
	{
		public static List<GameObject>	m_arrLive = new List<GameObject>();

		internal List<Component>	m_arrComponent = new List<Component>();
		private	bool				m_bActive = true;

		public	Transform	transform;

		public GameObject( string strName = "GameObject" )
		{
			name = strName;
			transform = AddComponent<Transform>();
			m_arrLive.Add( this );
		}

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_bActive; } }

		public void SetActive( bool bActive )
		{
			// Here only the flag changes, unlike Unity, where this also sends OnEnable or
			// OnDisable.
			m_bActive = bActive;
		}

		public T GetComponent<T>() where T : Component
		{
			foreach ( Component component in m_arrComponent ) {
				if ( component is T found ) {
					return found;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			m_arrComponent.Add( component );
			return component;
		}

		// Calls the method of that name, private ones too, on each component that has it.
		public void SendMessage( string strMethod, object value = null )
		{
			// A component without the method is skipped silently, unlike Unity's default, which
			// logs an error when nothing receives the message.
			foreach ( Component component in m_arrComponent.ToArray() ) {
				MethodInfo method = component.GetType().GetMethod( strMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
				if ( method != null ) {
					method.Invoke( component, method.GetParameters().Length > 0 ? new object[] { value } : null );
				}
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		public	Vector3		position;
		public	Vector3		localScale = Vector3.one;

		private	Transform		m_pParent;
		private	List<Transform>	m_arrChild = new List<Transform>();

		public Transform parent {
			get { return m_pParent; }
			set {
				if ( m_pParent != null ) {
					m_pParent.m_arrChild.Remove( this );
				}
				m_pParent = value;
				if ( value != null ) {
					value.m_arrChild.Add( this );
				}
			}
		}

		public IEnumerator<Transform> GetEnumerator()
		{
			return m_arrChild.GetEnumerator();
		}
	}
}
