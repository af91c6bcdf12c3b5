/*
 * Sprite drawn as a frame whose border is mBorderSize on all four sides; it draws nothing while
 * that size is 0 or less.
 */
using UnityEngine;

public class UIIngameFrame : UIBasicSprite {
    [SerializeField]
    [HideInInspector]
    private Shader mShader;

    [SerializeField]
    [HideInInspector]
    int mBorderSize;

    public override Vector4 border {
        get { 
            return Vector4.one * mBorderSize;
        }
        set {
            base.border = value;
        }
	}

    public override Shader shader {
        get {
            if ( mShader == null ) {
                mShader = Shader.Find( "Unlit/Vertex Transparent" );
            }

            return mShader;
        }
    }

    public override void OnFill( BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols ) {
        if ( mBorderSize <= 0 ) {
            return;
        }

        int offset = verts.size;

        Rect outerRect = new Rect( 0, 0, 1, 1 );
        Rect innerRect = outerRect;

        // The same full 0 to 1 rect is passed as both the outer and the inner rect, and onPostFill
        // gets the offset where these vertices start.
        this.Fill( verts, uvs, cols, outerRect, innerRect );

        if( onPostFill != null ) {
            onPostFill( this, offset, verts, uvs, cols );
        }
    }
}
