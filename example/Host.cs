// The host: does Unity's part for the game. It builds the scene and the prefabs that the code
// looks up, as an editor scene would, and turns commands (one a line) into frames, mouse, keys,
// touches and the remote side of the Photon stand-in. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	/// <summary>
	/// Root of the GUI tree, set by Load. Node builds under it, and the type and state commands
	/// read from it, so Load must run before Exec.
	/// </summary>
	private static Transform gui;

	public static int Main( string[] args )
	{
		// The argument after "--url" becomes Application.absoluteURL; without the flag the URL is
		// empty.
		int url = Array.IndexOf( args, "--url" );
		Load( args.Contains( "--mobile" ), url >= 0 ? args[url + 1] : string.Empty );
		string line;
		while( !Application.quit && ( line = Console.ReadLine() ) != null ) Exec( line );
		return 0;
	}

	/// <summary>
	/// Runs commands in order and returns what the game and the host printed.
	/// </summary>
	public static string Run( params string[] commands )
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// The commands' output is captured by swapping Console.Out; the finally restores it even
		// when a command throws.
		Console.SetOut( output );
		try
		{
			// Once quit is set, the remaining commands are skipped.
			foreach( string c in commands ) if( !Application.quit ) Exec( c );
		}
		finally
		{
			Console.SetOut( console );
		}
		return output.ToString();
	}

	/// <summary>
	/// Clears the stand-ins' state and builds the scene; its objects wake as a scene's do.
	/// </summary>
	public static void Load( bool mobile = false, string url = "" )
	{
		// Invariant culture makes the printed numbers and the game's own parsing use a dot on any
		// machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Reset also reseeds Random with 1, so the same commands give the same run.
		Engine.Reset();
		Application.absoluteURL = url;

		// The child names pick the component: textName gets a tk2dTextMesh, and every other child
		// gets a tk2dSprite.
		Prefab( "BaseHero", "hero", new[] { typeof( PhotonView ), typeof( BaseHero ) }, "spriteOuter", "spriteInner", "spriteShadow", "textName" );
		Prefab( "PlayerProp", "playerProp", new[] { typeof( PhotonView ), typeof( PlayerProp ) } );
		Prefab( "StarManager", "Untagged", new[] { typeof( PhotonView ), typeof( StarManager ) } );
		Prefab( "Star", "Untagged", new[] { typeof( Star ) }, "spriteOuter", "spriteInner" );
		Prefab( "Plankton", "Untagged", new Type[0] );

		GameObject main = new GameObject( "Main Camera" ) { tag = "MainCamera" };
		main.AddComponent<Camera>();
		main.AddComponent<tk2dCamera>();

		GameObject guiCamera = new GameObject( "guiCamera" );
		guiCamera.AddComponent<Camera>();
		guiCamera.AddComponent<tk2dCamera>();
		guiCamera.AddComponent<FPSDisplay>();
		gui = guiCamera.transform;
		Node( "center/menuMain/Canvas/InputField" ).AddComponent<InputField>();
		Button( "center/menuMain/btn_start", 320, 200 );
		Node( "center/menuConnect" );
		Button( "center/menuFailed/btn_reconnect", 320, 200 );
		Button( "center/menuDisconnect/btn_reconnect", 320, 200 );
		string[] servers = { "eu", "us", "asia", "jp", "au" };
		// The five server buttons sit 100 apart on one row: eu at x 120, au at x 520, all at y
		// 240.
		for( int i = 0; i < servers.Length; i++ ) Button( "center/menuServer/btn_server_" + servers[i], 120 + 100 * i, 240 );
		for( int i = 1; i <= 6; i++ ) Node( "aRight/leaderboard/pos_" + i ).AddComponent<tk2dTextMesh>();
		Node( "aLeft/text_mass" ).AddComponent<tk2dTextMesh>();
		Button( "btn_play", 320, 240 );
		Node( "text_help_01" ).AddComponent<tk2dTextMesh>().text = "Steer with the mouse";
		Node( "text_help_02" ).AddComponent<tk2dTextMesh>().text = "Space splits";
		GameObject joystick = Node( "Anchor (LowerRight)/joystickPos", 540, 110 );
		joystick.AddComponent<Joystick>();
		joystick.AddComponent<Collider>().size = new Vector2( 140f, 140f );
		Button( "Anchor (LowerLeft)/btn_105", 60, 40 );
		Button( "Anchor (LowerLeft)/btn_split", 160, 40 );
		Button( "AnchorLowerRight/btn_googlePlay", 600, 20 );

		GameObject gm = new GameObject( "GameManager" );
		GameManager g = gm.AddComponent<GameManager>();
		gm.AddComponent<StoreManager>();
		gm.AddComponent<ConsoleMy>();
		g.mobileVersion = mobile;
		g.Colors.AddRange( new[] { new Color( 0.9f, 0.3f, 0.3f ), new Color( 0.3f, 0.8f, 0.3f ), new Color( 0.3f, 0.5f, 0.9f ), new Color( 0.9f, 0.8f, 0.2f ) } );
		g.pMgr = new GameObject( "PlanktonManager" ).AddComponent<PlanktonManager>();

		// Only Awake runs here; Start waits for the first Engine.Step, as in a scene's first
		// frame.
		Engine.AwakeAll();
	}

	private static void Prefab( string name, string tag, Type[] components, params string[] children )
	{
		// Only a factory is stored: the prefab's object is built each time the delegate is called,
		// not during Load.
		Resources.prefabs[name] = delegate
		{
			GameObject g = new GameObject( name ) { tag = tag };
			foreach( Type t in components ) g.AddComponent( t );
			foreach( string c in children )
			{
				GameObject child = new GameObject( c );
				child.transform.parent = g.transform;
				child.AddComponent( c == "textName" ? typeof( tk2dTextMesh ) : typeof( tk2dSprite ) );
			}
			return g;
		};
	}

	// A node under guiCamera at a screen point (640x480, origin lower left).
	private static GameObject Node( string path, float x = 320, float y = 240 )
	{
		// Walks the path from gui, reusing a child of that name or creating it when missing, so
		// paths that share a prefix such as center share those nodes.
		Transform t = gui;
		foreach( string part in path.Split( '/' ) )
		{
			Transform next = t.Find( part );
			if( next == null )
			{
				next = new GameObject( part ).transform;
				next.parent = t;
			}
			t = next;
		}
		// Only the last node is placed, with the screen point shifted so that (320,240) is the
		// origin: btn_start at (320,200) ends at (0,-40,0). A second call for the same path moves
		// the node again.
		t.position = new Vector3( x - 320, y - 240, 0 );
		return t.gameObject;
	}

	private static void Button( string path, float x, float y )
	{
		GameObject b = Node( path, x, y );
		b.AddComponent<Buttons>();
		// Click looks for the Buttons component, so every button needs it.
		b.AddComponent<Collider>();
	}

	public static void Exec( string line )
	{
		// Words are split on spaces, and runs of spaces collapse; a blank line does nothing.
		string[] w = line.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
		if( w.Length == 0 ) return;
		PhotonHandler net = PhotonNetwork.H;
		switch( w[0] )
		{
			case "wait":
				// Seconds at 60 frames a second, rounded: "wait 0.5" runs 30 frames and "wait
				// 0.01" runs one.
				Frames( (int)Math.Round( F( w[1] ) * 60 ) );
				break;
			case "click":
				// The click runs inside a frame, after Start and before Update. It takes the first
				// active object of that name that has Buttons and sends it a down and then an up.
				Engine.Step( delegate
				{
					GameObject b = Engine.objects.Find( g => g.name == w[1] && g.activeInHierarchy && g.GetComponent<Buttons>() != null );
					if( b == null ) Console.WriteLine( "click: " + w[1] + " is not on screen" );
					else
					{
						b.transform.SendMessage( "OnMouseDown" );
						b.transform.SendMessage( "OnMouseUp" );
					}
				} );
				break;
			case "type":
				// Everything after the word type is taken, with inner spaces kept: "type  Blue
				// Fish " sets "Blue Fish".
				gui.Find( "center/menuMain/Canvas/InputField" ).GetComponent<InputField>().text = line.Trim().Substring( 4 ).Trim();
				break;
			case "mouse":
				// Only moves the pointer; no frame runs until the next wait, key or touch.
				Input.mousePosition = new Vector3( F( w[1] ), F( w[2] ), 0 );
				break;
			case "key":
				// The key is held for exactly one frame, since Engine.Step clears the input when
				// it ends; the name is matched ignoring case.
				Input.keys.Add( (KeyCode)Enum.Parse( typeof( KeyCode ), w[1], true ) );
				Frames( 1 );
				break;
			case "touch":
				// Replaces any earlier touches with this one and runs one frame; the phase is a
				// TouchPhase name, matched ignoring case.
				Input.touches = new[] { new Touch { position = new Vector2( F( w[1] ), F( w[2] ) ), phase = (TouchPhase)Enum.Parse( typeof( TouchPhase ), w[3], true ) } };
				Frames( 1 );
				break;
			case "state":
				State();
				break;
			case "ping":
				net.ping = int.Parse( w[1] );
				break;
			case "join":
				net.Join( w[1] );
				break;
			case "spawn":
				// Only a joined remote player can own a spawn. The position word must have three
				// parts (x,y,z) to cast to Vector3, the words after it become instantiation data,
				// and the new view's ID is printed.
				PhotonPlayer owner = net.players.Find( p => p.name == w[1] && !p.isLocal );
				if( owner == null ) Console.WriteLine( "spawn: " + w[1] + " has not joined" );
				else Console.WriteLine( "view " + net.Spawn( w[2], (Vector3)Value( w[3] ), Values( w, 4 ), owner ).GetComponent<PhotonView>().viewID );
				break;
			case "recv":
			case "rpc":
				// recv feeds its values in order to the view's OnPhotonSerializeView as a reading
				// stream; rpc calls the named method on every component of the view.
				PhotonView v = net.View( int.Parse( w[1] ) );
				if( v == null ) Console.WriteLine( w[0] + ": no view " + w[1] );
				else if( w[0] == "recv" ) net.Serialize( v, new PhotonStream( false, Values( w, 2 ) ) );
				else v.Receive( w[2], Values( w, 3 ) );
				break;
			case "net":
				net.SetNetwork( w[1] == "on" );
				break;
			default:
				Console.WriteLine( "unknown command: " + line );
				break;
		}
	}

	private static void Frames( int count )
	{
		// Stops early once the game quits.
		for( int i = 0; i < count && !Application.quit; i++ ) Engine.Step();
	}

	private static float F( string s )
	{
		return float.Parse( s, CultureInfo.InvariantCulture );
	}

	private static object[] Values( string[] w, int from )
	{
		return w.Skip( from ).Select( Value ).ToArray();
	}

	// x,y,z a Vector3, x,y a Vector2, true/false, a whole number an int, a number with a dot a float.
	private static object Value( string s )
	{
		// The checks run in this order: three comma parts give a Vector3, two give a Vector2, then
		// true or false, then an int, then a float with a dot, and otherwise the word itself. So
		// "5" is an int and "5.0" a float; a float field read with a cast, as PlayerProp's avgMass
		// is, needs the dot, as in "recv <id> 5.0 80".
		string[] p = s.Split( ',' );
		float f;
		int i;
		if( p.Length == 3 ) return new Vector3( F( p[0] ), F( p[1] ), F( p[2] ) );
		if( p.Length == 2 ) return new Vector2( F( p[0] ), F( p[1] ) );
		if( s == "true" || s == "false" ) return s == "true";
		if( int.TryParse( s, out i ) ) return i;
		if( s.Contains( '.' ) && float.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out f ) ) return f;
		return s;
	}

	private static IEnumerable<GameObject> Shown( Transform t )
	{
		foreach( Transform c in t.children )
		{
			// An inactive node hides its whole subtree; the walk is depth first, with each parent
			// before its children.
			if( !c.gameObject.activeSelf ) continue;
			yield return c.gameObject;
			foreach( GameObject d in Shown( c ) ) yield return d;
		}
	}

	private static void State()
	{
		List<GameObject> shown = Shown( gui ).ToList();
		// Lists the menus directly under center, plus every button and the joystick, in tree
		// order.
		Console.WriteLine( "gui: " + string.Join( " ", shown.Where( g => g.transform.parent.name == "center" || g.GetComponent<Buttons>() || g.GetComponent<Joystick>() ).Select( g => g.name ) ) );
		foreach( GameObject g in shown.Where( g => g.GetComponent<tk2dTextMesh>() ) ) Console.WriteLine( "  " + g.name + ": " + g.GetComponent<tk2dTextMesh>().text );
		Console.WriteLine( "photon: connected " + PhotonNetwork.connected + ", in room " + PhotonNetwork.inRoom + ", master " + PhotonNetwork.isMasterClient + ", players " + PhotonNetwork.countOfPlayers );
		// Views come in spawn order; heroes also show their position, mass and score.
		foreach( PhotonView v in PhotonNetwork.H.views )
		{
			BaseHero h = v.GetComponent<BaseHero>();
			Console.WriteLine( "view " + v.viewID + " owner " + ( v.owner == null ? "-" : v.owner.name ) + " " + v.name + " active " + v.gameObject.activeInHierarchy
				+ ( h ? " pos " + h.transform.position + " mass " + h.mass.ToString( "F2" ) + " score " + h.score.ToString( "F2" ) : string.Empty ) );
		}
		// Counts the stars whose _active flag is set, across the whole world.
		Console.WriteLine( "stars active: " + Engine.objects.Count( g => g.GetComponent<Star>() && g.GetComponent<Star>()._active ) );
	}
}
