/*
 * Runs one client's whole session of a networked multiplayer game: it sets up the GUI, connects
 * through PhotonNetwork to a chosen cloud region, joins or creates a room, spawns the local hero
 * and its PlayerProp, and tears it all down on game over or disconnect. Control goes from Start to
 * the server menu and connectToServer, then through OnJoinedLobby, OnJoinedRoom and Connected to
 * the main menu, where StartGame spawns the player. Update then steps the hero parts in myHeros
 * each frame, resolves their collisions and moves the camera after them. Every half second it
 * publishes the averaged ping and mass and rebuilds the leaderboard, and the master client may
 * hand its role to a peer with lower ping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Player = Extensions.Player;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
	public StoreManager storeMgr;
	private PlayerProp playerProp;
	public StarManager starMgr;
	private Extensions.Player item;
	/// <summary>
	/// Sent as the local player's custom properties when the lobby is joined, with the keys name,
	/// mass and ping.
	/// </summary>
	private ExitGames.Client.Photon.Hashtable playerProps;
	private float playerPropUpdateTimer;
	/// <summary>
	/// Next slot to overwrite in the five-entry ring buffer pingsCollection, wrapping from 4 back
	/// to 0.
	/// </summary>
	private int pingsCollectionCurrentPos;

	public List<BaseHero> myHeros = new List<BaseHero>();
	public List<Color> Colors = new List<Color>();
	public BaseHero hero;
	public PlanktonManager pMgr;

	public tk2dCamera cam;
	public tk2dCamera camGui;
	public Camera touchCam;
	public Color playerColor;
	public Vector2 heroAvgPos;
	/// <summary>
	/// Combined size of all active parts, as the diameter of one circle whose area equals the sum
	/// of the parts' areas; it drives the camera zoom and is published through playerProp.
	/// </summary>
	public float heroAvgMass;
	private float heroAvgScore;

	/// <summary>
	/// One reusable entry per leaderboard slot, filled in Awake up to totalPlayersAllowed so that
	/// UpdateLeaderboard can index slots directly.
	/// </summary>
	private List<Extensions.Player> Players = new List<Extensions.Player>();

	//GUI
	public float screenX;
	public float screenY;

	private GameObject menuMain;
	private GameObject menuConnect;
	private GameObject menuFailed;
	private GameObject leaderboard;
	private tk2dTextMesh massText;
	private InputField inputF;
	private GameObject btnPlay;
	private GameObject menuDisconnected;
	private GameObject textHelp01;
	private GameObject textHelp02;
	private GameObject AnchorLR;
	private GameObject btn105;
	private GameObject btnSplit;
	private GameObject btnGooglePlay;
	private GameObject menuServer;

	private List<int> pingsCollection = new List<int>();
	/// <summary>
	/// Rounded mean of the last five pings; 600 also stands in for an unknown ping.
	/// </summary>
	public int averagePing = 600;

	public float noSelfCollisinTimer;

	string domain = string.Empty;
	public string playerName = string.Empty;
	
	public bool gamePlayed = true;
	/// <summary>
	/// Room size passed to CreateRoom and the number of leaderboard slots.
	/// </summary>
	private int totalPlayersAllowed = 20;

	public bool adsAllowed = true;
	/// <summary>
	/// Flips on every GameOver, so an ad is shown only on every second game over.
	/// </summary>
	private bool showGoAds = false;

	private bool needHelp1 = true;
	private bool needHelp2 = true;
	/// <summary>
	/// Seconds since the last mouse move or touch; at 300 the client disconnects.
	/// </summary>
	public float disconnectTimer;
	private float oldMousePosX, oldMousePosY;
	private float myHerosCleanerTimer;

	public bool mobileVersion = false;
	public bool debugMode = false;


	private string connectVersion = "balls_04";
	private string connectVerPlatform = string.Empty;
	/// <summary>
	/// Starts below zero so the first master hand-over check comes after 45 seconds as master
	/// rather than 30.
	/// </summary>
	float changeMasterTimer = -15f;

	public int sendRate = 30;

	private const string cpmbAdId = "YOUR_CPMB_AD_ID";

	public string linkMoreGamesDroid = "http://moregames.example/?utm_source=Games&utm_medium=Ballsorber";
	public string linkMoreGamesWeb = "http://studio.example/";
	public string linkGooglePlay = "https://play.google.com/store/apps/details?id=com.example.agar";

	public bool linkGooglePlayVisible = false;

	void Awake()
	{
		Application.targetFrameRate = 60;

		screenX = 640;
		screenY = 480;
		
		storeMgr = GetComponent<StoreManager>();
		debugMode = false;
		
		// Five pings of 600 seed the ring buffer so that UpdatePlayerProp can write indices 0 to 4
		// and its first average is not pulled down by empty slots.
		pingsCollection.Add( 600 );
		pingsCollection.Add( 600 );
		pingsCollection.Add( 600 );
		pingsCollection.Add( 600 );
		pingsCollection.Add( 600 );
		
		cam = Camera.main.GetComponent<tk2dCamera>();
		camGui = GameObject.Find( "guiCamera" ).GetComponent<tk2dCamera>();
		
		touchCam = camGui.camera;

		menuMain = camGui.transform.Find( "center/menuMain" ).gameObject;
		menuConnect = camGui.transform.Find( "center/menuConnect" ).gameObject;
		menuFailed = camGui.transform.Find( "center/menuFailed" ).gameObject;

		leaderboard = camGui.transform.Find( "aRight/leaderboard" ).gameObject;
		massText = camGui.transform.Find( "aLeft/text_mass" ).GetComponent<tk2dTextMesh>();

		inputF = menuMain.transform.Find( "Canvas/InputField" ).GetComponent<InputField>();

		btnPlay = camGui.transform.Find( "btn_play" ).gameObject;

		menuDisconnected = camGui.transform.Find( "center/menuDisconnect" ).gameObject;

		textHelp01 = camGui.transform.Find( "text_help_01" ).gameObject;
		textHelp02 = camGui.transform.Find( "text_help_02" ).gameObject;

		AnchorLR = camGui.transform.Find( "Anchor (LowerRight)" ).gameObject;
		btn105 = camGui.transform.Find( "Anchor (LowerLeft)/btn_105" ).gameObject;
		btnSplit = camGui.transform.Find( "Anchor (LowerLeft)/btn_split" ).gameObject;

		btnGooglePlay = camGui.transform.Find( "AnchorLowerRight/btn_googlePlay" ).gameObject;

		menuServer = camGui.transform.Find( "center/menuServer" ).gameObject;
		
		// Every panel starts hidden; Start then shows the play button or the server menu.
		hideAllGui();
		
		for( int i = 0; i < totalPlayersAllowed; i++ )
		{
			Players.Add( new Extensions.Player() );
		}
		
		if( mobileVersion )
		{
			btn105.SetActive( false );
			
			needHelp1 = false;
			needHelp2 = false;
		}
		
		if( !mobileVersion )
		{
			string url = Application.absoluteURL;
			
			if( url == string.Empty )
			{
				url = "http://sub.test.com/";
			}
			
			string[] parts = null;
			
			parts = url.Split(new string[]{"://"}, System.StringSplitOptions.None);
			string root_dir = parts[1];
			
			parts = root_dir.Split(new string[]{"/"}, System.StringSplitOptions.None);
			domain = parts[0]; //root of web page, if WebPlayer is in sub directories it will show sub.domain.com
			
			// Ads are turned off when the page host matches any name in this fixed list.
			if( domain == "kiz10.com" || domain == "www.kiz10.com"
				|| domain == "fgl.com" || domain == "www.fgl.com"
				|| domain.Equals( "flashgamelicense.com" ) || domain.Equals( "www.flashgamelicense.com" )
				|| domain.Equals( "kongregate.com" ) || domain.Equals( "chat.kongregate.com" ) )
			{
				adsAllowed = false;
			}
		}
		
		if( !debugMode )
		{
			camGui.GetComponent<FPSDisplay>().enabled = false;
			
			GetComponent<ConsoleMy>().enabled = false;
		}
	}
	
	void Start()
	{
		playerProps = new ExitGames.Client.Photon.Hashtable();
		// These defaults are sent in OnJoinedLobby, before the player has entered a name.
		playerProps.Add( "name", string.Empty );
		playerProps.Add( "mass", 0f );
		playerProps.Add( "ping", 600 );

		if( adsAllowed )
		{
			// With ads, the play button stays hidden until adPreloaderFinish runs as the ad's
			// callback; without ads the server menu opens at once.
			showGooglePlayBtn();

			CpmbManager.showAd( cpmbAdId, adPreloaderFinish, false );
		}
		else
		{
			showServerScreen();
		}
		
		StartCoroutine( loadSettings() );
	}

	/// <summary>
	/// Fetches the settings JSON and, only when the request has no error and the body is not empty,
	/// overwrites the three links and the visibility flag. Any nonzero linkGooglePlayVisible makes
	/// the flag true. Nothing here shows the button itself, so a changed flag takes effect on the
	/// next screen that calls showGooglePlayBtn.
	/// </summary>
	IEnumerator loadSettings()
	{
		Debug.Log( "Settings Load..." );

		WWW www = new WWW( "http://studio.example/ballsorber_settings.json" );
		
		yield return www;
		
		Debug.Log( "Settings Loaded" );
		
		if( string.IsNullOrEmpty( www.error ) )
		{
			if( string.IsNullOrEmpty( www.text ) )
			{
				Debug.Log( "Settings server is probably down" );
			}
			else
			{
				SimpleJSON.JSONNode N = SimpleJSON.JSON.Parse( www.text );

				linkMoreGamesDroid = N["linkMoreGamesDroid"].Value;
				linkMoreGamesWeb = N["linkMoreGamesWeb"].Value;
				linkGooglePlay = N["linkGooglePlay"].Value;

				int lgpv = N["linkGooglePlayVisible"].AsInt;

				if( lgpv == 0 ) linkGooglePlayVisible = false;
				else linkGooglePlayVisible = true;

				Debug.Log( "linkGooglePlayVisible: " + linkGooglePlayVisible.ToString() );
			}
		}
		else
		{
			Debug.Log( "Settings load Error: " + www.error );
		}
	}

	public void adPreloaderFinish()
	{
		btnPlay.SetActive( true );
	}
	
	public void btnPlayPressed()
	{
		hideAllGui();

		// The ad is removed before the server menu so that it does not stay over the menus.
		CpmbManager.removeAd();

		showServerScreen();
	}
	
	void connectOnAndroid()
	{
		connectToServer();
	}
	
	public void Init()
	{
		pMgr.Init();
	}
	
	void OnJoinedLobby()
	{
		// The properties must be set before joining, so that other players in the room see the
		// keys.
		PhotonNetwork.player.SetCustomProperties( playerProps );
		
		Debug.Log( "Photon: OnJoinedLobby" );

		PhotonNetwork.JoinRandomRoom();
	}
	
	void OnPhotonRandomJoinFailed()
	{
		Debug.Log( "Photon: Join Room Failed. Create Room" );

		// Reached when no open room exists; the new room is visible, open, and holds at most
		// totalPlayersAllowed players.
		PhotonNetwork.CreateRoom(null, true, true, totalPlayersAllowed);
	}
	
	void OnJoinedRoom()
	{
		Debug.Log( "Photon: OnJoinedRoom" );

		if( PhotonNetwork.isMasterClient )
		{
			// Only the client that is master on joining spawns the StarManager, and as a scene
			// object it does not belong to any one player.
			PhotonNetwork.InstantiateSceneObject("StarManager", Vector3.zero, Quaternion.identity, 0, null);
		}

		Connected();
	}

	void OnConnectedToPhoton()
	{
		Debug.Log( "Photon: OnConnectedToPhoton" );
	}

	void OnConnectedToMaster()
	{
		Debug.Log( "Photon: OnConnectedToMaster" );
	}

	void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		Debug.Log( "Photon: OnFailedToConnectToPhoton - " + cause.ToString() );

		showDisconnect();
	}

	void OnConnectionFail(DisconnectCause cause)
	{
		Debug.Log( "Photon: OnConnectionFail - " + cause.ToString() );

		showDisconnect();
	}

	void showDisconnect()
	{
		hideAllGui();
		menuFailed.SetActive( true );
	}

	void showConnectedScreen()
	{
		hideAllGui();
		menuMain.SetActive( true );

		showGooglePlayBtn();
	}

	void showGooglePlayBtn()
	{
		if (!mobileVersion && linkGooglePlayVisible)
		{
			btnGooglePlay.SetActive( true );
		}
	}

	void showServerScreen()
	{
		hideAllGui();
		showGooglePlayBtn();
		menuServer.SetActive( true );
	}
	
	/// <summary>
	/// Maps the server menu choices 1 to 5 to eu, us, asia, jp and au; any other value falls back
	/// to eu. The region is fixed before connectToServer runs.
	/// </summary>
	public void setPrefferedServer( int _region )
	{
		if( _region == 1 )
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.eu );
		}
		else if( _region == 2 )
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.us );
		}
		else if( _region == 3 )
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.asia );
		}
		else if( _region == 4 )
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.jp );
		}
		else if( _region == 5 )
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.au );
		}
		else 
		{
			PhotonNetwork.OverrideBestCloudServer( CloudRegionCode.eu );
		}
		
		connectToServer();
	}

	void connectToServer()
	{
		hideAllGui();
		menuConnect.SetActive( true );

		showGooglePlayBtn();
		
		// The connection starts only when the client is neither connected nor in a room, so
		// pressing connect again while a session is up only shows the connecting menu.
		if( !PhotonNetwork.connected && !PhotonNetwork.inRoom )
		{
			Debug.Log( "Photon: Connect..." );

			// The connect version is connectVersion joined with connectVerPlatform, which is empty
			// in the code shown.
			PhotonNetwork.ConnectToBestCloudServer( connectVersion + connectVerPlatform );
			
			PhotonNetwork.sendRate = sendRate;
			PhotonNetwork.sendRateOnSerialize = sendRate;
		}
	}
	
	/// <summary>
	/// Each screen method calls this first and then turns on just its own panels, so at most one
	/// menu set is visible.
	/// </summary>
	void hideAllGui()
	{
		menuMain.SetActive( false );
		menuConnect.SetActive( false );
		menuFailed.SetActive( false );

		leaderboard.SetActive( false );
		massText.gameObject.SetActive( false );
		btnPlay.SetActive( false );
		menuDisconnected.SetActive( false );
		textHelp01.SetActive( false );
		textHelp02.SetActive( false );
		AnchorLR.SetActive( false );
		btnSplit.SetActive( false );
		btnGooglePlay.SetActive( false );
		menuServer.SetActive( false );
	}

	void Connected()
	{
		Debug.Log( "Total rooms: " + PhotonNetwork.countOfRooms );
		Debug.Log( "Total Players: " + PhotonNetwork.countOfPlayers );
		
		showConnectedScreen();
	}

	public void Reconnect()
	{
		hideAllGui();
		menuConnect.SetActive( true );

		connectToServer();
	}
	
	/// <summary>
	/// Tears the session down and leaves the disconnected menu showing. All tweens are killed first
	/// so that none keep running on objects about to be destroyed; each hero part is taken out of
	/// the list before its network object is destroyed. The StarManager is destroyed locally with
	/// Destroy, not PhotonNetwork.Destroy.
	/// </summary>
	public void Disconnect()
	{
		gamePlayed = false;
		
		HOTween.Kill();
		
		for( int i = 0; i < myHeros.Count; i++ )
		{
			if( myHeros[i] != null )
			{
				BaseHero bh = myHeros[i];
				
				myHeros[i] = null;
				
				HOTween.Kill( bh.transform );
				
				PhotonNetwork.Destroy( bh.gameObject );
			}
		}
		
		if( playerProp != null )
		{
			PhotonNetwork.Destroy( playerProp.gameObject );
			
			playerProp = null;
		}

		myHeros = null;
		myHeros = new List<BaseHero> ();
		
		hero = null;
		heroAvgMass = 0;

		hideAllGui();

		if( PhotonNetwork.inRoom )
		{
			PhotonNetwork.LeaveRoom();
		}
		
		if( PhotonNetwork.connected )
		{
			PhotonNetwork.Disconnect();
		}
		
		if( starMgr != null )
		{
			Destroy( starMgr.gameObject );
		}

		starMgr = null;
		
		menuDisconnected.SetActive( true );
	}
	
	/// <summary>
	/// Runs the same teardown as Disconnect but ends by connecting again through connectOnAndroid
	/// instead of showing the disconnected menu.
	/// </summary>
	public void DisconnectSoft()
	{
		gamePlayed = false;
		
		HOTween.Kill();
		
		for( int i = 0; i < myHeros.Count; i++ )
		{
			if( myHeros[i] != null )
			{
				BaseHero bh = myHeros[i];
				
				myHeros[i] = null;
				
				HOTween.Kill( bh.transform );
				
				PhotonNetwork.Destroy( bh.gameObject );
			}
		}
		
		if( playerProp != null )
		{
			PhotonNetwork.Destroy( playerProp.gameObject );
			
			playerProp = null;
		}


		myHeros = null;
		myHeros= new List<BaseHero> ();
		
		hero = null;
		heroAvgMass = 0;
		
		hideAllGui();

		if( PhotonNetwork.inRoom )
		{
			PhotonNetwork.LeaveRoom();
		}
		
		if( PhotonNetwork.connected )
		{
			PhotonNetwork.Disconnect();
		}
		
		if( starMgr != null )
		{
			Destroy( starMgr.gameObject );
		}

		starMgr = null;

		connectOnAndroid();
	}

	public void StartGame ()
	{
		// The text typed in the input field becomes the network player name and is also packed
		// into heroData.
		playerName = inputF.text;
		
		PhotonNetwork.player.name = playerName;


		hideAllGui();
		
		leaderboard.SetActive( true );
		massText.gameObject.SetActive( true );

		if( mobileVersion )
		{
			AnchorLR.SetActive( true );
			btnSplit.SetActive( true );
		}

		if( needHelp1 )
		{
			needHelp1 = false;
			
			textHelp01.SetActive( true );
			
			// The first help text grows from scale 0 to 0.8 after a one-second delay, then both of
			// its colours fade to zero alpha over 3 seconds after a 5-second delay. needHelp1 is
			// cleared first, so this runs once per session.
			textHelp01.transform.localScale = new Vector3( 0, 0, 0 );
			HOTween.To( textHelp01.transform, 0.4f, new TweenParms().Prop( "localScale", new Vector3(0.8f, 0.8f, 0.8f) ).Ease( EaseType.EaseOutElastic ).Delay(1f) );
			
			tk2dTextMesh _myTM = textHelp01.GetComponent<tk2dTextMesh>();
			Color endBackColor = _myTM.color;
			Color endTextColor = _myTM.color2;
			endBackColor.a = 0;
			endTextColor.a = 0;
			
			HOTween.To( _myTM, 3f, new TweenParms().Prop( "color", endBackColor ).Delay(5f) );
			HOTween.To( _myTM, 3f, new TweenParms().Prop( "color2", endTextColor ).Delay(5f) );
		}

		int colorRandomIndex = Random.Range( 0, Colors.Count );
		
		// The same data array goes to both the hero and the PlayerProp, so both carry the player's
		// name and colour index.
		object[] heroData = new object[]{10f, 0f, 0f, 10f, playerName, colorRandomIndex};
		
		// Spawn point is uniform in a square from -750 to 750 on x and y, at z 750.
		float randX = UnityEngine.Random.Range( -750f, 750f );
		float randY = UnityEngine.Random.Range( -750f, 750f );
		
		PhotonNetwork.Instantiate( "BaseHero", new Vector3( randX, randY, 750 ), Quaternion.identity, 0, heroData );
		
		playerProp = PhotonNetwork.Instantiate( "PlayerProp", Vector3.zero, Quaternion.identity, 0, heroData ).GetComponent<PlayerProp>();
	}
	
	public void GameOver ()
	{
		gamePlayed = false;

		for( int i = 0; i < myHeros.Count; i++ )
		{
			if( myHeros[i] != null )
			{
				BaseHero bh = myHeros[i];
				
				myHeros[i] = null;
				
				HOTween.Kill( bh.transform );

				PhotonNetwork.Destroy( bh.gameObject );
			}
		}
		
		PhotonNetwork.Destroy( playerProp.gameObject );
		
		playerProp = null;
		
		myHeros = null;
		myHeros = new List<BaseHero> ();
		
		hero = null;
		heroAvgMass = 0;
		
		hideAllGui();
		
		// With ads allowed, showGoAds starts false: the first game over flips it to true and shows
		// the main menu, the second shows an ad and flips it back, and the menu comes in
		// adGoFinish.
		if( adsAllowed && showGoAds )
		{
			showGoAds = !showGoAds;
			
			CpmbManager.showAd( cpmbAdId, adGoFinish, true );
		}
		else
		{
			showGoAds = !showGoAds;
			
			showConnectedScreen();
		}
	}

	void adGoFinish()
	{
		showConnectedScreen();
	}

	/// <summary>
	/// Counts only parts whose _active flag is set; inactive ones remain in myHeros until the
	/// cleaner in Update removes them.
	/// </summary>
	public int totalHeroParts()
	{
		int total = 0;
		
		for( int i = 0; i < myHeros.Count; i++ )
		{
			if( myHeros[i]._active )
			{
				total++;
			}
		}
		
		return total;
	}

	/// <summary>
	/// Calls FireClone on each active part heavier than 14.14 while the active part count plus
	/// splits so far stays below 8. For example, with 6 active parts that are all heavy enough,
	/// only the first two in list order split.
	/// </summary>
	public void buttonSplitPressed()
	{
		if( myHeros.Count > 0 )
		{
			int partCounts = totalHeroParts();
			int allowedSplits = 0;
			
			if( partCounts < 8 )
			{
				if( partCounts < 8 )
				{
					for( int i = 0; i < myHeros.Count; i++ )
					{
						if( myHeros[i]._active && myHeros[i].mass > 14.14f && partCounts + allowedSplits < 8 )
						{
							myHeros[i].FireClone();
							
							allowedSplits++;
						}
					}
				}
			}
		}
	}
	
	void UpdatePlayerProp()
	{
		// A ping of 0 is read as no measurement and stored as 600. After one real reading of 100
		// into the seeded buffer, the average is (100 + 4 × 600) / 5 = 500.
		int currentPing = PhotonNetwork.GetPing();
		
		if( currentPing == 0 ) currentPing = 600;
		
		pingsCollection[pingsCollectionCurrentPos] = currentPing;
		
		pingsCollectionCurrentPos++;
		
		if( pingsCollectionCurrentPos == 5 ) pingsCollectionCurrentPos = 0;
		
		averagePing = Mathf.RoundToInt( ( pingsCollection[0] + pingsCollection[1] + pingsCollection[2] + pingsCollection[3] + pingsCollection[4] ) / 5f );
		
		if( playerProp != null )
		{
			playerProp.avgMass = heroAvgMass;
			playerProp.avgPing = averagePing;
		}
	}
	
	void UpdateLeaderboard()
	{
		if (PhotonNetwork.connected && PhotonNetwork.inRoom)
		{
			// Slots are filled in the order the PlayerProp objects are found, and the slots after
			// them are padded with a placeholder name, mass 0 and ping 600.
			GameObject[] players_a = GameObject.FindGameObjectsWithTag("playerProp");
			
			for( int i = 0; i < players_a.Length; i ++ )
			{
				PlayerProp scorer = players_a[i].GetComponent<PlayerProp>();
				item = Players[i];
				
				item.name = scorer.name;
				item.mass = scorer.avgMass;
				item.ping = scorer.avgPing;
			}
			
			if( players_a.Length < totalPlayersAllowed )
			{
				for( int i = players_a.Length; i < totalPlayersAllowed; i++ )
				{
					item = Players[i];
					item.name = ". . . . . .";
					item.mass = 0;
					item.ping = 600;
				}
			}
			
			// Sorting by mass, largest first, leaves the padded entries with mass 0 at the bottom;
			// the top six are then written to text meshes pos_1 to pos_6, with pings added only in
			// debug mode.
			Players.Sort( delegate(Player x, Player y){ return y.mass.CompareTo(x.mass); } );
					
			for( int i = 0; i < 6; i ++ )
			{
				if( debugMode )
				{
					leaderboard.transform.Find( "pos_" + (i + 1).ToString()).GetComponent<tk2dTextMesh>().text =
						( i + 1 ).ToString() + ". " + "(" + Players[i].ping + ")" + Players[i].name;
				}
				else
				{
					leaderboard.transform.Find( "pos_" + (i + 1).ToString()).GetComponent<tk2dTextMesh>().text =
						( i + 1 ).ToString() + ". " + Players[i].name;
				}
			}
		}
	}
	
	public void UpdateCamera()
	{
		// With several parts, each part's mass is treated as a diameter, so its area is
		// π(mass/2)². The areas are summed and turned back into one diameter. Two active parts of
		// mass 10 give 2·√(50) ≈ 14.14, the same figure as the split threshold. The camera target
		// is the plain mean of the active parts' positions.
		if (myHeros.Count > 1)
		{
			heroAvgMass = 0;
			heroAvgScore = 0;
			
			heroAvgPos.x = 0;
			heroAvgPos.y = 0;
			
			float totalHeroParts = 0;
			
			for( int i = 0; i < myHeros.Count; i ++ )
			{
				if (myHeros[i]._active)
				{
					totalHeroParts++;
					
					heroAvgMass += Mathf.PI * (myHeros[i].mass * 0.5f * (myHeros[i].mass * 0.5f));
					
					heroAvgScore += myHeros[i].score;
					
					heroAvgPos.x += myHeros[i].transform.position.x;
					heroAvgPos.y += myHeros[i].transform.position.y;
				}
			}
			
			if( totalHeroParts > 0 )
			{
				heroAvgPos.x = heroAvgPos.x / totalHeroParts;
				heroAvgPos.y = heroAvgPos.y / totalHeroParts;
	
				heroAvgMass = Mathf.Sqrt( heroAvgMass / Mathf.PI ) * 2;
			}
			else
			{
				heroAvgPos.x = 0;
				heroAvgPos.y = 0;
				heroAvgMass = 0;
				heroAvgScore = 0;
			}
		}
		else
		{
			if( gamePlayed )
			{
				// With a single part, its own position, mass and score are used directly.
				heroAvgPos.x = myHeros[0].transform.position.x;
				heroAvgPos.y = myHeros[0].transform.position.y;
				heroAvgMass = myHeros[0].mass;
				heroAvgScore = myHeros[0].score;
				
				// The second help text appears once, when the single part's mass first passes
				// 14.14.
				if( needHelp2 && heroAvgMass > 14.14f )
				{
					needHelp2 = false;
					
					textHelp02.SetActive( true );
					
					textHelp02.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
					HOTween.To( textHelp02.transform, 0.4f, new TweenParms().Prop( "localScale", new Vector3(0.8f, 0.8f, 0.8f) ).Ease( EaseType.EaseOutElastic ) );
					
					tk2dTextMesh _myTM = textHelp02.GetComponent<tk2dTextMesh>();
					Color endBackColor = _myTM.color;
					Color endTextColor = _myTM.color2;
					endBackColor.a = 0;
					endTextColor.a = 0;
					
					HOTween.To( _myTM, 3f, new TweenParms().Prop( "color", endBackColor ).Delay(4f) );
					HOTween.To( _myTM, 3f, new TweenParms().Prop( "color2", endTextColor ).Delay(4f) );
					
				}
			}
			else
			{
				heroAvgPos.x = 0;
				heroAvgPos.y = 0;
				heroAvgMass = 0;
				heroAvgScore = 0;
			}
		}
		
		massText.text = "MASS: " + Mathf.Floor( heroAvgScore ).ToString();
		
		// Each frame the camera moves a fraction 3·deltaTime of the way to the target; at 60 fps
		// that is about 5%, which gives an exponential ease.
		float smoothTime = 3f * Time.deltaTime;
		
		float newX = (cam.transform.position.x * (1f - smoothTime)) + (heroAvgPos.x * smoothTime);
		float newY = (cam.transform.position.y * (1f - smoothTime)) + (heroAvgPos.y * smoothTime);
		
		cam.transform.position = new Vector3(newX, newY, cam.transform.position.z);
		

		
		smoothTime = 1f * Time.deltaTime;
		
		float massClamped = Mathf.Clamp(heroAvgMass, 10f, 250f);
		// Mass is clamped to 10–250 and mapped on a quarter sine to zoom 3 down to 0.8. For mass
		// 130 the angle is π/4, giving 3 − 2.2·0.707 ≈ 1.44. The zoom eases toward that value at a
		// rate of 1·deltaTime.
		float newZoom = -2.2f * Mathf.Sin((massClamped - 10f) / (250f - 10f) * Mathf.PI / 2) + 3f;
		
		cam.ZoomFactor = (cam.ZoomFactor * (1f - smoothTime)) + (newZoom * smoothTime);
	}
	
	void Update()
	{
		// The idle timer is reset only when both mouse coordinates have changed since the last
		// reset; touches reset it further down.
		if( Input.mousePosition.x != oldMousePosX )
		{
			if( Input.mousePosition.y != oldMousePosY )
			{
				oldMousePosX = Input.mousePosition.x;
				oldMousePosY = Input.mousePosition.y;
				
				disconnectTimer = 0;
			}
		}
		
		disconnectTimer += Time.deltaTime;
		
		if( disconnectTimer >= 300f )
		{
			if( PhotonNetwork.connected )
			{
				Disconnect();
			}
		}
		
		if( Input.GetKeyDown( KeyCode.Space ) )
		{
			buttonSplitPressed();
		}

		for( int i = 0; i < myHeros.Count; i++ )
		{
			myHeros[i].UpdateMe ();
		}
		
		noSelfCollisinTimer -= Time.deltaTime;
		
		if( myHeros.Count > 1 && noSelfCollisinTimer <= 0 )
		{
			// Collision passes run five times per frame, and only when more than one part exists
			// and the public noSelfCollisinTimer has counted down to zero.
			for ( int j = 0; j < 5; j++ )
			{
				for( int i = 0; i < myHeros.Count; i ++ )
				{
					if ( myHeros[i]._active )
					{
						myHeros[i].DetectCollisions();
					}
				}
			}
		}
		
		if( myHeros.Count > 0 && gamePlayed )
		{
			UpdateCamera();
		}
		
		playerPropUpdateTimer += Time.deltaTime;
		
		if( playerPropUpdateTimer >= 0.5f )
		{
			playerPropUpdateTimer = 0f;
			
			UpdatePlayerProp();
			UpdateLeaderboard();
		}

		myHerosCleanerTimer += Time.deltaTime;

		if( myHerosCleanerTimer >= 1.0f && myHeros.Count > 1 && gamePlayed )
		{
			myHerosCleanerTimer = 0f;

			// Only the first inactive part is removed per second.
			for( int i = 0; i < myHeros.Count; i++ )
			{
				BaseHero bh = myHeros[i];

				if( !bh._active )
				{
					// Stopping after RemoveAt also avoids reading a shifted index in the same
					// loop.
					myHeros.RemoveAt( i );


					PhotonNetwork.Destroy( bh.gameObject );


					bh = null;
					
					break;
				}
			}
		}
				
		if( Input.touchCount > 0 && touchCam )
		{
			disconnectTimer = 0;
			
			for( int i = 0; i < Input.touchCount; i++ )
			{
				// Each touch is cast into the scene from the GUI camera, and every collider the
				// ray hits gets that touch's phase message.
				Ray ray = touchCam.ScreenPointToRay( new Vector3(Input.touches[i].position.x , Input.touches[i].position.y, 0 ) );
				RaycastHit[] hits = Physics.RaycastAll( ray );

				foreach( RaycastHit hit in hits )
				{
					sendTouchMessage( hit, i );
				}
			}
		}


		if( Input.GetKeyDown( KeyCode.Escape ) )
		{
			storeMgr.showQuitMessage();
		}

		if( PhotonNetwork.connected && PhotonNetwork.inRoom )
		{
			if( PhotonNetwork.isMasterClient )
			{
				changeMasterTimer += Time.deltaTime;

				// Every 30 seconds the master looks for the PlayerProp with the lowest average
				// ping under 2000. It hands the master role to that owner only if the owner is not
				// local and its ping is at least 20 lower than the local average. For example, a
				// local 120 against a best of 95 switches, while 120 against 105 does not.
				if( changeMasterTimer >= 30f )
				{
					changeMasterTimer = 0f;

					PhotonPlayer bestPlayer = null;
					int bestPlayerLastPing = 2000;
					
					GameObject[] players_a = GameObject.FindGameObjectsWithTag("playerProp");

					for( int i = 0; i < players_a.Length; i ++ )
					{
						PlayerProp scorer = players_a[i].GetComponent<PlayerProp>();
						
						if( scorer.avgPing < bestPlayerLastPing )
						{
							bestPlayerLastPing = scorer.avgPing;
							bestPlayer = scorer.photonView.owner;
						}
					}

					if( bestPlayer != null && !bestPlayer.isLocal )
					{
						if( averagePing - bestPlayerLastPing >= 20 )
						{
							PhotonNetwork.SetMasterClient( bestPlayer );
						}
					}
				}
			}
		}
	}
	
	
	public void OnApplicationPause( bool pause )
	{
		if( pause )
		{
			Debug.Log( "-> Background" );
		}
		else
		{
			Debug.Log( "-> Foreground" );
		}
	}
	
	/// <summary>
	/// Turns the touch phase into one of five method names, passing the touch index.
	/// DontRequireReceiver lets colliders without a matching method ignore it without an error.
	/// </summary>
	void sendTouchMessage( RaycastHit hit, int touchIndex )
	{
		if( Input.touches[touchIndex].phase == TouchPhase.Began )
		{
			hit.collider.SendMessage( "OnMouseDownHit", touchIndex, SendMessageOptions.DontRequireReceiver );
		}

		if( Input.touches[touchIndex].phase == TouchPhase.Ended )
		{
			hit.collider.SendMessage( "OnMouseUpHit", touchIndex, SendMessageOptions.DontRequireReceiver );
		}
		
		if( Input.touches[touchIndex].phase == TouchPhase.Canceled )
		{
			hit.collider.SendMessage( "OnMouseCanceledHit", touchIndex, SendMessageOptions.DontRequireReceiver );
		}

		if( Input.touches[touchIndex].phase == TouchPhase.Moved )
		{
			hit.collider.SendMessage( "OnMouseMovedHit", touchIndex, SendMessageOptions.DontRequireReceiver );
		}
		
		if( Input.touches[touchIndex].phase == TouchPhase.Stationary )
		{
			hit.collider.SendMessage( "OnMouseStationaryHit", touchIndex, SendMessageOptions.DontRequireReceiver );
		}
	}

	/// <summary>
	/// Inverse of area: radius(area(5)) gives back 5, since area(5) = 25π ≈ 78.54.
	/// </summary>
	public static float radius( float _a )
	{
		return Mathf.Sqrt( _a / Mathf.PI );
	}
	
	public static float area( float _r )
	{
		return Mathf.PI * (_r * _r);
	}
}
