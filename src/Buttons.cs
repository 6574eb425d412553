/*
 * Turns a collider into a pressable button. Pressing enlarges it by 10%, and leaving or cancelling
 * restores the original scale. Releasing after a press that began on it runs an action chosen by
 * the GameObject's name, mostly a GameManager call or opening a link.
 */
using UnityEngine;

public class Buttons : MonoBehaviour {

    private GameManager GameMgr;

    private Vector3 initScale;
    private Vector3 overScale;

    private bool selected;

    /// <summary>
    /// Set on press and cleared on exit or cancel, so a release triggers only when the press began
    /// here and the pointer stayed on.
    /// </summary>
    bool startTouhHere;
    int noActionTimer = 0;
    float doubleTapTimer = 0;

    public bool _enabled = true;

    private void Awake()
    {
        initScale = transform.localScale;
        overScale = new Vector3(initScale.x * 1.1f, initScale.y * 1.1f, initScale.z * 1.1f);

    }

    // Use this for initialization
    void Start () {

        if (GameObject.Find("GameManager"))
            GameMgr = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    void OnMouseDown()
    {
        OnMouseDownHit();
    }

    void OnMouseUp()
    {
        OnMouseUpHit();
    }

    void OnMouseExit()
    {
        cencelHit();
    }

    void OnMouseDownHit()
    {
        if (_enabled)
        {
            transform.localScale = overScale;
            startTouhHere = true;
        }

        noActionTimer = 0;

    }

    void OnMouseUpHit()
    {
        if (startTouhHere)
        {
            cencelHit();

            if (_enabled)
                performAction();
        }
    }

    void OnMouseMovedHit()
    {
        noActionTimer = 0;
    }

    void OnMouseStationaryHit()
    {
        noActionTimer = 0;
    }

    void OnMouseCanceledHit()
    {
        cencelHit();
    }

    void cencelHit()
    {
        startTouhHere = false;
        transform.localScale = initScale;
    }

    public void enableButton()
    {
        _enabled = true;
    }

    public void disableButton()
    {
        _enabled = false;
    }

    public void performAction()
    {

        // The disconnect timer is reset before the guard, so even an ignored tap counts as
        // activity.
        GameMgr.disconnectTimer = 0.0f;
        // doubleTapTimer climbs in Update and resets on each accepted action, so taps within 0.2 s
        // of the previous action, or of the button appearing, are ignored.
        if (doubleTapTimer < 0.2f)
            return;
        doubleTapTimer = 0;
        if (gameObject.name == "btn_start")
            GameMgr.StartGame();

        if (gameObject.name == "btn_play")
            GameMgr.btnPlayPressed();

        if (gameObject.name == "btn_reconnect")
            GameMgr.Reconnect();

        if (gameObject.name == "btn_split")
            GameMgr.buttonSplitPressed();

        if (gameObject.name == "btn_server_eu")
            GameMgr.setPrefferedServer(1);

        if (gameObject.name == "btn_server_us")
            GameMgr.setPrefferedServer(2);

        if (gameObject.name == "btn_server_asia")
            GameMgr.setPrefferedServer(3);

        if (gameObject.name == "btn_server_jp")
            GameMgr.setPrefferedServer(4);

        if (gameObject.name == "btn_server_au")
            GameMgr.setPrefferedServer(5);

        if (gameObject.name == "btn_105" || gameObject.name == "btn_more")
            if (GameMgr.mobileVersion) {
                Application.OpenURL(GameMgr.linkMoreGamesDroid);
            }
        else
            {
                string absoluteUrl = Application.absoluteURL;
                if (absoluteUrl == string.Empty)
                    absoluteUrl = "http://sub.test.com/";

                string[] split = absoluteUrl.Split(new string[] { "://" }, System.StringSplitOptions.None);
                string[] withoutScheme = split[1].Split(new string[] { "/" }, System.StringSplitOptions.None);
                string partnerId = withoutScheme[0];
                Application.OpenURL(GameMgr.linkMoreGamesWeb + "?utm_source=Games&utm_medium=Ballsorber&utm_content=" + partnerId);
            }



        if (gameObject.name == "btn_googlePlay")
            Application.OpenURL(GameMgr.linkGooglePlay);
    }

    void Update () {
        doubleTapTimer += Time.deltaTime;
	}
}
