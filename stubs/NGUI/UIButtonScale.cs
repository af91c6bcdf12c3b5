// Stand-in for NGUI's UIButtonScale (NGUI is not shipped): scales its target while pressed or
// hovered, through a TweenScale.
using UnityEngine;

public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;

    Vector3 mScale;
    bool mInit;

    protected virtual void OnPress(bool isPressed)
    {
        // On release this goes back to the base scale even while still hovered; NGUI's
        // UIButtonScale returns to the hover scale then.
        ScaleTo(isPressed ? pressed : Vector3.one);
    }

    protected virtual void OnHover(bool isOver)
    {
        ScaleTo(isOver ? hover : Vector3.one);
    }

    void ScaleTo(Vector3 factor)
    {
        if (!enabled)
        {
            return;
        }
        if (tweenTarget == null)
        {
            tweenTarget = transform;
        }
        if (!mInit)
        {
            mInit = true;
            mScale = tweenTarget.localScale;
        }
        TweenScale.Begin(tweenTarget.gameObject, duration, new Vector3(mScale.x * factor.x, mScale.y * factor.y, mScale.z * factor.z));
    }
}
