// Stand-in for Photon Unity Networking and the Photon cloud, in this process: connecting, the
// lobby and a room answer on a later frame with PUN's callbacks; views stream at
// sendRateOnSerialize; RPCs to this player run at once and RPCs to a remote player are printed.
// Remote players exist only as the host (example/) makes them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	public class Hashtable : System.Collections.Hashtable
	{
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
	}
}

public enum CloudRegionCode { eu, us, asia, jp, au }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout }

public class PhotonMessageInfo
{
}

public class PhotonPlayer
{
	internal int ID, views;
	internal ExitGames.Client.Photon.Hashtable customProperties;

	public string name;
	public bool isLocal;

	internal PhotonPlayer( int id, string name, bool isLocal )
	{
		ID = id;
		this.name = name;
		this.isLocal = isLocal;
	}

	public void SetCustomProperties( ExitGames.Client.Photon.Hashtable props ) { customProperties = props; }
}

public class PhotonStream
{
	private Queue<object> values;

	public bool isWriting { get; private set; }

	internal PhotonStream( bool writing, IEnumerable<object> received = null )
	{
		isWriting = writing;
		values = new Queue<object>( received ?? new object[0] );
	}

	public void SendNext( object value ) { values.Enqueue( value ); }

	public object ReceiveNext() { return values.Dequeue(); }
}

public class PhotonView : UnityEngine.MonoBehaviour
{
	internal PhotonPlayer ownerPlayer;

	public int viewID;
	public object[] instantiationData;

	// A scene object belongs to the room's master.
	public PhotonPlayer owner { get { return ownerPlayer ?? PhotonNetwork.H.master; } }

	public bool isMine { get { return owner == PhotonNetwork.player; } }

	public void RPC( string methodName, PhotonPlayer targetPlayer, params object[] parameters )
	{
		if( targetPlayer.isLocal ) Receive( methodName, parameters );
		else Console.WriteLine( "Photon: RPC " + methodName + " to " + targetPlayer.name + " for view " + viewID );
	}

	internal void Receive( string methodName, params object[] parameters )
	{
		foreach( Component c in gameObject.components.ToArray() ) Engine.Call( c, methodName, parameters );
	}
}

public static class PhotonNetwork
{
	private static PhotonHandler handler;

	internal static PhotonHandler H
	{
		get
		{
			if( !handler ) handler = new GameObject( "PhotonHandler" ).AddComponent<PhotonHandler>();
			return handler;
		}
	}

	public static int sendRate = 20;
	public static int sendRateOnSerialize = 10;

	public static PhotonPlayer player { get { return H.local; } }
	public static bool connected { get { return H.connected; } }
	public static bool inRoom { get { return H.inRoom; } }
	public static bool isMasterClient { get { return H.inRoom && H.master == H.local; } }
	public static int countOfRooms { get { return H.inRoom ? 1 : 0; } }
	public static int countOfPlayers { get { return H.players.Count; } }

	public static void OverrideBestCloudServer( CloudRegionCode region )
	{
		Debug.Log( "Photon: region " + region );
	}

	public static void ConnectToBestCloudServer( string gameVersion )
	{
		H.Later( delegate
		{
			if( H.offline )
			{
				Engine.Broadcast( "OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect );
				return;
			}
			H.connected = true;
			Engine.Broadcast( "OnConnectedToPhoton" );
			Engine.Broadcast( "OnJoinedLobby" );
		} );
	}

	// No other room is open in this process.
	public static void JoinRandomRoom()
	{
		H.Later( delegate { Engine.Broadcast( "OnPhotonRandomJoinFailed" ); } );
	}

	// The player who creates the room is its master.
	public static void CreateRoom( string roomName, bool isVisible, bool isOpen, int maxPlayers )
	{
		// The room name, visibility, openness and player limit are ignored in this stub, while PUN
		// keeps them and refuses players past the limit.
		H.Later( delegate
		{
			H.inRoom = true;
			H.master = H.local;
			Engine.Broadcast( "OnJoinedRoom" );
		} );
	}

	public static GameObject Instantiate( string prefabName, Vector3 position, Quaternion rotation, int group, object[] data )
	{
		// Rotation and group are ignored here, while PUN applies the rotation.
		return H.Spawn( prefabName, position, data, H.local );
	}

	public static GameObject InstantiateSceneObject( string prefabName, Vector3 position, Quaternion rotation, int group, object[] data )
	{
		return H.Spawn( prefabName, position, data, null );
	}

	public static void Destroy( GameObject go )
	{
		// Any client may destroy any view here, while PUN allows it only to the owner or the
		// master client.
		H.views.Remove( go.GetComponent<PhotonView>() );
		UnityEngine.Object.Destroy( go );
	}

	/// <summary>
	/// No OnLeftRoom is sent here, unlike PUN.
	/// </summary>
	public static void LeaveRoom() { H.Leave(); }

	public static void Disconnect()
	{
		// No OnDisconnectedFromPhoton is sent here, unlike PUN.
		H.Leave();
		H.connected = false;
	}

	public static int GetPing() { return H.ping; }

	public static bool SetMasterClient( PhotonPlayer masterClientPlayer )
	{
		if( !isMasterClient ) return false;
		H.master = masterClientPlayer;
		Debug.Log( "Photon: SetMasterClient " + masterClientPlayer.name );
		return true;
	}
}

/// <summary>
/// The connection's state and its frame updates: pending answers, then the writing streams.
/// </summary>
internal class PhotonHandler : UnityEngine.MonoBehaviour
{
	internal PhotonPlayer local, master;
	internal List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal List<PhotonView> views = new List<PhotonView>();
	internal bool connected, inRoom, offline;
	internal int ping;
	private int sceneViews;
	private List<Action> pending = new List<Action>();
	private float serializeTimer;

	public PhotonHandler()
	{
		local = Join( string.Empty, true );
	}

	internal void Later( Action answer ) { pending.Add( answer ); }

	internal PhotonPlayer Join( string name, bool isLocal = false )
	{
		PhotonPlayer p = new PhotonPlayer( players.Count + 1, name, isLocal );
		players.Add( p );
		return p;
	}

	internal GameObject Spawn( string prefabName, Vector3 position, object[] data, PhotonPlayer owner )
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate( Resources.Load( prefabName ) );
		go.transform.position = position;
		PhotonView v = go.GetComponent<PhotonView>();
		v.ownerPlayer = owner;
		v.instantiationData = data;
		v.viewID = owner == null ? ++sceneViews : owner.ID * 1000 + ++owner.views;
		views.Add( v );
		return go;
	}

	internal PhotonView View( int viewID ) { return views.Find( v => v.viewID == viewID ); }

	internal void Serialize( PhotonView v, PhotonStream stream ) { v.Receive( "OnPhotonSerializeView", stream, new PhotonMessageInfo() ); }

	// Leaving destroys what the room instantiated; the remote players stay behind in the room.
	internal void Leave()
	{
		foreach( PhotonView v in views ) UnityEngine.Object.Destroy( v.gameObject );
		views.Clear();
		players.RemoveAll( p => !p.isLocal );
		inRoom = false;
		master = null;
	}

	internal void SetNetwork( bool on )
	{
		offline = !on;
		if( !on && connected )
		{
			Leave();
			connected = false;
			Engine.Broadcast( "OnConnectionFail", DisconnectCause.DisconnectByServerTimeout );
		}
	}

	void Update()
	{
		Action[] answers = pending.ToArray();
		pending.Clear();
		foreach( Action a in answers ) a();
		serializeTimer += Time.deltaTime;
		if( inRoom && serializeTimer >= 1f / PhotonNetwork.sendRateOnSerialize )
		{
			serializeTimer = 0f;
			foreach( PhotonView v in views.ToArray() )
			{
				if( v.isMine && v.gameObject.activeInHierarchy ) Serialize( v, new PhotonStream( true ) );
			}
		}
	}
}
