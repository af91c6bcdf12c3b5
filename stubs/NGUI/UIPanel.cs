// Stand-in for NGUI's UIPanel (NGUI is not shipped): keeps alpha and clip region, and each frame
// (LateUpdate) has its changed widgets fill their geometry. Nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    float mAlpha = 1f;

    public Vector4 baseClipRegion;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    void LateUpdate()
    {
        foreach (UIWidget w in GetComponentsInChildren<UIWidget>(false))
        {
            if (w.enabled && w.hasChanged)
            {
                w.UpdateGeometry();
            }
        }
    }
}
