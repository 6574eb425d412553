using UnityEngine;

/// <summary>
/// The on-screen stick of the mobile version: GameManager's touch messages make it drag, and
/// mAngle is the angle from the stick's screen point to the finger.
/// </summary>
public class Joystick : MonoBehaviour {

    private GameManager GameMgr;

    public bool dragging;
    public float mAngle;

    void Start () {
        GameMgr = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    void OnMouseDownHit(int touchIndex)
    {
        dragging = true;
        updateAngle(touchIndex);
    }

    void OnMouseMovedHit(int touchIndex)
    {
        updateAngle(touchIndex);
    }

    void OnMouseUpHit(int touchIndex)
    {
        dragging = false;
    }

    void OnMouseCanceledHit(int touchIndex)
    {
        dragging = false;
    }

    void updateAngle(int touchIndex)
    {
        Vector3 center = GameMgr.touchCam.WorldToScreenPoint(transform.position);
        Vector2 touch = Input.touches[touchIndex].position;
        mAngle = Mathf.Atan2(touch.y - center.y, touch.x - center.x);
    }
}
