/*
 * Quits the application on request: showQuitMessage forwards to gameQuit, which logs and calls
 * Application.Quit.
 */
using UnityEngine;

public class StoreManager : MonoBehaviour 
{
	private GameManager GameMgr;

	void Awake() 
	{
		GameMgr = GetComponent<GameManager>();
	}
	void Start () 
	{
	}
	public void ShowAdStart() 
	{
	}
	public void ShowAdInterlevel() 
	{
	}
	public void showQuitMessage() 
	{
		gameQuit( string.Empty );
	}
	public void gameQuit(string message) 
	{
		Debug.Log("Quit Received"); 
		Application.Quit(); 
	}
}
