// Stand-in for the rest of Unity that the game calls: time, input, cameras and raycasts on a
// 640x480 screen at one unit a pixel, Application, Debug, Resources, WWW, GUI and UI.InputField.
// The host (example/) feeds the input and registers the prefabs.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get { return 1f / 60f; } }
	}

	public static class Screen
	{
		public static int width { get { return 640; } }
		public static int height { get { return 480; } }
	}

	public enum KeyCode { B, Space, Escape }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		internal static List<KeyCode> keys = new List<KeyCode>();

		public static Vector3 mousePosition { get; internal set; }
		public static Touch[] touches { get; internal set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool GetKey( KeyCode key ) { return keys.Contains( key ); }
		public static bool GetKeyDown( KeyCode key ) { return keys.Contains( key ); }

		// Keys and touches last one frame.
		internal static void Clear()
		{
			keys.Clear();
			touches = new Touch[0];
		}
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach( GameObject g in GameObject.FindGameObjectsWithTag( "MainCamera" ) ) return g.GetComponent<Camera>();
				return null;
			}
		}

		// The camera's position is the screen's centre.
		public Vector3 WorldToScreenPoint( Vector3 p )
		{
			Vector3 c = transform.position;
			return new Vector3( p.x - c.x + Screen.width / 2f, p.y - c.y + Screen.height / 2f, p.z - c.z );
		}

		public Ray ScreenPointToRay( Vector3 s )
		{
			Vector3 c = transform.position;
			return new Ray { origin = new Vector3( s.x - Screen.width / 2f + c.x, s.y - Screen.height / 2f + c.y, c.z ) };
		}
	}

	public struct Ray
	{
		public Vector3 origin;
	}

	public struct RaycastHit
	{
		public Collider collider;
	}

	/// <summary>
	/// A box of size around its object's position, facing the camera.
	/// </summary>
	public class Collider : Component
	{
		public Vector2 size = new Vector2( 80f, 40f );
	}

	public static class Physics
	{
		public static RaycastHit[] RaycastAll( Ray ray )
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach( GameObject g in Engine.objects )
			{
				Collider c = g.GetComponent<Collider>();
				Vector3 p = g.transform.position;
				if( c != null && g.activeInHierarchy && Math.Abs( ray.origin.x - p.x ) <= c.size.x / 2f && Math.Abs( ray.origin.y - p.y ) <= c.size.y / 2f )
				{
					hits.Add( new RaycastHit { collider = c } );
				}
			}
			return hits.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class RPC : Attribute
	{
	}

	public static class Application
	{
		internal static bool quit;

		public static int targetFrameRate;
		public static string absoluteURL { get; internal set; } = string.Empty;

		public static void OpenURL( string url ) { Console.WriteLine( "OpenURL " + url ); }

		public static void Quit() { quit = true; }
	}

	public static class Debug
	{
		public static void Log( object message ) { Console.WriteLine( message ); }
	}

	public static class Resources
	{
		internal static Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

		public static Object Load( string path )
		{
			Func<GameObject> factory;
			return prefabs.TryGetValue( path, out factory ) ? new GameObject( path, factory ) : null;
		}
	}

	/// <summary>
	/// A real HTTP GET through HttpClient, so the http_proxy setting applies. Frames here run
	/// faster than real time, so asking whether it is done waits for the answer (10 s at most).
	/// </summary>
	public class WWW
	{
		private readonly Task<string> request;

		public WWW( string url ) { request = new HttpClient { Timeout = TimeSpan.FromSeconds( 10 ) }.GetStringAsync( url ); }

		public bool isDone { get { ( (IAsyncResult)request ).AsyncWaitHandle.WaitOne(); return true; } }
		public string text { get { return request.IsCompletedSuccessfully ? request.Result : string.Empty; } }
		public string error { get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; } }
	}

	public enum TextAnchor { UpperLeft }

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		public static void Label( Rect position, string text, GUIStyle style ) { Console.WriteLine( text ); }
	}
}

namespace UnityEngine.UI
{
	public class InputField : MonoBehaviour
	{
		public string text = string.Empty;
	}
}
