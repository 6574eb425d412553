// Stand-in for the Unity player loop: the world's objects, one frame step in Unity's order
// (Awake, Start, Update, coroutines, OnGUI, destruction) and messages sent by method name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<GameObject> doomed = new List<GameObject>();
		internal static List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
		private static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Empties the world and the input, so a new scene starts from nothing.
		/// </summary>
		public static void Reset()
		{
			foreach( GameObject g in objects ) g.destroyed = true;
			objects.Clear();
			behaviours.Clear();
			doomed.Clear();
			coroutines.Clear();
			Input.Clear();
			Input.mousePosition = Vector3.zero;
			Application.quit = false;
			Random.rng = new System.Random( 1 );
		}

		/// <summary>
		/// One frame; the input's events (a click) come after Start and before Update.
		/// </summary>
		public static void Step( Action inputEvents = null )
		{
			AwakeAll();
			foreach( MonoBehaviour b in Live() )
			{
				if( !b.started && b.enabled && b.gameObject.activeInHierarchy )
				{
					b.started = true;
					Call( b, "Start" );
				}
			}
			if( inputEvents != null ) inputEvents();
			foreach( MonoBehaviour b in Live() )
			{
				if( b.started && b.enabled && b.gameObject.activeInHierarchy ) Call( b, "Update" );
			}
			foreach( KeyValuePair<MonoBehaviour, IEnumerator> c in coroutines.ToArray() )
			{
				WWW www = c.Value.Current as WWW;
				if( www != null && !www.isDone ) continue;
				if( !c.Key || !c.Value.MoveNext() ) coroutines.Remove( c );
			}
			foreach( MonoBehaviour b in Live() )
			{
				if( b.enabled && b.gameObject.activeInHierarchy ) Call( b, "OnGUI" );
			}
			foreach( GameObject g in doomed.ToArray() ) Kill( g );
			doomed.Clear();
			Input.Clear();
		}

		public static void AwakeAll()
		{
			foreach( MonoBehaviour b in Live() ) Wake( b );
		}

		internal static void Awaken( GameObject g )
		{
			if( !g.activeInHierarchy ) return;
			foreach( Component c in g.components.ToArray() ) if( c is MonoBehaviour ) Wake( (MonoBehaviour)c );
			foreach( Transform t in g.transform.children.ToArray() ) Awaken( t.gameObject );
		}

		private static void Wake( MonoBehaviour b )
		{
			if( b.awoken ) return;
			b.awoken = true;
			Call( b, "Awake" );
		}

		/// <summary>
		/// Every MonoBehaviour of the world at the start of the call, while its object is active.
		/// </summary>
		internal static IEnumerable<MonoBehaviour> Live()
		{
			foreach( MonoBehaviour b in behaviours.ToArray() ) if( b.gameObject.activeInHierarchy ) yield return b;
		}

		/// <summary>
		/// Sends a message to every component of every active object, as PUN does with its callbacks.
		/// </summary>
		public static void Broadcast( string method, params object[] args )
		{
			foreach( MonoBehaviour b in Live() ) Call( b, method, args );
		}

		/// <summary>
		/// Calls a method by name, private or public; a method without parameters takes none.
		/// </summary>
		internal static bool Call( object target, string method, params object[] args )
		{
			Type type = target.GetType();
			string key = type.FullName + "." + method;
			MethodInfo m;
			if( !methods.TryGetValue( key, out m ) )
			{
				for( Type t = type; t != null && m == null; t = t.BaseType )
				{
					m = t.GetMethod( method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				}
				methods[key] = m;
			}
			if( m == null ) return false;
			object[] values = m.GetParameters().Length == 0 ? null : args;
			m.Invoke( target, BindingFlags.DoNotWrapExceptions, null, values, null );
			return true;
		}

		private static void Kill( GameObject g )
		{
			if( g.destroyed ) return;
			foreach( Transform t in g.transform.children.ToArray() ) Kill( t.gameObject );
			foreach( Component c in g.components.ToArray() ) Call( c, "OnDestroy" );
			g.destroyed = true;
			objects.Remove( g );
			behaviours.RemoveAll( b => ReferenceEquals( b.gameObject, g ) );
		}
	}
}
