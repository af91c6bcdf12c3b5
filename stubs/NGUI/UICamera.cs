// Stand-in for NGUI's UICamera (NGUI is not shipped): the global touch events. There is no screen;
// the host presses and releases on objects through Press and Release.
using UnityEngine;

public static class UICamera
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public class MouseOrTouch
    {
        public GameObject current;
        public GameObject pressed;
    }

    public static VoidDelegate onClick;
    public static VoidDelegate onDragEnd;
    public static BoolDelegate onPress;
    public static VectorDelegate onDrag;
    public static MouseOrTouch currentTouch = new MouseOrTouch();

    // Host: a finger goes down on go.
    public static void Press(GameObject go)
    {
        currentTouch.current = go;
        currentTouch.pressed = go;
        if (onPress != null)
        {
            onPress(go, true);
        }
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
    }

    // Host: the finger comes up over go; the pressed object gets OnPress(false), and a release on
    // the pressed object is a click.
    public static void Release(GameObject go)
    {
        GameObject pressed = currentTouch.pressed != null ? currentTouch.pressed : go;
        currentTouch.current = go;
        currentTouch.pressed = null;
        if (onPress != null)
        {
            onPress(pressed, false);
        }
        if (pressed != null)
        {
            pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        }
        if (pressed == go && go != null)
        {
            if (onClick != null)
            {
                onClick(go);
            }
            go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        }
    }
}
