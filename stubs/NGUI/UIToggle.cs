// Stand-in for NGUI's UIToggle (NGUI is not shipped): an on/off switch; a click turns it on, and
// in a group (non-zero `group`) only one enabled toggle is on. onChange runs on every change with
// UIToggle.current set to the toggle.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    static readonly List<UIToggle> mActive = new List<UIToggle>();

    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool mValue;

    public bool value
    {
        get { return mValue; }
        set { Set(value); }
    }

    void OnEnable()
    {
        mActive.Add(this);
    }

    void OnDisable()
    {
        mActive.Remove(this);
    }

    void Start()
    {
        if (startsActive)
        {
            Set(true);
        }
    }

    void OnClick()
    {
        if (enabled)
        {
            value = true;
        }
    }

    void Set(bool state)
    {
        if (mValue == state)
        {
            return;
        }
        if (state && group != 0)
        {
            foreach (UIToggle t in mActive.ToArray())
            {
                if (t != this && t != null && t.group == group && t.mValue)
                {
                    t.Set(false);
                }
            }
        }
        mValue = state;
        UIToggle prev = current;
        current = this;
        EventDelegate.Execute(onChange);
        current = prev;
    }
}
