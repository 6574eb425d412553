/*
 * A star in a square arena spanning -750 to 750 on x and y, drawn as two child sprites at depth
 * 700. StarManager calls Init once. On the master client it then revives the star with
 * setLiveInRandomPos or setLive and calls checkForHero each frame, while other clients only
 * receive position and active flag through SlaveUpdate. Update copies the transform into pos every
 * frame so the manager can stream it, and it adds idle rotation and a pulse. A hit clears _active
 * at once, but the sprites hide only when the shrink tween ends.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Star : MonoBehaviour 
{
	private StarManager sMgr;
	
	private float starZ = 700f;
	
	private Transform spriteOuter;
	private Transform spriteInner;
	
	private float dX,dY,dist;
	private float t;
	/// <summary>
	/// StarManager streams and tests this flag; it can be false while the sprites are still visible
	/// during the death shrink.
	/// </summary>
	public bool _active = true;
	public Vector2 pos = Vector2.zero;
	private Vector2 heroPos = new Vector2(0f,0f);
	/// <summary>
	/// Seconds left until the next random sprite rotation.
	/// </summary>
	private float rotTimer = 3f;
	/// <summary>
	/// Cleared while a setLive move tween runs, so Update's x nudge does not write the position
	/// that tween drives; setLiveCompleted sets it back.
	/// </summary>
	private bool canShake = true;
	
	void Awake() 
	{
		spriteOuter = transform.Find("spriteOuter");
		spriteInner = transform.Find("spriteInner");
		// Stars start hidden until Init decides their state.
		swapActive(false);
	}
	public void Init (StarManager _sMgr,bool _act) 
	{
		sMgr = _sMgr;
		swapActive(_act);
		pos.x = transform.position.x;
		pos.y = transform.position.y;
	}
	void OnDestroy() 
	{
		HOTween.Kill(transform);
	}
	private void swapActive(bool _a) 
	{
		spriteOuter.gameObject.SetActive(_a);
		spriteInner.gameObject.SetActive(_a);
		_active = _a;
	}
	public void setLiveInRandomPos() 
	{
		Vector3 tpos = new Vector3(Random.Range(-750f,750f),Random.Range(-750f,750f),starZ);
		GameObject[] heros = GameObject.FindGameObjectsWithTag("hero");
		bool canUse = true;
		if(heros.Length > 0) {
			foreach (GameObject hero in heros) {
				BaseHero h = hero.GetComponent<BaseHero>();
				if(h._active && h.mass > 29f) {
					heroPos.x = h.transform.position.x;
					heroPos.y = h.transform.position.y;
					dX = heroPos.x - tpos.x;
					dY = heroPos.y - tpos.y;
					dist = dX * dX + dY * dY;
					// Radius is half the hero mass, but at least 14.5. A hero of mass 40 gives 20,
					// so any point within squared distance 400 is rejected; if any qualifying hero
					// is that close, the star stays inactive this time.
					float rad = h.mass*0.5f > 14.5f ? h.mass*0.5f : 14.5f;
					if(dist <= rad*rad) {
						canUse = false;
					}
				}
			}
		}
		if(canUse) {
			transform.position = tpos;
			transform.localScale = new Vector3(0.4f,0.4f,0.4f);
			HOTween.To(transform,0.4f,new TweenParms().Prop("localScale",new Vector3(1f,1f,1f)).Ease(EaseType.EaseOutElastic).OnComplete(setLiveCompleted));
			pos.x = transform.position.x;
			pos.y = transform.position.y;
			swapActive(true);
		}
	}
	public void setLive(Vector3 _pos) 
	{
		canShake = false;
		float tx = Random.Range(-100f,100f);
		float ty = Random.Range(-100f,100f);
		float angle = Mathf.Atan2(ty,tx);
		float cosA = Mathf.Cos(angle);
		float sinA = Mathf.Sin(angle);
		transform.position = _pos;
		// Each axis gets its own length of 100 to 150 along a random direction. For example, with
		// _pos.x 700 and offset.x +120 the target is 820, past 750, so the sign flips to -120 and
		// the target becomes 580.
		Vector2 offset = new Vector2((100f+Random.Range(0f,50f))*cosA,(100f+Random.Range(0f,50f))*sinA);
		if(_pos.x+offset.x >= 750f || _pos.x+offset.x <= -750f) { //constrain to arena
			offset.x = offset.x*-1f;
		}
		if(_pos.y+offset.y >= 750f || _pos.y+offset.y <= -750f) { //constrain to arena
			offset.y = offset.y*-1f;
		}
		HOTween.To(transform,1.4f,new TweenParms().Prop("position",new Vector3(_pos.x+offset.x,_pos.y+offset.y,starZ)).Ease(EaseType.EaseOutCubic).OnComplete(setLiveCompleted));
		transform.localScale = new Vector3(0.4f,0.4f,0.4f);
		HOTween.To(transform,0.4f,new TweenParms().Prop("localScale",new Vector3(1f,1f,1f)).Ease(EaseType.EaseOutElastic));
		pos.x = transform.position.x;
		pos.y = transform.position.y;
		swapActive(true);
	}
	void setLiveCompleted() 
	{
		canShake = true;
	}
	public void SlaveUpdate(Vector2 _pos,bool _act) 
	{
		pos = _pos;
		transform.position = new Vector3(pos.x,pos.y,starZ);
		// swapActive runs only on a change, so sprites are not toggled every network update.
		if(_active != _act) {
			swapActive(_act);
		}
	}
	void die() 
	{
		_active = false;
		HOTween.To(transform,0.4f,new TweenParms().Prop("localScale",new Vector3(0f,0f,0f)).Ease(EaseType.EaseInOutCubic).OnComplete(powerOff));
	}
	void powerOff() 
	{
		swapActive(false);
	}
	public void checkForHero(BaseHero hero) 
	{
		if(_active && hero._active && hero.mass > 29f) {
			heroPos.x = hero.transform.position.x;
			heroPos.y = hero.transform.position.y;
			dX = heroPos.x - pos.x;
			dY = heroPos.y - pos.y;
			dist = dX * dX + dY * dY;
			// Same overlap test as the random spawn, with a minimum radius of 15. _active is
			// cleared before hitByStar, so later heroes checked in the same loop skip this star.
			float rad = hero.mass*0.5f > 15f ? hero.mass*0.5f : 15f;
			if(dist <= rad*rad) {
				_active = false;
				hero.hitByStar();
				die();
			}
		}
	}
	void Update() 
	{
		pos.x = transform.position.x;
		pos.y = transform.position.y;
		rotTimer -= Time.deltaTime;
		// Every 3 seconds each sprite independently has a 50% chance to turn 65 degrees either way
		// over 0.5 seconds.
		if(rotTimer <= 0f) {
			if(Random.value > 0.5f) {
				HOTween.To(spriteOuter.transform,0.5f,new TweenParms().Prop("localRotation",Quaternion.Euler(0f,0f,spriteOuter.localRotation.eulerAngles.z+(Random.value > 0.5f ? 65f:-65f))));
			}
			if(Random.value > 0.5f) {
				HOTween.To(spriteInner.transform,0.5f,new TweenParms().Prop("localRotation",Quaternion.Euler(0f,0f,spriteInner.localRotation.eulerAngles.z+(Random.value > 0.5f ? 65f:-65f))));
			}
			rotTimer = 3f;
		}
		if(canShake) {
			// The sine advances 6 radians per second with amplitude 0.03, so the sprites scale
			// between 0.97 and 1.03 and the same value is added to x.
			t += Time.deltaTime*6f;
			float value = Mathf.Sin(t)*0.03f;
			spriteOuter.localScale = new Vector3(1f+value,1f+value,1f);
			spriteInner.localScale = new Vector3(1f+value,1f+value,1f);
			Vector3 tPos = transform.position;
			tPos.x += value;
			transform.position = tPos;
		}
	}
}
