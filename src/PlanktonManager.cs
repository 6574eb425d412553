using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This player's own plankton: a fixed pool that only this player's parts eat; it is not sent
/// over the network.
/// </summary>
public class PlanktonManager : MonoBehaviour
{
	public GameManager GameMgr;
	private List<Transform> plankton = new List<Transform>();

	void Start()
	{
		GameMgr = GameObject.Find("GameManager").GetComponent<GameManager>();
	}

	/// <summary>
	/// Makes the pool of 2000 the first time; every call lays all of it at new random spots.
	/// </summary>
	public void Init()
	{
		if( plankton.Count == 0 )
		{
			GameObject planktonPrefab = Resources.Load("Plankton") as GameObject;
			for( int i = 0; i < 2000; i++ )
			{
				GameObject p = (GameObject) Instantiate(planktonPrefab);
				p.transform.parent = transform;
				plankton.Add(p.transform);
			}
		}
		for( int i = 0; i < plankton.Count; i++ )
		{
			setRandomPos(plankton[i]);
		}
	}

	void setRandomPos( Transform p )
	{
		p.position = new Vector3(Random.Range(-750f,750f),Random.Range(-750f,750f),700f);
	}

	void Update()
	{
		for( int i = 0; i < GameMgr.myHeros.Count; i++ )
		{
			BaseHero hero = GameMgr.myHeros[i];
			if( !hero._active ) continue;
			// A plankton within half the part's mass is eaten; squared distances, as Star does.
			Vector3 heroPos = hero.transform.position;
			float rad = hero.mass * 0.5f;
			for( int j = 0; j < plankton.Count; j++ )
			{
				float dX = plankton[j].position.x - heroPos.x;
				float dY = plankton[j].position.y - heroPos.y;
				if( dX * dX + dY * dY <= rad * rad )
				{
					hero.addMass(2f, 1f);
					setRandomPos(plankton[j]);
				}
			}
		}
	}
}
