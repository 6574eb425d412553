/*
 * Creates a pool of 25 stars and keeps them in step across a Photon room. Only the master client
 * runs UpdateStars, which revives stars and tests hero hits. OnPhotonSerializeView writes each
 * star's pos and _active in list order, and other clients read them back in that order, so the
 * list count and order must match on every client.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarManager : MonoBehaviour 
{

	public GameManager GameMgr;
	private List<Star> stars = new List<Star>();
	private GameObject[] heros;
	private bool initialized;
	private GameObject  star;
	private float superNovaTimer;
	
	void Start() 
	{
		GameMgr = GameObject.Find("GameManager").GetComponent<GameManager>();
		GameMgr.starMgr = this;
		Init();
	}
	public void Init() 
	{
		GameObject starPrefab = Resources.Load("Star") as GameObject;
		// On the master, indices 0 to 14 start active and 15 to 24 inactive; on other clients all
		// start inactive until serialized updates arrive.
		for(int i=0;i<25;i++) {
			star = (GameObject) Instantiate(starPrefab);
			star.transform.parent = transform;
			star.transform.position = new Vector3(Random.Range(-750f,750f),Random.Range(-750f,750f),700f);
			if(i < 15  && PhotonNetwork.isMasterClient) { //Start with 15 random stars
				star.GetComponent<Star>().Init(this,true);
			} else {
				star.GetComponent<Star>().Init(this,false);
			}
			stars.Add(star.GetComponent<Star>());
		}
		initialized = true;
	}


	void OnDestroy() 
	{
		for(int i=0;i<stars.Count;i++) {
			if(stars[i] != null) {
				Destroy(stars[i].gameObject);
			}
			stars[i] = null;
		}
		stars = null;
	}

	void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info) 
	{
		// Prevents streaming before Init has filled the list.
		if(initialized) {
			if(stream.isWriting) {
				for(int i=0;i<stars.Count;i++) {
					stream.SendNext(stars[i].pos);
					stream.SendNext(stars[i]._active);
				}
			} else {
				for(int i=0;i<stars.Count;i++) {
					stars[i].SlaveUpdate((Vector2) stream.ReceiveNext(),(bool) stream.ReceiveNext());
				}
			}
		}
	}

	void Update() 
	{
		if(PhotonNetwork.isMasterClient) {
			UpdateStars();
		}
	}
	void UpdateStars() 
	{
		superNovaTimer += Time.deltaTime;
		// Every 20 seconds, with a 50% chance, the first inactive star is revived, either at a
		// random spot or at an active star found by scanning from a random index. Each return ends
		// the frame, so at most one star is revived per tick and hero checks are skipped that
		// frame.
		if(superNovaTimer >= 20f) {
			superNovaTimer = 0f;
			if(Random.value > 0.5f) {
				for(int i=0;i<stars.Count;i++) {
					if(stars[i]._active == false) {
						if(Random.value > 0.5f) {
						stars[i].setLiveInRandomPos();
						} else {
							for(int j=Random.Range(0,stars.Count);j<stars.Count;j++) {
								if(stars[j]._active) {
									stars[i].setLive(stars[j].transform.position);
									return;
								}
							}
						}
						return;
					}
				}
			}
		}
		heros = GameObject.FindGameObjectsWithTag("hero");
		if(heros.Length > 0) {
			for(int i=0;i<stars.Count;i++) {
				if(stars[i]._active) {
					foreach(GameObject hero in heros) {
						stars[i].checkForHero(hero.GetComponent<BaseHero>());
					}
				}
			}
		}
	}
}
