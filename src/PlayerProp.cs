using UnityEngine;

/// <summary>
/// One per player in the room: carries the player's name, average mass and average ping to the
/// leaderboard and the host handoff of every client.
/// </summary>
public class PlayerProp : Photon.MonoBehaviour
{
	public float avgMass;
	public int avgPing = 600;

	void Start()
	{
		// The instantiation data is shared with the hero: the player's name is at index 4.
		name = (string)photonView.instantiationData[4];
	}

	void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		if( stream.isWriting )
		{
			stream.SendNext( avgMass );
			stream.SendNext( avgPing );
		}
		else
		{
			avgMass = (float)stream.ReceiveNext();
			avgPing = (int)stream.ReceiveNext();
		}
	}
}
