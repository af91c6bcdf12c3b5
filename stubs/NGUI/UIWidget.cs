// Stand-in for NGUI's widgets (NGUI is not shipped): UIWidget, UIBasicSprite, UISprite, UILabel.
// They keep colour, size and depth; a UIPanel asks changed widgets to fill their geometry, which
// stays in `geometry` (nothing is drawn).
using UnityEngine;

public class UIGeometry
{
    public BetterList<Vector3> verts = new BetterList<Vector3>();
    public BetterList<Vector2> uvs = new BetterList<Vector2>();
    public BetterList<Color32> cols = new BetterList<Color32>();
}

public class UIWidget : MonoBehaviour
{
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, BetterList<Vector3> verts,
        BetterList<Vector2> uvs, BetterList<Color32> cols);

    public OnPostFillCallback onPostFill;
    public UIGeometry geometry = new UIGeometry();

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mDepth;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    bool mChanged = true;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; MarkAsChanged(); }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; color = c; }
    }

    public int depth
    {
        get { return mDepth; }
        set { mDepth = value; MarkAsChanged(); }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value; MarkAsChanged(); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; MarkAsChanged(); }
    }

    public bool isVisible
    {
        get { return gameObject.activeInHierarchy && mColor.a > 0.001f; }
    }

    public bool hasChanged
    {
        get { return mChanged; }
    }

    // Centre pivot: (left, bottom, right, top).
    public virtual Vector4 drawingDimensions
    {
        // NGUI's UIWidget shifts this rect by its pivot setting, which this stub does not have.
        get { return new Vector4(-0.5f * mWidth, -0.5f * mHeight, 0.5f * mWidth, 0.5f * mHeight); }
    }

    public virtual Shader shader
    {
        get { return null; }
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
    }

    // Called by UIPanel: rebuilds the geometry of a changed widget.
    public void UpdateGeometry()
    {
        mChanged = false;
        geometry.verts.Clear();
        geometry.uvs.Clear();
        geometry.cols.Clear();
        OnFill(geometry.verts, geometry.uvs, geometry.cols);
    }
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] protected Vector4 mBorder;

    public virtual Vector4 border
    {
        get { return mBorder; }
        set { mBorder = value; MarkAsChanged(); }
    }

    public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
    {
        int offset = verts.size;
        // The full 0..1 rect serves as both UV rects, unlike NGUI's UISprite, which takes them
        // from its atlas sprite.
        Rect full = new Rect(0, 0, 1, 1);
        Fill(verts, uvs, cols, full, full);
        if (onPostFill != null)
        {
            onPostFill(this, offset, verts, uvs, cols);
        }
    }

    // Nine-slice fill: the border (left, bottom, right, top) cuts the drawing rect into 3x3 quads,
    // mapped onto the outer and inner UV rects.
    protected void Fill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, Rect outer, Rect inner)
    {
        // Nine quads (36 vertices) come out even with a zero border, unlike NGUI's sliced fill,
        // which then draws one plain quad.
        Vector4 d = drawingDimensions;
        Vector4 b = border;
        float[] x = { d.x, d.x + b.x, d.z - b.z, d.z };
        float[] y = { d.y, d.y + b.y, d.w - b.w, d.w };
        float[] u = { outer.xMin, inner.xMin, inner.xMax, outer.xMax };
        float[] v = { outer.yMin, inner.yMin, inner.yMax, outer.yMax };
        Color32 c = color;

        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                verts.Add(new Vector3(x[i], y[j]));
                verts.Add(new Vector3(x[i], y[j + 1]));
                verts.Add(new Vector3(x[i + 1], y[j + 1]));
                verts.Add(new Vector3(x[i + 1], y[j]));
                uvs.Add(new Vector2(u[i], v[j]));
                uvs.Add(new Vector2(u[i], v[j + 1]));
                uvs.Add(new Vector2(u[i + 1], v[j + 1]));
                uvs.Add(new Vector2(u[i + 1], v[j]));
                for (int k = 0; k < 4; k++)
                {
                    cols.Add(c);
                }
            }
        }
    }
}

public class UISprite : UIBasicSprite
{
    float mFillAmount = 1f;

    /// <summary>
    /// Only stored and clamped; no fill here reads it, while NGUI's filled sprites draw just this
    /// fraction.
    /// </summary>
    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); MarkAsChanged(); }
    }
}

public class UILabel : UIWidget
{
    string mText = "";

    /// <summary>
    /// No text geometry is built: OnFill stays empty here, unlike NGUI's UILabel, which fills quads
    /// for its glyphs.
    /// </summary>
    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; MarkAsChanged(); }
    }
}
