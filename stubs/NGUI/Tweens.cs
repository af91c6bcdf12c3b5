// Stand-in for NGUI's TweenAlpha, TweenColor, TweenScale, TweenPosition and TweenRotation (NGUI is
// not shipped): each sets its value to from..to by the tween factor; Begin starts from the current value.
using UnityEngine;

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    float mValue = 1f;

    // A widget's alpha, else a panel's alpha on the same object.
    public float value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) return w.alpha;
            UIPanel p = GetComponent<UIPanel>();
            return p != null ? p.alpha : mValue;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            UIPanel p = GetComponent<UIPanel>();
            if (w != null) w.alpha = value;
            else if (p != null) p.alpha = value;
            else mValue = value;
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = from * (1f - f) + to * f;
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        comp.EndIfInstant();
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;
    Color mValue = Color.white;

    /// <summary>
    /// Without a UIWidget the colour only stays in this component, unlike NGUI's TweenColor, which
    /// also drives a material, a light or a SpriteRenderer.
    /// </summary>
    public Color value
    {
        get
        {
            UIWidget w = GetComponent<UIWidget>();
            return w != null ? w.color : mValue;
        }
        set
        {
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) w.color = value;
            else mValue = value;
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = from * (1f - f) + to * f;
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        comp.EndIfInstant();
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value
    {
        get { return transform.localScale; }
        set { transform.localScale = value; }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = from * (1f - f) + to * f;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        comp.EndIfInstant();
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float f, bool isFinished)
    {
        value = from * (1f - f) + to * f;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.worldSpace = worldSpace;
        comp.from = comp.value;
        comp.to = pos;
        comp.EndIfInstant();
        return comp;
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value
    {
        get { return transform.localRotation; }
        set { transform.localRotation = value; }
    }

    /// <summary>
    /// Always a per-axis Euler blend; NGUI's TweenRotation can instead slerp between the two
    /// rotations when its quaternionLerp option is set.
    /// </summary>
    protected override void OnUpdate(float f, bool isFinished)
    {
        value = Quaternion.Euler(from * (1f - f) + to * f);
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = Begin<TweenRotation>(go, duration);
        comp.from = comp.value.eulerAngles;
        comp.to = rot.eulerAngles;
        comp.EndIfInstant();
        return comp;
    }
}
