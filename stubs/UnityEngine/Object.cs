// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform): plain objects in one static world that Engine steps frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;
		private string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		internal virtual bool alive { get { return !destroyed; } }

		/// <summary>
		/// Builds a new copy of a prefab from Resources; its active components wake at once.
		/// </summary>
		public static Object Instantiate( Object original )
		{
			GameObject g = ((GameObject)original).factory();
			Engine.Awaken( g );
			return g;
		}

		/// <summary>
		/// Destroys a GameObject at the end of the frame, calling OnDestroy on its components.
		/// </summary>
		public static void Destroy( Object obj )
		{
			if( obj ) Engine.doomed.Add( (GameObject)obj );
		}

		public static implicit operator bool( Object o )
		{
			return !ReferenceEquals( o, null ) && o.alive;
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==( Object a, Object b )
		{
			return ReferenceEquals( a ? a : null, b ? b : null );
		}

		public static bool operator !=( Object a, Object b )
		{
			return !( a == b );
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal Func<GameObject> factory;
		private bool active = true;

		public string tag = "Untagged";
		public Transform transform;

		public GameObject( string name )
		{
			this.name = name;
			transform = (Transform)AddComponent( typeof( Transform ) );
			Engine.objects.Add( this );
		}

		// A prefab: kept by Resources outside the world, built anew by each Instantiate.
		internal GameObject( string name, Func<GameObject> factory )
		{
			this.name = name;
			this.factory = factory;
		}

		public bool activeSelf { get { return active; } }

		internal bool activeInHierarchy
		{
			get { return active && !destroyed && ( transform.parent == null || transform.parent.gameObject.activeInHierarchy ); }
		}

		public void SetActive( bool value )
		{
			active = value;
			if( value ) Engine.Awaken( this );
		}

		public T GetComponent<T>() where T : Component
		{
			foreach( Component c in components ) if( c is T ) return (T)c;
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent( typeof( T ) );
		}

		internal Component AddComponent( Type type )
		{
			Component c = (Component)Activator.CreateInstance( type );
			c.gameObject = this;
			components.Add( c );
			if( c is MonoBehaviour ) Engine.behaviours.Add( (MonoBehaviour)c );
			return c;
		}

		public static GameObject Find( string name )
		{
			return Engine.objects.Find( g => g.name == name && g.activeInHierarchy );
		}

		public static GameObject[] FindGameObjectsWithTag( string tag )
		{
			return Engine.objects.FindAll( g => g.tag == tag && g.activeInHierarchy ).ToArray();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		internal override bool alive { get { return gameObject.alive; } }

		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>
		/// Calls the named method, private or public, on every component of this object.
		/// </summary>
		public void SendMessage( string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver )
		{
			foreach( Component c in gameObject.components.ToArray() ) Engine.Call( c, methodName, value );
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		/// <summary>
		/// Runs the routine to its first yield now, then once a frame; a yielded WWW holds it until done.
		/// </summary>
		public void StartCoroutine( IEnumerator routine )
		{
			if( routine.MoveNext() ) Engine.coroutines.Add( new KeyValuePair<MonoBehaviour, IEnumerator>( this, routine ) );
		}
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		private Transform parentT;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = new Vector3( 1f, 1f, 1f );
		public Quaternion localRotation { get; set; }

		// Plain hierarchy: a child's position is its parent's position plus its local one.
		public Vector3 position
		{
			get { return parentT ? parentT.position + localPosition : localPosition; }
			set { localPosition = parentT ? value - parentT.position : value; }
		}

		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 p = position;
				if( parentT ) parentT.children.Remove( this );
				parentT = value;
				if( value ) value.children.Add( this );
				position = p;
			}
		}

		/// <summary>
		/// Finds a child by name or "a/b" path, active or not.
		/// </summary>
		public Transform Find( string path )
		{
			Transform t = this;
			foreach( string part in path.Split( '/' ) )
			{
				t = t.children.Find( c => c.name == part );
				if( t == null ) return null;
			}
			return t;
		}
	}
}
